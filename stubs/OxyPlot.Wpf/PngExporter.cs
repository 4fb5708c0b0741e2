// Replacement for OxyPlot.Wpf's PngExporter (OxyPlot.Wpf is not served here): renders through
// OxyPlot.SkiaSharp and decodes the PNG into a WPF bitmap.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter
    {
        /// <summary>Width of the bitmap in pixels.</summary>
        public int Width { get; set; }

        /// <summary>Height of the bitmap in pixels.</summary>
        public int Height { get; set; }

        public double Resolution { get; set; } = 96;

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            var exporter = new SkiaSharp.PngExporter { Width = Width, Height = Height, Dpi = (float)Resolution };
            using var stream = new MemoryStream();
            exporter.Export(model, stream);
            stream.Position = 0;
            BitmapFrame bitmap = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
