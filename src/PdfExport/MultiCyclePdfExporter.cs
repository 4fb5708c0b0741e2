/*
 * Lays out a PDF report of many process cycles, one fixed-height section per cycle, stacked down
 * A4 pages. Export(path, data) stores the cycles and hands off to the base class, which calls the
 * Export() override here to build the document. Export walks the list and starts a new page with
 * header and page number when the next section would not fit. DrawCycle then draws the plot and
 * the text rows. Position is shared through the inherited top (page offset) and the private
 * cycleTop (offset inside the current section), so drawing calls must run in the order DrawCycle
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Converters;
using DordeRo.MultiExport;
using DordeRo.ToolInterface;
using DordeRo.ViewModels;
using OxyPlot;
using OxyPlot.Wpf;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace DordeRo.PdfExport
{
    public class MultiCyclePdfExporter : PdfExporter, IMultiCycleExporter
    {
        /// <summary>
        /// Height of the text rows of one section; GetLineHeight divides it among the rows. The
        /// plot below starts 2 mm under the section top and is 32.5 mm high, so it ends at 34.5 mm,
        /// inside these 36.5 mm.
        /// </summary>
        private const double CYCLE_SECTION_HEIGHT_MM = 36.5;
        private const double PLOT_HEIGHT_MM = 32.5;
        /// <summary>
        /// 32.5 * 5 / 4 = 40.625 mm, the width taken from the right of the content area for the
        /// plot.
        /// </summary>
        private const double PLOT_WIDTH_MM = PLOT_HEIGHT_MM * 5 / 4; // PNG has an aspect ratio of 5:4
        /// <summary>
        /// Space kept for a value at the right of each half-column; values start this far before
        /// the column's end.
        /// </summary>
        private const double VALUE_WIDTH_MM = 12.0;

        public MultiCyclePdfExporter(IFormatProvider formatProvider, bool usePsi, bool useFahrenheit, Action<CycleDataPlotModel> plotModelInitFunc, string serialNumber, DeviceVariant deviceVariant, string languageCode, Action<Action> invokeOnUIThread)
            : base(formatProvider, usePsi, useFahrenheit, plotModelInitFunc, serialNumber, deviceVariant, languageCode, invokeOnUIThread)
        {
        }

        /// <summary>
        /// Set by the public Export(path, data) before the base class calls Export(); read only
        /// there.
        /// </summary>
        private IReadOnlyList<CycleData> cycleDataList;
        /// <summary>
        /// Starts at 0 and is incremented before a page is drawn, so the first page shows 1. It is
        /// not reset between exports.
        /// </summary>
        private int pageNumber = 0;
        /// <summary>
        /// Offset from top to the next row inside the current section. DrawCycle zeroes it and each
        /// row adds one line height.
        /// </summary>
        private XUnit cycleTop;

        /// <summary>
        /// Draws a 0.5 mm line across the content width at the given height. Every call also moves
        /// this.top down 0.5 mm, including the call from DrawPageNumber at the page bottom.
        /// </summary>
        private void DrawSeparator(XUnit top)
        {
            var pen = new XPen(XColors.Black, XUnit.FromMillimeter(0.5).Point);
            gfx.DrawLine(
                pen,
                XUnit.FromMillimeter(CONTENT_MARGIN_MM).Point, top.Point,
                (page.Width - XUnit.FromMillimeter(CONTENT_MARGIN_MM)).Point, top.Point
                );
            this.top += XUnit.FromMillimeter(0.5);
        }

        /// <summary>
        /// Puts the separator and the number at the bottom margin, with the number's top-right
        /// corner at the margin corner. It runs when a page is created, not after its cycles are
        /// drawn.
        /// </summary>
        private void DrawPageNumber()
        {
            DrawSeparator(page.Height - XUnit.FromMillimeter(CONTENT_MARGIN_MM));

            var font = GetFont(DEFAULT_FONT_SIZE);
            var point = new XPoint(
                (page.Width - XUnit.FromMillimeter(CONTENT_MARGIN_MM)).Point,
                (page.Height - XUnit.FromMillimeter(CONTENT_MARGIN_MM)).Point
                );
            gfx.DrawString(pageNumber.ToString(), font, XBrushes.Black, point, XStringFormats.TopRight);
        }

        /// <summary>
        /// Renders the current cycleData with OxyPlot and places it right-aligned, 2 mm below top.
        /// It reads this.top directly, so DrawCycle calls it before any row moves top.
        /// </summary>
        private void DrawPlot()
        {
            // Right edge at the right content margin and left edge one plot width before it: 210 −
            // 25 − 40.625 = 144.375 mm on an A4 page.
            var drawRect = XRect.FromLTRB(
                left: (page.Width - XUnit.FromMillimeter(CONTENT_MARGIN_MM + PLOT_WIDTH_MM)).Point,
                top: (this.top + XUnit.FromMillimeter(2)).Point,
                right: (page.Width - XUnit.FromMillimeter(CONTENT_MARGIN_MM)).Point,
                bottom: (this.top + XUnit.FromMillimeter(PLOT_HEIGHT_MM + 2)).Point
                );
            var plotModel = new CycleDataPlotModel()
            {
                DefaultFontSize = 13.333333333333334,
            };
            // The injected callback configures the model before the cycle is attached and
            // UpdatePlotModel runs.
            PlotModelInitFunc(plotModel);
            plotModel.CycleData = cycleData;
            plotModel.UpdatePlotModel();
            // Title and axis changes come after UpdatePlotModel and apply to whatever axes the
            // model holds at that point.
            plotModel.Title = null;
            foreach (var axis in plotModel.Axes)
            {
                axis.Title = null;
                axis.IntervalLength = 30;
                axis.MinorGridlineStyle = LineStyle.None;
            }
            var exporter = new PngExporter()
            {
                Height = 383,
                Width = 479,
                Resolution = 198,
            };
            // Only the bitmap export and the drawing run inside the callback. The model is built
            // on the calling thread. The XImage is disposed once drawn into the page.
            InvokeOnUIThread(() =>
            {
                using (var image = XImage.FromBitmapSource(exporter.ExportToBitmap(plotModel))) // Must happen on UI thread
                {
                    gfx.DrawImage(image, drawRect);
                }
            });
        }

        /// <summary>
        /// Width left for text between the margins once the plot column is removed. For A4: 210 −
        /// (50 + 40.625) = 119.375 mm.
        /// </summary>
        private XUnit GetTextContentWidth()
        {
            return page.Width - XUnit.FromMillimeter(CONTENT_MARGIN_MM * 2 + PLOT_WIDTH_MM);
        }

        /// <summary>
        /// The GPH variant gets a fifth row for target pressure, which DrawCycle adds for the same
        /// variant. This keeps row count and line height consistent.
        /// </summary>
        private int GetNumberOfLinesPerSection()
        {
            if (DeviceVariant == DeviceVariant.GPH)
                return 5;
            return 4;
        }

        private XUnit GetLineHeight()
        {
            // For example 36.5 / 5 = 7.3 mm for GPH, and 36.5 / 4 = 9.125 mm otherwise. The rows
            // always fill the section height exactly.
            return XUnit.FromMillimeter(CYCLE_SECTION_HEIGHT_MM) / GetNumberOfLinesPerSection();
        }

        /// <summary>
        /// First row of a section. It uses top alone because DrawCycle has just zeroed cycleTop,
        /// then advances cycleTop by one line.
        /// </summary>
        private void DrawHeadline()
        {
            var width = GetTextContentWidth();
            var lineHeight = GetLineHeight();
            var font = GetFont(DEFAULT_FONT_SIZE, bold: true);

            var y = top + (lineHeight * 0.5);
            var pointLeft = new XPoint(XUnit.FromMillimeter(CONTENT_MARGIN_MM).Point, y.Point);
            var pointRight = new XPoint((XUnit.FromMillimeter(CONTENT_MARGIN_MM) + width / 2).Point, y.Point);

            // Zero-pads to five digits, so counter 42 becomes "#00042". Longer numbers are kept
            // whole.
            var processCounter = "#" + cycleData.DisplayedProcessCounter.ToString().PadLeft(5, '0');
            gfx.DrawString(processCounter, font, XBrushes.Black, pointLeft, XStringFormats.CenterLeft);
            // The timestamp is drawn in the second half-column only for valid cycles. The counter
            // is always drawn.
            if (cycleData.IsValid)
            {
                gfx.DrawString(cycleData.Timestamp.ToString(FormatProvider), font, XBrushes.Black, pointRight, XStringFormats.CenterLeft);
            }

            cycleTop += lineHeight;
        }

        /// <summary>
        /// Draws one row as two key/value pairs, one per half of the text width. A null key skips
        /// that half, but cycleTop still advances, so a row with both keys null leaves a blank
        /// line.
        /// </summary>
        private void DrawTwoColumnKeyValue(string key1, string value1, string key2, string value2)
        {
            var width = GetTextContentWidth();
            var lineHeight = GetLineHeight();
            var font = GetFont(9);

            // Rows are centred vertically in their line: with 9.125 mm lines, the second row sits
            // at top + 9.125 + 4.5625 mm.
            var y = top + cycleTop + (lineHeight * 0.5);
            var pointKeyLeft = new XPoint(XUnit.FromMillimeter(CONTENT_MARGIN_MM).Point, y.Point);
            var pointKeyRight = new XPoint((XUnit.FromMillimeter(CONTENT_MARGIN_MM) + width / 2).Point, y.Point);

            // On A4 this is 119.375 / 2 − 12 = 47.6875 mm from each key to its value.
            var valueOffsetX = width / 2 - XUnit.FromMillimeter(VALUE_WIDTH_MM);
            var pointValueLeft = new XPoint((pointKeyLeft.X + valueOffsetX.Point), y.Point);
            var pointValueRight = new XPoint((pointKeyRight.X + valueOffsetX.Point), y.Point);

            if (key1 != null)
            {
                gfx.DrawString(key1 + ":", font, XBrushes.Black, pointKeyLeft, XStringFormats.CenterLeft);
                gfx.DrawString(value1, font, XBrushes.Black, pointValueLeft, XStringFormats.CenterLeft);
            }
            if (key2 != null)
            {
                gfx.DrawString(key2 + ":", font, XBrushes.Black, pointKeyRight, XStringFormats.CenterLeft);
                // A null second value is drawn as an empty string. The first value is passed as
                // given.
                gfx.DrawString(value2 ?? string.Empty, font, XBrushes.Black, pointValueRight, XStringFormats.CenterLeft);
            }

            cycleTop += lineHeight;
        }

        /// <summary>
        /// Draws one section: plot, headline, then key/value rows that add up to 36.5 mm in
        /// cycleTop. Then it moves top past the section and adds a 0.5 mm separator, so each cycle
        /// uses 37 mm.
        /// </summary>
        private void DrawCycle()
        {
            cycleTop = XUnit.Zero;

            DrawPlot();
            DrawHeadline();
            DrawTwoColumnKeyValue(Translation.Instance.CycleTime, Format(cycleData.CycleTime), Translation.Instance.BatteryVoltage, Format(cycleData.BatteryVoltage));

            string chipTemperatureHeading;
            string chipTemperatureStr;
            // Temperature is stored in Celsius and converted only for display; the heading is
            // switched to match the unit.
            if (UseFahrenheit)
            {
                chipTemperatureHeading = Translation.Instance.ChipTemperatureF;
                var chipTemperatureF = CelsiusFahrenheitConverter.ConvertCelsiusToFahrenheit(cycleData.BoardTemperature);
                chipTemperatureStr = Format(chipTemperatureF);
            }
            else
            {
                chipTemperatureHeading = Translation.Instance.ChipTemperatureC;
                chipTemperatureStr = Format(cycleData.BoardTemperature);
            }

            string maxPressureHeading;
            string targetPressureHeading;
            string maxPressureStr;
            string targetPressureStr;
            // Pressures are stored in bar. Max and target are converted together so that both
            // headings and values use the same unit.
            if (UsePsi)
            {
                maxPressureHeading = Translation.Instance.MaxPressurePsi;
                targetPressureHeading = Translation.Instance.TargetPressurePsi;
                maxPressureStr = Format(BarPsiConverter.ConvertBarToPsi(cycleData.MaxPressure));
                targetPressureStr = Format(BarPsiConverter.ConvertBarToPsi(cycleData.DesiredPressure));
            }
            else
            {
                maxPressureHeading = Translation.Instance.MaxPressureBar;
                targetPressureHeading = Translation.Instance.TargetPressureBar;
                maxPressureStr = Format(cycleData.MaxPressure);
                targetPressureStr = Format(cycleData.DesiredPressure);
            }
            DrawTwoColumnKeyValue(maxPressureHeading, maxPressureStr, chipTemperatureHeading, chipTemperatureStr);
            if (DeviceVariant == DeviceVariant.GPH)
            {
                DrawTwoColumnKeyValue(targetPressureHeading, targetPressureStr, null, null);
            }
            DrawTwoColumnKeyValue(Translation.Instance.ErrorMessages, cycleData.ErrorMessages, null, null);

            top += cycleTop;
            DrawSeparator(top);
        }

        /// <summary>
        /// Builds the whole document. An empty list throws when the title reads element 0.
        /// </summary>
        protected override PdfDocument Export()
        {
            document = new PdfDocument();
            document.Info.Title = string.Format("Report #{0} - #{1}", cycleDataList[0].DisplayedProcessCounter, cycleDataList[cycleDataList.Count - 1].DisplayedProcessCounter);
            document.Info.Author = "IXDALIN";
            for (int i = 0; i < cycleDataList.Count; i++)
            {
                cycleData = cycleDataList[i];

                // A new page begins when top has passed (297 − 32) − 36.5 ≈ 228.5 mm. The header
                // leaves top at 40 + 0.5 + 0.5 = 41 mm, and each cycle adds 37. Sections then
                // start at 41, 78, 115, 152, 189 and 226 mm; after the sixth, top is 263 and the
                // next cycle goes on a new page. That is six cycles per page.
                if (page == null || (top.Millimeter > (page.Height.Millimeter - CONTENT_MARGIN_TOP_MM) - CYCLE_SECTION_HEIGHT_MM))
                {
                    pageNumber++;
                    // Disposing the previous page's XGraphics finishes its drawing before the next
                    // page gets its own graphics.
                    gfx?.Dispose();
                    page = document.AddPage();
                    page.Size = PdfSharp.PageSize.A4;
                    gfx = XGraphics.FromPdfPage(page);
                    // Reset before the header calls, which add their heights to top.
                    top = XUnit.Zero;
                    DrawIxdalinSupergraphic();
                    DrawIxdalinLogo();
                    DrawHeader(Translation.Instance.ProcessData);
                    DrawSeparator(top);
                    DrawPageNumber();
                }
                DrawCycle();
            }
            // Releases the graphics of the last page before the document is returned for saving.
            gfx?.Dispose();
            return document;
        }

        public void Export(string path, IEnumerable<CycleData> data)
        {
            // The sequence is materialised once so Export() can index it and read its count.
            cycleDataList = data.ToList();
            Export(path);
        }
        public string GetFilter()
        {
            // The file-dialog filter syntax: display text, a bar, then the pattern.
            return "PDF-Files (*.pdf)|*.pdf";
        }

        public string GetFormatName()
        {
            return "PDF";
        }
    }
}
