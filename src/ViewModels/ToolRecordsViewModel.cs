/*
 * Opens, edits and saves a plain text file of customer records for the connected tool. The text is
 * opened only while a tool is connected, and saving is allowed only while a tool is connected and
 * text is loaded. Before saving, a footer is added unless the trimmed text already ends with
 * "***". The footer holds the current date and time, the serial number, the firmware version, the
 * total cycle count and a closing line of asterisks. Read and write errors are caught and shown as
 * dialogs naming only the file.
 */
using MvvmHelpers.Commands;
using System;
using System.IO;
using System.Text;
using System.Windows.Input;

namespace DordeRo.ViewModels
{
    public class ToolRecordsViewModel : ViewModelBase
    {
        private const string FILTER = "Text Documents (*.txt)|*.txt";
        private string? _CustomerRecords;

        public ToolRecordsViewModel(MainViewModel parent) : base(parent.DialogProvider)
        {
            Parent = parent;

            // The save command is enabled only while text is loaded and a tool is connected.
            SaveCustomerRecordsCommand = new AutoRequeryCommand(SaveCustomerRecords, CanSaveCustomerRecords);
            OpenCustomerRecordsCommand = new Command(OpenCustomerRecords);
        }

        public MainViewModel Parent { get; }

        public ICommand SaveCustomerRecordsCommand { get; }
        public ICommand OpenCustomerRecordsCommand { get; }

        public string? CustomerRecords 
        { 
            get => _CustomerRecords; 
            set => SetProperty(ref _CustomerRecords, value); 
        }

        private bool CanSaveCustomerRecords()
        {
            return CustomerRecords != null && Parent.IxdalinToolViewModel.Model.IsConnected;
        }

        private void SaveCustomerRecords()
        {
            // This check repeats the command's condition, because the method can run even when
            // that condition was not rechecked.
            if (CustomerRecords == null) return;

            string? path = DialogProvider.ShowFileSaveDialog(FILTER, "Save File");
            if (path == null) return;

            // The footer ends in asterisks, so saving the same text again adds no second footer.
            if (!CustomerRecords.TrimEnd().EndsWith("***"))             // We add some text if there is no terminating section
            {
                StringBuilder builder = new StringBuilder(CustomerRecords);

                // The five empty lines set the footer apart from the text typed by the user.
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine();
                builder.AppendLine($"{Translation.Instance.DateTime}:\t{DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                builder.AppendLine($"{Translation.Instance.SerialNumber}:\t{Parent.IxdalinToolViewModel.Model.ToolStatus.SerialNumber}");
                builder.AppendLine($"{Translation.Instance.FirmwareVersion}:\t{Parent.IxdalinToolViewModel.Model.ToolStatus.FwVersion}");
                builder.AppendLine($"{Translation.Instance.TotalCycleCount}:\t{Parent.IxdalinToolViewModel.Model.ToolStatus.TotalCycleCount}");
                builder.AppendLine("************************************************");

                // The footer is stored back into CustomerRecords, so the view shows it and the
                // file holds the same text.
                CustomerRecords = builder.ToString();
            }

            try
            {
                // Any failure while writing is caught; the dialog shows only the file name, not
                // the exception.
                File.WriteAllText(path, CustomerRecords);
            }
            catch
            {
                DialogProvider.ShowErrorDialog("Writing the file " + Path.GetFileName(path) + " failed.");
            }
        }

        private void OpenCustomerRecords()
        {
            // Records can only be opened with a tool connected, because the save footer needs the
            // tool's status values.
            if (!Parent.IxdalinToolViewModel.Model.IsConnected)
            {
                DialogProvider.ShowErrorDialog(Translation.Instance.DiaryNoToolConnected);
                return;
            }

            string? path = DialogProvider.ShowFileOpenDialog(FILTER, "Open File");
            if (path == null) return;

            try
            {
                // A failed read leaves the previous CustomerRecords text unchanged.
                CustomerRecords = File.ReadAllText(path);
            }
            catch
            {
                DialogProvider.ShowErrorDialog("Reading the file " + Path.GetFileName(path) + " failed.");
            }
        }
    }
}
