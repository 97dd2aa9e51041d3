/*
 * The new int FontSize hides Picker's own FontSize with a plain property. A plain bottom-border
 * flag is also added.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomPicker : Picker
    {
        public new int FontSize { get; set; }

        public bool HasBottomBorder { get; set; }
    }
}
