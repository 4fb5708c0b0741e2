/*
 * Builds a one-page A4 PDF report for a single cycle on top of the PdfExporter base class. Export
 * draws from top to bottom. The Draw methods shown here place content at the shared top offset,
 * and all but DrawContentBorder then move top down, so the call order in Export sets the page
 * layout. The plot is rendered to a bitmap on the UI thread and placed as an image. Temperature
 * and pressure rows follow the Fahrenheit and psi flags, and target pressure appears only for the
 * GPH variant.
 */
using System;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using DordeRo.ViewModels;
using DordeRo.Converters;
using DordeRo.ToolInterface;
using OxyPlot.Wpf;

namespace DordeRo.PdfExport
{
	public class SingleCyclePdfExporter : PdfExporter
	{
		public SingleCyclePdfExporter(IFormatProvider formatProvider, bool usePsi, bool useFahrenheit, Action<CycleDataPlotModel> plotModelInitFunc, string serialNumber, DeviceVariant deviceVariant, string languageCode, CycleData cycleData, Action<Action> runOnUIThread) :
			base(formatProvider, usePsi, useFahrenheit, plotModelInitFunc, serialNumber, deviceVariant, languageCode, runOnUIThread)
		{
			this.cycleData = cycleData;
		}

		protected override PdfDocument Export()
		{
			document = new PdfDocument();
			document.Info.Title = string.Format("Report #{0}", cycleData.DisplayedProcessCounter);
			document.Info.Author = "IXDALIN";
			page = document.AddPage();
			page.Size = PdfSharp.PageSize.A4;
			// gfx is a field that the Draw methods below use, so they must be called inside this
			// using block.
			using (gfx = XGraphics.FromPdfPage(page))
			{
				DrawIxdalinSupergraphic();
				DrawIxdalinLogo();
				DrawHeader(Translation.Instance.CycleProcessReport);
				// The border starts at the current top and reaches the bottom margin. It leaves
				// top unchanged, so the rows drawn next sit inside it.
				DrawContentBorder();

				DrawSerialNumberAndDate();
				DrawSinglePlot();

				DrawHeadline(Translation.Instance.ToolCycleData);
				DrawKeyValue(Translation.Instance.Counter, cycleData.DisplayedProcessCounter.ToString());
				DrawKeyValue(Translation.Instance.CycleTime, Format(cycleData.CycleTime));
				DrawKeyValue(Translation.Instance.BatteryVoltage, Format(cycleData.BatteryVoltage));
				if (UseFahrenheit)
				{
					var temp = CelsiusFahrenheitConverter.ConvertCelsiusToFahrenheit(cycleData.BoardTemperature);
					DrawKeyValue(Translation.Instance.ChipTemperatureF, Format(temp));
				}
				else
				{
					DrawKeyValue(Translation.Instance.ChipTemperatureC, Format(cycleData.BoardTemperature));
				}
				if (UsePsi)
				{
					// Target pressure is printed only for the GPH variant, while max pressure is
					// printed for every variant.
					if (DeviceVariant == DeviceVariant.GPH)
					{
						var targetPressurePsi = BarPsiConverter.ConvertBarToPsi(cycleData.DesiredPressure);
						DrawKeyValue(Translation.Instance.TargetPressurePsi, Format(targetPressurePsi));
					}

					var maxPressurePsi = BarPsiConverter.ConvertBarToPsi(cycleData.MaxPressure);
					DrawKeyValue(Translation.Instance.MaxPressurePsi, Format(maxPressurePsi));
				}
				else
				{
					if (DeviceVariant == DeviceVariant.GPH)
					{
						DrawKeyValue(Translation.Instance.TargetPressureBar, Format(cycleData.DesiredPressure));
					}
					DrawKeyValue(Translation.Instance.MaxPressureBar, Format(cycleData.MaxPressure));
				}
				DrawKeyValue(Translation.Instance.ErrorMessages, cycleData.ErrorMessages);
			}

			return document;
		}

		protected void DrawSinglePlot()
		{
			// The plot area starts 30 mm inside each side edge and is 100 mm high, beginning at
			// the current top.
			var drawRect = XRect.FromLTRB(XUnit.FromMillimeter(30).Point, top.Point, (page.Width - XUnit.FromMillimeter(30)).Point, (top + XUnit.FromMillimeter(100)).Point);

			var plotModel = new CycleDataPlotModel()
			{
				DefaultFontSize = 13.333333333333334
			};
			// The caller-supplied function configures the model first; then the cycle data is
			// assigned and the plot is rebuilt.
			PlotModelInitFunc(plotModel);
			plotModel.CycleData = cycleData;
			plotModel.UpdatePlotModel();

			// Pixel size at 300 DPI, the size of drawRect. Height 1181 px is about 100 mm. On A4
			// (210 mm) the width is (210 - 60) * 300 / 25.4, about 1772 px.
			var exporter = new PngExporter()
			{
				Height = 1181,
				Width = (int)((page.Width.Millimeter - 60) * (300 / 25.4)), // DPI = 300
				Resolution = 300
			};
			plotModel.Title = null;
			// The plot is exported to a bitmap on the UI thread, and drawing it onto the page
			// happens inside the same callback.
			InvokeOnUIThread(() =>
			{
				using (var xImage = XImage.FromBitmapSource(exporter.ExportToBitmap(plotModel)))
				{
					gfx.DrawImage(xImage, drawRect);
				}
			});

			// Advances top by the plot height so the following rows start below the image.
			top += XUnit.FromMillimeter(100);
		}

		protected void DrawContentBorder()
		{
			var padding = XUnit.FromMillimeter(CONTENT_MARGIN_MM);
			var thickness = XUnit.FromMillimeter(0.5);
			var drawRect = XRect.FromLTRB(padding.Point, top.Point, (page.Width - padding).Point, (page.Height - padding).Point);
			// Shrinks the rectangle by half the pen width on each side so the 0.5 mm stroke lies
			// fully inside the margins.
			drawRect.Inflate(-thickness.Point * 0.5, -thickness.Point * 0.5);
			var pen = new XPen(XColor.FromArgb(255, 72, 72, 72), thickness.Point);
			gfx.DrawRectangle(pen, drawRect);
		}

		protected void DrawSerialNumberAndDate()
		{
			var keyFont = GetFont(DEFAULT_FONT_SIZE, true);
			var posY = top + XUnit.FromMillimeter(8);

			var posSerialNumber = new XPoint(XUnit.FromMillimeter(28).Point, posY.Point);
			gfx.DrawString(Translation.Instance.SerialNumber + ": " + SerialNumber, keyFont, XBrushes.Black, posSerialNumber);

			// The date text starts at the horizontal middle of the page, level with the serial
			// number.
			var posDate = new XPoint(page.Width.Point / 2, posY.Point);
			gfx.DrawString(Translation.Instance.DateTime + ": " + cycleData.Timestamp.ToString(FormatProvider), keyFont, XBrushes.Black, posDate);

			top += XUnit.FromMillimeter(16);
		}

		protected void DrawKeyValue(string key, string value)
		{
			var valueFont = GetFont(DEFAULT_FONT_SIZE, false);
			var spacingX = XUnit.FromMillimeter(28);
			var tableOffsetX = spacingX + XUnit.FromMillimeter(70);
			// Each row is drawn 8 mm below the current top and advances top by 8 mm. Keys start at
			// 28 mm and values at 98 mm (28 + 70).
			var posY = top + XUnit.FromMillimeter(8);

			gfx.DrawString(key + ":", valueFont, XBrushes.Black, spacingX.Point, posY.Point);
			gfx.DrawString(value, valueFont, XBrushes.Black, tableOffsetX.Point, posY.Point);
			top += XUnit.FromMillimeter(8);
		}

		protected void DrawHeadline(string text)
		{
			var font = GetFont(DEFAULT_FONT_SIZE, true);
			var spacingX = XUnit.FromMillimeter(28);
			var posY = top + XUnit.FromMillimeter(8);
			gfx.DrawString(text, font, XBrushes.Black, spacingX.Point, posY.Point);
			top += XUnit.FromMillimeter(8);
		}
	}
}
