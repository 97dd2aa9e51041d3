using System;
using System.Globalization;
using System.Collections;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hasValue = value is ICollection collection ? collection.Count > 0 : value != null;
            return "I".Equals(parameter) ? !hasValue : hasValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
