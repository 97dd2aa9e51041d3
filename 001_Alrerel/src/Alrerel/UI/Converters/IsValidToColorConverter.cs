/*
 * Picks a colour from a validity flag. Only a boxed false yields the AlrerelRedColor resource;
 * true, null and any other value yield ListSeperatorGrey. Both keys must exist in the application
 * resources, or the lookup throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class IsValidToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is false
                ? Application.Current.Resources["AlrerelRedColor"]
                : Application.Current.Resources["ListSeperatorGrey"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
