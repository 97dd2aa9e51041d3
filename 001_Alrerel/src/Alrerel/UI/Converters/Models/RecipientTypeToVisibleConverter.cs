/*
 * Returns true only for the User and GroupNormal recipient types. Other types, null and values
 * that are not RecipientType all return false.
 */
using System;
using System.Globalization;
using Alrerel.Models;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class RecipientTypeToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The info button: an individual's details or a group's members.
            return value is RecipientType type && (type == RecipientType.User || type == RecipientType.GroupNormal);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
