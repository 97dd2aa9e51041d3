/*
 * Describes a source of raw audio chunks with their sample format, started and stopped
 * asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Alrerel.AudioRecorder
{
    public interface IAudioStream
    {
        event EventHandler<byte[]> OnBroadcast;

        int SampleRate { get; }

        int ChannelCount { get; }

        int BitsPerSample { get; }

        Task Start();

        Task Stop();
    }
}
