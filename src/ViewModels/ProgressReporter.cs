/*
 * Passes each reported message and value on to MainViewModel.ReportProgress, which sets the value
 * directly as the progress bar value.
 */
using System;

namespace DordeRo.ViewModels
{
    public class ProgressReporter : IProgress<(string Message, double DeltaProgress)>
    {
        public ProgressReporter(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public MainViewModel MainViewModel { get; }

        public void Report((string Message, double DeltaProgress) value)
        {
            MainViewModel.ReportProgress(value.Message, value.DeltaProgress);
        }
    }
}
