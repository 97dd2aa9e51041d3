/*
 * Records a voice message on the simulated phone, uploads it and plays it back, checking the
 * server copy, the attachment and the speaker events. OpenRecorder signs in through
 * NotificationEditTests' helpers, opens Facilities Check for editing, steps through three pages to
 * the record page and returns the phone for the test to dispose. The uploaded audio is compared
 * byte for byte with the file the recorder wrote. Its length, read from the WAV header by
 * Milliseconds, both bounds the recording and builds the length text expected in the speaker
 * events.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alrerel.AudioRecorder;
using Alrerel.Device;
using Alrerel.Interfaces;
using Alrerel.Resources;
using Splat;
using Xunit;

namespace Alrerel.Tests
{
    // Job 12: a voice message recorded from the microphone, uploaded, attached to the message and played back.
    public class VoiceMessageTests
    {
        [Fact]
        public Task ARecordingIsUploadedAsAWavOfItsLengthAttachedAndPlayedBack() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenRecorder();
            // The first tap raises the microphone prompt, and the second tap, once the timer
            // shows, ends the recording.
            phone.Tap("ic_record.png");
            phone.Do("answer allow");
            phone.Shows("] 00:57");
            phone.Tap("ic_record.png");
            // Playing the recording back counts as the review; the last test skips this tap and
            // the upload is refused.
            phone.Tap("ic_play_circle_outline.png");
            phone.Tap($"( {Strings.upload} )");
            phone.Shows("] recording.wav");

            var voice = server.Store.Read(st => NotificationEditTests.Org(st).VoiceFiles.Last());
            var recorded = File.ReadAllBytes(new AudioRecorderService().GetAudioFilePath());
            Assert.Equal(recorded, voice.Audio);
            // The length must fall between 2500 and 2999 ms.
            var milliseconds = Milliseconds(voice.Audio);
            Assert.InRange(milliseconds, 2500, 2999);
            // The current edited notification is read once, and its single verbiage item must
            // point at the uploaded file.
            var attached = phone.Run(() => Locator.Current.GetService<IAppState>().EditNotification.Take(1).Wait().Graph.Root.Verbiage.Single());
            Assert.Equal(voice.Id, attached.VoiceFileId);

            phone.Tap("ic_play_circle_filled_white");
            phone.Shows("[PlayAudioPage]");
            Assert.Contains("] slider 0 (0-2)\n", phone.Screen());
            phone.Tap("ic_play_circle_outline");
            // For example, 2600 ms becomes "2.6", formatted with the invariant culture so the text
            // matches the speaker event whatever the machine's locale.
            var length = (milliseconds / 1000.0).ToString("0.0", CultureInfo.InvariantCulture);
            Assert.Contains($"[speaker] playing Audio.wav from 0.0 s of {length} s", phone.Events);
            phone.Tap("ic_pause_circle_outline");
            Assert.Equal("[speaker] paused", phone.Events.Last());
            phone.Tap("ic_volume_down");
            // Typing 2 into the 0–10 volume control gives 20%.
            phone.Type("(0-10)", "2");
            Assert.Equal("[speaker] volume 20%", phone.Events.Last());
            // Moving the slider to 1 restarts playback from 1.0 s.
            phone.Type("(0-2)", "1");
            Assert.Equal($"[speaker] playing Audio.wav from 1.0 s of {length} s", phone.Events.Last());
            phone.Tap("ic_stop");
            phone.Shows("] 0:00\n");
            Assert.False(phone.Run(() => Xamarin.Forms.Application.Current.MainPage.Descendants().OfType<Notifications.PlayAudioPage>().Single().ViewModel.IsPlaying));
            // Stopped, it plays again from the start.
            phone.Tap("ic_play_circle_outline");
            Assert.Equal($"[speaker] playing Audio.wav from 0.0 s of {length} s", phone.Events.Last());
            Assert.Empty(phone.Crashes);
            return Task.CompletedTask;
        });

        [Fact]
        public Task RecordingWithoutTheMicrophonePermissionShowsThePagesAlert() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenRecorder();
            phone.Tap("ic_record.png");
            phone.Do("answer deny");
            phone.Shows(Strings.microphone_message);
            Assert.Contains(Strings.microphone_title, phone.Screen());
            Assert.DoesNotContain("[mic] recording", phone.Events);
            return Task.CompletedTask;
        });

        [Fact]
        public Task ARecordingNotReviewedIsNotUploaded() => PhoneSteps.WithServer(server =>
        {
            using var phone = OpenRecorder();
            // The count is taken before recording so that the later comparison shows no new file
            // was stored.
            var voices = server.Store.Read(st => NotificationEditTests.Org(st).VoiceFiles.Count);
            phone.Tap("ic_record.png");
            phone.Do("answer allow");
            phone.Shows("] 00:59");
            phone.Tap("ic_record.png");
            phone.Tap($"( {Strings.upload} )");
            phone.Shows(Strings.you_must_review_your_recording_before_uploading);
            Assert.Equal(voices, server.Store.Read(st => NotificationEditTests.Org(st).VoiceFiles.Count));
            return Task.CompletedTask;
        });

        // The record page of Facilities Check's message.
        private static Phone OpenRecorder()
        {
            var phone = NotificationEditTests.SignedIn();
            NotificationEditTests.EditFacilitiesCheck(phone);
            phone.Tap($"( {Strings.next} )");
            phone.Tap($"( {Strings.next} )");
            phone.Tap($"( {Strings.next} )");
            phone.Tap("] " + Strings.record);
            phone.Shows("[RecordAudioPage]");
            return phone;
        }

        // The length of a PCM WAV from its header.
        private static long Milliseconds(byte[] wav)
        {
            using var reader = new BinaryReader(new MemoryStream(wav));
            // In the canonical PCM WAV header, the byte rate starts at offset 28.
            reader.ReadBytes(28);
            var byteRate = reader.ReadInt32();
            // The 8 skipped bytes are the block align, the bits per sample and the data chunk id,
            // which brings the reader to the data size at offset 40.
            reader.ReadBytes(8);
            // For example, a data size of 220500 at a byte rate of 88200 gives 2500 ms; 1000L
            // keeps the multiplication in long so large sizes don't overflow int.
            return reader.ReadInt32() * 1000L / byteRate;
        }
    }
}
