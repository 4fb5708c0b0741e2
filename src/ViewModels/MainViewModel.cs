/*
 * Root view model that creates the child view models, holds the language, status text and progress
 * value, and saves user settings. The constructor creates the children with itself as parent.
 * ExportViewModel comes after IxdalinToolViewModel because its constructor subscribes to that view
 * model. LoadSettings then applies the saved language and units, with saving switched off for the
 * duration. Afterwards, changes to the language or to the psi or Fahrenheit settings are written
 * back through SettingsDto.Save.
 */
using DordeRo.DialogProvider;
using DordeRo.Settings;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace DordeRo.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private string _LanguageCode;
        private string? _StatusMessage;
        private double _ProgressValue;
        /// <summary>
        /// While true, SaveSettings does nothing, so half-applied settings are not written back
        /// during loading.
        /// </summary>
        private bool isLoadingSettings;

        public Translation Translation { get; } = Translation.Instance;

        public MainViewModel(IDialogProvider dialogProvider) : base(dialogProvider)
        {
            // Only the major and minor version parts appear in the title, for example "v1.4".
            Title = "Ixdalin Hydraulics Read-Out Software " + GetVersion();

            SettingsViewModel = new SettingsViewModel(this);
            IxdalinToolViewModel = new IxdalinToolViewModel(this);
            ToolRecordsViewModel = new ToolRecordsViewModel(this);
            ExportViewModel = new ExportViewModel(this);

            SetLanguageCommand = new MvvmHelpers.Commands.Command<string>(SetLanguage);
            CloseCommand = new MvvmHelpers.Commands.Command(Close);

            SettingsViewModel.PropertyChanged += SettingsViewModel_PropertyChanged;

            // Loading comes last because setting LanguageCode triggers CoerceLanguageCode, which
            // uses DialogProvider and the already created SettingsViewModel.
            LoadSettings();
        }

        public SettingsViewModel SettingsViewModel { get; }
        public IxdalinToolViewModel IxdalinToolViewModel { get; }
        public ToolRecordsViewModel ToolRecordsViewModel { get; }
        public ExportViewModel ExportViewModel { get; }
        public ICommand SetLanguageCommand { get; }
        public ICommand CloseCommand { get; }

        public string LanguageCode
        {
            get => _LanguageCode;
            // Tells nullable analysis that the field is non-null once the setter has run;
            // LoadSettings carries the same attribute so the constructor satisfies the
            // non-nullable field.
            [MemberNotNull(nameof(_LanguageCode))]
            set => SetProperty(ref _LanguageCode, value, onChanged: () => CoerceLanguageCode(value));
        }

        public string? StatusMessage
        { 
            get => _StatusMessage; 
            set => SetProperty(ref _StatusMessage, value); 
        }

        public double ProgressValue 
        { 
            get => _ProgressValue; 
            set => SetProperty(ref _ProgressValue, value); 
        }

        public string Title { get; }

        /// <summary>
        /// This method is used for updating the progress bar.
        /// </summary>
        /// <param name="message">Message that is displayed instead of version string at the bottom.</param>
        /// <param name="progressValue">New value for the progress bar value</param>
        public void ReportProgress(string message, double progressValue)
        {
            StatusMessage = message;
            ProgressValue = progressValue;
        }

        private void SetLanguage(string? language)
        {
            LanguageCode = language!;
        }

        private void Close()
        {
            DialogProvider.RequestClose();
        }

        private void SettingsViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingsViewModel.IsFahrenheitEnabled)
                || e.PropertyName == nameof(SettingsViewModel.IsPsiEnabled))
            {
                SaveSettings();
            }
        }

        internal static string GetVersion()
        {
            var v = typeof(MainViewModel).Assembly.GetName().Version!;
            return $"v{v.Major}.{v.Minor}";
        }

        /// <summary>
        /// Runs only when the code actually changes, because SetProperty skips onChanged for an
        /// equal value. Translations load first, so the Finished text reported at full progress is
        /// already in the new language.
        /// </summary>
        private void CoerceLanguageCode(string value)
        {
            Translation.LoadTranslation(value);
            DialogProvider.SetLanguage(value);
            SaveSettings();
            ReportProgress(Translation.Finished, 1);
        }

        [MemberNotNull(nameof(_LanguageCode))]
        private void LoadSettings()
        {
            SettingsDto settingsDto = SettingsDto.Load();

            isLoadingSettings = true;
            // Setting LanguageCode here loads the translation and the dialog language, but the
            // save inside is skipped by the flag.
            LanguageCode = settingsDto.LanguageCode;
            SettingsViewModel.IsFahrenheitEnabled = settingsDto.UseFahrenheit;
            SettingsViewModel.IsPsiEnabled = settingsDto.UsePsi;
            isLoadingSettings = false;
        }

        private void SaveSettings()
        {
            if (isLoadingSettings) return;

            // The saved object is built from the current properties, so every save writes the
            // language and both unit flags together.
            var settingsDto = new SettingsDto(LanguageCode)
            {
                UseFahrenheit = SettingsViewModel.IsFahrenheitEnabled,
                UsePsi = SettingsViewModel.IsPsiEnabled,
            };
            SettingsDto.Save(settingsDto);
        }
    }
}
