/*
 * Provides the export commands: a PDF for the active cycle, and PDF or CSV exports of several
 * cycles chosen in a selection window. The PDF exporters receive the number format, the unit
 * settings, the tool's serial number and variant, and the language. They also receive
 * CyclePlotViewModel.InitializeCycleDataPlotModel, so report charts get the same limits and units
 * as the on-screen plot. Last, they receive a callback that runs an action on the UI thread and
 * blocks until it is done. The single-PDF command is enabled only while a cycle is active.
 */
using DordeRo.ToolInterface;
using DordeRo.MultiExport;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MvvmHelpers.Commands;
using MvvmHelpers;
using DordeRo.DialogProvider;
using DordeRo.PdfExport;

namespace DordeRo.ViewModels
{
    public class ExportViewModel : ViewModelBase
    {
        /// <summary>
        /// The filter has the form "description|pattern", as the file dialogs expect.
        /// </summary>
        public const string PDF_FILTER = "PDF-Files (*.pdf)|*.pdf";

        public ExportViewModel(MainViewModel parent) : base(parent.DialogProvider)
        {
            Parent = parent;

            // The async command is enabled only while a cycle is active; CanExportSingle is
            // checked again whenever ActiveCycleData changes.
            ExportSinglePdfCommand = new AsyncCommand(ExportSingleAsync, CanExportSingle);
            ExportMultiPdfCommand = new Command(ExportMultiple);
            ExportCsvCommand = new Command(ExportCsv);

            Parent.IxdalinToolViewModel.PropertyChanged += IxdalinToolViewModel_PropertyChanged;
        }

        public MainViewModel Parent { get; }

        public AsyncCommand ExportSinglePdfCommand { get; }
        public ICommand ExportMultiPdfCommand { get; }
        public ICommand ExportCsvCommand { get; }

        private void IxdalinToolViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IxdalinToolViewModel.ActiveCycleData))
            {
                ExportSinglePdfCommand.RaiseCanExecuteChanged();
            }
        }

        private async Task ExportSingleAsync()
        {
            string? serialNumber = Parent.IxdalinToolViewModel.Model.ToolStatus.SerialNumber;
            CycleData? activeCycleData = Parent.IxdalinToolViewModel.ActiveCycleData;
            // Without an active cycle or a known serial number, the method does nothing.
            if (activeCycleData == null || serialNumber == null) return;

            // The suggested name joins the cycle's displayed counter and today's date, for example
            // "Report_#42_" followed by yyyy-MM-dd.
            string? path = DialogProvider.ShowFileSaveDialog(PDF_FILTER, Translation.Instance.SingleReport, $"Report_#{activeCycleData.DisplayedProcessCounter}_{DateTime.Now:yyyy-MM-dd}");
            // A null path means the save dialog was cancelled.
            if (path == null) return;

            // UI-bound steps inside the exporter go through the blocking RunOnUiThread callback,
            // because Export itself runs on the thread pool.
            SingleCyclePdfExporter pdfExporter = new SingleCyclePdfExporter(
                DialogProvider.GetFormatProvider(),
                Parent.SettingsViewModel.IsPsiEnabled,
                Parent.SettingsViewModel.IsFahrenheitEnabled,
                Parent.IxdalinToolViewModel.CyclePlotViewModel.InitializeCycleDataPlotModel,
                serialNumber,
                Parent.IxdalinToolViewModel.Model.ToolStatus.DeviceVariant,
                Parent.LanguageCode,
                activeCycleData,
                action => DialogProvider.RunOnUiThread(action, block: true));

            try
            {
                // Any exception from the export is caught and shown with the translated save-error
                // text on the line above its message.
                await Task.Run(() => pdfExporter.Export(path));
            }
            catch (Exception exception)
            {
                DialogProvider.ShowErrorDialog(Translation.Instance.SaveError + Environment.NewLine + exception.Message);
            }
        }

        private bool CanExportSingle(object _)
        {
            return Parent.IxdalinToolViewModel.ActiveCycleData != null;
        }

        private void ExportMultiple()
        {
            string? serialNumber = Parent.IxdalinToolViewModel.Model.ToolStatus.SerialNumber;
            // The multi-cycle export needs only the serial number; the cycles are picked in the
            // window.
            if (serialNumber == null) return;

            MultiCyclePdfExporter pdfExporter = new(
                DialogProvider.GetFormatProvider(),
                Parent.SettingsViewModel.IsPsiEnabled,
                Parent.SettingsViewModel.IsFahrenheitEnabled,
                Parent.IxdalinToolViewModel.CyclePlotViewModel.InitializeCycleDataPlotModel,
                serialNumber,
                Parent.IxdalinToolViewModel.Model.ToolStatus.DeviceVariant,
                Parent.LanguageCode,
                action => DialogProvider.RunOnUiThread(action, block: true));

            var w = new MultiExportCycleSelectionWindow(Parent, pdfExporter);
            // The window is modal, so this command returns only after the user closes it.
            w.ShowDialog();
        }

        private void ExportCsv()
        {
            // The CSV exporter takes the Fahrenheit flag first and the psi flag second, the
            // reverse of the PDF exporters' order.
            var csvExporter = new CsvExporter(
                Parent.SettingsViewModel.IsFahrenheitEnabled,
                Parent.SettingsViewModel.IsPsiEnabled
                );

            var w = new MultiExportCycleSelectionWindow(Parent, csvExporter);
            w.ShowDialog();
        }
    }
}
