/*
 * Holds the state of the current outgoing phone call.
 */
namespace Alrerel.Interfaces
{
    public interface IPhoneCallStatus
    {
        PhoneCallStatus PhoneOutgoingCallStatus { get; set; }
    }
}
