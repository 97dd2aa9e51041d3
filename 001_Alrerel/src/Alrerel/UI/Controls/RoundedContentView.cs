/*
 * A ContentView that carries a corner radius, a border colour and a border width as bindable
 * properties, defaulting to 0, transparent and 0. It draws none of them itself; the values are for
 * the RoundedContentViewRenderer registered for it on Android.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class RoundedContentView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(RoundedContentView), 0d);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RoundedContentView), Color.Transparent);
        /// <summary>
        /// BorderWidth is an int, unlike CornerRadius, so a value bound to it must be a whole
        /// number.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(RoundedContentView), 0);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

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
    }
}
