/*
 * Applies the shared text length limit to Entry controls.
 */
using Xamarin.Forms;

namespace Alrerel.Core.Behaviors
{
    public class EntryLengthValidatorBehavior : LengthValidatorBehavior<Entry>
    {
    }
}
