/*
 * Telephony tests drive alice's main window, with bob as a TestClient in the same process whose
 * events can be waited for. Each test starts alice's client and acts on her window through OnGui
 * and Find. It then checks both bob's events and the rows of her call manager; those rows must
 * match the state text and call id that her own API connection reports for its single active call.
 * The first test dials from the dial field and then drives hold, resume and a blind transfer. The
 * second switches alice to the soft phone and rejects, then accepts, bob's calls from their
 * notices. The third dials and hangs up through hotkey messages. The soft phone test puts SIP/101
 * back as alice's primary phone before its form closes in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UccAPI;
using UccAPI.Tests;
using UcClient.Properties;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// Calls from the main window, logged in as alice (101); bob (102) is an in-process client whose
   /// desk phone answers.
   /// </summary>
   public sealed class CallTests
   {
      [Fact]
      public void DialFieldCallsBobThenTheCallManagerHoldsResumesAndTransfers()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         try
         {
            // Bob logs in after alice's window is up, and his client is disposed before her form
            // closes.
            using (TestClient bob = TestClient.LoggedIn("bob", chat: false))
            {
               UccServerConnection alice = WaitLoggedIn(form);
               OnGui(form, () =>
               {
                  QabDialWidget dialWidget = Find<QabDialWidget>(form).Single();
                  Button dial = Find<Button>(dialWidget).Single(b => b.Text == UccUtils.GetString("ButtonDial"));
                  dial.PerformClick(); // the empty field dials nothing
                  // The number goes in only after the click on the empty field, so the single
                  // new-call event at bob's, checked below, shows that the empty click placed no
                  // call.
                  Find<TextBox>(dialWidget).Single().Text = "102";
                  dial.PerformClick();
               });
               // Bob's event for the call from 101 carries the call id used to answer on his desk
               // phone and later to hang up.
               UccCall atBob = bob.WaitFor<UccNewCallEvent>(e => e.Call.PeerNumber == "101").Call;
               DeskPhone.Answer("bob", atBob.UciCallId);
               // WaitForRow requires alice to have exactly one active call, in the connected
               // state, with her row showing it.
               WaitForRow(form, alice, UccCallState.CallStateConnected);
               Assert.Single(bob.Events<UccNewCallEvent>());

               ClickCallManager(form, "CallManagerButtonHold");
               // Hold appears in the API as the parked state.
               WaitForRow(form, alice, UccCallState.CallStateParked);
               ClickCallManager(form, "CallManagerButtonResume");
               WaitForRow(form, alice, UccCallState.CallStateConnected);

               // blind transfer of bob to carol's number
               OnGui(form, () => Find<TextBox>(CallManager(form)).Single().Text = "103");
               ClickCallManager(form, "CallManagerButtonForward");
               // The transfer appears at bob's as a state change of the same call with the blind
               // transfer type; after that, alice's row goes away.
               bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == atBob.UciCallId && e.Call.ForwardType == UccForwardType.BLINDTRANSFER);
               ClientTestSupport.WaitUntil(() => Rows(form).Count == 0, "alice's call stays in the call manager");
               // After the transfer the call lives on at bob's, so he hangs it up and the test
               // waits for its removal.
               bob.Connection.HangupCall(atBob.UciCallId);
               bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == atBob.UciCallId);
            }
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void NoticeOfBobsCallAcceptsItOnTheSoftPhoneAndTheCallManagerHangsUp()
      {
         // The license object is disposed when the test ends, after the finally block has closed
         // the form.
         using (new SoftPhoneLicense("alice"))
         {
            ClientTestSupport.ProgramStart("alice", "alice123");
            // The setting is changed after ProgramStart but before the window runs.
            Settings.Default.UseSoftPhone = true;
            FormMain form = ClientTestSupport.RunMainWindow();
            UccServerConnection alice = null;
            try
            {
               using (TestClient bob = TestClient.LoggedIn("bob", chat: false))
               {
                  alice = WaitLoggedIn(form);
                  ClientTestSupport.WaitUntil(() => form.SipConnected, "alice's soft phone is not registered");
                  ClientTestSupport.WaitUntil(() => alice.PhoneClient.GetPhoneIds().Count != 0, "alice's phones are not read"); // a reading under way could overwrite the change
                  // This makes the soft phone alice's primary phone so that bob's calls reach it;
                  // the finally block undoes the change.
                  alice.PhoneClient.SetPrimaryPhoneId(alice.PhoneClient.SipDeviceNameWithPrefix);
                  ClientTestSupport.WaitUntil(() => alice.PhoneClient.IsSoftPhonePrimaryPhone, "the soft phone is not alice's phone");

                  // A call alice rejects from its notice ends at bob's and is no missed call.
                  string rejectedId = ClickNoticeOfBobsCall(form, alice, bob, "CallManagerButtonReject");
                  bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == rejectedId);
                  ClientTestSupport.WaitUntil(() => Rows(form).Count == 0, "the rejected call stays in the call manager");
                  // Formatting the missed-call text with an empty name leaves its fixed part,
                  // which must not appear in the balloon.
                  Assert.DoesNotContain(string.Format(UccUtils.GetString("MessageMissedCall"), string.Empty), ClientTestSupport.BalloonText(form));

                  // Bob calls again, and this time the notice's accept button answers.
                  string bobId = ClickNoticeOfBobsCall(form, alice, bob, "CallManagerButtonAccept");
                  bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobId && e.Call.CallState == UccCallState.CallStateConnected);
                  WaitForRow(form, alice, UccCallState.CallStateConnected);

                  ClickCallManager(form, "CallManagerButtonHangup");
                  bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == bobId);
                  ClientTestSupport.WaitUntil(() => Rows(form).Count == 0, "alice's call stays in the call manager");
                  Assert.DoesNotContain(string.Format(UccUtils.GetString("MessageMissedCall"), string.Empty), ClientTestSupport.BalloonText(form)); // an answered call is not missed
               }
            }
            finally
            {
               // alice is still null if the login wait failed; in that case nothing is reset, and
               // the following wait passes at once.
               alice?.PhoneClient.SetPrimaryPhoneId("SIP/101");
               ClientTestSupport.WaitUntil(() => alice == null || alice.PhoneClient.PrimaryPhoneId == "SIP/101", "alice's desk phone is not back");
               ClientTestSupport.Close(form);
            }
         }
      }

      /// <summary>Bob calls alice; the given button of the call's notice at alice's is clicked.</summary>
      private static string ClickNoticeOfBobsCall(FormMain form, UccServerConnection alice, TestClient bob, string buttonKey)
      {
         // The notice of this call: one an earlier call left open (a notice closes itself after 30 s) is not it.
         List<Form> before = (List<Form>)form.Invoke(new Func<List<Form>>(() => Application.OpenForms.Cast<Form>().ToList()));
         // The call id bob's connection returns is what identifies this call in his events.
         string bobId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
         // The notice is looked for only after the call has a local SIP leg at alice's.
         ClientTestSupport.WaitUntil(() => alice.GetActiveCalls().Any(c => c.HasLocalSipPhoneCall), "bob's call does not ring on alice's soft phone");
         List<Button> buttons = null;
         // A notice is any form other than the main window that was opened after the snapshot;
         // buttons with the requested text are collected across all of them.
         ClientTestSupport.WaitUntil(() => (buttons = (List<Button>)form.Invoke(new Func<List<Button>>(() => Application.OpenForms.Cast<Form>()
            .Where(f => !(f is FormMain) && !before.Contains(f)).SelectMany(f => Find<Button>(f)).Where(b => b.Text == UccUtils.GetString(buttonKey)).ToList()))).Count != 0,
            "no notice of bob's call");
         // BeginInvoke posts each click and returns at once, so the helper does not wait for the
         // click's handlers to finish.
         buttons.ForEach(b => b.BeginInvoke(new MethodInvoker(b.PerformClick)));
         return bobId;
      }

      [Fact]
      public void HotkeysDialTheClipboardAndHangUp()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         try
         {
            using (TestClient bob = TestClient.LoggedIn("bob", chat: false))
            {
               WaitLoggedIn(form);
               OnGui(form, () =>
               {
                  // The clipboard is set on the GUI thread with spaces around the number; bob
                  // being called shows that the spaces do not stop the dial.
                  Clipboard.SetText(" 102 ");
                  SendHotkey(form, FormMain.HOTKEYID_DIAL_CLIPBOARD_STRING);
               });
               UccCall atBob = bob.WaitFor<UccNewCallEvent>(e => e.Call.PeerNumber == "101").Call;
               ClientTestSupport.WaitUntil(() => Rows(form).Count == 1, "alice's call is not in the call manager");
               // The test expects this hotkey id to hang up, since it next waits for bob's call to
               // be removed.
               OnGui(form, () => SendHotkey(form, 45));
               bob.WaitFor<UccCallRemovedEvent>(e => e.CallId == atBob.UciCallId);
            }
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      private static UccServerConnection WaitLoggedIn(FormMain form)
      {
         // Alice's connection is returned only once telephony is up.
         ClientTestSupport.WaitUntil(() => form.TelephonyConnected, "alice is not logged in");
         return form.ServerConnection;
      }

      internal static void OnGui(FormMain form, Action action)
      {
         // This blocks until the action has run on the form's GUI thread.
         form.Invoke(new MethodInvoker(() => action()));
      }

      internal static IEnumerable<T> Find<T>(Control parent) where T : Control
      {
         // The walk is depth first and yields matches at every level, including controls inside a
         // match.
         foreach (Control control in parent.Controls)
         {
            if (control is T found)
            {
               yield return found;
            }
            foreach (T inner in Find<T>(control))
            {
               yield return inner;
            }
         }
      }

      internal static WidgetCallmanager CallManager(FormMain form)
      {
         // This returns null when the window shows no call manager and throws when it shows more
         // than one.
         return Find<WidgetCallmanager>(form).SingleOrDefault();
      }

      private static void ClickCallManager(FormMain form, string textKey)
      {
         // The button is matched by its localised text, and Single throws unless exactly one
         // button has that text.
         OnGui(form, () => Find<Button>(CallManager(form)).Single(b => b.Text == UccUtils.GetString(textKey)).PerformClick());
      }

      /// <summary>The call manager's rows: state text and call id.</summary>
      private static List<(string state, string callId)> Rows(FormMain form)
      {
         // Without a call manager the list is empty, so a wait for zero rows also passes once the
         // widget is gone. Each row gives the text of its first column and the call id kept in its
         // Tag.
         return (List<(string, string)>)form.Invoke(new Func<List<(string, string)>>(() =>
            CallManager(form) == null ? new List<(string, string)>()
               : Find<ListView>(CallManager(form)).Single().Items.Cast<ListViewItem>().Select(i => (i.SubItems[0].Text, (string)i.Tag)).ToList()));
      }

      /// <summary>The one call's row shows the state the API reports once the call is in that state.</summary>
      private static void WaitForRow(FormMain form, UccServerConnection connection, UccCallState state)
      {
         ClientTestSupport.WaitUntil(() =>
         {
            UccCall call = connection.GetActiveCalls().SingleOrDefault();
            // A match needs exactly one active call, in the given state, and a single row equal to
            // that call's friendly state and id.
            return call != null && call.CallState == state && Rows(form).SequenceEqual(new[] { (call.FriendlyCallState, call.UciCallId) });
         }, "no row of a call in state " + state);
      }

      private static void SendHotkey(FormMain form, int hotkeyId)
      {
         // The message is built for the form's handle with the hotkey id as its first parameter.
         // It is handed straight to the protected WndProc by reflection rather than going through
         // the message loop.
         Message message = Message.Create(form.Handle, 0x0312, (IntPtr)hotkeyId, IntPtr.Zero);
         typeof(FormMain).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { message });
      }
   }
}
