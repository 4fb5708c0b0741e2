/*
 * Stores the user's unit and language choices as JSON in a folder under the roaming
 * application-data directory. Load falls back to English defaults on any exception, such as a
 * missing or malformed file. Save creates the folder first.
 */
using System.IO;
using System.Text.Json;

namespace DordeRo.Settings
{
    public class SettingsDto
    {
        public static readonly string AppDataFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Ixdalin Hydraulics Read-Out Software");
        private static readonly string SettingsPath = Path.Combine(AppDataFolder, "settings.json");

        public SettingsDto(string languageCode) => LanguageCode = languageCode;

        public bool UseFahrenheit { get; set; }

        public bool UsePsi { get; set; }

        public string LanguageCode { get; set; }

        public static SettingsDto Load()
        {
            try
            {
                // The constructor's languageCode parameter is matched to the LanguageCode property
                // when deserializing.
                return JsonSerializer.Deserialize<SettingsDto>(File.ReadAllText(SettingsPath));
            }
            catch
            {
                return new SettingsDto("en");
            }
        }

        public static void Save(SettingsDto settings)
        {
            string jsonString = JsonSerializer.Serialize(settings);
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            File.WriteAllText(SettingsPath, jsonString);
        }
    }
}
