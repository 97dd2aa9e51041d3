/*
 * Adapts an Android EditText to the CustomEntry control, drawing either a stroked border or a
 * tinted bottom-line background, with a max-length filter and optional padding. A clear-text icon
 * sits in the right compound-drawable slot. It shows only while the field has focus and text, and
 * tapping it empties the field. OnElementChanged sets everything up and subscribes the touch,
 * focus and text handlers. OnElementPropertyChanged reapplies background, gravity and length
 * filter on every property change, then refreshes padding, transparency or icon tint for the
 * matching property. Dispose unsubscribes the handlers.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Alrerel.Droid.Extensions;
using Alrerel.UI.Controls;
using System.ComponentModel;
using Xamarin.Forms.Platform.Android;
using ContextCompat = AndroidX.Core.Content.ContextCompat;

namespace Alrerel.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Clear-text icon loaded once per element change. Its visibility flag is what TouchHandler
        /// checks to decide whether a tap may clear the text.
        /// </summary>
        Drawable _ClearTextIcon;

        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // Without a native control or a new element there is nothing to configure, and the
            // handlers are not attached.
            if (Control == null || e.NewElement == null)
                return;
            CustomEntry _formsEntry = (CustomEntry)e.NewElement;
            // UpdateBorder only changes the stroke when the current background is a
            // GradientDrawable; otherwise it does nothing.
            if (_formsEntry.HasBottomBorder)
                Control.UpdateBorder(_formsEntry.BorderColor, _formsEntry.BorderWidth);
            else
            {
                Control.SetBackgroundResource(Resource.Drawable.effect_entry_bottom_line);
                // When HasBottomBorder is false, HideBottomUnderline below then replaces this
                // tinted background with a transparent one.
                Control.Background.SetColorFilter(_formsEntry.BorderColor);
            }

            // The icon must exist before SetRigthButtonColor and SetClearIconVisible run, because
            // both use it directly.
            _ClearTextIcon = ContextCompat.GetDrawable(Context, Resource.Drawable.delete2);
            SetRigthButtonColor();
            SetClearIconVisible(false);
            SetupEventHandler();
            Control.Gravity = GravityFlags.CenterVertical;
            // SetFilters replaces any existing input filters, so the length filter is the only one
            // left on the control.
            Control.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(_formsEntry.MaxLength) });
            HideBottomUnderline();
            LeftIndentText();
        }

        private void SetupEventHandler()
        {
            Control.Touch += TouchHandler;
            Control.FocusChange += FocusChangedHandler;
            Control.TextChanged += TextChangedHandler;
        }

        private void TextChangedHandler(object sender, TextChangedEventArgs e)
        {
            // Only a focused field shows the icon, and only while it has text. Unfocused changes,
            // such as a value set from code, leave it hidden.
            if (Control.IsFocused)
                SetClearIconVisible(!string.IsNullOrEmpty(Control.Text));
        }

        private void FocusChangedHandler(object sender, FocusChangeEventArgs e)
        {
            if (Control.IsFocused)
                SetClearIconVisible(!string.IsNullOrEmpty(Control.Text));
            else
                SetClearIconVisible(false);
        }

        private void TouchHandler(object sender, View.TouchEventArgs motionEvent)
        {
            int touchX = (int)motionEvent.Event.GetX();
            // A tap counts as a hit when it lands right of the icon's left edge. For example,
            // width 400, right padding 16 and icon width 48 give any x above 336.
            if (_ClearTextIcon.IsVisible && (touchX > (Control.Width - Control.PaddingRight - _ClearTextIcon.IntrinsicWidth)))
            {
                if (motionEvent.Event.Action == MotionEventActions.Up)
                {
                    // The text is cleared only on finger-up, so a press that ends elsewhere clears
                    // nothing.
                    Control.SetText("", TextView.BufferType.Normal);
                }
            }
            // Forwarding every event keeps normal EditText behaviour such as focus and cursor
            // placement, because subscribing to Touch takes over the control's touch handling.
            Control.OnTouchEvent(motionEvent.Event);
        }

        private void SetRigthButtonColor()
        {
            // Both branches colour the icon with the entry's placeholder colour. Older API levels
            // use a SrcIn colour filter instead of a tint.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                _ClearTextIcon.SetTint(Element.PlaceholderColor.ToAndroid());
            else
            {
                PorterDuffColorFilter porterDuffColorFilter = new PorterDuffColorFilter(Element.PlaceholderColor.ToAndroid(), PorterDuff.Mode.SrcIn);
                _ClearTextIcon.SetColorFilter(porterDuffColorFilter);
            }
        }

        void SetClearIconVisible(bool visible)
        {
            {
                _ClearTextIcon.SetVisible(visible, false);
                // Compound drawables come in left, top, right, bottom order, so only the right
                // slot (index 2) changes and the other three are kept.
                var compoundDrawables = Control.GetCompoundDrawables();
                Control.SetCompoundDrawablesWithIntrinsicBounds(
                    compoundDrawables[0],
                    compoundDrawables[1],
                    visible ? _ClearTextIcon : null,
                    compoundDrawables[3]);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            CustomEntry _formsEntry = (CustomEntry)Element;
            if (_formsEntry.HasBottomBorder)
                Control.UpdateBorder(_formsEntry.BorderColor, _formsEntry.BorderWidth);
            else
            {
                Control.SetBackgroundResource(Resource.Drawable.effect_entry_bottom_line);
                Control.Background.SetColorFilter(_formsEntry.BorderColor);
            }
            Control.Gravity = GravityFlags.CenterVertical;
            Control.SetFilters(new Android.Text.IInputFilter[] { new Android.Text.InputFilterLengthFilter(_formsEntry.MaxLength) });

            // HideBottomUnderline runs again here so that turning HasBottomBorder off also makes
            // the background transparent.
            if (e.PropertyName == CustomEntry.HasBottomBorderProperty.PropertyName)
                HideBottomUnderline();
            else if (e.PropertyName == CustomEntry.LeftIndexTextProperty.PropertyName)
                LeftIndentText();
            else if (string.Equals(e.PropertyName, Xamarin.Forms.Entry.PlaceholderColorProperty.PropertyName))
            {
                SetRigthButtonColor();
            }
        }

        private void HideBottomUnderline()
        {
            if (Control == null || Element == null)
                return;

            CustomEntry FormsEntry = (CustomEntry)Element;
            if (!FormsEntry.HasBottomBorder)
            {
                Control.Background = new ColorDrawable(Android.Graphics.Color.Transparent);
            }
        }

        private void LeftIndentText()
        {
            if (Control == null || Element == null)
                return;

            CustomEntry FormsEntry = (CustomEntry)Element;
            // The same value is used for all four paddings. Zero skips the call and leaves the
            // control's existing padding.
            int _ExtraPixel = FormsEntry.LeftIndexText;
            if (_ExtraPixel != 0)
            {
                int Paddings = MultiplyPixelsByDp(_ExtraPixel);
                Control.SetPadding(Paddings, Paddings, Paddings, Paddings);
            }
        }

        private int MultiplyPixelsByDp(float px)
        {
            // Converts dp to pixels with the screen density and truncates. For example, 10 at
            // density 2.75 gives 27.
            return (int)(px * Resources.DisplayMetrics.Density);
        }

        protected override void Dispose(bool disposing)
        {
            Control.Touch -= TouchHandler;
            Control.FocusChange -= FocusChangedHandler;
            Control.TextChanged -= TextChangedHandler;
            base.Dispose(disposing);
        }
    }
}
