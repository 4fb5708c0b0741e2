/*
 * Keeps one connection to the tool. Once per second, a loop either keeps an existing connection
 * alive and refreshes the tool status, or scans serial ports and connects to the single device
 * that reports the App type. Any InterfaceDllException during a pass drops the connection through
 * OnToolError, and the next pass starts a fresh attempt. IsConnected and ConnectionStatus are
 * observable properties, and progress text goes to ProgressReporter when one is set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MvvmHelpers;

namespace DordeRo.ToolInterface
{
    public class IxdalinTool : ObservableObject
    {
        public const int CONNECT_LOOP_INTERVAL = 1000;

        public const string USER_NAME = "TALRINIX";

        /// <summary>
        /// Built when the type is first used, which also starts the connection loop.
        /// </summary>
        public static IxdalinTool Instance = new IxdalinTool();

        private bool _IsConnected = false;
        private ConnectionStatus _ConnectionStatus = ConnectionStatus.Disconnected;

        private IxdalinTool()
        {
            ToolStatus = new ToolStatus(this);
            CycleDataManager = new CycleDataManager();

            // The loop task is not awaited here. It keeps running until an exception other than
            // InterfaceDllException ends it.
            ExceptionLogger.CrashOnExceptionAsync(ConnectLoopAsync());
        }

        public ConnectionStatus ConnectionStatus
        {
            get => _ConnectionStatus;
            set => SetProperty(ref _ConnectionStatus, value);
        }
        
        public ToolStatus ToolStatus { get; }
        public CycleDataManager CycleDataManager { get; }

        public bool IsConnected
        {
            get => _IsConnected;
            set => SetProperty(ref _IsConnected, value);
        }

        public void OnToolError()
        {
            // Clearing IsConnected below makes the next pass reconnect from the start.
            ToolStatus.Reset();
            ConnectionStatus = ConnectionStatus.ConnectedError;
            ReportProgress(Translation.Instance.ConnectedError, 0);
            IsConnected = false;
        }

        public async Task UpdateClockAsync()
        {
            // The tool stores Unix seconds, so the current UTC time is cast to uint.
            await InterfaceDll.SetDateAsync((uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }
        public IProgress<(string, double)>? ProgressReporter { get; set; }

        private async Task ConnectLoopBodyAsync()
        {
            if (IsConnected)
            {
                await InterfaceDll.KeepAliveAsync();
                await ToolStatus.PeriodicUpdateAsync();
                return;
            }
            // Otherwise try to connect
            await InterfaceDll.DisconnectAsync();
            // No more than five ports are scanned.
            var ports = new byte[5];
            byte foundPorts = await InterfaceDll.GetComPortAsync(ports, (uint)ports.Length);
            if (foundPorts == 0)
            {
                ConnectionStatus = ConnectionStatus.Disconnected;
                return;
            }
            var appTypes = new AppType[foundPorts];
            await InterfaceDll.GetAppTypeAsync(appTypes, (uint)appTypes.Length);
            // Exactly one device must report AppType.App. If none or several do, the status stays
            // Disconnected and no connection is tried.
            if (appTypes.Count(type => type == AppType.App) != 1)
            {
                // No tool found
                ConnectionStatus = ConnectionStatus.Disconnected;
                return;
            }
            ReportProgress(Translation.Instance.ToolFoundConnecting, 0.1);
            // The count check above proves this first match is the only one.
            int toolIndex = appTypes.ToList().IndexOf(AppType.App);
            await InterfaceDll.ConnectAsUserAsync(ports[toolIndex], USER_NAME);
            ReportProgress(Translation.Instance.ConnectedInitialReadout, 0.7);
            await ToolStatus.InitialUpdateAsync();
            await ToolStatus.PeriodicUpdateAsync();
            // Drops cycle records and date ranges cached from an earlier connection, so they are
            // read again from this tool.
            CycleDataManager.Clear();
            ReportProgress(Translation.Instance.Finished, 1);
            // Set last, so a failure at any step above leaves it false and the next pass retries
            // the whole sequence.
            IsConnected = true;
            ConnectionStatus = ConnectionStatus.Connected;
        }

        private void ReportProgress(string message, double progress)
        {
            ProgressReporter?.Report((message, progress));
        }

        /// <summary>Task that tries to connect or updates tool data every <see cref="CONNECT_LOOP_INTERVAL"/> milliseconds</summary>
        private async Task ConnectLoopAsync()
        {
            while (true)
            {
                // The delay comes before each pass, so the first attempt starts one second after
                // the loop begins.
                await Task.Delay(CONNECT_LOOP_INTERVAL);
                // Only InterfaceDllException is handled here. Any other exception leaves the loop
                // and faults the returned task.
                try
                {
                    await ConnectLoopBodyAsync();
                }
                catch (InterfaceDllException)
                {
                    // Call error code, try again later
                    OnToolError();
                    continue;
                }
            }
        }
    }
}
