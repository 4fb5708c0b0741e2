/*
 * Shows a number one higher than stored: 0 displays as 1, and an entered 1 stores 0.
 */
using System;

namespace DordeRo.Converters;

public class IntPlusOneConverter : TwoWayValueConverter<int, int>
{
    protected override int Convert(int value)
    {
        return value + 1;
    }

    protected override int ConvertBack(int value)
    {
        return value - 1;
    }
}
