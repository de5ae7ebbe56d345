/*
 * Tests the client's busy light and headset support against simulated devices plugged in within
 * the test process, with real server logins. Each test changes shared state: plugged devices,
 * values under the client's machine registry key, files beside the test binaries and a child
 * process. It undoes these in finally blocks or Dispose, and SetClientFlag's returned values let
 * the registry be put back as it was. Progress is checked by polling device properties or the
 * child process's output, and by the peer client's call events. Each call is ended and its removal
 * awaited before the next is placed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BusylightSDK;
using Interop.Plantronics;
using JabraHidTelephonyApi;
using Microsoft.Win32;
using UccAPI;
using Xunit;

namespace UccAPI.Tests
{
    /// <summary>
    /// Headsets and lights through the device stand-ins, plugged in here in-process (no environment variables).
    /// </summary>
    [Collection("servers")]
    public class DeviceTests
    {
        private static void Until(Func<bool> condition, string what)
        {
            // Polls for up to 15 s and fails the test with the description, rather than throwing a
            // TimeoutException.
            Assert.True(SpinWait.SpinUntil(condition, 15000), what);
        }

        /// <summary>Alice's light: green while available, flashing red with its sound while a call rings, red in a call.</summary>
        [Fact]
        public void BusyLightFollowsTheTelephonyState()
        {
            using (var bob = TestClient.LoggedIn("bob", chat: false))
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            {
                // The light is plugged before the client is told to use it, and the finally
                // unplugs it whatever fails.
                BusylightDevice light = BusylightDevice.Plug("Busylight Omega");
                UccPhoneClient phone = alice.Connection.PhoneClient;
                try
                {
                    // Sound and volume are set first. The ringing check below expects exactly
                    // these values on the light.
                    phone.BusyLightRingingSound = "OpenOffice";
                    phone.BusyLightRingingVolume = 80;
                    phone.UseBusyLight = true;
                    Until(() => light.Color.Green == 255 && light.Color.Red == 0, "green when enabled while available");

                    // Bob calls 101, which rings alice, so her light must alert.
                    string callId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => light.IsAlerting && light.Color.Red == 255 && light.AlertSound == "OpenOffice" && light.AlertVolume == 80, "alerting while ringing");
                    bob.WaitFor<UccNewCallEvent>(e => e.Call.UciCallId == callId); // a call the client does not know yet is not hung up
                    bob.Connection.HangupCall(callId);
                    Until(() => !light.IsAlerting && light.Color.Green == 255, "green again");

                    // Alice's own outgoing call turns the light steady red, not alerting.
                    callId = alice.Connection.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => !light.IsAlerting && light.Color.Red == 255 && light.Color.Green == 0, "red in a call");
                    alice.Connection.HangupCall(callId);
                    Until(() => light.Color.Green == 255, "green after the call");

                    phone.UseBusyLight = false;
                    Until(() => light.Color.IsOff, "off when disabled");
                }
                finally
                {
                    // Disabled again here so that a failed assertion does not leave the client
                    // driving the light.
                    phone.UseBusyLight = false;
                    light.Unplug();
                }
            }
        }

        /// <summary>
        /// The Sennheiser SDK process stand-in, started from the build's output and put where the client looks for
        /// it; it reports what it is asked and takes the user's actions on its standard input.
        /// </summary>
        private sealed class SennheiserSdk : IDisposable
        {
            /// <summary>
            /// The child process runs the built executable under mono. Its standard input carries
            /// button presses and its output is collected in m_lines.
            /// </summary>
            private readonly Process m_process;
            private readonly List<string> m_lines = new List<string>();
            /// <summary>
            /// The copy is placed for the client to find, deleted again in Dispose. The process
            /// itself runs from the build path.
            /// </summary>
            private readonly string m_copy;

            public SennheiserSdk()
            {
                // Goes up from the test's output folder to the device project's Debug net48 build.
                string sdk = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    "../../../../../stubs/Devices/SennheiserSdk/bin/Debug/net48/SenncomSDK.exe"));
                m_copy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sennheiser", "SenncomSDK.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(m_copy));
                File.Copy(sdk, m_copy, true);
                m_process = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + sdk + "\"")
                    { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true } };
                // Output arrives on another thread. A null line at the end of the stream is stored
                // as an empty string.
                m_process.OutputDataReceived += (sender, e) =>
                {
                    lock (m_lines)
                    {
                        m_lines.Add(e.Data ?? string.Empty);
                    }
                };
                m_process.Start();
                // Without BeginOutputReadLine the handler would receive no lines.
                m_process.BeginOutputReadLine();
                // Until "Listening" appears the client could not connect, so the process is killed
                // rather than left running.
                if (!SpinWait.SpinUntil(() => Said("Listening"), 15000))
                {
                    m_process.Kill();
                    throw new TimeoutException("Sennheiser SDK does not listen");
                }
            }

            /// <summary>At least that many lines of its output start with text.</summary>
            public bool Said(string text, int times = 1)
            {
                lock (m_lines)
                {
                    // Counts matching lines, so Said("<- ReqIncomingCall", 2) becomes true only at
                    // the second incoming call.
                    return m_lines.FindAll(l => l.StartsWith(text)).Count >= times;
                }
            }

            public void Press(string action)
            {
                m_process.StandardInput.WriteLine(action);
            }

            public void Dispose()
            {
                // Asks the process to quit, waits at most 10 s, then removes the copy.
                Press("quit");
                m_process.WaitForExit(10000);
                File.Delete(m_copy);
            }
        }

        /// <summary>Sets (value 1) or, with null, removes a value of the client's machine key; returns the value before.</summary>
        private static object SetClientFlag(string name, object value)
        {
            // CreateSubKey opens the key or creates it under the local machine hive.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT"))
            {
                // Null when the value is absent. Passing it back later therefore deletes the
                // value, which restores the state before in either case.
                object before = key.GetValue(name);
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    // Stored as a DWORD, the type the flags are written with here.
                    key.SetValue(name, value, RegistryValueKind.DWord);
                }
                return before;
            }
        }

        /// <summary>
        /// Jabra, Plantronics and Sennheiser headsets on alice's desktop client ring with a call to her soft phone;
        /// the buttons of each answer the call or end it. The client finds the SDKs by their registry flags and files.
        /// </summary>
        [Fact]
        public void HeadsetButtonsAnswerAndEndSoftPhoneCalls()
        {
            // An empty file with the API's DLL name. It is created only if missing, and ownMarker
            // ensures that only a file made here is deleted.
            string marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JabraHidTelephonyApi.dll");
            bool ownMarker = !File.Exists(marker);
            if (ownMarker)
            {
                File.WriteAllBytes(marker, new byte[0]);
            }
            // The previous flag values are kept for the finally to restore.
            object jabraFlag = SetClientFlag("InstalledGnNetcomSDK", 1);
            object plantronicsFlag = SetClientFlag("InstalledPlantronicsSDK", 1);
            object sennheiserFlag = SetClientFlag("InstalledSennheiserSDK", 1);
            HidTelephonyDevice jabra = HidTelephonyDevice.Plug("Jabra Evolve 65");
            COMSessionManager.AttachHeadset("Plantronics Voyager");
            string wave = SoftPhoneTests.WriteWave(2000);
            var license = new SoftPhoneLicense("alice");
            // Kept outside the using so the finally can switch alice back and dispose her if the
            // test fails before she is disposed.
            TestClient alice = null;
            try
            {
                using (var sennheiser = new SennheiserSdk())
                using (var bob = TestClient.LoggedIn("bob", chat: false))
                {
                    // Alice logs in by hand with the soft phone on and chat off, instead of
                    // through the LoggedIn helper.
                    alice = new TestClient("alice", headless: false);
                    UccConnectionSettings settings = TestClient.Settings("alice", "alice123");
                    settings.UseChatClient = false;
                    settings.UseSoftPhone = true;
                    alice.Connection.Login(settings, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
                    // SIP must be connected before the ringing sound and the primary phone are
                    // set.
                    alice.WaitFor<UccServerConnectionStateEvent>(e => e.SipConnected);
                    alice.Connection.SetRingingSound(true, wave, wave);
                    // With the soft phone primary, bob's calls to 101 ring it and the headsets.
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101-soft");
                    alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101-soft");
                    Until(() => sennheiser.Said("-> EvtHeadsetConnected"), "Sennheiser SDK connected");

                    string callId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => jabra.IsLocked && jabra.IsRinging && !jabra.IsOffHook, "Jabra rings");
                    // The caller's name is shown when the server's call state came before the soft phone's INVITE.
                    Until(() => COMSessionManager.RingingCallId != -1, "Plantronics rings");
                    Until(() => sennheiser.Said("<- ReqIncomingCall"), "Sennheiser rings");
                    // The ringing sound plays: notifications keep quiet meanwhile.
                    alice.Connection.PhoneClient.PlayNotificationSound(wave);
                    // Expected to be false because the ringing sound is playing at that moment.
                    Assert.False(alice.Connection.PhoneClient.IsNotificationSoundPlaying());

                    // Pressing the hook switch answers, which bob sees as CallStateConnected.
                    jabra.Press(ButtonId.HookSwitch, true);
                    bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateConnected);
                    Until(() => jabra.IsOffHook && !jabra.IsRinging, "Jabra in the call");
                    Until(() => COMSessionManager.ActiveCallId != -1 && COMSessionManager.RingingCallId == -1, "Plantronics in the call");
                    alice.Connection.PhoneClient.PlayNotificationSound(wave);
                    // In a connected call nothing else is playing, so the notification sound does
                    // play.
                    Assert.True(alice.Connection.PhoneClient.IsNotificationSoundPlaying());
                    // The end button of the COM headset hangs up, and bob sees the call removed.
                    COMSessionManager.PressEnd();
                    bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == callId);
                    Until(() => !jabra.IsOffHook && COMSessionManager.ActiveCallId == -1, "headsets idle");

                    callId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    // The second incoming call is the second "<- ReqIncomingCall" line.
                    Until(() => COMSessionManager.RingingCallId != -1 && jabra.IsRinging && sennheiser.Said("<- ReqIncomingCall", 2), "ringing again");
                    // Typed on the child process's standard input as the user's accept.
                    sennheiser.Press("accept");
                    bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateConnected);
                    Until(() => jabra.IsOffHook, "Jabra in the second call");
                    // Releasing the hook switch ends the second call.
                    jabra.Press(ButtonId.HookSwitch, false);
                    bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == callId);

                    callId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => COMSessionManager.RingingCallId != -1, "ringing a third time");
                    // This time the COM headset answers.
                    COMSessionManager.PressAccept();
                    bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateConnected);
                    // Each call answered has been reported to the Sennheiser headset as accepted.
                    Until(() => sennheiser.Said("<- ReqInCallAccepted", 3), "Sennheiser in the third call");
                    // The child process's end button hangs up the third call.
                    sennheiser.Press("end");
                    bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == callId);

                    // The client that ends signs its soft phone off the Sennheiser SDK before it disconnects.
                    alice.ClearEvents();
                    // The primary phone is set back to the desk phone, and confirmed, before alice
                    // disconnects.
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101");
                    alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101");
                    // Set to null so the finally does not dispose alice a second time.
                    alice.Dispose();
                    alice = null;
                    Until(() => sennheiser.Said("<- ReqSFLoggedOut") && sennheiser.Said("<- ReqTerminateConnection"), "Sennheiser signed off");
                }
            }
            finally
            {
                // Still set only when the try failed before alice was disposed, so her primary
                // phone is switched back here first.
                if (alice != null)
                {
                    alice.ClearEvents();
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101");
                    alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101");
                    alice.Dispose();
                }
                license.Dispose();
                jabra.Unplug();
                COMSessionManager.DetachHeadset();
                File.Delete(wave);
                if (ownMarker)
                {
                    File.Delete(marker);
                }
                // Null restores an absent flag by deleting it.
                SetClientFlag("InstalledGnNetcomSDK", jabraFlag);
                SetClientFlag("InstalledPlantronicsSDK", plantronicsFlag);
                SetClientFlag("InstalledSennheiserSDK", sennheiserFlag);
            }
        }
    }
}
