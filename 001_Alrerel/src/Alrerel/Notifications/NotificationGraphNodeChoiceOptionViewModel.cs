/*
 * Holds one choice option of a notification graph node for editing. The caller sets the option and
 * its context, such as strategy, locale, and whether recording or follow-ups are allowed.
 */
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.Models;
using Alrerel.Interfaces;
using ReactiveUI;
using Alrerel.Controls;
using System.Reactive;


namespace Alrerel.Notifications
{
    public class NotificationGraphNodeChoiceOptionViewModel : ReactiveObject
    {
        public NotificationGraphNodeChoiceOptionViewModel()
        {
            // Save does no work itself, so subscribers to its results react when it runs.
            Save = ReactiveCommand.Create(() => { });
        }

        private ReactiveCommand<Unit, Unit> _save;
        public ReactiveCommand<Unit, Unit> Save
        {
            get { return _save; }
            private set { this.RaiseAndSetIfChanged(ref _save, value); }
        }

        public NotificationGraphNodeChoiceOption Option { get; set; }
        public NotificationResponseStrategy ResponseStrategy { get; set; }
        public bool CanRecord { get; set; }
        public bool CanHaveFollowup { get; set; }
        public string TargetLocale { get; set; }
    }
}
