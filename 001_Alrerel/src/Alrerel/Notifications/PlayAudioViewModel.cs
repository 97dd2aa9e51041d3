/*
 * View model for a voice-file playback screen. Running LoadItemsCommand fetches the file named by
 * the "id" navigation parameter, decodes its Base64 audio into a WAV file in the documents folder,
 * loads that file into the audio player and reads its duration. Success sets Initialized and
 * failure navigates back. The play, pause, stop, seek and volume commands all drive the one audio
 * player. While IsPlaying holds, a half-second timer copies the player's position into
 * CurrentTime, and the player's FinishedPlaying event clears IsPlaying on the main thread.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Alrerel.Notifications
{
    public class PlayAudioViewModel : BaseViewModel
    {
        private IApiService _apiService;
        private IUserDialogs _userDialogs;
        private IDeviceService _deviceService;
        private IAudioPlayer _audioPlayer;


        #region Output Properties
        private bool _Initialized;
        private VoiceStreamModel _VoiceFileStream;
        private bool _IsPlaying;
        private int _CurrentTime;
        private int _Duration;
        private double _Volume;
        #endregion Output Properties


        #region Public Attributes
        /// <summary>
        /// Null when there are no navigation parameters or no "id" key. LoadItemsCommand then reads
        /// .Value inside its try, so the exception is captured and the screen navigates back.
        /// </summary>
        public int? VoiceFileId => NavigationParameters?.ContainsKey("id") ?? false
                                        ? (int?)NavigationParameters["id"]
                                        : null;

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> GoBack { get; private set; }

        public Command PlayAudio { get; private set; }
        public Command PauseAudio { get; private set; }
        public Command StopAudio { get; private set; }
        public Command Seek { get; private set; }
        public Command ChangeAudioVolume { get; private set; }

        public bool Initialized { get => _Initialized; set => this.RaiseAndSetIfChanged(ref _Initialized, value); }
        public VoiceStreamModel VoiceFileStream { get => _VoiceFileStream; set => this.RaiseAndSetIfChanged(ref _VoiceFileStream, value); }
        public bool IsPlaying { get => _IsPlaying; set => this.RaiseAndSetIfChanged(ref _IsPlaying, value); }
        public int CurrentTime { get => _CurrentTime; set => this.RaiseAndSetIfChanged(ref _CurrentTime, value); }
        public int Duration { get => _Duration; set => this.RaiseAndSetIfChanged(ref _Duration, value); }
        public double Volume { get => _Volume; set => this.RaiseAndSetIfChanged(ref _Volume, value); }
        #endregion Public Attributes
        public PlayAudioViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserDialogs userDialogs = null, IDeviceService deviceService = null, IAudioPlayer audioPlayer = null)
            : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            // Initialize dependencies  
            _apiService = Resolve(apiService);
            _userDialogs = Resolve(userDialogs);
            _deviceService = Resolve(deviceService);
            _audioPlayer = Resolve(audioPlayer);

            // Clearing IsPlaying here makes the position timer reset CurrentTime to 0 and stop on
            // its next tick. The subscription is disposed together with SubscriptionDisposables.
            Observable
                .FromEventPattern(ev => _audioPlayer.FinishedPlaying += ev, ev => _audioPlayer.FinishedPlaying -= ev)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(args =>
                {
                    IsPlaying = false;
                })
                .DisposeWith(SubscriptionDisposables);

            // Set initial values
            IsPlaying = false;
            Duration = 1;
            CurrentTime = 0;
            Volume = 5;

            LoadItemsCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                Exception exception = null;

                // Errors are captured rather than rethrown, so HandleException runs once and the
                // command yields false instead of faulting.
                try
                {
                    VoiceFileStream = await _apiService.GetVoiceFileStreamAsync(VoiceFileId.Value);

                    var bytes = Convert.FromBase64String(VoiceFileStream.Audio);
                    // Every load writes to the same Audio.wav path, which overwrites the file from
                    // the previous load.
                    var path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Audio.wav");
                    var systemFilePath = _deviceService.GetSystemFilePath(path);
                    System.IO.File.WriteAllBytes(systemFilePath, bytes);
                    _audioPlayer.Load(systemFilePath);

                    // The cast truncates the player's duration, so 12.8 becomes 12.
                    Duration = (int) _audioPlayer.Duration;
                }
                catch (Exception e)
                {
                    exception = e;
                }

                if (exception != null)
                {
                    await HandleException(exception);
                    return false;
                }

                return true;
            });

            // IsLoading follows IsExecuting and starts at false before the first execution.
            LoadItemsCommand.IsExecuting.StartWith(false).ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);

            // This receives only failures that escape the task body, because errors inside the try
            // are already turned into a false result.
            LoadItemsCommand.ThrownExceptions.Subscribe(async ex => await HandleException(ex, false, true));

            // A false result means loading failed, so the page is popped.
            LoadItemsCommand.Subscribe(async loaded =>
            {
                if (loaded)
                {
                    Initialized = loaded;
                }
                else
                {
                    await NavigatePop(false, true);
                }
            });

            GoBack = ReactiveCommand.CreateFromTask(async () => await NavigatePop(false, true));


            PlayAudio = new Command((_) =>
            {
                IsPlaying = true;
                _audioPlayer.Play();
                Duration = (int)_audioPlayer.Duration;
                // The callback runs every 0.5 s until it returns false. When IsPlaying is cleared,
                // it zeroes CurrentTime and stops. Each call to PlayAudio starts its own timer.
                Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
                {
                    if (IsPlaying)
                    {
                        CurrentTime = (int)_audioPlayer.CurrentPosition;
                        return true;
                    }
                    else
                    {
                        CurrentTime = 0;
                        return false;
                    }
                });
            });
            // IsPlaying is left unchanged, so the timer keeps ticking and CurrentTime holds the
            // paused position.
            PauseAudio = new Command((_) => _audioPlayer.Pause());
            // Clearing IsPlaying also ends the running position timer on its next tick.
            StopAudio = new Command((_) =>
            {
                _audioPlayer.Stop();
                IsPlaying = false;
                CurrentTime = 0;
            });
            // The parameter must be a double. After the seek, playback resumes: directly if
            // IsPlaying is set, otherwise through PlayAudio, which also starts the position timer.
            Seek = new Command<double>((position) =>
            {
                _audioPlayer.Seek(position);
                if (IsPlaying)
                    _audioPlayer.Play();
                else
                    PlayAudio.Execute(null);
            });
            // Passes the current Volume property, which starts at 5 until the view changes it.
            ChangeAudioVolume = new Command(_ => _audioPlayer.SetVolume(Volume));
        }
    }
}
