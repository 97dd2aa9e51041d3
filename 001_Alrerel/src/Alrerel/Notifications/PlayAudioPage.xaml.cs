/*
 * Runs an audio playback page that sends button, slider and seek events to its view model's
 * commands and recolours the play, pause and stop buttons to match the playback state.
 * SetupBindings links the loading indicator and loads items once for a view model that is not yet
 * Initialized. It shows the player once Initialized turns true and resets the button tints
 * whenever IsPlaying becomes false. The volume handler and the ValueChanged seek handler do
 * nothing until Initialized is true.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alrerel.UI;
using Alrerel.UI.Pages;
using ReactiveUI;
using Xamarin.Forms;

namespace Alrerel.Notifications
{
    public partial class PlayAudioPage : BasePage<PlayAudioViewModel>
    {
        public PlayAudioPage()
        {
            InitializeComponent();
        }

        protected override void SetupBindings(CompositeDisposable compositeDisposable)
        {
            // Two-way binding, so IsLoading and the indicator's IsRunning follow each other.
            this.Bind(ViewModel, x => x.IsLoading, x => x.indicator.IsRunning).DisposeWith(compositeDisposable);

            // Only a view model not yet Initialized starts a load; the slider effect is added to
            // both sliders after LoadItemsCommand emits.
            this.WhenAnyValue(x => x.ViewModel).Where(x => x != null && !x.Initialized).SelectMany(x => x.LoadItemsCommand.Execute()).Subscribe(x =>
            {
                seekBar.Effects.Add(Effect.Resolve("Effects.SliderSeekBarEffect"));

                volumeSlider.Effects.Add(Effect.Resolve("Effects.SliderSeekBarEffect"));

            }).DisposeWith(compositeDisposable);

            // Moved to the main thread before the view is changed, because the change can arrive
            // from another thread.
            this.WhenAnyValue(x => x.ViewModel.Initialized).Where(x => x).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                playAudioView.IsVisible = true;
            }).DisposeWith(compositeDisposable);

            // Any change of IsPlaying to false resets the tints, including stops that no button
            // started.
            this.WhenAnyValue(x => x.ViewModel.IsPlaying).Where(x => !x).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
            {
                StopOrPauseToggled();
            }).DisposeWith(compositeDisposable);
        }

        public override void OnRefresh()
        {
            base.OnRefresh();

            // The command's observable only runs once subscribed, so the empty Subscribe is what
            // starts the reload.
            ViewModel.LoadItemsCommand.Execute().Subscribe();
        }

        protected override void OnDisappearing()
        {
            ViewModel.StopAudio.Execute(null);
        }

        public void PlayAudio(object sender, EventArgs e)
        {
            PlayToggled();

            ViewModel.PlayAudio.Execute(null);
        }

        public void PauseAudio(object sender, EventArgs e)
        {
            StopOrPauseToggled();

            ViewModel.PauseAudio.Execute(null);
        }

        public void StopAudio(object sender, EventArgs e)
        {
            StopOrPauseToggled();

            ViewModel.StopAudio.Execute(null);
        }

        /// <summary>
        /// Handles each ValueChanged on the seek bar and passes the new position to Seek.
        /// </summary>
        void Handle_Seek(object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            if (sender == null || e == null || !ViewModel.Initialized)
                return;

            ViewModel?.Seek.Execute(e.NewValue);
        }

        public void Handle_ShowVolume(object sender, EventArgs e)
        {
            if (sender == null || e == null)
                return;

            volumeBar.IsVisible = true;
        }

        public void Handle_HideVolume(object sender, EventArgs e)
        {
            if (sender == null || e == null)
                return;

            volumeBar.IsVisible = false;
        }

        void Handle_VolumeChanged(object sender, Xamarin.Forms.ValueChangedEventArgs e)
        {
            if (sender == null || e == null || !ViewModel.Initialized)
                return;

            // Receives null as its parameter, and the icon below is chosen from ViewModel.Volume
            // afterwards. For example, 0 shows off, 3 or 5 shows down, and 8 shows up.
            ViewModel.ChangeAudioVolume.Execute(null);

            if (ViewModel.Volume == 0)
                volumeButton.Source = Xamarin.Forms.ImageSource.FromFile("ic_volume_off");
            else if (ViewModel.Volume > 5)
                volumeButton.Source = Xamarin.Forms.ImageSource.FromFile("ic_volume_up");
            else
                volumeButton.Source = Xamarin.Forms.ImageSource.FromFile("ic_volume_down");
        }

        /// <summary>
        /// Handles a seek that has finished: it seeks to the slider's current value and then shows
        /// the playing tints.
        /// </summary>
        void Handle_Seek(object sender, EventArgs e)
        {
            ViewModel?.Seek.Execute(seekBar.Value);
            PlayToggled();
        }

        void Handle_StartSeek(object sender, EventArgs e)
        {
            // Playback is paused while the user drags the seek bar.
            ViewModel.PauseAudio.Execute(null);
        }

        void PlayToggled()
        {
            // Playing state: pause and stop take the active colour and play turns gray.
            pauseButton.TintColor = (Color)Xamarin.Forms.Application.Current.Resources["RecordButtonActiveColor"];
            stopButton.TintColor = (Color)Xamarin.Forms.Application.Current.Resources["RecordButtonActiveColor"];
            playButton.TintColor = (Color)Xamarin.Forms.Application.Current.Resources["InfoButtonGray"];
        }

        void StopOrPauseToggled()
        {
            // Stopped or paused state: the reverse of PlayToggled, so only play shows the active
            // colour.
            pauseButton.TintColor = (Color)Xamarin.Forms.Application.Current.Resources["InfoButtonGray"];
            stopButton.TintColor = (Color)Xamarin.Forms.Application.Current.Resources["InfoButtonGray"];
            playButton.TintColor = (Color)Xamarin.Forms.Application.Current.Resources["RecordButtonActiveColor"];
        }
    }
}
