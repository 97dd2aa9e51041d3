/*
 * Returns the device's country code.
 */
namespace Alrerel.Interfaces
{
    public interface ILocalize
    {
        string GetCountryCode();
    }
}
