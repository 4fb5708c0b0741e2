/*
 * True collapses the element and false shows it, the reverse of the usual mapping.
 */
using System.Windows;

namespace DordeRo.Converters;

public class InverseBoolVisibilityConverter : OneWayValueConverter<bool, Visibility>
{
    protected override Visibility Convert(bool value)
    {
        return value ? Visibility.Collapsed : Visibility.Visible;
    }
}
