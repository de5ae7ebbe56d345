/*
 * Chat tests drive alice's window, with bob logged in through a Peer, an in-process
 * UccServerConnection that records every event it receives. The class fixture SettingsFolder
 * points XDG_CONFIG_HOME at a fresh temporary folder before the tests and restores it afterwards.
 * Each test logs bob in first and then starts alice with StartAlice, which waits for her chat
 * login. The test then acts on her window through OnGui and private handlers reached by
 * reflection, and closes the form in finally. Bob's side is checked by polling his recorded events
 * with WaitFor or by searching his function keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UccAPI;
using UcClient.Properties;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// The chat panel of alice's window against bob, who is logged in through his own
   /// UccServerConnection in this process.
   /// </summary>
   public sealed class ChatTests : IClassFixture<ChatTests.SettingsFolder>
   {
      /// <summary>
      /// These are the jabber ids of the two users on the local server.
      /// </summary>
      private const string Alice = "alice@localhost";
      private const string Bob = "bob@localhost";

      [Fact]
      public void MessagesGoBothWaysAnEmptyOneIsNotSentAndBobsMenuShowsTheSessionInTheHistory()
      {
         using (var bob = Peer.LoggedIn("bob"))
         {
            FormMain form = StartAlice();
            try
            {
               WidgetChatSession session = OpenChatWithBob(form);
               ClientTestSupport.WaitUntil(() => OnGui(form, () => session.TabPage.Text == "Bob Brown"), "the tab of the chat alice started does not name bob");
               // The blank text is typed first. WaitFor returns the first inbound message at
               // bob's, so that message reading "Hello Bob" shows the blank one was not sent.
               Type(form, session, "   ");
               Type(form, session, "Hello Bob");
               UccChatMessage atBob = bob.WaitFor<UccChatMessageEvent>(e => !e.ChatMessage.Outbound).ChatMessage;
               Assert.Equal("Hello Bob", atBob.MessageText);

               // Bob replies into the session id that the received message carries.
               bob.Connection.SendChatMessageToSession(atBob.SessionId, "Hi Alice");
               ClientTestSupport.WaitUntil(() => OnGui(form, () => FindControls<VisualChatMessage>(session).Any(m => m.CopyFullMessageToString().Contains("Hi Alice"))), "bob's reply is not in alice's session");

               // Bob's menu (his busy lamp field in the session) offers no call to his login, and his history.
               var blfs = (Dictionary<string, WidgetBusyLampField>)typeof(WidgetChatSession).GetField("m_blfs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(session);
               WidgetBusyLampField blf = null;
               ClientTestSupport.WaitUntil(() => OnGui(form, () => blfs.TryGetValue(Bob, out blf)), "bob has no busy lamp field in the session");
               DevExpress.XtraBars.BarItem historyItem = null;
               ClientTestSupport.WaitUntil(() => OnGui(form, () =>
               {
                  List<DevExpress.XtraBars.BarItem> items = blf.GetBlfPopUpMenu().ItemLinks.Cast<DevExpress.XtraBars.BarItemLink>().Select(l => l.Item).ToList();
                  // The caption formatted with "bob" is the call entry for his login id, which the
                  // menu must not offer.
                  Assert.DoesNotContain(string.Format(UccUtils.GetString("MenuEntryPlaceCallToNumber"), "bob"), items.Select(i => i.Caption));
                  historyItem = items.Single(i => i.Caption == UccUtils.GetString("MenuEntryShowChatHistory"));
                  // The wait repeats until the history item is enabled.
                  return historyItem.Enabled;
               }), "bob's menu offers no chat history");
               // BarItem.OnClick is non-public, so the item is clicked by reflection.
               OnGui(form, () => typeof(DevExpress.XtraBars.BarItem).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(historyItem, null));
               ClientTestSupport.WaitUntil(() => OnGui(form, () =>
               {
                  // The two lists of the history widget are told apart by column count. The one
                  // with fewer columns must have rows, and the other's third column must hold both
                  // messages in order.
                  ListView[] lists = FindControls<ListView>(FindControls<WidgetChatHistory>(form).Single()).OrderBy(l => l.Columns.Count).ToArray();
                  return lists[0].Items.Count > 0 && lists[1].Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).SequenceEqual(new[] { "Hello Bob", "Hi Alice" });
               }), "the history does not list the session with both messages");
            }
            finally
            {
               ClientTestSupport.Close(form);
            }
         }
      }

      [Fact]
      public void OwnPresenceReachesBobAndBobsPresenceShowsInTheSession()
      {
         using (var bob = Peer.LoggedIn("bob"))
         {
            FormMain form = StartAlice();
            try
            {
               WidgetChatSession session = OpenChatWithBob(form);

               OnGui(form, () =>
               {
                  QabOwnPresenceWidget widget = FindControls<QabOwnPresenceWidget>(form).Single();
                  // The status text is set and index 1 of the last combo box is chosen; the check
                  // below expects bob to see do not disturb with that text.
                  FindControls<TextBox>(widget).Single().Text = "In a meeting";
                  FindControls<ComboBox>(widget).Last().SelectedIndex = 1;
                  // The true is returned only because OnGui needs a result.
                  return true;
               });
               ClientTestSupport.WaitUntil(() =>
               {
                  // Each poll runs a new function key search at bob's for alice's jabber id.
                  UccFunctionKey alice = bob.SearchFunctionKey(Alice);
                  return alice.UserState.ChatPresence == UccXmppPresenceState.DoNotDisturb && alice.UserState.ChatPresenceMessage == "In a meeting";
               }, "bob does not see alice's do not disturb");

               // Bob sets his own presence through his chat client, and alice's session must show
               // it on his function key.
               bob.Connection.ChatClient.SetOwnPresence(UccXmppPresenceState.DoNotDisturb, 1, "Back at ten");
               ClientTestSupport.WaitUntil(() => OnGui(form, () =>
               {
                  // The key may be null until the session holds an entry for bob.
                  UccFunctionKey key = session.GetFunctionKeyForJabberId(Bob, false);
                  return key != null && key.UserState.ChatPresence == UccXmppPresenceState.ucXmppPresenceStateDnd && key.UserState.ChatPresenceMessage == "Back at ten";
               }), "bob's presence does not show in alice's session");
            }
            finally
            {
               ClientTestSupport.Close(form);
            }
         }
      }

      [Fact]
      public void FileOfferedByBobLandsInTheDocumentsFolderByDefaultAndWhereTheSettingSaysWhenAccepted()
      {
         // GUID names keep runs apart. inDocuments is where the first transfer is expected: the
         // file's name in the user's documents folder.
         string folder = Path.Combine(Path.GetTempPath(), "UcClient.Tests-files-" + Guid.NewGuid().ToString("N"));
         string file = Path.Combine(folder, "minutes-" + Guid.NewGuid().ToString("N") + ".txt");
         string inDocuments = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Path.GetFileName(file));
         Directory.CreateDirectory(folder);
         // Both transfers are checked by file length, and the second one also by its content.
         File.WriteAllText(file, "Minutes of the meeting");
         try
         {
            using (var bob = Peer.LoggedIn("bob"))
            {
               FormMain form = StartAlice();
               try
               {
                  // Bob sends only once he sees alice available.
                  ClientTestSupport.WaitUntil(() => bob.SearchFunctionKey(Alice).UserState.ChatPresence == UccXmppPresenceState.Available, "bob does not see alice online");
                  bob.Connection.SendFile(Alice, file, string.Empty, false); // default settings: accepted into no configured folder
                  ClientTestSupport.WaitUntil(() => File.Exists(inDocuments) && new FileInfo(inDocuments).Length == new FileInfo(file).Length, "the file is not in the documents folder");

                  // The settings now ask before accepting and name a folder under the test folder,
                  // so the second transfer needs a Yes in a message box and lands in "received".
                  Settings.Default.AcceptIncomingFilesAutomatically = false;
                  Settings.Default.ReceivedFilesFolder = Path.Combine(folder, "received");
                  bob.Connection.SendFile(Alice, file, string.Empty, false);
                  AnswerMessageBox(form, DialogResult.Yes);
                  string received = Path.Combine(folder, "received", Path.GetFileName(file));
                  ClientTestSupport.WaitUntil(() => File.Exists(received) && new FileInfo(received).Length == new FileInfo(file).Length, "the file is not on disk");
                  Assert.Equal("Minutes of the meeting", File.ReadAllText(received));
               }
               finally
               {
                  ClientTestSupport.Close(form);
               }
            }
         }
         finally
         {
            // The folder and the copy in the documents folder are removed even when the test
            // fails.
            Directory.Delete(folder, true);
            File.Delete(inDocuments);
         }
      }

      [Fact]
      public void RoomCreatedFromTheChatRoomsDialogOpensAndBobDroppedOnItIsInvited()
      {
         using (var bob = Peer.LoggedIn("bob"))
         {
            FormMain form = StartAlice();
            try
            {
               // Bob opens a session to alice and writes in it, so alice gets a session without
               // opening one herself.
               bob.Connection.SendChatMessageToSession(bob.Connection.CreateChatSession(Alice, false), "Hi Alice");
               WidgetChatSession withBob = null;
               ClientTestSupport.WaitUntil(() => (withBob = OnGui(form, () => FindControls<WidgetChatSession>(form).SingleOrDefault())) != null, "no chat session with bob");
               // BeginInvoke returns at once, so the test is not held up while the handler runs
               // and opens the dialog.
               form.BeginInvoke(new MethodInvoker(() => typeof(FormMain).GetMethod("barButtonItemChatRooms_itemPress", BindingFlags.Instance | BindingFlags.NonPublic)
                  .Invoke(form, new object[] { form, new DevExpress.XtraBars.ItemClickEventArgs(null) })));
               FormChatRooms rooms = null;
               ClientTestSupport.WaitUntil(() => (rooms = OnGui(form, () => Application.OpenForms.OfType<FormChatRooms>().FirstOrDefault())) != null, "no chat rooms dialog");
               rooms.Invoke(new MethodInvoker(() =>
               {
                  FindControls<TextBox>(rooms).Single().Text = "Release planning";
                  // The Create button is found by its literal text, not a localised string.
                  FindControls<Button>(rooms).Single(b => b.Text == "Create").PerformClick();
               }));
               // The room session is looked for only once the dialog has closed.
               ClientTestSupport.WaitUntil(() => OnGui(form, () => !Application.OpenForms.Cast<Form>().Contains(rooms)), "the dialog stays open");

               WidgetChatSession room = null;
               ClientTestSupport.WaitUntil(() => (room = OnGui(form, () => FindControls<WidgetChatSession>(form).SingleOrDefault(s => s.IsMultiUserChat))) != null, "no room session");
               // DropHere is called as a drop of a busy lamp field on the room, with drag data
               // that holds only bob's jabber id.
               OnGui(form, () => typeof(WidgetChatSession).GetMethod("DropHere", BindingFlags.Instance | BindingFlags.NonPublic)
                  .Invoke(room, new object[] { new UccDragDropData(UccDragDropSource.DragDropSourceBusyLampField, null) { JabberId = Bob }, Point.Empty, UccDragDropEffect.DragDropChat }));
               UccChatSessionEvent invitation = bob.WaitFor<UccChatSessionEvent>(e => e.IsMultiUserChat);
               // The test expects the typed name "Release planning" to become a room id that
               // starts with "release_planning@".
               Assert.StartsWith("release_planning@", invitation.JabberId);

               // Closing the selected room's tab selects bob's session in its place.
               Assert.True(OnGui(form, () => room.IsSelectedChatSession && !withBob.IsSelectedChatSession), "the new room is not the selected session");
               WidgetChatManager manager = OnGui(form, () => FindControls<WidgetChatManager>(form).Single());
               // The tab control's close button handler is invoked by reflection with the room's
               // tab page.
               OnGui(form, () => typeof(WidgetChatManager).GetMethod("xtraTabControlChatSessions_CloseButtonClick", BindingFlags.Instance | BindingFlags.NonPublic)
                  .Invoke(manager, new object[] { manager, new DevExpress.XtraTab.ViewInfo.ClosePageButtonEventArgs(room.TabPage) }));
               // After the tab closes, bob's session must be both selected and the only session
               // left.
               Assert.True(OnGui(form, () => withBob.IsSelectedChatSession && FindControls<WidgetChatSession>(form).Single() == withBob), "bob's session is not selected once the room's tab is closed");
            }
            finally
            {
               ClientTestSupport.Close(form);
            }
         }
      }

      /// <summary>
      /// This waits for the chat login, not for telephony.
      /// </summary>
      private static FormMain StartAlice()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         ClientTestSupport.WaitUntil(() => form.ServerConnection.ChatClient.IsLoggedIn, "alice is not logged in to the chat");
         return form;
      }

      /// <summary>Opens bob's card from alice's address book and presses its chat button.</summary>
      private static WidgetChatSession OpenChatWithBob(FormMain form)
      {
         // Toggling shows the address book panel, and exactly one address book widget is expected.
         WidgetAddressbook book = OnGui(form, () => { form.OnShowAddressbookToggle(); return FindControls<WidgetAddressbook>(form).Single(); });
         OnGui(form, () => book.SearchBox.Text = "Brown");
         ListViewItem row = null;
         // Among the hits for "Brown", bob's row is the one whose first column reads "Bob".
         ClientTestSupport.WaitUntil(() => (row = OnGui(form, () => book.ContactList.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == "Bob"))) != null, "bob is not in the address book");
         VisualAddressbookEntry card = OnGui(form, () => book.OpenContact((UccAddressbookEntrySummary)row.Tag));
         // m_buttonBar is the card's private list of buttons, and the second one is used as the
         // chat button.
         var buttons = (List<VisualCallButton>)typeof(VisualAddressbookEntry).GetField("m_buttonBar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(card);
         ClientTestSupport.WaitUntil(() => OnGui(form, () => buttons[1].ButtonEnabled), "bob's card offers no chat");
         // btn_MouseUp is called as a single left click on that button.
         OnGui(form, () => typeof(VisualAddressbookEntry).GetMethod("btn_MouseUp", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(card, new object[] { buttons[1], new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) }));
         WidgetChatSession session = null;
         ClientTestSupport.WaitUntil(() => (session = OnGui(form, () => FindControls<WidgetChatSession>(form).SingleOrDefault())) != null, "no chat session with bob");
         // The card is closed once the session exists; the session stays open.
         OnGui(form, () => { card.Close(); return true; });
         return session;
      }

      /// <summary>Writes the text in the session's box and presses Enter.</summary>
      private static void Type(FormMain form, WidgetChatSession session, string text)
      {
         OnGui(form, () =>
         {
            // The session must hold exactly one text box.
            TextBox box = FindControls<TextBox>(session).Single();
            box.Text = text;
            // The private KeyDown handler is called with Enter directly, so no real key press is
            // simulated.
            typeof(WidgetChatSession).GetMethod("TextBoxInput_KeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
               .Invoke(session, new object[] { box, new KeyEventArgs(Keys.Enter) });
            return true;
         });
      }

      /// <summary>Answers the message box the main window shows (Mono's MessageBox is a form of its own).</summary>
      private static void AnswerMessageBox(FormMain form, DialogResult answer)
      {
         Form box = null;
         ClientTestSupport.WaitUntil(() => (box = OnGui(form, () => Application.OpenForms.Cast<Form>()
            .FirstOrDefault(f => f != form && f.GetType().Name == "MessageBoxForm"))) != null, "no message box " + answer);
         // Setting DialogResult closes a modal form, and that is how the answer is given; the next
         // wait checks that the box has gone.
         box.Invoke(new MethodInvoker(() => box.DialogResult = answer));
         ClientTestSupport.WaitUntil(() => OnGui(form, () => !Application.OpenForms.Cast<Form>().Contains(box)), "the message box stays");
      }

      private static T OnGui<T>(FormMain form, Func<T> func)
      {
         // This runs the function on the form's GUI thread and blocks until its result is
         // returned.
         return (T)form.Invoke(func);
      }

      private static IEnumerable<T> FindControls<T>(Control parent) where T : Control
      {
         // This is the same depth-first walk as Find in CallTests: matches are yielded at every
         // level, including controls inside a match.
         foreach (Control child in parent.Controls)
         {
            if (child is T match)
            {
               yield return match;
            }
            foreach (T inner in FindControls<T>(child))
            {
               yield return inner;
            }
         }
      }

      /// <summary>
      /// The settings and the chat history live in the settings folder (Mono: $XDG_CONFIG_HOME):
      /// these tests get their own, removed after them.
      /// </summary>
      public sealed class SettingsFolder : IDisposable
      {
         private readonly string m_folder = Path.Combine(Path.GetTempPath(), "UcClient.Tests-chat-" + Guid.NewGuid().ToString("N"));
         /// <summary>
         /// Field initializers run before the constructor body, so this keeps the value the process
         /// had, and Dispose restores it.
         /// </summary>
         private readonly string m_previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

         public SettingsFolder()
         {
            Directory.CreateDirectory(m_folder);
            // xUnit builds the class fixture before any test of the class runs, so every test sees
            // this folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_folder);
         }

         public void Dispose()
         {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_previous);
            // This removes the folder together with everything the client wrote into it.
            Directory.Delete(m_folder, true);
         }
      }

      /// <summary>A user logged in through UccServerConnection, with the events it hands out.</summary>
      private sealed class Peer : IDisposable
      {
         /// <summary>
         /// The lock is taken both where events are added and in WaitFor.
         /// </summary>
         private readonly List<UccEventBase> m_events = new List<UccEventBase>();

         private Peer(string loginId)
         {
            Connection = new UccServerConnection("UcClient.Tests", new Version(1, 0), 0, false, false, false, true, "UcClient.Tests." + loginId);
            Connection.EventQueue.AddEventHandler(e => { lock (m_events) { m_events.Add(e); } });
         }

         internal UccServerConnection Connection { get; }

         internal static Peer LoggedIn(string loginId)
         {
            var peer = new Peer(loginId);
            // The password is the login id followed by "123". The chat client is on, and the login
            // waits for an event that reports the connection online with chat connected.
            var settings = new UccConnectionSettings
            {
               NetworkHost = "localhost",
               LoginId = loginId,
               SecurePassword = PasswordEncryption.StringToSecureString(loginId + "123"),
               UseChatClient = true,
            };
            peer.Connection.Login(settings, UccXmppPresenceState.Available, 1, string.Empty);
            peer.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.Online && e.ChatConnected);
            return peer;
         }

         /// <summary>
         /// This returns the first recorded event of the type that matches, so an older matching
         /// event also satisfies it; it polls until one arrives or the wait fails.
         /// </summary>
         internal T WaitFor<T>(Func<T, bool> match) where T : UccEventBase
         {
            T found = null;
            ClientTestSupport.WaitUntil(() =>
            {
               lock (m_events)
               {
                  found = m_events.OfType<T>().FirstOrDefault(match);
               }
               return found != null;
            }, "no " + typeof(T).Name);
            return found;
         }

         /// <summary>The contact's function key as the chat panel looks it up.</summary>
         internal UccFunctionKey SearchFunctionKey(string jabberId)
         {
            // A fresh GUID as the search id keeps this search's answer apart from earlier ones in
            // the event list.
            string searchId = Guid.NewGuid().ToString();
            Connection.SearchFunctionKeysByJabberIdAsync(jabberId, searchId, true);
            // Single throws unless exactly one function key is found; the search is ended once its
            // answer is in.
            UccFunctionKey key = WaitFor<UccSearchFunctionKeyAsyncEvent>(e => e.SearchResult.SearchId == searchId).SearchResult.FunctionKeys.Single();
            Connection.TerminateSearchRequest(searchId);
            return key;
         }

         public void Dispose()
         {
            // The connection logs out before it is disposed.
            Connection.Logout();
            Connection.Dispose();
         }
      }
   }
}
