/*
 * A Label whose rounded background colour is bindable. Its border colour, border width and corner
 * radius are plain properties that can be set but not bound.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class RoundedLabel : Label
    {
        public static readonly BindableProperty RoundedBackgroundColorProperty = BindableProperty.Create(nameof(RoundedBackgroundColor), typeof(Color), typeof(RoundedLabel), Color.Transparent);

        public Color RoundedBackgroundColor
        {
            get => (Color)GetValue(RoundedBackgroundColorProperty);
            set => SetValue(RoundedBackgroundColorProperty, value);
        }

        public Color RoundedBorderColor { get; set; } = Color.Transparent;

        public double RoundedBorderWidth { get; set; }

        public double RoundedCornerRadius { get; set; }
    }
}
