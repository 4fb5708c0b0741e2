/*
 * Checks that settings survive a save and load round trip, that an unreadable settings file loads
 * as English defaults, and how CSV fields are quoted and joined. The settings test writes the real
 * settings.json under SettingsDto.AppDataFolder, so it keeps that file's prior text and puts it
 * back afterwards.
 */
using System.IO;
using System.Text;
using DordeRo.Extensions;
using DordeRo.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordeRo.Tests
{
    public class SettingsAndCsvTests
    {
        private static readonly string SettingsPath = Path.Combine(SettingsDto.AppDataFolder, "settings.json");

        [Fact]
        public void SettingsSavedAreLoadedBack_AndBrokenFileLoadsAsEnglish()
        {
            // Null means no file existed, and the finally block then deletes the one the test
            // created.
            string? kept = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;
            try
            {
                SettingsDto.Save(new SettingsDto("de") { UseFahrenheit = true, UsePsi = false });
                SettingsDto loaded = SettingsDto.Load();
                Assert.Equal("de", loaded.LanguageCode);
                Assert.True(loaded.UseFahrenheit);
                Assert.False(loaded.UsePsi);

                // Text that is not valid JSON, so Load must fall back to English with both unit
                // flags off rather than throw.
                File.WriteAllText(SettingsPath, "{ not json");
                SettingsDto fallback = SettingsDto.Load();
                Assert.Equal("en", fallback.LanguageCode);
                Assert.False(fallback.UseFahrenheit);
                Assert.False(fallback.UsePsi);
            }
            finally
            {
                if (kept != null) File.WriteAllText(SettingsPath, kept);
                else File.Delete(SettingsPath);
            }
        }

        [Fact]
        public void CsvFieldsAreQuotedWhereNeeded()
        {
            Assert.Equal("plain", "plain".CsvEscape());
            // A semicolon, a quote, LF or CR forces quoting, and a quote inside is doubled, so say
            // "hi" becomes "say ""hi""".
            Assert.Equal("\"a;b\"", "a;b".CsvEscape());
            Assert.Equal("\"say \"\"hi\"\"\"", "say \"hi\"".CsvEscape());
            Assert.Equal("\"two\nlines\"", "two\nlines".CsvEscape());
            Assert.Equal("\"cr\rhere\"", "cr\rhere".CsvEscape());

            var sb = new StringBuilder();
            // Fields are joined with semicolons, the null field comes out empty and the line ends
            // with Environment.NewLine.
            sb.AppendCsvLine("Serial-Nr.:", null!, "x;y");
            Assert.Equal("Serial-Nr.:;;\"x;y\"" + System.Environment.NewLine, sb.ToString());
        }
    }
}
