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
                ? ResourceLookup.Get("AlrerelRedColor", Color.Red)
                : ResourceLookup.Get("ListSeperatorGrey", Color.LightGray);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
