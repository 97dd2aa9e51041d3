/*
 * A ReactiveUI view model that holds a voice file model and a Save command; the command's body is
 * empty, so running it only signals that it ran.
 */
using ReactiveUI;
using System.Reactive;
using Alrerel.Models;

namespace Alrerel.Notifications
{
    public class AudioViewModel : ReactiveObject
    {
        public AudioViewModel()
        {
            Save = ReactiveCommand.Create(() => { } );
        }

        private ReactiveCommand<Unit, Unit> _save;

        public ReactiveCommand<Unit, Unit> Save
        {
            get { return _save; }
            private set { this.RaiseAndSetIfChanged(ref _save, value); }
        }

        public VoiceFileModel VoiceFile { get; set; }
    }
}
