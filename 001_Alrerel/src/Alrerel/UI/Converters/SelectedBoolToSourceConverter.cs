/*
 * Returns a radio-button image: the checked icon for a boxed true and the unchecked icon for
 * everything else, so null reads as unselected.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class SelectedBoolToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is true ? "ic_radio_button_checked" : "ic_radio_button_unchecked");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
