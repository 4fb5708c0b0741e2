/*
 * Abstract base for PDF exporters, holding unit and format settings and the drawing state shared
 * with subclasses: page, gfx, document, top and cycleData. Export(path) calls the subclass's
 * Export() to build the document, saves it, then disposes it. The protected Draw methods draw onto
 * the current page and advance top. They therefore expect gfx and page to be set and top to hold
 * the current vertical position.
 */
using System;
using DordeRo.Converters;
using DordeRo.ToolInterface;
using DordeRo.ViewModels;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DordeRo.PdfExport
{
    public abstract class PdfExporter
    {
        protected const double CONTENT_MARGIN_MM = 25.0;
        protected const double CONTENT_MARGIN_TOP_MM = 32.0;
        protected const double CONTENT_PADDING_MM = 3.0;
        protected const double PARAGRAPH_SPACING_MM = 8.0;
        protected const double DEFAULT_FONT_SIZE = 10.0;
        protected const double HEADER_FONT_SIZE = 12.0;
        protected const string NUMBER_FORMAT_STRING = "g4";

        protected PdfPage page;
        protected XGraphics gfx;
        protected PdfDocument document;
        /// <summary>
        /// Distance from the page top to the next free position; drawing methods add what they use.
        /// </summary>
        protected XUnit top;
        protected CycleData cycleData;

        /// <summary>
        /// Runs once before first use of the type and sets the process-wide resolver, so fonts
        /// resolve before any XFont is created.
        /// </summary>
        static PdfExporter()
        {
            GlobalFontSettings.FontResolver = new NotoSansFontResolver();
        }

        protected PdfExporter(IFormatProvider formatProvider, bool usePsi, bool useFahrenheit, Action<CycleDataPlotModel> plotModelInitFunc, string serialNumber, DeviceVariant deviceVariant, string languageCode, Action<Action> invokeOnUIThread)
        {
            FormatProvider = formatProvider;
            UsePsi = usePsi;
            UseFahrenheit = useFahrenheit;
            PlotModelInitFunc = plotModelInitFunc;
            SerialNumber = serialNumber;
            DeviceVariant = deviceVariant;
            LanguageCode = languageCode;
            InvokeOnUIThread = invokeOnUIThread;
        }

        #region Properties
        public IFormatProvider FormatProvider { get; }
        public bool UsePsi { get; }
        public bool UseFahrenheit { get; }
        public Action<CycleDataPlotModel> PlotModelInitFunc { get; }
        public string SerialNumber { get; }
        public DeviceVariant DeviceVariant { get; }
        public string LanguageCode { get; }
        public Action<Action> InvokeOnUIThread { get; }
        #endregion

        protected abstract PdfDocument Export();

        /// <summary>
        /// The language code is used as the font family name, which NotoSansFontResolver maps to a
        /// face file.
        /// </summary>
        protected XFont GetFont(double size = DEFAULT_FONT_SIZE, bool bold = false)
        {
            var options = new XPdfFontOptions(PdfFontEncoding.Unicode, PdfFontEmbedding.TryComputeSubset);
            // Embedding a subset keeps only the glyphs the document uses.
            return new XFont(LanguageCode, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular, options);
        }

        protected string Format(float number)
        {
            // "g4" keeps four significant digits: 123.456 becomes "123.5" and 12345 becomes
            // "1.235e+04". The decimal separator comes from FormatProvider.
            return number.ToString(NUMBER_FORMAT_STRING, FormatProvider);
        }

        public void Export(string path)
        {
            // The built document is disposed after saving, whether or not Save throws.
            using (var document = Export())
            {
                document.Save(path);
            }
        }

        /// <summary>
        /// Draws the image as a band across the full page width at the very top, 25 / 5 = 5 mm
        /// high.
        /// </summary>
        protected void DrawIxdalinSupergraphic()
        {
            using (var image = XImage.FromFile(AssetConverter.GetAssetPath("ixdalin-supergraphic")))
            {
                gfx.DrawImage(
                    image,
                    0,
                    0,
                    page.Width.Point,
                    XUnit.FromMillimeter(CONTENT_MARGIN_MM / 5.0).Point
                    );
            }
        }

        protected void DrawIxdalinLogo()
        {
            using (var image = XImage.FromFile(AssetConverter.GetAssetPath("ixdalin-pdf")))
            {
                var width = 60.0;
                // Scales height by the image's own aspect ratio so a 60 mm width keeps its
                // proportions. The result is treated as millimetres.
                var height = (width / image.PointWidth) * image.PointHeight;
                var drawWidth = XUnit.FromMillimeter(width);
                var drawHeight = XUnit.FromMillimeter(height);
                var paddingTop = XUnit.FromMillimeter(12.5);
                // The same 12.5 mm is used as the gap from the top and from the right page edge.
                var leftX = page.Width - paddingTop - drawWidth;
                gfx.DrawImage(image, leftX.Point, paddingTop.Point, drawWidth.Point, drawHeight.Point);
            }
        }

        protected void DrawHeader(string text)
        {
            // The grey band spans from 32 mm to 40 mm below the page top, between the side
            // margins, whatever top is.
            var height = XUnit.FromMillimeter(CONTENT_MARGIN_TOP_MM);
            var margin = XUnit.FromMillimeter(CONTENT_MARGIN_MM);
            var paddingY = XUnit.FromMillimeter(PARAGRAPH_SPACING_MM);
            var rect = XRect.FromLTRB(margin.Point, height.Point, page.Width.Point - margin.Point, height.Point + paddingY.Point);
            var brush = new XSolidBrush(XColor.FromArgb(0xFF, 0xD3, 0xD3, 0xD3));
            gfx.DrawRectangle(brush, rect);
            // Shrinks the rectangle 2 mm on each side so text does not touch the band's edges.
            rect.Inflate(-XUnit.FromMillimeter(2.0).Point, 0);
            var font = GetFont(HEADER_FONT_SIZE, bold: true);
            gfx.DrawString(text, font, XBrushes.Black, rect, XStringFormats.CenterLeft);
            // Adds 40 mm to top, which lines up with the band's bottom only when top was zero.
            top += XUnit.FromMillimeter(CONTENT_MARGIN_TOP_MM + PARAGRAPH_SPACING_MM);
        }
    }
}
