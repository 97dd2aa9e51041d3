/*
 * Hides the on-screen keyboard.
 */
namespace Alrerel.Interfaces
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
