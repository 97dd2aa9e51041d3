/*
 * Returns true when the value's text is exactly "Default", matched case-sensitively, or equals the
 * localized _default string ignoring case. A null value returns false.
 */
using System;
using System.Globalization;
using Alrerel.Resources;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class TargetToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var target = value?.ToString();
            return target == "Default" || string.Equals(target, Strings._default, StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
