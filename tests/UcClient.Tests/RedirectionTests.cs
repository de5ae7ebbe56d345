/*
 * These tests log a user into the main window and open a panel by calling the form's toggle
 * method. They find that panel's controls by type or by name under the form and change them inside
 * Invoke. Then they poll with WaitUntil until both the GUI and the server connection's cached data
 * show the change. Every control access goes through OnGui, because WinForms controls must be
 * touched on the thread that created them. In finally, each test puts back what it changed on the
 * server and closes the form, so the shared accounts reach the next test in a known state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using UccAPI;
using UccAPI.Tests;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// The redirections, FMC phones and managed conferences panels of the main window, driven through their
   /// controls against the UC server stand-in of .ci/run.
   /// </summary>
   public sealed class RedirectionTests
   {
      /// <summary>
      /// Invoke blocks until the function has run on the control's GUI thread and returns its
      /// result as object, which is cast to T. A value read here is therefore current when the test
      /// goes on.
      /// </summary>
      private static T OnGui<T>(Control control, Func<T> function) => (T)control.Invoke(function);

      private static void OnGui(Control control, Action action) => control.Invoke(action);

      /// <summary>
      /// Find with searchAllChildren true searches the whole subtree. Single throws if no control
      /// or more than one control has the name, so a renamed or duplicated control fails the test
      /// instead of editing the wrong one.
      /// </summary>
      private static T Named<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

      /// <summary>
      /// Yields each child and then all of that child's descendants (depth first). The sequence is
      /// lazy and reads Controls, so callers enumerate it inside OnGui.
      /// </summary>
      private static IEnumerable<Control> All(Control parent) =>
         parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));

      /// <summary>
      /// The password is the login id followed by "123", for example "alice" gives "alice123". The
      /// method returns only once TelephonyConnected is true, so the panels already have a live
      /// server connection.
      /// </summary>
      private static FormMain LoggedIn(string loginId)
      {
         ClientTestSupport.ProgramStart(loginId, loginId + "123");
         FormMain form = ClientTestSupport.RunMainWindow();
         ClientTestSupport.WaitUntil(() => form.TelephonyConnected, loginId + " is not logged in");
         return form;
      }

      /// <summary>The row of the panel for the user's own "always" redirection, once the server's list is shown.</summary>
      private static WidgetRedirectionItem OwnAlwaysRow(FormMain form)
      {
         // The rows appear only after the server's redirection list arrives, so the row is polled
         // for below and not read at once.
         OnGui(form, form.OnShowRedirectionsToggle);
         WidgetRedirectionItem row = null;
         // The assignment inside the predicate keeps the row found by the successful poll. Group
         // redirections are excluded, so only the personal "always" setting can match.
         ClientTestSupport.WaitUntil(() => (row = OnGui(form, () => All(form).OfType<WidgetRedirectionItem>().FirstOrDefault(item =>
            item.Redirection.RedirectType == UccRedirectSettingType.UCCRedirectSettingAlways && !item.Redirection.IsGroupRedirect))) != null,
            "no row for the own number's redirection");
         return row;
      }

      /// <summary>
      /// Reads the connection's cache, not the GUI. Single throws if the cache holds no own
      /// "always" setting or more than one.
      /// </summary>
      private static UccRedirectSetting OwnAlways(UccServerConnection connection) => connection.Redirections.GetCachedRedirectSettings()
         .Single(r => r.RedirectType == UccRedirectSettingType.UCCRedirectSettingAlways && !r.IsGroupRedirect);

      [Fact]
      public void RedirectionToBobSetInThePanelRingsAtBobUntilSwitchedOff()
      {
         FormMain form = LoggedIn("alice");
         UccServerConnection connection = form.ServerConnection;
         // Stays null until the setting is read, so finally restores only a setting that was
         // actually captured.
         UccRedirectSetting original = null;
         try
         {
            // The row is awaited first, which means the cache is filled before the original
            // setting is copied from it.
            WidgetRedirectionItem row = OwnAlwaysRow(form);
            original = OwnAlways(connection);
            OnGui(form, () =>
            {
               // The number is entered before the box is checked; enabling with an empty number is
               // refused, as RedirectionWithoutTargetIsRefused shows.
               Named<TextEdit>(row, "textEditNumber").Text = "102";
               Named<CheckEdit>(row, "checkEditEnableRedirection").Checked = true;
            });
            // Polls until the server has stored the setting as both enabled and pointing to 102.
            ClientTestSupport.WaitUntil(() => OwnAlways(connection).IsEnabled && OwnAlways(connection).Destination == "102", "the redirection is not saved");
            // The quick access bar's first child shows the own number, an arrow and the target,
            // here "101 → 102".
            ClientTestSupport.WaitUntil(() => OnGui(form, () => All(form).OfType<QabRedirectionsWidget>().Single().Controls[0].Text) == "101 → 102",
               "the quick access bar does not show the redirection");

            using (TestClient bob = TestClient.LoggedIn("bob", chat: false))
            using (TestClient carol = TestClient.LoggedIn("carol", chat: false))
            {
               // The third login calls 101. With the redirection on, the call must ring at 102
               // instead.
               string carolsCall = carol.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
               // Peer number 103 identifies the caller, and ForwarderNumber 101 shows the call
               // came through the redirection.
               UccCall ringing = bob.WaitFor<UccNewCallEvent>(e => e.Call.CallState == UccCallState.CallStateRinging && e.Call.PeerNumber == "103").Call;
               Assert.Equal("101", ringing.ForwarderNumber);
               carol.WaitFor<UccNewCallEvent>(e => e.Call.UciCallId == carolsCall); // a call the client does not know yet is not hung up
               // The call is ended from the caller's side before both test clients are disposed.
               carol.Connection.HangupCall(carolsCall);
            }

            // Unchecking the box alone must switch the redirection off on the server.
            OnGui(form, () => Named<CheckEdit>(row, "checkEditEnableRedirection").Checked = false);
            ClientTestSupport.WaitUntil(() => !OwnAlways(connection).IsEnabled, "the redirection is not switched off");
         }
         finally
         {
            if (original != null)
            {
               // The captured setting is written back, and the test waits until the cache compares
               // equal to it, so later tests see the starting state.
               connection.Redirections.SetRedirectSetting(original);
               ClientTestSupport.WaitUntil(() => OwnAlways(connection).IsEqual(original), "the redirection is not put back");
            }
            // Runs even after a failed assertion, so no main window stays open for the next test.
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void RedirectionWithoutTargetIsRefused()
      {
         FormMain form = LoggedIn("alice");
         try
         {
            WidgetRedirectionItem row = OwnAlwaysRow(form);
            // The widget does not expose its error provider, so the private field is read by
            // reflection. Only the widget lookup needs the GUI thread.
            var errorProvider = (DXErrorProvider)typeof(WidgetRedirections).GetField("m_errorProvider", BindingFlags.Instance | BindingFlags.NonPublic)
               .GetValue(OnGui(form, () => All(form).OfType<WidgetRedirections>().Single()));
            OnGui(form, () =>
            {
               // An empty number followed by enabling is the refused case under test.
               Named<TextEdit>(row, "textEditNumber").Text = string.Empty;
               Named<CheckEdit>(row, "checkEditEnableRedirection").Checked = true;
            });
            // Asserted without waiting, so the widget must uncheck the box within the same GUI
            // call that checked it.
            Assert.False(OnGui(form, () => Named<CheckEdit>(row, "checkEditEnableRedirection").Checked));
            // The refusal shows as a warning on the number box, not as an error.
            Assert.Equal(ErrorType.Warning, OnGui(form, () => errorProvider.GetErrorType(Named<TextEdit>(row, "textEditNumber"))));
            // The cached setting stays disabled, so nothing was sent to the server.
            Assert.False(OwnAlways(form.ServerConnection).IsEnabled);
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void FmcPhoneIsAddedChangedAndDeletedInThePanel()
      {
         FormMain form = LoggedIn("alice");
         // The request object's cache is checked next to the list view, so the test covers both
         // what is shown and what the server stored.
         UccFmcPhoneRequests fmcPhones = form.ServerConnection.FmcPhoneRequests;
         try
         {
            OnGui(form, form.OnShowIFmcToggle);
            WidgetFmcPhoneList widget = OnGui(form, () => All(form).OfType<WidgetFmcPhoneList>().Single());
            OnGui(form, () =>
            {
               // Number 0170111 with a delay of 5 is entered and then added.
               Named<TextEdit>(widget, "textEditNumber").Text = "0170111";
               Named<TextEdit>(widget, "textEditDelay").Text = "5";
               Named<SimpleButton>(widget, "simpleButtonAdd").PerformClick();
            });
            ListView list = Named<ListView>(widget, "listViewFmcPhones");
            // The list item's text is the phone number, and exactly one item must be present.
            ClientTestSupport.WaitUntil(() => OnGui(form, () => list.Items.Count == 1 && list.Items[0].Text == "0170111"), "the FMC phone is not added");
            // The id is kept so that after Save the test can prove the same entry was edited
            // rather than a new one added.
            string fmcId = fmcPhones.GetCachedFmcPhones().Single().FmcId;
            Assert.Equal(5, fmcPhones.GetCachedFmcPhones().Single().Delay);

            OnGui(form, () =>
            {
               // Selecting the item first makes Save apply to that entry.
               list.Items[0].Selected = true;
               Named<TextEdit>(widget, "textEditNumber").Text = "0170222";
               Named<SimpleButton>(widget, "simpleButtonSave").PerformClick();
            });
            ClientTestSupport.WaitUntil(() => OnGui(form, () => list.Items.Count == 1 && list.Items[0].Text == "0170222"), "the FMC phone is not changed");
            Assert.Equal(fmcId, fmcPhones.GetCachedFmcPhones().Single().FmcId);

            OnGui(form, () =>
            {
               list.Items[0].Selected = true;
               Named<SimpleButton>(widget, "simpleButtonDelete").PerformClick();
            });
            // Both the list view and the cache must be empty before the deletion counts as done.
            ClientTestSupport.WaitUntil(() => OnGui(form, () => list.Items.Count == 0) && fmcPhones.GetCachedFmcPhones().Count == 0, "the FMC phone is not deleted");
         }
         finally
         {
            // Deletes whatever the cache still holds, for example after an assertion failed
            // midway, so the account has no FMC phones for later tests.
            fmcPhones.GetCachedFmcPhones().ForEach(fmcPhones.DeleteFmcPhone);
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void CarolsConferenceIsCreatedWithTwoParticipantsAndDeleted()
      {
         FormMain form = LoggedIn("carol");
         try
         {
            // The conference panel is opened with the form's own toggle method, on the GUI thread.
            OnGui(form, form.OnShowConferenceListToggle);
            WidgetConferences widget = OnGui(form, () => All(form).OfType<WidgetConferences>().Single());
            OnGui(form, () =>
            {
               Named<TextEdit>(widget, "textEditName").Text = "Planning";
               // Each name and number pair is entered and added in turn. The participants stay in
               // the editor until Save sends the room.
               foreach (var participant in new[] { ("Alice Adams", "101"), ("Bob Brown", "102") })
               {
                  Named<TextEdit>(widget, "textEditParticipantName").Text = participant.Item1;
                  Named<TextEdit>(widget, "textEditParticipantNumber").Text = participant.Item2;
                  Named<SimpleButton>(widget, "simpleButtonAddParticipant").PerformClick();
               }
               // Save sends the room name "Planning" together with the two participants.
               Named<SimpleButton>(widget, "simpleButtonSave").PerformClick();
            });
            ListView rooms = Named<ListView>(widget, "listViewConferences");
            ListView participants = Named<ListView>(widget, "listViewParticipants");
            ClientTestSupport.WaitUntil(() => OnGui(form, () => rooms.Items.Count == 1 && rooms.Items[0].Text == "Planning"), "the conference is not listed");

            // Picking the room loads the server's copy into the editor.
            OnGui(form, () => rooms.Items[0].Selected = true);
            // Each participant row's second column (SubItems[1]) holds the number. Joined with
            // commas in list order, the expected result is "101,102".
            ClientTestSupport.WaitUntil(() => OnGui(form, () => string.Join(",", participants.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text)))
               == "101,102", "the participants are not stored");

            // Deletes the room still selected above, and the list must then become empty.
            OnGui(form, () => Named<SimpleButton>(widget, "simpleButtonDelete").PerformClick());
            ClientTestSupport.WaitUntil(() => OnGui(form, () => rooms.Items.Count == 0), "the conference is not deleted");
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }
   }
}
