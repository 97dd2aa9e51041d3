/*
 * Android switch renderer that tints the thumb with the app resource PrimaryColor when checked and
 * InfoButtonGray when unchecked. It does this once when the element changes and again on each
 * CheckedChange of the native control. The change handler also writes the native checked state
 * back into the Forms Switch's IsToggled value through SetValueFromRenderer.
 */
using Android.Content;
using Android.Widget;
using Alrerel.Droid.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Alrerel.Droid.Renderers
{
    //Make the checkbox of the switch linear to our app theme
    //https://stackoverflow.com/questions/38714412/how-to-change-the-switch-thumb-color-in-xamarin-android-with-forms-app
    public class CustomSwitchRenderer : SwitchRenderer
    {
        public CustomSwitchRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Switch> e)
        {
            base.OnElementChanged(e);

            // Sets the first tint from the current state before any toggle happens.
            if (Control.Checked)
            {
                Control.ThumbDrawable.SetColorFilter((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]);
            }
            else
            {
                Control.ThumbDrawable.SetColorFilter((Xamarin.Forms.Color)Application.Current.Resources["InfoButtonGray"]);
            }

            // On each native toggle, pushes the state into the Forms element first, then re-tints
            // the thumb to match.
            Control.CheckedChange += (sender, e2) =>
            {
                ((IElementController)Element).SetValueFromRenderer(Xamarin.Forms.Switch.IsToggledProperty, Control.Checked);

                if (Control.Checked)
                {
                    Control.ThumbDrawable.SetColorFilter((Color)Application.Current.Resources["PrimaryColor"]);
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter((Color)Application.Current.Resources["InfoButtonGray"]);
                }
            };
        }
    }
}
