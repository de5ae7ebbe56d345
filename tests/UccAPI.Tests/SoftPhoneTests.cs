/*
 * Runs the soft phone through the client against the servers. With a licence granted through
 * SoftPhoneLicense, login registers the soft phone, a call runs on it, and logout unregisters it;
 * without a licence, registration never starts. The audio tests use a client that is created but
 * not logged in, and they query, test and order its audio devices. WriteWave makes the temporary
 * sound file the playback test needs, and that test deletes it. The class is in the "servers"
 * collection, so xUnit does not run its tests in parallel with other tests of that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UccAPI;
using UccSipPhone;
using Xunit;

namespace UccAPI.Tests
{
    [Collection("servers")]
    public class SoftPhoneTests
    {
        /// <summary>
        /// With the soft phone licence, Alice's soft phone registers at login, carries a call to her mailbox (muted, levels,
        /// signal) and is unregistered at logout.
        /// </summary>
        [Fact]
        public void SoftPhoneRegistersCarriesACallAndLogsOut()
        {
            // The licence is granted before the login, which is where the soft phone is registered
            // or not; leaving the block revokes it for alice again.
            using (new SoftPhoneLicense("alice"))
            {
                var alice = TestClient.LoggedIn("alice", chat: false, softPhone: true);
                Assert.True(alice.Connection.IsSoftPhoneLicensed);
                Assert.Equal(UccSipConnectionState.LoggedIn, alice.Connection.SipConnectionState());
                Assert.True(alice.Connection.PhoneClient.IsSoftPhoneRegistered);
                // The registered device name is the same string passed as the phone at the next
                // call, so the call is placed on the soft phone.
                Assert.Equal("SIP/101-soft", alice.Connection.PhoneClient.SipDeviceNameWithPrefix);

                string callId = alice.Connection.PlaceCallWithPhoneEx("8101", "SIP/101-soft", UccPhoneNumberSource.IsFromUnknownSource, false);
                // Waiting for both the voicemail-main state and HasLocalSipPhoneCall makes sure
                // the call reached the mailbox and runs in the local soft phone, which the mute,
                // level and statistics calls below act on.
                alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateVoicemailMain
                    && e.Call.HasLocalSipPhoneCall);
                alice.Connection.PhoneClient.SetTxMute(callId, true);
                // Muting is reported through a state event, so the test waits for the event
                // showing IsSipCallMuted rather than reading the flag at once.
                Assert.True(alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.IsSipCallMuted).Call.IsSipCallMuted);
                alice.Connection.PhoneClient.SetRxLevel(callId, 0.5f);
                // Only the success of reading the RTP counters is checked; the four counts are
                // discarded.
                Assert.True(alice.Connection.PhoneClient.GetRtpStats(callId, out uint txPackets, out uint rxPackets, out uint txLoss, out uint rxLoss));
                alice.Connection.HangupCall(callId);
                alice.WaitFor<UccCallRemovedEvent>(e => e.CallId == callId);

                alice.Connection.Logout();
                UccServerConnectionStateEvent loggedOut = alice.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.LoggedOut);
                // The LoggedOut event reports SIP as disconnected, and the soft phone is
                // unregistered by then.
                Assert.False(loggedOut.SipConnected);
                Assert.False(alice.Connection.PhoneClient.IsSoftPhoneRegistered);
                alice.Dispose();
            }
        }

        /// <summary>Without the licence (the stand-in grants it to nobody by itself) a login asking for the soft phone is not
        /// licensed and never starts the soft phone's registration.</summary>
        [Fact]
        public void UnlicensedLoginRegistersNoSoftPhone()
        {
            // Built by hand instead of with TestClient.LoggedIn, so the settings can ask for the
            // soft phone while no licence is granted.
            var alice = new TestClient("alice");
            UccConnectionSettings settings = TestClient.Settings("alice", "alice123");
            settings.UseChatClient = false;
            settings.UseSoftPhone = true;
            alice.Connection.Login(settings, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
            alice.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.Online);
            Assert.False(alice.Connection.IsSoftPhoneLicensed);

            // Logout waits for the login to finish: every SIP state the login set has been reported by then.
            alice.Connection.Logout();
            alice.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.LoggedOut);
            // Every connection state event gathered during login and logout reports SIP as
            // Disconnected, so no registration began at any point.
            Assert.All(alice.Events<UccServerConnectionStateEvent>(), e => Assert.Equal(UccSipConnectionState.Disconnected, e.SipConnectionState));
            Assert.False(alice.Connection.PhoneClient.IsSoftPhoneRegistered);
            alice.Connection.Dispose();
        }

        /// <summary>A wave file of that many milliseconds of silence (8 kHz, 8 bit, mono) in the temp folder.</summary>
        internal static string WriteWave(int milliseconds)
        {
            // A fresh GUID in the name keeps repeated or concurrent runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "UccAPI.Tests-" + Guid.NewGuid().ToString("N") + ".wav");
            // At 8000 samples per second, one millisecond is 8 one-byte samples; 300 ms gives 2400
            // samples.
            int samples = 8 * milliseconds;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                // RIFF header: the chunk size 36 + data length is the file size minus the 8 bytes
                // of "RIFF" and this field, e.g. 2436 for 2400 samples.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples); writer.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk is 16 bytes: PCM format 1, one channel, 8000 samples per second,
                // and 8000 bytes per second (8000 × 1 channel × 1 byte).
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(8000);
                // Block align is 1 byte at 8 bits per sample, followed by the data chunk header
                // with its byte count.
                writer.Write((short)1); writer.Write((short)8); writer.Write("data".ToCharArray()); writer.Write(samples);
                // 8-bit PCM samples are unsigned, so 128 is the zero line and the whole file is
                // silence.
                writer.Write(Enumerable.Repeat((byte)128, samples).ToArray());
            }
            return path;
        }

        /// <summary>The engine's audio devices are listed and tested; notification and test sounds play on them.</summary>
        [Fact]
        public void AudioDevicesAreListedTestedAndPlayed()
        {
            // At 300 ms the notification sound ends well inside the 5 second wait below.
            string wave = WriteWave(300);
            var client = new TestClient("alice");
            try
            {
                UccPhoneClient phone = client.Connection.PhoneClient;
                // The lists start null and are filled through ref by the getters.
                List<UccSipAudioDevice> microphones = null, speakers = null, ringers = null;
                phone.GetAvailableMicrophoneDevices(ref microphones);
                phone.GetAvailableSpeakersDevices(ref speakers);
                phone.GetAvailableRingingDevices(ref ringers);
                Assert.Equal(new[] { "Microphone" }, microphones.Select(d => d.Name));
                Assert.Equal(new[] { "Speaker" }, speakers.Select(d => d.Name));
                // The ringing device is checked by id; 2 is also the current speaker id asserted
                // below.
                Assert.Equal(new[] { 2 }, ringers.Select(d => d.DeviceId));
                int microphoneId = 0, speakersId = 0;
                phone.GetCurrentVoiceDevices(ref microphoneId, ref speakersId);
                // The current microphone is 1 and the speakers are 2; these ids drive the device
                // tests below.
                Assert.Equal(new[] { 1, 2 }, new[] { microphoneId, speakersId });

                phone.SystestPlayTone(speakersId);
                UccSipAudioTestResult result = null;
                // The device test passes from the speaker to the microphone and fails with output
                // and input swapped, so the argument order matters.
                Assert.True(phone.SystestAudioDeviceTest(speakersId, microphoneId, ref result));
                Assert.False(phone.SystestAudioDeviceTest(microphoneId, speakersId, ref result));

                phone.PlayNotificationSound(wave);
                Assert.True(phone.IsNotificationSoundPlaying());
                phone.PlayTestSound(wave, speakersId, true);
                Assert.True(phone.IsTestSoundPlaying());
                // Playing a test sound on the microphone id throws, and afterwards no test sound
                // plays, so the one just started on the speaker is no longer playing either.
                Assert.Throws<ArgumentException>(() => phone.PlayTestSound(wave, microphoneId, false));
                Assert.False(phone.IsTestSoundPlaying());
                // SpinUntil gives up after 5 seconds without throwing; the assertion that follows
                // turns a timeout into a failure.
                SpinWait.SpinUntil(() => !phone.IsNotificationSoundPlaying(), 5000);
                Assert.False(phone.IsNotificationSoundPlaying());
            }
            finally
            {
                // Runs even when an assertion fails, so the connection is released and the wave
                // file is removed.
                client.Connection.Dispose();
                File.Delete(wave);
            }
        }

        /// <summary>Saved device names come first (missing ones marked), then the others; renamed devices are found by part of
        /// the name; when none is found, all devices of the kind are offered.</summary>
        [Fact]
        public void DeviceListFollowsSavedOrder()
        {
            var client = new TestClient("alice");
            try
            {
                List<UccSipAudioDevice> devices = null;
                // Saved names are separated by "|". "Headset" matches no device yet is listed
                // first and marked not plugged in, ahead of the connected speaker.
                client.Connection.PhoneClient.GetAvailableDevices(ref devices, "Headset|Speaker", false, true);
                Assert.Equal(new[] { "Headset (not plugged in)", "Speaker" }, devices.Select(d => d.FriendlyName));
                Assert.Equal(new[] { false, true }, devices.Select(d => d.IsPluggedIn));

                // With these flags "Micro" finds the microphone by part of its name, while "Gone"
                // yields no entry, unlike the missing headset above.
                client.Connection.PhoneClient.GetAvailableDevices(ref devices, "Micro|Gone", true, false);
                Assert.Equal(new[] { "Microphone" }, devices.Select(d => d.Name));
                Assert.True(devices.Single().IsPluggedIn);

                // No saved name matches, so the list falls back to every device of the kind, here
                // only the speaker.
                client.Connection.PhoneClient.GetAvailableDevices(ref devices, "Gone", false, true);
                Assert.Equal(new[] { "Speaker" }, devices.Select(d => d.Name));
            }
            finally
            {
                client.Connection.Dispose();
            }
        }
    }
}
