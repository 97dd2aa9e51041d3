/*
 * Bridges an Android SeekBar to the Seekbar control. It forwards the start and end of a drag as
 * touch-down and touch-up events, and converts user-made progress changes into the control's
 * Value. The handlers are attached once, on the first layout that has a native control.
 */
using Android.Content;
using Android.Media;
using Android.Widget;
using Alrerel.UI.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Alrerel.Droid.Renderers
{
    public class SeekbarRenderer : SliderRenderer
    {
        /// <summary>
        /// Set once the handlers are attached, so later layouts don't subscribe them again.
        /// </summary>
        bool _handlersAdded;

        public SeekbarRenderer(Context context) : base(context) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var seekbar = (Seekbar)Element;

            if (Control != null && !_handlersAdded)
            {
                _handlersAdded = true;
                Control.StartTrackingTouch += (sender, args) =>
                {
                    // Invokes the control's event directly, so it needs at least one subscriber.
                    seekbar.TouchDownEvent.Invoke(this, System.EventArgs.Empty);
                };
                Control.StopTrackingTouch += (sender, args) =>
                {
                    seekbar.TouchUpEvent.Invoke(this, System.EventArgs.Empty);
                };

                Control.ProgressChanged += (sender, args) =>
                {
                    // Only changes made by the user write back to Value, so progress changes that
                    // come from setting Value in code do not loop back.
                    if (args.FromUser)
                    {
                        // Progress is read on a 0–1000 scale. For example, Minimum 0, Maximum 50
                        // and Progress 500 give 0 + 50 × 500 / 1000 = 25.
                        seekbar.Value = seekbar.Minimum + (seekbar.Maximum - seekbar.Minimum) * args.Progress / 1000.0;
                    }
                };
            }
        }
    }
}
