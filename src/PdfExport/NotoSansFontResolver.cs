/*
 * Supplies PdfSharp with font bytes from a "fonts" folder next to the assembly. It maps the family
 * names "jp" and "cn" to their own face files and every other name to the default face.
 */
using System.IO;

using PdfSharp.Fonts;

namespace DordeRo.PdfExport
{
    public class NotoSansFontResolver : IFontResolver
    {
        /// <summary>
        /// Reads "&lt;faceName&gt;.ttf" on every call; a missing file throws from
        /// File.ReadAllBytes.
        /// </summary>
        public byte[] GetFont(string faceName) => File.ReadAllBytes(Path.Combine(
                Path.GetDirectoryName(typeof(NotoSansFontResolver).Assembly.Location)!,
                "fonts", $"{faceName}.ttf")
            );

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var faceName = familyName switch
            {
                "jp" => "NotoSansJP-Regular-reduced",
                "cn" => "NotoSansSC-Regular-reduced",
                _ => "NotoSans-Regular",
            };
            // Bold and italic are passed through unchanged with the same face file.
            return new FontResolverInfo(faceName, bold, italic);
        }
    }
}
