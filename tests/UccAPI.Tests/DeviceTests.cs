using System;
using System.IO;
using System.Threading;
using BusylightSDK;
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
            Assert.True(SpinWait.SpinUntil(condition, 15000), what);
        }

        /// <summary>Alice's light: green while available, flashing red with its sound while a call rings, red in a call.</summary>
        [Fact]
        public void BusyLightFollowsTheTelephonyState()
        {
            using (var bob = TestClient.LoggedIn("bob", chat: false))
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            {
                BusylightDevice light = BusylightDevice.Plug("Busylight Omega");
                UccPhoneClient phone = alice.Connection.PhoneClient;
                try
                {
                    phone.BusyLightRingingSound = "OpenOffice";
                    phone.BusyLightRingingVolume = 80;
                    phone.UseBusyLight = true;
                    Until(() => light.Color.Green == 255 && light.Color.Red == 0, "green when enabled while available");

                    string callId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => light.IsAlerting && light.Color.Red == 255 && light.AlertSound == "OpenOffice" && light.AlertVolume == 80, "alerting while ringing");
                    bob.Connection.HangupCall(callId);
                    Until(() => !light.IsAlerting && light.Color.Green == 255, "green again");

                    callId = alice.Connection.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => !light.IsAlerting && light.Color.Red == 255 && light.Color.Green == 0, "red in a call");
                    alice.Connection.HangupCall(callId);
                    Until(() => light.Color.Green == 255, "green after the call");

                    phone.UseBusyLight = false;
                    Until(() => light.Color.IsOff, "off when disabled");
                }
                finally
                {
                    phone.UseBusyLight = false;
                    light.Unplug();
                }
            }
        }

        /// <summary>
        /// A Jabra headset on alice's desktop client: it rings with a call to her soft phone, its hook button
        /// answers the call and ends it. The client finds the SDK by its registry flag and its DLL.
        /// </summary>
        [Fact]
        public void JabraHookAnswersAndEndsASoftPhoneCall()
        {
            const string clientKey = @"SOFTWARE\CYTEREN\UC_CLIENT";
            string marker = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JabraHidTelephonyApi.dll");
            bool ownMarker = !File.Exists(marker);
            object installed;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(clientKey))
            {
                installed = key.GetValue("InstalledGnNetcomSDK");
                key.SetValue("InstalledGnNetcomSDK", 1, RegistryValueKind.DWord);
            }
            if (ownMarker)
            {
                File.WriteAllBytes(marker, new byte[0]);
            }
            HidTelephonyDevice headset = HidTelephonyDevice.Plug("Jabra Evolve 65");
            string wave = SoftPhoneTests.WriteWave(2000);
            TestClient alice = null;
            try
            {
                using (var bob = TestClient.LoggedIn("bob", chat: false))
                {
                    alice = new TestClient("alice", headless: false);
                    UccConnectionSettings settings = TestClient.Settings("alice", "alice123");
                    settings.UseChatClient = false;
                    settings.UseSoftPhone = true;
                    alice.Connection.Login(settings, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
                    alice.WaitFor<UccServerConnectionStateEvent>(e => e.SipConnected);
                    alice.Connection.SetRingingSound(true, wave, wave);
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101-soft");
                    alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101-soft");

                    string callId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                    Until(() => headset.IsLocked && headset.IsRinging && !headset.IsOffHook, "headset rings");
                    // The ringing sound plays: notifications keep quiet meanwhile.
                    alice.Connection.PhoneClient.PlayNotificationSound(wave);
                    Assert.False(alice.Connection.PhoneClient.IsNotificationSoundPlaying());

                    headset.Press(ButtonId.HookSwitch, true);
                    bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateConnected);
                    Until(() => headset.IsOffHook && !headset.IsRinging, "headset in the call");
                    alice.Connection.PhoneClient.PlayNotificationSound(wave);
                    Assert.True(alice.Connection.PhoneClient.IsNotificationSoundPlaying());

                    headset.Press(ButtonId.HookSwitch, false);
                    bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == callId);
                    Until(() => !headset.IsOffHook, "headset back on hook");
                }
            }
            finally
            {
                if (alice != null)
                {
                    alice.ClearEvents();
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101");
                    alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101");
                    alice.Dispose();
                }
                headset.Unplug();
                File.Delete(wave);
                if (ownMarker)
                {
                    File.Delete(marker);
                }
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(clientKey))
                {
                    if (installed == null)
                    {
                        key.DeleteValue("InstalledGnNetcomSDK", false);
                    }
                    else
                    {
                        key.SetValue("InstalledGnNetcomSDK", installed);
                    }
                }
            }
        }
    }
}
