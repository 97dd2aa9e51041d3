/*
 * Declares an Entry subclass that adds three bindable properties, with defaults: no bottom border,
 * gray border colour and a left index of 0. It also adds three plain properties for border width,
 * border radius and capitalization. Nothing in this file reads or draws these values.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty HasBottomBorderProperty = BindableProperty.Create(nameof(HasBottomBorder), typeof(bool), typeof(CustomEntry), false);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntry), Color.Gray);
        public static readonly BindableProperty LeftIndexTextProperty = BindableProperty.Create(nameof(LeftIndexText), typeof(int), typeof(CustomEntry), 0);

        public bool HasBottomBorder
        {
            get => (bool)GetValue(HasBottomBorderProperty);
            set => SetValue(HasBottomBorderProperty, value);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public int LeftIndexText
        {
            get => (int)GetValue(LeftIndexTextProperty);
            set => SetValue(LeftIndexTextProperty, value);
        }

        /// <summary>
        /// BorderWidth, BorderRadius and AutoCapitalize are plain CLR properties, not bindable
        /// ones. XAML can set them, but data bindings cannot target them, and changing them raises
        /// no property-changed notification.
        /// </summary>
        public int BorderWidth { get; set; } = 1;

        public int BorderRadius { get; set; }

        public bool AutoCapitalize { get; set; }
    }
}
