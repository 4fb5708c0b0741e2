/*
 * Turns an asset name into a PNG image from an "assets" folder. GetAssetPath builds an absolute
 * file path beside the assembly, while GetBitmapFromAssetName loads through a relative URI; for
 * example, "x" gives assets/x.png.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace DordeRo.Converters;

public class AssetConverter : OneWayValueConverter<string, BitmapImage>
{
    protected override BitmapImage Convert(string value)
    {
        return GetBitmapFromAssetName(value);
    }

    public static string GetAssetPath(string assetName)
    {
        return Path.Combine(
            Path.GetDirectoryName(typeof(AssetConverter).Assembly.Location)!,
            "assets",
            assetName + ".png"
        );
    }
    
    public static BitmapImage GetBitmapFromAssetName(string assetName)
    {
        return new BitmapImage(new Uri("./assets/" + assetName + ".png", UriKind.Relative));
    }
}
