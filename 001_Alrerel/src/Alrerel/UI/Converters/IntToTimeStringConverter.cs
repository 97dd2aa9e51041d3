/*
 * Formats a number of seconds as minutes:seconds, for example 125 → "2:05". Null becomes 0, and
 * negative values clamp to 0, giving "0:00". Minutes are not capped, so 3600 → "60:00".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class IntToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var seconds = Math.Max(0, System.Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture));
            return $"{seconds / 60}:{seconds % 60:00}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
