/*
 * Turns a DevicePriority into display text. Anything that is not a DevicePriority, and the Default
 * mode, both show the user's current setting. Off shows the off text, and every other mode shows
 * one of five priority labels.
 */
using System;
using System.Globalization;
using Alrerel.Models;
using Alrerel.Resources;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class PriorityToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DevicePriority priority) || priority.Mode == DevicePriorityMode.Default)
                return Strings.default_user_current_setting;
            if (priority.Mode == DevicePriorityMode.Off)
                return Strings.off;
            var texts = new[] { Strings.priority_1, Strings.priority_2, Strings.priority_3, Strings.priority_4, Strings.priority_5 };
            // Priority is clamped to 1..5 and then made zero-based. For example, 0 → priority_1, 3
            // → priority_3 and 9 → priority_5.
            return texts[Math.Min(Math.Max(priority.Priority, 1), texts.Length) - 1];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
