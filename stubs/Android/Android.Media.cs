// Stand-in of Mono.Android (Android.Media: MediaPlayer, AudioRecord): the phone's speaker and microphone. The phone stand-in
// (stubs/Device) shows what they play and record through the Speaker and Microphone events.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Android.Media
{
    public enum AudioSource
    {
        Default = 0,
        Mic = 1
    }

    public enum ChannelIn
    {
        Mono = 16,
        Stereo = 12
    }

    public enum Encoding
    {
        Pcm16bit = 2
    }

    public enum RecordState
    {
        Stopped = 1,
        Recording = 3
    }

    // Plays a WAV file: its length comes from the header, the position from the clock while playing; Completion comes at the end.
    public class MediaPlayer : Java.Lang.Object
    {
        private readonly SynchronizationContext _looper = SynchronizationContext.Current;
        private readonly Stopwatch _clock = new Stopwatch();
        private Timer _endTimer;
        private string _path;
        private int _startPosition;
        private bool _stopped;

        // Stand-in: what the speaker does ("playing Audio.wav from 0.0 s of 3.2 s", "paused", "stopped", "finished", "volume 50%").
        public static event EventHandler<string> Speaker;

        public event EventHandler Completion;

        public int Duration { get; private set; }

        public int CurrentPosition => Math.Min(Duration, _startPosition + (int)_clock.ElapsedMilliseconds);

        public bool IsPlaying => _clock.IsRunning;

        public float Volume { get; private set; } = 1;

        /// <summary>
        /// Only WAV files load here; Android plays many formats.
        /// </summary>
        public void SetDataSource(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                {
                    throw new Java.IO.IOException("Not a WAV file: " + path);
                }
                var byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    var chunk = new string(reader.ReadChars(4));
                    var size = reader.ReadInt32();
                    if (chunk == "fmt ")
                    {
                        reader.ReadBytes(8);
                        byteRate = reader.ReadInt32();
                        reader.ReadBytes(size - 12);
                    }
                    else if (chunk == "data")
                    {
                        var length = Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position);
                        Duration = byteRate <= 0 ? 0 : (int)(length * 1000 / byteRate);
                        break;
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }
                }
            }
            _path = path;
            _startPosition = 0;
        }

        public void Prepare()
        {
            if (_path == null)
            {
                throw new Java.Lang.IllegalStateException("No data source");
            }
            _stopped = false;
        }

        // As on Android, a stopped player starts or seeks only once prepared again.
        public void Start()
        {
            if (_stopped)
            {
                throw new Java.Lang.IllegalStateException("start called in state Stopped");
            }
            if (IsPlaying || _path == null)
            {
                return;
            }
            if (_startPosition >= Duration)
            {
                _startPosition = 0;
            }
            _clock.Restart();
            _endTimer = new Timer(_ => OnEnd(), null, Duration - _startPosition, Timeout.Infinite);
            Tell(FormattableString.Invariant($"playing {Path.GetFileName(_path)} from {_startPosition / 1000.0:0.0} s of {Duration / 1000.0:0.0} s"));
        }

        public void Pause()
        {
            if (!IsPlaying)
            {
                return;
            }
            Halt(CurrentPosition);
            Tell("paused");
        }

        public void Stop()
        {
            var wasPlaying = IsPlaying;
            Halt(0);
            _stopped = _path != null;
            if (wasPlaying)
            {
                Tell("stopped");
            }
        }

        public void SeekTo(int msec)
        {
            if (_stopped)
            {
                throw new Java.Lang.IllegalStateException("seekTo called in state Stopped");
            }
            var playing = IsPlaying;
            Halt(Math.Max(0, Math.Min(Duration, msec)));
            if (playing)
            {
                Start();
            }
        }

        /// <summary>
        /// Keeps only the louder channel here; Android sets left and right apart.
        /// </summary>
        public void SetVolume(float leftVolume, float rightVolume)
        {
            Volume = Math.Max(0, Math.Min(1, Math.Max(leftVolume, rightVolume)));
            Tell(FormattableString.Invariant($"volume {Volume * 100:0}%"));
        }

        public void Reset()
        {
            Halt(0);
            _path = null;
            _stopped = false;
            Duration = 0;
        }

        /// <summary>
        /// A released player can be loaded again here; Android throws IllegalStateException on most
        /// calls after release.
        /// </summary>
        public void Release() => Reset();

        protected override void Dispose(bool disposing)
        {
            Reset();
            base.Dispose(disposing);
        }

        private void Halt(int position)
        {
            _endTimer?.Dispose();
            _endTimer = null;
            _clock.Reset();
            _startPosition = position;
        }

        private void OnEnd()
        {
            void Finish()
            {
                if (!IsPlaying)
                {
                    return;
                }
                Halt(Duration);
                Tell("finished");
                Completion?.Invoke(this, EventArgs.Empty);
            }

            if (_looper == null)
            {
                Finish();
            }
            else
            {
                _looper.Post(_ => Finish(), null);
            }
        }

        private void Tell(string what) => Speaker?.Invoke(this, what);
    }

    // Records 16-bit PCM from the phone's microphone, which hears a 440 Hz tone (or silence), delivered in real time.
    public class AudioRecord : Java.Lang.Object
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private long _samplesRead;

        /// <summary>
        /// Source, format and buffer size are ignored here; Android checks them.
        /// </summary>
        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            SampleRate = sampleRateInHz;
            ChannelCount = channelConfig == ChannelIn.Stereo ? 2 : 1;
        }

        // Stand-in: true while some app records ("[mic] recording" on the phone).
        public static event EventHandler<bool> Microphone;

        // Stand-in: what the microphone hears; false = silence.
        public static bool HearsTone { get; set; } = true;

        public int SampleRate { get; }

        public int ChannelCount { get; }

        public RecordState RecordingState { get; private set; } = RecordState.Stopped;

        /// <summary>
        /// A tenth of a second of 16-bit samples here, so 44100 Hz mono gives 8820; Android's value
        /// depends on the device.
        /// </summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            return sampleRateInHz / 10 * 2 * (channelConfig == ChannelIn.Stereo ? 2 : 1);
        }

        public void StartRecording()
        {
            if (RecordingState == RecordState.Recording)
            {
                return;
            }
            _samplesRead = 0;
            _clock.Restart();
            RecordingState = RecordState.Recording;
            Microphone?.Invoke(this, true);
        }

        // Blocks until the microphone has heard as many samples as asked for; returns the bytes read (0 once stopped).
        public int Read(byte[] audioData, int offsetInBytes, int sizeInBytes)
        {
            var frames = sizeInBytes / (2 * ChannelCount);
            if (RecordingState != RecordState.Recording || frames == 0)
            {
                return 0;
            }
            var due = (_samplesRead + frames) * 1000 / SampleRate - _clock.ElapsedMilliseconds;
            if (due > 0)
            {
                Thread.Sleep((int)due);
            }
            for (var i = 0; i < frames; i++)
            {
                var sample = HearsTone ? (short)(8000 * Math.Sin(2 * Math.PI * 440 * (_samplesRead + i) / SampleRate)) : (short)0;
                for (var c = 0; c < ChannelCount; c++)
                {
                    var at = offsetInBytes + (i * ChannelCount + c) * 2;
                    audioData[at] = (byte)sample;
                    audioData[at + 1] = (byte)(sample >> 8);
                }
            }
            _samplesRead += frames;
            return frames * 2 * ChannelCount;
        }

        public void Stop()
        {
            if (RecordingState != RecordState.Recording)
            {
                return;
            }
            RecordingState = RecordState.Stopped;
            _clock.Reset();
            Microphone?.Invoke(this, false);
        }

        public void Release() => Stop();

        protected override void Dispose(bool disposing)
        {
            Stop();
            base.Dispose(disposing);
        }
    }
}
