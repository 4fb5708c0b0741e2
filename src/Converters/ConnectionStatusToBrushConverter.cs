/*
 * Maps connection states to brushes: light gray when disconnected, dark green when connected, and
 * dark red on error. Any other value, such as a cast integer, throws.
 */
using System;
using System.Windows.Media;
using DordeRo.ToolInterface;

namespace DordeRo.Converters;

public class ConnectionStatusToBrushConverter : OneWayValueConverter<ConnectionStatus, Brush>
{
    protected override Brush Convert(ConnectionStatus value)
    {
        return value switch
        {
            ConnectionStatus.Disconnected => Brushes.LightGray,
            ConnectionStatus.Connected => Brushes.DarkGreen,
            ConnectionStatus.ConnectedError => Brushes.DarkRed,
            _ => throw new InvalidOperationException()
        };
    }
}
