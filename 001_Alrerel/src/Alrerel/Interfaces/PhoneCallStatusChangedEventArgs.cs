/*
 * Event data telling whether a phone call has connected or ended.
 */
using System;

namespace Alrerel.Interfaces
{
    public class PhoneCallStatusChangedEventArgs : EventArgs
    {
        public bool HasConnected { get; set; }
        public bool HasEnded { get; set; }
    }
}
