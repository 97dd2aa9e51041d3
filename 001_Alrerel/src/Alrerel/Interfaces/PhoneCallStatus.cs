/*
 * Plain mutable record of whether a call has connected and ended.
 */
using ReactiveUI;

namespace Alrerel.Interfaces
{
    public class PhoneCallStatus
    {
        public bool HasConnected { get; set; }
        public bool HasEnded { get; set; }
    }
}
