/*
 * Resolves a XAML-supplied resource key to a localized string from the Strings resources under
 * Strings.Culture, returning an empty string for no key.
 */
using Alrerel.Resources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alrerel.UI
{
    /// <summary>
    /// Lets the key be written positionally, as in {Translate SomeKey}.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "Alrerel.Resources.Strings";

        public TranslateExtension()
        {
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            var translation = Strings.ResourceManager.GetString(Text, Strings.Culture);

            if (translation == null)
            {
                // A missing key shows as "!!" plus the key, for example "!!Title".
                translation = "!!" + Text;
            }

            return translation;
        }
    }
}
