/*
 * Lets an object release its resources on request.
 */
namespace Alrerel.Interfaces
{
    public interface IDestructible
    {
        void Destroy();
    }
}
