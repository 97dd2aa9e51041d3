/*
 * Holds the notification being edited in a BehaviorSubject, so a new subscriber immediately gets
 * the latest value. SetState publishes a notification, and Reset publishes null, which is also the
 * starting value.
 */
using System;
using System.Reactive.Subjects;
using Alrerel.Interfaces;
using Alrerel.Models;

namespace Alrerel.Services
{
    public class AppState : IAppState
    {
        private readonly BehaviorSubject<Notification> _editNotification = new BehaviorSubject<Notification>(null);

        public IObservable<Notification> EditNotification => _editNotification;

        public void SetState(Notification notification)
        {
            _editNotification.OnNext(notification);
        }

        public void Reset()
        {
            _editNotification.OnNext(null);
        }
    }
}
