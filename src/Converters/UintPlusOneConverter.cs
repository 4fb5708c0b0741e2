/*
 * Adds one for display and subtracts one back; ConvertBack of 0 wraps to uint.MaxValue unless
 * arithmetic is checked.
 */
namespace DordeRo.Converters;

public class UintPlusOneConverter : TwoWayValueConverter<uint, uint>
{
    protected override uint Convert(uint value)
    {
        return value + 1;
    }

    protected override uint ConvertBack(uint value)
    {
        return value - 1;
    }
}
