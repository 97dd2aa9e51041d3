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
            // "I": the value is a list of items, shown while it holds any (the lookout's photos).
            return "I".Equals(parameter) && value is ICollection collection ? collection.Count > 0 : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
