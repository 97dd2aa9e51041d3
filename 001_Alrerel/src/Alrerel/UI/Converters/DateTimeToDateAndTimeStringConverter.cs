/*
 * Formats a date value as a local short date and time using the "g" pattern in the binding's
 * culture. Anything ToLocal rejects becomes an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class DateTimeToDateAndTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ToLocal(value)?.ToString("g", culture) ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A DateTimeOffset becomes local time, and a UTC DateTime is converted. Local and
        /// Unspecified DateTimes pass through unchanged. A default DateTime and any non-date value
        /// give null, which callers read as no date.
        /// </summary>
        internal static DateTime? ToLocal(object value)
        {
            if (value is DateTimeOffset offset)
                return offset.LocalDateTime;
            if (value is DateTime date && date != default)
                return date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
            return null;
        }
    }
}
