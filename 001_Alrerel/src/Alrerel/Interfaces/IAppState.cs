/*
 * Shares the notification being edited between screens and can reset it.
 */
using System;
using Alrerel.Models;

namespace Alrerel.Interfaces
{
    public interface IAppState
    {
        IObservable<Notification> EditNotification { get; }

        void SetState(Notification notification);

        void Reset();
    }
}
