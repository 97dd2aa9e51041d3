/*
 * Shows a RecipientType as text through RecipientHelper.HumanizeRecipientType. Null and any other
 * value give an empty string. One helper instance is created per converter and reused for every
 * conversion.
 */
using System;
using System.Globalization;
using Alrerel.Models;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class RecipientTypeToTextConverter : IValueConverter
    {
        private readonly RecipientHelper _helper = new RecipientHelper();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is RecipientType type ? _helper.HumanizeRecipientType(type) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
