/*
 * Chooses an image file for a choice option type. Callbridge, Followup and RecipientNotAvailable
 * each have their own icon, and every other input gets the info outline image.
 */
using System;
using System.Globalization;
using Alrerel.Models;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class ResponseTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The nullable-enum cast gives null for anything that is not a boxed
            // NotificationGraphNodeChoiceOptionType, so null, wrong types and unlisted options all
            // fall through to the default icon.
            switch (value as NotificationGraphNodeChoiceOptionType?)
            {
                case NotificationGraphNodeChoiceOptionType.Callbridge:
                    return ImageSource.FromFile("ic_phonecall_white");
                case NotificationGraphNodeChoiceOptionType.Followup:
                    return ImageSource.FromFile("ic_more_horiz");
                case NotificationGraphNodeChoiceOptionType.RecipientNotAvailable:
                    return ImageSource.FromFile("ic_cancel");
                default:
                    return ImageSource.FromFile("ic_info_outline_white");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
