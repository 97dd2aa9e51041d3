/*
 * Looks up MediumPrimary for a boxed true and MediumText for anything else. The chosen key must be
 * in Application.Current.Resources, or the lookup throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class RecordAudioSubtitleStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Application.Current.Resources[value is true ? "MediumPrimary" : "MediumText"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
