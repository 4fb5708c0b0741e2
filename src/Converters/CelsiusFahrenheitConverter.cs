/*
 * Celsius to Fahrenheit in float arithmetic: 100 gives 100 × 9 / 5 + 32 = 212, and ConvertBack
 * gives (212 − 32) × 5 / 9 = 100.
 */
namespace DordeRo.Converters;

public class CelsiusFahrenheitConverter : TwoWayValueConverter<float, float>
{
    public static float ConvertCelsiusToFahrenheit(float celsius)
    {
        return celsius * 9 / 5 + 32;
    }

    protected override float Convert(float value)
    {
        return ConvertCelsiusToFahrenheit(value);
    }

    protected override float ConvertBack(float value)
    {
        return (value - 32) * 5 / 9;
    }
}
