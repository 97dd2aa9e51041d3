/*
 * Applies the shared text length limit to Editor controls.
 */
using Xamarin.Forms;

namespace Alrerel.Core.Behaviors
{
    public class EditorLengthValidatorBehavior : LengthValidatorBehavior<Editor>
    {
    }
}
