/*
 * Captures microphone audio. Start opens an AudioRecord with the smallest buffer Android allows
 * for the rate and runs a read loop on a pool thread, raising OnBroadcast with each chunk. Stop
 * stops the recorder, waits for that loop to end and then releases the recorder.
 */
using System;
using System.Threading.Tasks;
using Alrerel.AudioRecorder;
using Android.Media;

namespace Alrerel.Droid.Services
{
    // Reads 16-bit mono PCM from the microphone on a background task and broadcasts each buffer.
    public class AudioStream : IAudioStream
    {
        private AudioRecord _record;
        private Task _reading;

        public AudioStream(int sampleRate)
        {
            SampleRate = sampleRate;
        }

        public event EventHandler<byte[]> OnBroadcast;

        public int SampleRate { get; }

        public int ChannelCount => 1;

        public int BitsPerSample => 16;

        public Task Start()
        {
            // A second Start while recording does nothing.
            if (_record != null)
                return Task.CompletedTask;
            var bufferSize = AudioRecord.GetMinBufferSize(SampleRate, ChannelIn.Mono, Encoding.Pcm16bit);
            var record = new AudioRecord(AudioSource.Mic, SampleRate, ChannelIn.Mono, Encoding.Pcm16bit, bufferSize);
            record.StartRecording();
            _record = record;
            _reading = Task.Run(() =>
            {
                var buffer = new byte[bufferSize];
                int read;
                // The loop ends once Read gives 0 or less, which is the case after Stop or on an
                // error code.
                while ((read = record.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // A new array per read, because buffer is reused by the next read while
                    // handlers may still hold the previous chunk; handlers run on the loop's
                    // thread.
                    var samples = new byte[read];
                    Array.Copy(buffer, samples, read);
                    OnBroadcast?.Invoke(this, samples);
                }
            });
            return Task.CompletedTask;
        }

        public async Task Stop()
        {
            var record = _record;
            if (record == null)
                return;
            // Cleared first, so a Start after this opens a new recorder.
            _record = null;
            record.Stop();
            await _reading;
            // Released only after the loop has finished, so Read never runs on a released
            // recorder.
            record.Release();
        }
    }
}
