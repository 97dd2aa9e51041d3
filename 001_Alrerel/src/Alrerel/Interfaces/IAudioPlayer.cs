/*
 * Controls playback of one loaded audio file and signals when it ends.
 */
using System;

namespace Alrerel.Interfaces
{
    public interface IAudioPlayer
    {
        event EventHandler FinishedPlaying;

        double CurrentPosition { get; }

        double Duration { get; }

        bool IsPlaying { get; }

        void Load(string path);

        void Play();

        void Pause();

        void Stop();

        void Seek(double position);

        void SetVolume(double volume);
    }
}
