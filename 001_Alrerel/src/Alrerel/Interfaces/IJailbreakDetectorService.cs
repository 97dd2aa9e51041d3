/*
 * Reports whether the device is jailbroken.
 */
namespace Alrerel.Interfaces
{
    public interface IJailbreakDetectorService
    {
        bool CheckIsJailBroken();
    }
}
