using DordeRo.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace DordeRo
{
    /// <summary>
    /// Extension methods that observe fire-and-forget tasks and write crash logs to the crashlog
    /// folder under the app data folder.
    /// </summary>
    public static class ExceptionLogger
    {
        /// <summary>
        /// Cancellation is ignored. Any other fault is logged, shown to the user, and then shuts
        /// the application down.
        /// </summary>
        public static async void CrashOnExceptionAsync(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // ignore this exception, it is most likely just the result of a cancelled task
            }
            catch (OperationCanceledException)
            {
                // ignore this exception, it is most likely just the result of a cancelled task
            }
            catch (Exception e)
            {
                // All other exceptions crash the program
                e.LogAndShowCrashMessage();
                // ConfigureAwait(false) may resume this catch on a pool thread, so Shutdown is
                // marshalled to the UI thread.
                Application.Current.Dispatcher.Invoke(Application.Current.Shutdown);
            }
        }

        public static void LogAndShowCrashMessage(this Exception e)
        {
            string dumpFile = e.LogException();
            // When no log file could be written, the user is shown nothing at all.
            if (dumpFile == null)
            {
                // dump could not be written
                return;
            }

            // show message box on the ui thread
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Invoke blocks the calling thread until the user answers. Yes opens Explorer on
                // the log file.
                if (MessageBox.Show(Application.Current.MainWindow, Translation.Instance.UnhandledExceptionText, Translation.Instance.UnhandledException, MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    // /select makes Explorer open the folder with the file highlighted. The quotes
                    // are needed because the file name contains a space.
                    string arguments = $@"/select, ""{dumpFile}""";
                    Process.Start("explorer.exe", arguments);
                }
            });
        }

        /// <summary>
        /// Writes all critical exceptions to a crash log.
        /// <br />
        /// Cancelled tasks as well as side effects of cancelled tasks are ignored.
        /// </summary>
        /// <param name="task">The task that must not cause any exceptions.</param>
        public static async void LogExceptionAsync(this Task task, bool continueOnCapturedContext)
        {
            try
            {
                // continueOnCapturedContext decides whether the catch blocks run on the caller's
                // context or on a pool thread.
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (TaskCanceledException)
            {
                // ignore this exception, it is most likely just the result of a cancelled task
            }
            catch (OperationCanceledException)
            {
                // ignore this exception, it is most likely just the result of a cancelled task
            }
            catch (ToolInterface.InterfaceDllException e)
            {
                // Report that communication is broken
                ToolInterface.IxdalinTool.Instance.OnToolError();
                // A communication failure first marks the tool as failed and is then logged like
                // any other exception, with no message box.
                e.LogException();
            }
            catch (Exception e)
            {
                // All other exceptions are logged
                e.LogException();
            }
        }

        /// <summary>
        /// Writes all critical exceptions to a crash log.
        /// <br />
        /// Cancelled tasks as well as side effects of cancelled tasks are ignored.
        /// </summary>
        /// <param name="task">The task that must not cause any exceptions.</param>
        public static void LogExceptionAsync(this Task task)
        {
            // Defaults to not resuming on the caller's context.
            task.LogExceptionAsync(false);
        }

        /// <summary>
        /// Returns the full path of the log, or null when anything fails. It never throws.
        /// </summary>
        public static string LogException(this Exception e)
        {
            try
            {
                // The name has one-second resolution, so two logs within the same second share a
                // name and the later overwrites the earlier.
                string filename = $"log-{DateTime.Now:yyyy-MM-dd HH-mm-ss}.txt";
                string folder = Path.Combine(SettingsDto.AppDataFolder, "crashlog");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, filename);
                File.WriteAllText(path, CollectDump(e));
                return path;
            }
            catch
            {
                // dump could not be written
                return null;
            }
        }

        /// <summary>
        /// Only the first inner exception is included; deeper ones are not written.
        /// </summary>
        private static string CollectDump(Exception exception)
        {
            StringBuilder dumpBuilder = new StringBuilder();

            dumpBuilder.AppendLine("Exception Details:");
            dumpBuilder.AppendLine($"Type: {exception.GetType()}");
            dumpBuilder.AppendLine($"Message: {exception.Message}");
            dumpBuilder.AppendLine($"Source: {exception.Source}");
            dumpBuilder.AppendLine($"Stack Trace: {exception.StackTrace}");

            // Include inner exception details if available
            if (exception.InnerException != null)
            {
                dumpBuilder.AppendLine("Inner Exception:");
                dumpBuilder.AppendLine($"Type: {exception.InnerException.GetType()}");
                dumpBuilder.AppendLine($"Message: {exception.InnerException.Message}");
                dumpBuilder.AppendLine($"Source: {exception.InnerException.Source}");
                dumpBuilder.AppendLine($"Stack Trace: {exception.InnerException.StackTrace}");
            }

            // Include information about the current thread
            dumpBuilder.AppendLine();
            dumpBuilder.AppendLine("Thread Information:");
            dumpBuilder.AppendLine($"Thread ID: {Thread.CurrentThread.ManagedThreadId}");
            dumpBuilder.AppendLine($"Thread Name: {Thread.CurrentThread.Name ?? "N/A"}");
            dumpBuilder.AppendLine($"Culture: {Thread.CurrentThread.CurrentCulture.Name}");
            dumpBuilder.AppendLine($"UI Culture: {Thread.CurrentThread.CurrentUICulture.Name}");
            dumpBuilder.AppendLine($"Thread State: {Thread.CurrentThread.ThreadState}");
            // Include application state details
            dumpBuilder.AppendLine();
            dumpBuilder.AppendLine("Application State:");
            dumpBuilder.AppendLine($"Application Version: {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}");
            dumpBuilder.AppendLine($"Application Uptime: {DateTime.Now - Process.GetCurrentProcess().StartTime}");
            // Integer division truncates, e.g. 157,810,688 bytes gives 150 MB.
            dumpBuilder.AppendLine($"Memory Usage: {Process.GetCurrentProcess().WorkingSet64 / 1024 / 1024} MB");

            // Include environment information
            dumpBuilder.AppendLine();
            dumpBuilder.AppendLine("Environment Information:");
            dumpBuilder.AppendLine($"Time: {DateTime.Now}");
            dumpBuilder.AppendLine($".NET Runtime Version: {Environment.Version}");
            dumpBuilder.AppendLine($"Operating System: {Environment.OSVersion}");
            dumpBuilder.AppendLine($"Processor Architecture: {RuntimeInformation.ProcessArchitecture}");
            dumpBuilder.AppendLine();

            return dumpBuilder.ToString();
        }
    }
}
