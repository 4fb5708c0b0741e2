/*
 * Holds the UI strings for one language as a singleton and reloads them from a per-language CSV
 * file. LoadTranslation splits each line at its first comma into a key and a value. Keys that
 * match a public string property set that property, and other keys go into a lookup that Translate
 * reads. Properties missing from the file get a placeholder built from their own name, and every
 * property raises PropertyChanged so bound views refresh. Until LoadTranslation has run, the
 * properties are null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DordeRo
{
    public class Translation : INotifyPropertyChanged
    {
        public const string EXTENSION = "csv";
        public const char SEPARATOR = ',';
        /// <summary>
        /// The directory of the running assembly; translation files are looked up in a subfolder of
        /// it.
        /// </summary>
        public static readonly string ProgramFolder = Path.GetDirectoryName(typeof(Translation).Assembly.Location);
        public static readonly string TranslationFolder = Path.Combine(ProgramFolder, "translations");
        public static Translation Instance = new Translation();
        /// <summary>
        /// Only keys that name no property land here; LoadTranslation clears it each time, so
        /// entries never carry over from a previous language.
        /// </summary>
        public readonly Dictionary<string, string> translationDict = new Dictionary<string, string>();

        private Translation()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Falls back to the input itself, so untranslated text still shows its key: with no "Pump"
        /// entry, Translate("Pump") returns "Pump".
        /// </summary>
        public static string Translate(string input)
        {
            if (Instance.translationDict.TryGetValue(input, out string result))
            {
                return result;
            }

            return input;
        }

        public string File { get; private set; }
        public string SelectLanguage { get; private set; }
        public string Disconnected { get; private set; }
        public string Connected { get; private set; }
        public string ConnectedError { get; private set; }
        public string SingleReport { get; private set; }
        public string MultiReport { get; private set; }
        public string Settings { get; private set; }
        public string Status { get; private set; }
        public string CycleData { get; private set; }
        public string Open { get; private set; }
        public string Save { get; private set; }
        public string Customer { get; private set; }
        public string ToolRecords { get; private set; }
        public string SerialNumber { get; private set; }
        public string TotalRunningTime { get; private set; }
        public string TotalCycleCount { get; private set; }
        public string CyclesBeforeService { get; private set; }
        public string Date { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string Report { get; private set; }
        public string Close { get; private set; }
        public string ExportCsv { get; private set; }
        public string Counter { get; private set; }
        public string DateTime { get; private set; }
        public string TargetPressureBar { get; private set; }
        public string MaxPressureBar { get; private set; }
        public string TargetPressurePsi { get; private set; }
        public string MaxPressurePsi { get; private set; }
        public string ChipTemperatureC { get; private set; }
        public string ChipTemperatureF { get; private set; }
        public string BatteryVoltage { get; private set; }
        public string ErrorMessages { get; private set; }
        public string ToolCycleData { get; private set; }
        public string CycleTime { get; private set; }
        public string Time { get; private set; }
        public string Pressure { get; private set; }
        public string ToolName { get; private set; }
        public string ClockUpdatePrompt { get; private set; }
        public string CycleProcessReport { get; private set; }
        public string All { get; private set; }
        public string OK { get; private set; }
        public string Cancel { get; private set; }
        public string ProcessSelection { get; private set; }
        public string From { get; private set; }
        public string To { get; private set; }
        public string ProcessData { get; private set; }
        public string MultiExportError { get; private set; }
        public string ToolFoundConnecting { get; private set; }
        public string ConnectedInitialReadout { get; private set; }
        public string ReadingDates { get; private set; }
        public string ReadingData { get; private set; }
        public string WritingPdf { get; private set; }
        public string Finished { get; private set; }
        public string CycleProtocol { get; private set; }
        public string SaveError { get; private set; }
        public string UnhandledException { get; private set; }
        public string UnhandledExceptionText { get; private set; }
        public string DiaryNoToolConnected { get; private set; }
        public string InvalidEntry { get; private set; }

        public void LoadTranslation(string languageCode)
        {
            // For language code "de" this resolves to translations/de.csv next to the program.
            string path = Path.Combine(TranslationFolder, languageCode + $".{EXTENSION}");
            HashSet<string> translatedProperties = new HashSet<string>();
            // The lookup is emptied before the file is checked, so a missing file leaves it empty
            // rather than holding the old language.
            translationDict.Clear();

            if (System.IO.File.Exists(path))
            {
                // The split is limited to two parts, so the value may contain commas: "Save,Save,
                // close" gives key "Save" and value "Save, close". Lines without any comma are
                // dropped. The file is read lazily while the foreach runs.
                var lines = System.IO.File.ReadLines(path)
                                .Select(line => line.Split(new[] { SEPARATOR }, 2))
                                .Where(values => values.Length == 2)
                                .Select(values => (key: values[0], value: values[1]));

                foreach (var (key, value) in lines)
                {
                    // The match is case-sensitive and exact, so "save" or " Save" would not set
                    // the Save property and would go into the lookup instead.
                    var property = typeof(Translation).GetProperty(key, BindingFlags.Instance | BindingFlags.Public);

                    if (property == null)
                    {
                        // If a key appears twice, the later line wins.
                        translationDict[key] = value;
                        continue;
                    }

                    // Reflection reaches the private setter. The name is recorded so the
                    // placeholder pass below leaves this property alone.
                    property.SetValue(this, value);
                    translatedProperties.Add(key);
                }
            }

            // Any property not set from the file gets the placeholder "$(Name)", e.g. "$(Cancel)";
            // if the file does not exist, every property ends up this way.
            foreach (var propertyInfo in typeof(Translation).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!translatedProperties.Contains(propertyInfo.Name))
                {
                    propertyInfo.SetValue(this, $"$({propertyInfo.Name})");
                }

                // Raised for every property, changed or not, so all bindings re-read after a
                // language switch.
                OnPropertyChanged(propertyInfo.Name);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null check covers the case where no view has subscribed yet.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
