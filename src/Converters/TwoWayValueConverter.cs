/*
 * Adds typed ConvertBack: a target value that isn't a TTarget, including null, returns null;
 * otherwise the subclass converts it back.
 */
using System;
using System.Globalization;

namespace DordeRo.Converters;

public abstract class TwoWayValueConverter<TSource, TTarget> : OneWayValueConverter<TSource, TTarget>
{
    public override object? ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        if (value is not TTarget targetValue)
        {
            return null;
        }

        return ConvertBack(targetValue);
    }

    protected abstract TSource ConvertBack(TTarget value);
}
