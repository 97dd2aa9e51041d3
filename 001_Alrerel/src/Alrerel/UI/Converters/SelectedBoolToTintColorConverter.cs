/*
 * Returns the PrimaryColor resource for a boxed true and InfoButtonGray for false, null or any
 * other value. Both keys must exist in the application resources.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class SelectedBoolToTintColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Application.Current.Resources["PrimaryColor"] : Application.Current.Resources["InfoButtonGray"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
