/*
 * Drives a two-step screen where the user records up to 60 seconds of audio, plays it back to
 * review it, and then uploads it gzip-compressed. LoadItemsCommand builds the two step models;
 * RecordAudio, PlayAudio and ChangeStepSelection index into that list by step id, so it must run
 * first. The recorder's AudioInputReceived event sets _hasAudio, which gates playback, switching
 * to the review step, and uploading. Half-second Device timers refresh each step's status text,
 * icon and colour while recording or playing. The server's response is written back into the
 * AudioViewModel passed in the navigation parameters, which is then saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alrerel.AudioRecorder;
using Alrerel.Interfaces;
using Alrerel.Models;
using Alrerel.Resources;
using Alrerel.ViewModels;
using ReactiveUI;
using Rg.Plugins.Popup.Extensions;
using Splat;
using Plugin.Permissions;
using Xamarin.Forms;
using System.Reactive;
using System.Reactive.Linq;
using System.IO.Compression;
using System.IO;

namespace Alrerel.Notifications
{
    /// <summary>
    /// Step 0 records and step 1 plays; each step's StepId equals its index in RecordingStepList.
    /// </summary>
    public class RecordAudioViewModel : BaseViewModel
    {
        IApiService _apiService;
        IUserSettings _userSettings;
        IUserDialogs _userDialogs;
        IAudioPlayer _audioPlayer;
        AudioRecorderService _audioRecorder;

        RecordingStepModel recordingStep;
        RecordingStepModel playingStep;

        /// <summary>
        /// Base-class services left null come from Splat's Locator.Current, and the other services
        /// go through Resolve.
        /// </summary>
        public RecordAudioViewModel(ITracker tracker = null, INavigationService navigationService = null, IApiService apiService = null, IUserSettings userSettings = null, IUserDialogs userDialogs = null, IAudioPlayer audioPlayer = null)
            : base(tracker ?? Locator.Current.GetService<ITracker>(), navigationService ?? Locator.Current.GetService<INavigationService>())
        {
            _apiService = Resolve(apiService);
            _userSettings = Resolve(userSettings);
            _userDialogs = Resolve(userDialogs);
            _audioPlayer = Resolve(audioPlayer);
            // The recorder ignores silence and stops on its own after 60 seconds, which matches
            // the 60-second countdown shown by RecordAudio.
            _audioRecorder = new AudioRecorderService
            {
                StopRecordingOnSilence = false,
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(60),
            };

            // This subscription is the only place _hasAudio becomes true.
            _audioRecorder.AudioInputReceived += Recorder_AudioInputReceived;

            // Each run resets the session: a new upload model, a new step list, and ReviewedAudio
            // set to false.
            LoadItemsCommand = ReactiveCommand.Create(() =>
            {
                // Type and locale are copied from AudioViewModel.VoiceFile, so the
                // "audioViewModel" navigation parameter must be present before this runs, or the
                // error goes to ThrownExceptions.
                VoiceRecording = new UploadVoiceFileModel
                {
                    FileName = "recording.wav",
                    FileType = AudioViewModel.VoiceFile.Type,
                    Locale = AudioViewModel.VoiceFile.Locale,
                };

                ReviewedAudio = false;

                RecordingStepList = new ObservableCollectionFast<RecordingStepModel>();
                // Step 0 starts selected so that ChangeStepSelection's SingleOrDefault(x =>
                // x.Selected) finds exactly one selected step.
                RecordingStepList.Add(recordingStep = new RecordingStepModel
                {
                    StepId = 0,
                    StepTitle = Strings.one_record_your_audio,
                    StepImage = "ic_record.png",
                    ImageColor = (Color)Xamarin.Forms.Application.Current.Resources["RecordButtonActiveColor"],
                    StepAction = RecordAudio,
                    ChangeStep = ChangeStepSelection,
                    StatusText = "01:00",
                    StepSubtitle = Strings.tap_to_record_maximum_length_of_60_seconds,
                    Selected = true
                });
                RecordingStepList.Add(playingStep = new RecordingStepModel
                {
                    StepId = 1,
                    StepTitle = Strings.two_review_your_audio,
                    StepImage = "ic_play_circle_outline.png",
                    ImageColor = (Color)Xamarin.Forms.Application.Current.Resources["InfoButtonGray"],
                    StepAction = PlayAudio,
                    ChangeStep = ChangeStepSelection,
                    StatusText = "00:00",
                    StepSubtitle = Strings.tap_to_play
                });

                return true;
            });

            LoadItemsCommand.ThrownExceptions.Subscribe(async (ex) => await HandleException(ex));
            // A successful load emits true, which marks the view model as initialized.
            LoadItemsCommand.Subscribe(loaded => Initialized = loaded);

            // Recording and playback are stopped before popping so neither keeps running after the
            // page closes.
            GoBack = ReactiveCommand.CreateFromTask(async () =>
            {
                if (_audioRecorder.IsRecording)
                {
                    await _audioRecorder.StopRecording();
                }

                if (_audioPlayer.IsPlaying)
                {
                    _audioPlayer.Stop();
                }

                await NavigatePop(false, true);
            });

            // Toggle behaviour: a tap while idle starts recording and the countdown, and a tap
            // while recording stops it and moves to the review step.
            RecordAudio = ReactiveCommand.CreateFromTask<int>(async (id) =>
            {
                try
                {
                    // Permission is requested on every tap; any status other than Granted shows
                    // the microphone alert instead.
                    var status = await CrossPermissions.Current.RequestPermissionAsync<MicrophonePermission>();
                    if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        if (!RecordingStepList[id].Selected)
                        {
                            await ChangeStepSelection.Execute(id);
                        }

                        if (!_audioRecorder.IsRecording)
                        {
                            await _audioRecorder.StartRecording();

                            // Each half-second tick subtracts 0.5 and truncates, so 60 becomes
                            // 59.5 and shows "00:59", and 0.5 shows "00:00"; each second is
                            // displayed for two ticks.
                            double timerCount = 60.0;
                            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
                            {
                                if (_audioRecorder.IsRecording)
                                {
                                    timerCount -= 0.5;
                                    int seconds = (int)timerCount;
                                    RecordingStepList.FirstOrDefault().StatusText = seconds == 60 ? "01:00" : $"00:{seconds:00}";
                                    RecordingStepList.FirstOrDefault().ImageColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
                                    return true;
                                }
                                else
                                {
                                    // The countdown label is restored only when no audio arrived;
                                    // otherwise the last remaining time stays visible. Returning
                                    // false ends the timer.
                                    if (!_hasAudio)
                                    {
                                        RecordingStepList.FirstOrDefault().StatusText = "01:00";
                                    }

                                    RecordingStepList.FirstOrDefault().ImageColor = (Color)Xamarin.Forms.Application.Current.Resources["RecordButtonActiveColor"];
                                    return false;
                                }
                            });
                        }
                        else
                        {
                            await _audioRecorder.StopRecording(true);

                            // Switching to step 1 also loads the new file through
                            // ChangeStepSelection, so the review step shows its duration.
                            await ChangeStepSelection.Execute(1);
                        }
                    }
                    else
                    {
                        await DisplayAlert(Strings.microphone_message, Strings.microphone_title);
                    }
                }
                catch (Exception ex)
                {
                    await HandleException(ex, true, true);
                }
            });

            // Does nothing while recording or before any audio has been received (see Validate).
            PlayAudio = ReactiveCommand.CreateFromTask<int>(async (id) =>
            {
                if (!Validate(id))
                {
                    return;
                }
                var step = RecordingStepList[id];

                if (!RecordingStepList[id].Selected)
                {
                    await ChangeStepSelection.Execute(id);
                }

                // Any tap on play counts as a review, including a tap that stops playback, and
                // this unlocks UploadAudio.
                ReviewedAudio = true;

                // A tap during playback stops it and restores the total length and the play icon.
                if (_audioPlayer.IsPlaying)
                {
                    _audioPlayer.Stop();
                    step.StatusText = GetTotalTime();
                    step.StepImage = "ic_play_circle_outline.png";
                }
                else
                {
                    // The file is reloaded on every play so the player always uses the latest
                    // recording.
                    LoadAudio(step);

                    _audioPlayer.Play();

                    // Shows the playback position as mm:ss every half second; when playback ends,
                    // the timer restores the total length and icon and stops itself.
                    Device.StartTimer(TimeSpan.FromSeconds(.5), () =>
                    {
                        if (_audioPlayer.IsPlaying)
                        {
                            var time = TimeSpan.FromSeconds(_audioPlayer.CurrentPosition);
                            step.StatusText = time.ToString(@"mm\:ss");
                            step.StepImage = "ic_stop.png";

                            return true;
                        }
                        else
                        {
                            step.StatusText = GetTotalTime();
                            step.StepImage = "ic_play_circle_outline.png";

                            return false;
                        }
                    });
                }
            });
            PlayAudio.ThrownExceptions.Subscribe(async ex => await HandleException(ex, true, true));

            // Upload needs a reviewed recording; without any received audio it does nothing and
            // shows no message.
            UploadAudio = ReactiveCommand.CreateFromTask(async () =>
            {
                if (!ReviewedAudio)
                {
                    await DisplayAlert(Strings.you_must_review_your_recording_before_uploading);

                    return;
                }

                if (_hasAudio)
                {
                    VoiceFileModel response = null;

                    try
                    {
                        // Compresses the recorded file into memory. leaveOpen is true so ms stays
                        // usable after gzip.Close writes the gzip trailer, and Position is reset
                        // so the upload reads from the start.
                        using (var ms = new MemoryStream())
                        using (var file = File.OpenRead(_audioRecorder.GetAudioFilePath()))
                        using (var gzip = new GZipStream(ms, CompressionMode.Compress, true))
                        {
                            await file.CopyToAsync(gzip);
                            await gzip.FlushAsync();
                            gzip.Close();
                            ms.Position = 0;

                            response = await _apiService.UploadVoiceFileAsync(VoiceRecording, ms);
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(Strings.there_was_an_error_while_uploading_the_voice_recor);

                        return;
                    }

                    // The server's file model replaces the caller's VoiceFile before it is saved
                    // and the page pops.
                    AudioViewModel.VoiceFile = response;

                    await AudioViewModel.Save.Execute();

                    await NavigatePop(false, true);
                }
            });

            // IsLoading is true exactly while UploadAudio is executing.
            UploadAudio.IsExecuting
                .StartWith(false)
                .ToProperty(this, x => x.IsLoading, out _isLoading, initialValue: false);

            // Ignored when Validate fails or the step is already selected. Otherwise it greys and
            // deselects the current step, then selects and highlights the new one.
            ChangeStepSelection = ReactiveCommand.Create<int>((id) =>
            {
                if (Validate(id))
                {
                    if (!RecordingStepList.Any(x => x.Selected && x.StepId == id))
                    {
                        var newStep = RecordingStepList[id];
                        RecordingStepList.SingleOrDefault(x => x.Selected).ImageColor = (Color)Xamarin.Forms.Application.Current.Resources["InfoButtonGray"];
                        RecordingStepList.SingleOrDefault(x => x.Selected).Selected = false;

                        newStep.Selected = true;
                        RecordingStepList.SingleOrDefault(x => x.Selected).ImageColor = (Color)Xamarin.Forms.Application.Current.Resources["RecordButtonActiveColor"];

                        // Entering the review step loads the recording so its total length appears
                        // before playing.
                        if (id == 1)
                        {
                            LoadAudio(newStep);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns false without touching the player or the step when the recorder reports no file
        /// path.
        /// </summary>
        private bool LoadAudio(RecordingStepModel step)
        {
            var path = _audioRecorder.GetAudioFilePath();

            if (path == null)
            {
                return false;
            }

            _audioPlayer.Load(path);
            step.StatusText = GetTotalTime();

            return true;
        }

        /// <summary>
        /// Rounds the player's duration half away from zero, so 12.5 seconds shows "00:13".
        /// </summary>
        private string GetTotalTime()
        {
            return TimeSpan.FromSeconds(Math.Round(_audioPlayer.Duration, MidpointRounding.AwayFromZero)).ToString(@"mm\:ss");
        }

        private void Recorder_AudioInputReceived(object sender, string audioFile)
        {
            _hasAudio = true;
        }

        /// <summary>
        /// Step 1 needs received audio, and no step may be chosen while recording; for example,
        /// PlayAudio(1) during recording is a no-op.
        /// </summary>
        private bool Validate(int id)
        {
            if (id == 1 && !_hasAudio)
            {
                return false;
            }

            if (_audioRecorder.IsRecording)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when the parameters are missing or lack the "audioViewModel" key.
        /// </summary>
        public AudioViewModel AudioViewModel
        {
            get
            {
                if (NavigationParameters == null || !NavigationParameters.ContainsKey("audioViewModel"))
                {
                    return null;
                }

                return (AudioViewModel)NavigationParameters["audioViewModel"];
            }
        }

        public ReactiveCommand<Unit, bool> LoadItemsCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> GoBack { get; private set; }
        public ReactiveCommand<int, Unit> ChangeStepSelection { get; private set; }
        public ReactiveCommand<int, Unit> RecordAudio { get; private set; }
        public ReactiveCommand<int, Unit> PlayAudio { get; private set; }
        public ReactiveCommand<Unit, Unit> UploadAudio { get; private set; }


        ObservableCollectionFast<RecordingStepModel> _RecordingStepList;
        public ObservableCollectionFast<RecordingStepModel> RecordingStepList
        {
            get => _RecordingStepList;
            set => this.RaiseAndSetIfChanged(ref _RecordingStepList, value);
        }

        bool _Initialized;
        public bool Initialized
        {
            get => _Initialized;
            set => this.RaiseAndSetIfChanged(ref _Initialized, value);
        }

        string _RecordingFileName;
        public string RecordingFileName
        {
            get => _RecordingFileName;
            set => this.RaiseAndSetIfChanged(ref _RecordingFileName, value);
        }

        UploadVoiceFileModel _VoiceRecording;
        public UploadVoiceFileModel VoiceRecording
        {
            get => _VoiceRecording;
            set => this.RaiseAndSetIfChanged(ref _VoiceRecording, value);
        }

        int _CurrentTime;
        public int CurrentTime
        {
            get => _CurrentTime;
            set => this.RaiseAndSetIfChanged(ref _CurrentTime, value);
        }

        bool _IsPlaying;
        public bool IsPlaying
        {
            get => _IsPlaying;
            set => this.RaiseAndSetIfChanged(ref _IsPlaying, value);
        }


        bool _ReviewedAudio;
        public bool ReviewedAudio
        {
            get => _ReviewedAudio;
            set => this.RaiseAndSetIfChanged(ref _ReviewedAudio, value);
        }

        /// <summary>
        /// Set by Recorder_AudioInputReceived and not cleared by LoadItemsCommand.
        /// </summary>
        bool _hasAudio;
    }
}
