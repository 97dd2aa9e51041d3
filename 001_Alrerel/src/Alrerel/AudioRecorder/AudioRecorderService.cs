/*
 * Records audio from the IAudioStream that Splat's Locator supplies into one WAV file in the temp
 * folder. StartRecording reserves room for the header, subscribes Stream_OnBroadcast and starts
 * the stream. Each broadcast buffer is appended while IsRecording is true. StopRecording is called
 * by the user or by the optional timeout. It stops the stream, fills in the header from the file's
 * final length and the stream's format, closes the file and completes the task StartRecording
 * returned. Unless told otherwise, it then raises AudioInputReceived with the path.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Splat;

namespace Alrerel.AudioRecorder
{
    public class AudioRecorderService
    {
        /// <summary>
        /// Every recording overwrites this one file, and the string also serves as StopRecording's
        /// lock object.
        /// </summary>
        private readonly string _filePath = Path.Combine(Path.GetTempPath(), "alrerel-recording.wav");
        private IAudioStream _stream;
        private FileStream _file;
        private TaskCompletionSource<string> _recorded;

        public event EventHandler<string> AudioInputReceived;

        public bool StopRecordingOnSilence { get; set; }

        public bool StopRecordingAfterTimeout { get; set; }

        public TimeSpan TotalAudioTimeout { get; set; }

        public bool IsRecording { get; private set; }

        public string GetAudioFilePath()
        {
            return _filePath;
        }

        /// <summary>
        /// The outer task ends once the stream has started, or rethrows the start failure after
        /// undoing the setup; the inner task ends with the path when StopRecording runs.
        /// </summary>
        public async Task<Task<string>> StartRecording()
        {
            _stream = Locator.Current.GetService<IAudioStream>();
            _file = new FileStream(_filePath, FileMode.Create, FileAccess.ReadWrite);
            // These 44 zero bytes hold the place of the WAV header, so the samples start at offset
            // 44.
            _file.Write(new byte[44], 0, 44);
            _recorded = new TaskCompletionSource<string>();
            // The handler is attached and IsRecording set before Start, so no buffer broadcast
            // during start-up is dropped.
            _stream.OnBroadcast += Stream_OnBroadcast;
            IsRecording = true;
            try
            {
                await _stream.Start();
            }
            catch
            {
                IsRecording = false;
                _stream.OnBroadcast -= Stream_OnBroadcast;
                _file.Dispose();
                throw;
            }
            // A timeout left over from an earlier recording finds a newer completion source in
            // _recorded and stops nothing.
            var recorded = _recorded;
            if (StopRecordingAfterTimeout)
                _ = Task.Delay(TotalAudioTimeout).ContinueWith(_ => _recorded == recorded ? StopRecording() : Task.CompletedTask);
            return _recorded.Task;
        }

        public async Task StopRecording(bool continueProcessing = true)
        {
            // The timeout's continuation and the user's stop may arrive at once: only one stops the stream and ends the file.
            lock (_filePath)
            {
                if (!IsRecording)
                    return;
                IsRecording = false;
            }
            await _stream.Stop();
            _stream.OnBroadcast -= Stream_OnBroadcast;
            // Taking the file's lock waits for any write in progress; later broadcasts see
            // IsRecording false and write nothing.
            lock (_file)
            {
                WriteWaveHeader();
                _file.Dispose();
            }
            _recorded.TrySetResult(_filePath);
            if (continueProcessing)
                AudioInputReceived?.Invoke(this, _filePath);
        }

        private void Stream_OnBroadcast(object sender, byte[] samples)
        {
            lock (_file)
            {
                if (IsRecording)
                    _file.Write(samples, 0, samples.Length);
            }
        }

        private void WriteWaveHeader()
        {
            // For example, a file of 32044 bytes holds 32000 bytes of samples.
            var dataLength = (int)_file.Length - 44;
            // Bytes per frame: 1 channel of 16 bits gives 2, and at 16000 Hz the byte rate written
            // below is 32000.
            var blockAlign = _stream.ChannelCount * _stream.BitsPerSample / 8;
            _file.Position = 0;
            using (var writer = new BinaryWriter(_file, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size counts everything after its own field: the 36 header bytes that
                // follow plus the data.
                writer.Write(36 + dataLength);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)_stream.ChannelCount);
                writer.Write(_stream.SampleRate);
                writer.Write(_stream.SampleRate * blockAlign);
                writer.Write((short)blockAlign);
                writer.Write((short)_stream.BitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(dataLength);
            }
        }
    }
}
