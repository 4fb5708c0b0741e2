/*
 * Typed base for one-way bindings: input that isn't a TSource, including null, yields null instead
 * of calling Convert, and ConvertBack throws unless overridden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DordeRo.Converters;

public abstract class OneWayValueConverter<TSource, TTarget> : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not TSource sourceValue)
        {
            return null;
        }

        return Convert(sourceValue);
    }

    protected abstract TTarget Convert(TSource value);

    public virtual object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
