/*
 * Gives the label text for a voice file. It is empty when there is no VoiceFileModel or the file
 * has no VoiceFileId. Otherwise it is the file's Title, or the voice_recording text when the title
 * is null or empty.
 */
using System;
using System.Globalization;
using Alrerel.Models;
using Alrerel.Resources;
using Xamarin.Forms;

namespace Alrerel.UI.Converters
{
    public class VoiceFileToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is VoiceFileModel file) || file.VoiceFileId == null)
                return string.Empty;
            return string.IsNullOrEmpty(file.Title) ? Strings.voice_recording : file.Title;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
