/*
 * Loads each language and checks that every public instance property of Translation yields text
 * that is neither empty nor in the $(Name) form. It also checks that a dotted key is looked up in
 * the loaded language.
 */
using System.Reflection;
using Xunit;

namespace DordeRo.Tests
{
    public class TranslationTests
    {
        [Theory]
        [InlineData("en", "Missing motor")]
        [InlineData("de", "Motor fehlt")]
        public void EveryTextIsTranslated(string languageCode, string missingMotor)
        {
            Translation.Instance.LoadTranslation(languageCode);

            foreach (PropertyInfo property in typeof(Translation).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                string text = (string)property.GetValue(Translation.Instance)!;
                Assert.False(string.IsNullOrEmpty(text), property.Name);
                Assert.NotEqual($"$({property.Name})", text);
            }
            Assert.Equal(missingMotor, Translation.Translate("Clearance.MissingMotor"));
        }
    }
}
