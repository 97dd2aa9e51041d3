/*
 * Voice-file models: metadata for a stored file, an upload description, base64 audio, and the step
 * model for the record-audio page. A recording step raises PropertyChanged for its image, status
 * text, image colour and selection, so the page can restyle one step in place. Its two commands
 * each take an int argument and stay null until they are assigned.
 */
using System.Reactive;
using ReactiveUI;
using Xamarin.Forms;

namespace Alrerel.Models
{
    public class VoiceFileModel
    {
        /// <summary>
        /// Nullable, so a file that has no id yet can still be described.
        /// </summary>
        public int? VoiceFileId { get; set; }
        public string Title { get; set; }
        public string Locale { get; set; }
        public VoiceFileType Type { get; set; }
    }

    public class UploadVoiceFileModel
    {
        public string FileName { get; set; }
        public string Locale { get; set; }
        public string Title { get; set; }
        public VoiceFileType FileType { get; set; }
    }

    public class VoiceStreamModel
    {
        // Base64 audio file
        public string Audio { get; set; }
    }

    public enum VoiceFileType
    {
        MESSAGE,
        RESPONSE_OPTION
    }

    // One step of the record-audio page (record, review).
    public class RecordingStepModel : BaseModel
    {
        private string _stepImage;
        private string _statusText;
        private Color _imageColor;
        private bool _selected;

        public int StepId { get; set; }
        public string StepTitle { get; set; }
        public string StepSubtitle { get; set; }
        /// <summary>
        /// Both commands are settable and start null; a binding to a null command has nothing to
        /// run.
        /// </summary>
        public ReactiveCommand<int, Unit> StepAction { get; set; }
        public ReactiveCommand<int, Unit> ChangeStep { get; set; }

        public string StepImage
        {
            get => _stepImage;
            set => SetProperty(ref _stepImage, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        public Color ImageColor
        {
            get => _imageColor;
            set => SetProperty(ref _imageColor, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }
    }
}
