/*
 * Returns white for a boxed true and the VeryLightGrey application resource otherwise. Null and
 * non-bool values count as not true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class RecordAudioBackgroundStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Color.White : Application.Current.Resources["VeryLightGrey"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
