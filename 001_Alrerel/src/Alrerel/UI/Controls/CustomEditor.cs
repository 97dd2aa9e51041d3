/*
 * Multi-line editor with bindable border colour, width and radius, a bottom-border switch and an
 * integer LeftIndexText. The defaults are gray, 1, 0, false and 0. PlaceHolderColor forwards to
 * the built-in PlaceholderColor, so both names read and write one value.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Each property is registered once, statically, under its CLR property's name. Each
        /// getter's cast must match the registered type, for example int for width, or the unboxing
        /// throws.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEditor), Color.Gray);
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(CustomEditor), 1);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(nameof(BorderRadius), typeof(int), typeof(CustomEditor), 0);
        public static readonly BindableProperty HasBottomBorderProperty = BindableProperty.Create(nameof(HasBottomBorder), typeof(bool), typeof(CustomEditor), false);
        public static readonly BindableProperty LeftIndexTextProperty = BindableProperty.Create(nameof(LeftIndexText), typeof(int), typeof(CustomEditor), 0);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public int BorderRadius
        {
            get => (int)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public bool HasBottomBorder
        {
            get => (bool)GetValue(HasBottomBorderProperty);
            set => SetValue(HasBottomBorderProperty, value);
        }

        public int LeftIndexText
        {
            get => (int)GetValue(LeftIndexTextProperty);
            set => SetValue(LeftIndexTextProperty, value);
        }

        public Color PlaceHolderColor
        {
            get => PlaceholderColor;
            set => PlaceholderColor = value;
        }
    }
}
