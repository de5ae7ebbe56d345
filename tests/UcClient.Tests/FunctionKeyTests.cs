/*
 * Tests carol's function key panel. RunWithCarol logs alice in through UccAPI in this process,
 * starts carol's client, and can store one key on the server through the REST wrapper. It then
 * opens the panel if needed, loads the keys and runs the test body. Afterwards it deletes every
 * key left in carol's set and waits for an empty list, so each test starts without keys. Widget
 * and dialog state is read through OnGui, which runs on the GUI thread, and dialogs are found by
 * polling Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IO.Swagger.Model;
using UccAPI;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// The function keys panel of carol's client (REST keys) against the UC server stand-in; alice,
   /// logged in in-process, makes the calls the keys watch and ring.
   /// </summary>
   public sealed class FunctionKeyTests
   {
      [Fact]
      public void BlfKeyOnBobsNumberLightsWhileBobIsCalled()
      {
         RunWithCarol(new FunctionKey { Id = "fk-test-blf", Name = "Bob", Position = 1, Type = "Blf", Number = "102" }, (form, widget, alice) =>
         {
            // The lamp is the telephony state of the first tile that has a Blf view. It stays null
            // until such a tile exists, which the first wait covers.
            Func<UccTelephonyUserState?> lamp = () => OnGui(form, () => widget.Tiles.Select(WidgetFunctionKeys.GetBlf).FirstOrDefault(b => b != null)?.FunctionKey.UserState.TelephonyState);
            ClientTestSupport.WaitUntil(() => lamp() == UccTelephonyUserState.Available, "no lamp on the Blf tile");

            // Alice dials 102, the number the Blf key watches, so the lamp is expected to go from
            // Available to Ringing.
            string callId = alice.PlaceCallEx("102", UccPhoneNumberSource.IsFromUnknownSource, false);
            ClientTestSupport.WaitUntil(() => lamp() == UccTelephonyUserState.Ringing, "the lamp does not show bob ringing");
            // A call the client does not know yet is not hung up.
            ClientTestSupport.WaitUntil(() => alice.GetActiveCalls().Any(c => c.UciCallId == callId), "alice's client does not know her call");
            // Hanging up ends the ringing, and the lamp must fall back to Available.
            alice.HangupCall(callId);
            ClientTestSupport.WaitUntil(() => lamp() == UccTelephonyUserState.Available, "the lamp stays lit after the call");
         });
      }

      [Fact]
      public void PressingASpeedDialKeyRingsItsNumber()
      {
         RunWithCarol(new FunctionKey { Id = "fk-test-speed", Name = "Alice", Position = 1, Type = "SpeedDial", Number = "101" }, (form, widget, alice) =>
         {
            // Fires once the panel's click makes a call ring at alice.
            var ringing = new ManualResetEventSlim();
            string ringingId = null;
            // The handler runs from alice's event queue. It stores the id of a new ringing call
            // from 103 before setting the event, so ringingId is set once the wait returns.
            alice.EventQueue.AddEventHandler(e =>
            {
               if (e is UccNewCallEvent n && n.Call.CallState == UccCallState.CallStateRinging && n.Call.PeerNumber == "103")
               {
                  ringingId = n.Call.UciCallId;
                  ringing.Set();
               }
            }, UccEventTypeFilter.Call);

            VisualFunctionKeyTemplate tile = null;
            ClientTestSupport.WaitUntil(() => (tile = OnGui(form, () => widget.Tiles.FirstOrDefault())) != null, "no speed dial tile");
            // The double-click handler is invoked by reflection with a left-button, two-click
            // event, as a real double click on the tile delivers. The key's number 101 is alice's.
            form.Invoke(new MethodInvoker(() => typeof(WidgetFunctionKeys).GetMethod("Tile_MouseDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)
               .Invoke(widget, new object[] { tile, new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) })));
            Assert.True(ringing.Wait(ClientTestSupport.Timeout), "alice's phone does not ring");
            alice.HangupCall(ringingId);
         });
      }

      [Fact]
      public void KeyMadeInTheDialogIsSavedShownAndDeletedAndOneWithoutNumberIsRefused()
      {
         RunWithCarol(null, (form, widget, alice) =>
         {
            // The filtered set is empty here because RunWithCarol was given no key.
            form.Invoke(new MethodInvoker(widget.NewFunctionKey));
            FormFunctionKeyProperties dialog = WaitForForm<FormFunctionKeyProperties>(form);

            // Without a number OK only warns; the dialog stays and nothing is saved.
            SetField(dialog, "textEditName", "Pizza");
            // BeginInvoke returns at once, because the click raises a modal warning box. Invoke
            // would not return until that box was closed, and the test must find and close it
            // first.
            dialog.BeginInvoke(new MethodInvoker(() => Field<Button>(dialog, "simpleButtonOk").PerformClick()));
            // The warning is matched by a type name containing MessageBox, and WaitForForm also
            // excludes the main form.
            Form warning = WaitForForm<Form>(form, f => f.GetType().Name.Contains("MessageBox"));
            warning.Invoke(new MethodInvoker(warning.Close));
            Assert.False(OnGui(form, () => dialog.IsDisposed));
            // The server set is still empty, so the refused key was not stored.
            Assert.Empty(ServerKeys(form));

            SetField(dialog, "textEditNumber", "0301234");
            ComboBox type = Field<ComboBox>(dialog, "comboBoxEditType");
            // The type list is filled from the server after the dialog opens, so the test waits
            // for SpeedDial before selecting it.
            ClientTestSupport.WaitUntil(() => OnGui(form, () => type.Items.Contains("SpeedDial")), "the server's key types are not offered");
            dialog.Invoke(new MethodInvoker(() => type.SelectedItem = "SpeedDial"));
            // With a number set, no warning appears, so Invoke can wait for the click to finish.
            dialog.Invoke(new MethodInvoker(() => Field<Button>(dialog, "simpleButtonOk").PerformClick()));
            // Saving is first checked on the server, then in the panel, which shows a tile once it
            // has the key.
            ClientTestSupport.WaitUntil(() => ServerKeys(form).Any(k => k.Name == "Pizza" && k.Number == "0301234" && k.Type == "SpeedDial"), "the key is not on the server");
            VisualFunctionKeyTemplate tile = null;
            ClientTestSupport.WaitUntil(() => (tile = OnGui(form, () => widget.Tiles.FirstOrDefault(t => t.FunctionKeyModel.Name == "Pizza"))) != null, "no tile of the new key");

            // The tile's Edit menu opens the dialog on the key; Delete removes it.
            form.BeginInvoke(new MethodInvoker(() => typeof(VisualFunctionKeyTemplate).GetMethod("ItemEdit_ItemClick", BindingFlags.Instance | BindingFlags.NonPublic)
               .Invoke(tile, new object[] { tile, new DevExpress.XtraBars.ItemClickEventArgs(null) })));
            dialog = WaitForForm<FormFunctionKeyProperties>(form);
            // The reopened dialog is loaded from the key, so its number field shows the saved
            // number.
            Assert.Equal("0301234", OnGui(form, () => Field<TextBox>(dialog, "textEditNumber").Text));
            dialog.Invoke(new MethodInvoker(() => Field<Button>(dialog, "simpleButtonDelete").PerformClick()));
            // Delete must remove the key from the server and the tile from the panel; both are
            // polled.
            ClientTestSupport.WaitUntil(() => ServerKeys(form).Count == 0, "the key is still on the server");
            ClientTestSupport.WaitUntil(() => OnGui(form, () => widget.Tiles.Count) == 0, "the tile is still shown");
         });
      }

      /// <summary>
      /// Carol's client with the function keys panel open and the given key in her set (removed
      /// afterwards), and alice logged in in-process.
      /// </summary>
      private static void RunWithCarol(FunctionKey key, Action<FormMain, WidgetFunctionKeys, UccServerConnection> test)
      {
         // Alice's connection is made before carol's client starts and is handed to the test body,
         // which uses it to place and end calls.
         UccServerConnection alice = LogIn("alice");
         ClientTestSupport.ProgramStart("carol", "carol123");
         FormMain form = ClientTestSupport.RunMainWindow();
         try
         {
            ClientTestSupport.WaitUntil(() => form.TelephonyConnected && form.ServerConnection.RestApiWrapper.IsLoggedIn, "carol is not logged in");
            if (key != null)
            {
               // The update is not waited on here; each test polls until the key's tile shows up.
               form.ServerConnection.RestApiWrapper.UpdateFunctionKeyAsync(key);
            }
            // The panel may come back from the saved layout; opened here, it is closed again so the saved layout stays.
            bool opened = OnGui(form, () => form.FunctionKeysWidget) == null;
            if (opened)
            {
               ClientTestSupport.ClickMenuItem(form, "barCheckItemFunctionKeys_ItemClick");
            }
            WidgetFunctionKeys widget = OnGui(form, () => form.FunctionKeysWidget);
            Assert.NotNull(widget);
            // LoadFunctionKeys runs on the GUI thread so the panel reloads the key set, including
            // a key just stored.
            form.Invoke(new MethodInvoker(widget.LoadFunctionKeys));
            test(form, widget, alice);
            if (opened)
            {
               ClientTestSupport.ClickMenuItem(form, "barCheckItemFunctionKeys_ItemClick");
            }
         }
         finally
         {
            // Runs even when the test body fails, so no key from this test reaches the next test's
            // empty-set check.
            foreach (FunctionKey stored in ServerKeys(form))
            {
               form.ServerConnection.RestApiWrapper.DeleteFunctionKeyAsync(stored.Id);
            }
            ClientTestSupport.WaitUntil(() => ServerKeys(form).Count == 0, "carol's keys are not put back");
            ClientTestSupport.Close(form);
            // Alice is logged out only after carol's client has closed.
            alice.Logout();
            alice.Dispose();
         }
      }

      private static UccServerConnection LogIn(string loginId)
      {
         // Built with its own name suffix per login id, like the connection in the list and fax
         // tests.
         var connection = new UccServerConnection("UcClient.Tests", new Version(1, 0), 0, false, false, false, true, "UcClient.Tests." + loginId);
         var online = new ManualResetEventSlim();
         // Only an Online state with the UCI link connected sets the event, so a return from Login
         // alone does not count as logged in.
         connection.EventQueue.AddEventHandler(e =>
         {
            if (e is UccServerConnectionStateEvent s && s.ConnectionState == UccServerConnectionState.Online && s.UciConnected)
            {
               online.Set();
            }
         }, UccEventTypeFilter.System);
         connection.Login(new UccConnectionSettings
         {
            NetworkHost = "localhost",
            LoginId = loginId,
            SecurePassword = PasswordEncryption.StringToSecureString(loginId + "123"),
            UseChatClient = false,
         }, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
         Assert.True(online.Wait(ClientTestSupport.Timeout), loginId + " is not online");
         return connection;
      }

      private static List<FunctionKey> ServerKeys(FormMain form)
      {
         List<FunctionKey> keys = null;
         var done = new ManualResetEventSlim();
         // Turns the callback-based GetFunctionKeysAsync into a blocking call. The callback stores
         // the list and sets the event, and a null list fails the assertion instead of being
         // returned.
         form.ServerConnection.RestApiWrapper.GetFunctionKeysAsync((functionKeys, ex, errorCode, errorMessage) =>
         {
            keys = functionKeys;
            done.Set();
         });
         Assert.True(done.Wait(ClientTestSupport.Timeout) && keys != null, "no function keys from the server");
         return keys;
      }

      /// <summary>
      /// Invoke runs read on the GUI thread, waits for it and returns its result as object, which
      /// the cast unboxes.
      /// </summary>
      private static T OnGui<T>(FormMain form, Func<T> read) => (T)form.Invoke(read);

      private static T WaitForForm<T>(FormMain form, Func<T, bool> match = null) where T : Form
      {
         T found = null;
         // Polls until an open form of type T other than the main window passes match, and returns
         // the first one found.
         ClientTestSupport.WaitUntil(() => (found = OnGui(form, () => Application.OpenForms.OfType<T>().FirstOrDefault(f => f != form && (match == null || match(f))))) != null, "no " + typeof(T).Name);
         return found;
      }

      /// <summary>
      /// The field is always looked up on FormFunctionKeyProperties, so dialog must be that type.
      /// </summary>
      private static T Field<T>(Form dialog, string name) where T : class =>
         (T)typeof(FormFunctionKeyProperties).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);

      private static void SetField(Form dialog, string name, string text) => dialog.Invoke(new MethodInvoker(() => Field<TextBox>(dialog, name).Text = text));
   }
}
