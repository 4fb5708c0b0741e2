/*
 * Converts bar to psi by multiplying by the factor and back by dividing; for example, 2 bar gives
 * 29.007548 psi.
 */
namespace DordeRo.Converters;

public class BarPsiConverter : TwoWayValueConverter<float, float>
{
    public const float CONVERSION_FACTOR = 14.503774f;

    public static float ConvertBarToPsi(float bar)
    {
        return bar * CONVERSION_FACTOR;
    }

    protected override float Convert(float value)
    {
        return ConvertBarToPsi(value);
    }

    protected override float ConvertBack(float value)
    {
        return value / CONVERSION_FACTOR;
    }
}
