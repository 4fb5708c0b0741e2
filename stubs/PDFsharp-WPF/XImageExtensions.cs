// Replacement for XImage.FromBitmapSource of PDFsharp's WPF build (not served here): encodes the
// bitmap as PNG and hands it to the cross-platform PDFsharp's XImage.FromStream.
using System.IO;
using System.Windows.Media.Imaging;

namespace PdfSharp.Drawing
{
    public static class XImageExtensions
    {
        extension(XImage)
        {
            public static XImage FromBitmapSource(BitmapSource bitmapSource)
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                var stream = new MemoryStream();
                encoder.Save(stream);
                stream.Position = 0;
                return XImage.FromStream(stream);
            }
        }
    }
}
