/*
 * Android renderer for the shared CustomPicker. Each time the element changes, it makes the native
 * control's background transparent when HasBottomBorder is false, and it applies the picker's
 * FontSize as the text size unless that is zero. Both helpers return early while the native
 * control or the element is missing, and both cast the element to CustomPicker.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Alrerel.UI.Controls;
using Xamarin.Forms.Platform.Android;

namespace Alrerel.Droid.Renderers
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);
            HideBottomUnderline();
            FontSize();
        }

        private void FontSize()
        {
            if (Control == null || Element == null)
                return;

            CustomPicker FormsPicker = (CustomPicker)Element;
            int _FontSize = FormsPicker.FontSize;
            // Zero leaves the control's default text size; a FontSize of 18 sets TextSize to 18.
            if (_FontSize != 0)
                Control.TextSize = _FontSize;
        }

        private void HideBottomUnderline()
        {
            if (Control == null || Element == null)
                return;

            CustomPicker FormsPicker = (CustomPicker)Element;
            if (!FormsPicker.HasBottomBorder)
            {
                // Swapping the native background for a transparent colour is what removes the
                // underline.
                Control.Background = new ColorDrawable(Color.Transparent);
            }
        }
    }
}
