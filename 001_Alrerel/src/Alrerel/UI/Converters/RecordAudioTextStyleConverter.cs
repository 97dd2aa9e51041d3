/*
 * Returns the PrimaryColor resource for a boxed true and LightGrey for false, null or any other
 * value. Both keys must exist in the application resources.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class RecordAudioTextStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Application.Current.Resources["PrimaryColor"] : Application.Current.Resources["LightGrey"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
