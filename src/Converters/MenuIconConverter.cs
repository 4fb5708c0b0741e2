/*
 * Builds an Image element from an asset name. The −6 right margin pulls it toward adjacent
 * content, and high-quality scaling smooths resizing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DordeRo.Converters;

public class MenuIconConverter : OneWayValueConverter<string, System.Windows.Controls.Image>
{
    protected override Image Convert(string value)
    {
        Image image = new()
        {
            Source = AssetConverter.GetBitmapFromAssetName(value),
            Margin = new Thickness(0, 0, -6, 0)
        };

        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        
        return image;
    }
}
