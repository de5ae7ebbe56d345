/*
 * Drives video end to end in a soft phone call. InCall logs alice into the main window with her
 * soft phone as primary phone, logs bob in as a second client, connects a call from bob to alice,
 * and only then hands the window, alice's connection, bob and bob's call id to a test. Each test
 * reaches forms in Application.OpenForms through form.Invoke, because WinForms controls belong to
 * the GUI thread, and polls with ClientTestSupport.WaitUntil, because the GUI reacts to events
 * later. Both tests hang up at bob, which InCall needs when it waits for bob's call to be removed;
 * its finally block restores alice's primary phone and closes the window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using UccAPI;
using UccAPI.Tests;
using UcClient.Properties;
using Xunit;
using static UcClient.Tests.CallTests;

namespace UcClient.Tests
{
   /// <summary>
   /// Video in a call between alice's soft phone in the client and bob's soft phone (an in-process
   /// client), behind the soft phone licence; the SIP engine stand-in carries no media, only the
   /// video signalling.
   /// </summary>
   public sealed class VideoTests
   {
      [Fact]
      public void BobsVideoOpensThePeerVideoPanelWhichClosesWithTheCall()
      {
         InCall((form, alice, bob, bobCallId) =>
         {
            // Before bob adds video, the peer video panel may not exist yet or may exist hidden;
            // either state passes.
            FormPeerVideo panel = (FormPeerVideo)form.Invoke(new Func<FormPeerVideo>(() => Application.OpenForms.OfType<FormPeerVideo>().SingleOrDefault()));
            Assert.True(panel == null || !IsVisible(form, panel));
            bob.Connection.PhoneClient.AddVideo(bobCallId, bob.Connection.PhoneClient.GetDefaultVideoDevice());
            // The panel is looked up again on each poll, since it may be created only when bob's
            // video arrives; the instance found is kept for the checks below.
            ClientTestSupport.WaitUntil(() => (panel = (FormPeerVideo)form.Invoke(new Func<FormPeerVideo>(() => Application.OpenForms.OfType<FormPeerVideo>().SingleOrDefault()))) != null
               && IsVisible(form, panel), "bob's video opens no panel at alice");
            // Only the first four characters are compared: bob's login id and the '@', leaving the
            // host part of the caption open.
            Assert.Equal("bob@", (string)form.Invoke(new Func<string>(() => panel.Text.Substring(0, 4))));

            bob.Connection.HangupCall(bobCallId);
            // Closing is checked on the same panel instance, so a hidden panel counts as closed.
            ClientTestSupport.WaitUntil(() => !IsVisible(form, panel), "the panel stays open after the call");
         });
      }

      [Fact]
      public void AliceSharesTheScreenChosenInTheMonitorPickerAndOffersBobTheControl()
      {
         InCall((form, alice, bob, bobCallId) =>
         {
            // PerformClick is queued with BeginInvoke inside the GUI call, so the click runs after
            // OnGui has returned and the test thread is free to wait for the monitor picker the
            // click opens.
            OnGui(form, () => Find<Button>(CallManager(form)).Single(b => b.Text == UccUtils.GetString("CallManagerButtonVideo"))
               .BeginInvoke(new MethodInvoker(() => Find<Button>(CallManager(form)).Single(b => b.Text == UccUtils.GetString("CallManagerButtonVideo")).PerformClick())));
            FormSelectMonitor picker = null;
            ClientTestSupport.WaitUntil(() => (picker = (FormSelectMonitor)form.Invoke(new Func<FormSelectMonitor>(() => Application.OpenForms.OfType<FormSelectMonitor>().SingleOrDefault()))) != null
               && (bool)form.Invoke(new Func<bool>(() => picker.Visible)), "no monitor picker");
            // Each tile carries its video device in Tag; the expected order puts the screen before
            // the camera.
            PictBoxButton[] tiles = (PictBoxButton[])form.Invoke(new Func<PictBoxButton[]>(() => Find<PictBoxButton>(picker).ToArray()));
            Assert.Equal(new[] { "Screen 1", "Camera" }, tiles.Select(t => ((UccSipPhone.UccSipVideoDevice)t.Tag).Name));
            // OnClick is non-public, so it is called by reflection on the tile's runtime type to
            // act as a user click on the first tile, the screen.
            OnGui(form, () => tiles[0].GetType().GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(tiles[0], new object[] { EventArgs.Empty }));

            // Bob receiving video shows the share has started before the sidebar is looked for.
            bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobCallId && e.Call.IsReceivingVideo);
            FormScreensharingSidebar sidebar = null;
            ClientTestSupport.WaitUntil(() => (sidebar = (FormScreensharingSidebar)form.Invoke(new Func<FormScreensharingSidebar>(() => Application.OpenForms.OfType<FormScreensharingSidebar>().SingleOrDefault()))) != null
               && IsVisible(form, sidebar), "no screen-sharing bar");
            OnGui(form, () => Find<Button>(sidebar).Single(b => b.Text == UccUtils.GetString("ScreensharingButtonRemoteControl")).PerformClick());
            // Bob checks the offer by alice's full login id, built from the network host setting.
            ClientTestSupport.WaitUntil(() => bob.Connection.RemoteControlAdapter.IsRemoteControlOfferedByPeer("alice@" + Settings.Default.NetworkHost), "alice's offer does not reach bob");
            bob.Connection.HangupCall(bobCallId);
            ClientTestSupport.WaitUntil(() => !IsVisible(form, sidebar), "the screen-sharing bar stays after the call");
         });
      }

      /// <summary>
      /// Reads Visible of any window on the GUI thread through the main window's Invoke.
      /// </summary>
      private static bool IsVisible(FormMain form, Form window)
      {
         return (bool)form.Invoke(new Func<bool>(() => window.Visible));
      }

      /// <summary>Bob calls alice from his soft phone and alice accepts on hers; then the test runs.</summary>
      private static void InCall(Action<FormMain, UccServerConnection, TestClient, string> test)
      {
         // The licence covers both users for the whole block, including the cleanup in finally.
         using (new SoftPhoneLicense("alice", "bob"))
         {
            ClientTestSupport.ProgramStart("alice", "alice123");
            // Set before the main window is created, so it starts with the soft phone in use.
            Settings.Default.UseSoftPhone = true;
            FormMain form = ClientTestSupport.RunMainWindow();
            UccServerConnection alice = null;
            try
            {
               using (TestClient bob = TestClient.LoggedIn("bob", softPhone: true))
               {
                  ClientTestSupport.WaitUntil(() => form.TelephonyConnected && form.SipConnected, "alice's soft phone is not registered");
                  alice = form.ServerConnection;
                  ClientTestSupport.WaitUntil(() => alice.PhoneClient.GetPhoneIds().Count != 0, "alice's phones are not read"); // a reading under way could overwrite the change
                  // Bob dials 101, alice's number; with the soft phone primary the call rings
                  // there, not on the desk phone SIP/101 restored in finally.
                  alice.PhoneClient.SetPrimaryPhoneId(alice.PhoneClient.SipDeviceNameWithPrefix);
                  ClientTestSupport.WaitUntil(() => alice.PhoneClient.IsSoftPhonePrimaryPhone, "the soft phone is not alice's phone");

                  string bobCallId = bob.Connection.PlaceCallWithPhoneEx("101", bob.Connection.PhoneClient.SipDeviceNameWithPrefix, UccPhoneNumberSource.IsFromUnknownSource, false);
                  UccCall atAlice = null;
                  // The call that has a local SIP phone call is the one ringing on alice's soft
                  // phone.
                  ClientTestSupport.WaitUntil(() => (atAlice = alice.GetActiveCalls().SingleOrDefault(c => c.HasLocalSipPhoneCall)) != null, "bob's call does not ring on alice's soft phone");
                  alice.AcceptCall(atAlice.UciCallId);
                  // Both ends are awaited in turn, since bob's connected event and alice's call
                  // list update arrive independently.
                  bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobCallId && e.Call.CallState == UccCallState.CallStateConnected);
                  ClientTestSupport.WaitUntil(() => alice.GetActiveCalls().Any(c => c.CallState == UccCallState.CallStateConnected), "alice's call is not connected");
                  test(form, alice, bob, bobCallId);
                  // Every test must end the call; this wait fails otherwise, and it keeps the
                  // finally block from restoring alice's phone while the call is still up.
                  bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == bobCallId);
               }
            }
            finally
            {
               // alice stays null when setup failed before her connection was taken; the restore
               // and its wait are then skipped.
               alice?.PhoneClient.SetPrimaryPhoneId("SIP/101");
               ClientTestSupport.WaitUntil(() => alice == null || alice.PhoneClient.PrimaryPhoneId == "SIP/101", "alice's desk phone is not back");
               ClientTestSupport.Close(form);
            }
         }
      }
   }
}
