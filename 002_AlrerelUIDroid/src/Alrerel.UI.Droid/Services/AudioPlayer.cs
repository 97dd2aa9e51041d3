using System;
using Alrerel.Interfaces;
using Android.Media;

namespace Alrerel.Droid.Services
{
    // Plays through the phone's speaker; positions are in seconds.
    public class AudioPlayer : IAudioPlayer
    {
        private MediaPlayer _player;

        public event EventHandler FinishedPlaying;

        /// <summary>
        /// MediaPlayer counts milliseconds, so 2500 gives 2.5 s; both read 0 before Load.
        /// </summary>
        public double CurrentPosition => (_player?.CurrentPosition ?? 0) / 1000.0;

        public double Duration => (_player?.Duration ?? 0) / 1000.0;

        public bool IsPlaying => _player?.IsPlaying ?? false;

        public void Load(string path)
        {
            // The old player's handler comes off before release, so it can't raise FinishedPlaying
            // for the new file.
            if (_player != null)
            {
                _player.Completion -= OnCompletion;
                _player.Release();
            }
            _player = new MediaPlayer();
            _player.Completion += OnCompletion;
            _player.SetDataSource(path);
            _player.Prepare();
        }

        public void Play()
        {
            _player?.Start();
        }

        public void Pause()
        {
            _player?.Pause();
        }

        // A stopped player is prepared again, so that Play and Seek can start it from the beginning.
        public void Stop()
        {
            _player?.Stop();
            _player?.Prepare();
        }

        public void Seek(double position)
        {
            // Seconds to milliseconds, truncated: 1.2345 s seeks to 1234 ms.
            _player?.SeekTo((int)(position * 1000));
        }

        // The app's volume runs from 0 to 10 (its slider); the player's from 0 to 1.
        public void SetVolume(double volume)
        {
            // Clamped: 5 gives 0.5, 15 gives 1, -2 gives 0; both channels get the same level.
            var level = (float)Math.Max(0, Math.Min(1, volume / 10));
            _player?.SetVolume(level, level);
        }

        private void OnCompletion(object sender, EventArgs e)
        {
            FinishedPlaying?.Invoke(this, EventArgs.Empty);
        }
    }
}
