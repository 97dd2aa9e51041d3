/*
 * Lets a page react when the app returns to the foreground.
 */
namespace Alrerel.Interfaces
{
    public interface IAppResumed
    {
        void OnResumed();
    }
}
