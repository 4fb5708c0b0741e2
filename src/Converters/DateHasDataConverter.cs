using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace DordeRo.Converters;

/// <summary>
/// Takes a calendar day and the dates-with-data map, and says whether that day has cycles.
/// </summary>
public class DateHasDataConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values[0] is not DateTime date || values[1] is not IReadOnlyDictionary<DateTime, bool> datesWithData)
        {
            return false;
        }

        // The view model writes the map under a lock on itself from other threads.
        lock (datesWithData)
        {
            return datesWithData.TryGetValue(date.Date, out bool hasData) && hasData;
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
