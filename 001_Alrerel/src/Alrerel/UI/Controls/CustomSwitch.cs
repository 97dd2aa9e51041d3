/*
 * A Switch subclass with no members, so it behaves like the base Switch.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomSwitch : Switch
    {
    }
}
