/*
 * Adds a bindable TintColor to Image. It defaults to Color.Default, and this file does not apply
 * it to the image.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomImage : Image
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(CustomImage), Color.Default);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
