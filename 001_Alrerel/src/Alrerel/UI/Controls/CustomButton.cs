/*
 * Declares a Button subclass that adds no members of its own.
 */
using Xamarin.Forms;

namespace Alrerel.UI.Controls
{
    public class CustomButton : Button
    {
    }
}
