/*
 * Shows a report's state from its completion time, using the shared ToLocal rules. A null, default
 * or non-date value reads as in progress. Otherwise it shows the completed text followed by the
 * local "g" date and time.
 */
using System;
using System.Globalization;
using Alrerel.Resources;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class DateTimeToReportStateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var completed = DateTimeToDateAndTimeStringConverter.ToLocal(value);
            return completed == null ? Strings.in_progress : $"{Strings.completed} {completed.Value.ToString("g", culture)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
