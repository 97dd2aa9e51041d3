/*
 * A Slider raising TouchDown and TouchUp. TouchDownEvent and TouchUpEvent hand out handlers that
 * re-raise these events with the seek bar as sender.
 */
using System;
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class Seekbar : Slider
    {
        public event EventHandler TouchDown;

        public event EventHandler TouchUp;

        public EventHandler TouchDownEvent => (sender, e) => TouchDown?.Invoke(this, e);

        public EventHandler TouchUpEvent => (sender, e) => TouchUp?.Invoke(this, e);
    }
}
