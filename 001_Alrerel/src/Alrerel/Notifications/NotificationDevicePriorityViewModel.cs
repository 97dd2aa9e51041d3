/*
 * Exposes a DevicePriority option and a Save command for a view to bind to; the command is created
 * once in the constructor.
 */
using Alrerel.Models;
using ReactiveUI;
using System.IO;
using System.Reactive;

namespace Alrerel.Notifications
{
    public class NotificationDevicePriorityViewModel : ReactiveObject
    {
        ReactiveCommand<Unit, Unit> _save;

        /// <summary>
        /// Plain auto-property with no change notification, so bound views are not told when Option
        /// is reassigned.
        /// </summary>
        public DevicePriority Option { get; set; }

        public NotificationDevicePriorityViewModel()
        {
            Save = ReactiveCommand.Create(() =>
            {
            });
        }

        public ReactiveCommand<Unit, Unit> Save
        {
            get { return _save; }
            // RaiseAndSetIfChanged notifies bindings only when the command reference actually
            // changes.
            private set { this.RaiseAndSetIfChanged(ref _save, value); }
        }
    }
}
