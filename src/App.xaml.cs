/*
 * Hooks the process-wide unhandled exception event at startup, so a crash on any thread is logged
 * and reported to the user.
 */
using System;
using System.Windows;

namespace DordeRo
{
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ((Exception)e.ExceptionObject).LogAndShowCrashMessage();
        }
    }
}
