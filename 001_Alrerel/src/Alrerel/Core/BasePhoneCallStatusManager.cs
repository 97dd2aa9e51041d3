/*
 * Holds the current outgoing call status as a reactive property, which raises change notifications
 * only when a different object is assigned; Dispose does nothing here but subclasses can override
 * it.
 */
using System;
using Alrerel.Interfaces;
using ReactiveUI;

namespace Alrerel.Core
{
    public class BasePhoneCallStatusManager : ReactiveObject, IPhoneCallStatus, IDisposable
    {
        private PhoneCallStatus _phoneCallStatus;

        public PhoneCallStatus PhoneOutgoingCallStatus
        {
            get => _phoneCallStatus;
            set => this.RaiseAndSetIfChanged(ref _phoneCallStatus, value);
        }

        public BasePhoneCallStatusManager()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
