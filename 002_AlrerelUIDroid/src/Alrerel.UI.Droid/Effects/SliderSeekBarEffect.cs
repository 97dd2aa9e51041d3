using Alrerel.Droid.Effects;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Effects")]
[assembly: ExportEffect(typeof(SliderSeekBarEffect), "SliderSeekBarEffect")]

namespace Alrerel.Droid.Effects
{
    // The seek bar's track runs the full width of its slider, in line with the labels beside it.
    public class SliderSeekBarEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (Control is SeekBar seekBar)
            {
                seekBar.SetPadding(0, seekBar.PaddingTop, 0, seekBar.PaddingBottom);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
