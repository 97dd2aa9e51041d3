/*
 * Activity indicator with a bindable IsLarge flag that defaults to false; this class only stores
 * the value and doesn't read it.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomActivityIndicator : ActivityIndicator
    {
        public static readonly BindableProperty IsLargeProperty = BindableProperty.Create(nameof(IsLarge), typeof(bool), typeof(CustomActivityIndicator), false);

        public bool IsLarge
        {
            get => (bool)GetValue(IsLargeProperty);
            set => SetValue(IsLargeProperty, value);
        }
    }
}
