/*
 * Formats a date as the local short date, "d", in the binding culture. Null, default DateTime and
 * non-date values give an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTimeToDateAndTimeStringConverter.ToLocal(value)?.ToString("d", culture) ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
