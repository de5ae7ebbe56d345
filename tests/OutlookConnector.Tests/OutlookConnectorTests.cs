/*
 * Integration tests drive the Outlook add-in against a running client. The constructor adds one
 * contact with business number 102 to Outlook's default contacts folder, keeps its entry id, and
 * then builds the add-in over that Outlook application. Tests that need the client call
 * StartAliceAndAddin, which runs the client's main window and waits for its telephony before it
 * starts the add-in, because the add-in connects to that client. Bob joins through a separate API
 * connection, and his new-call events are collected in a blocking queue. Dispose shuts the add-in
 * down; when a form was started, it also closes the form and waits until no client is found
 * running.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Linq;
using OutlookConnector.ViewModels;
using UcClient;
using UcClient.Tests;
using UccWrapper;
using Xunit;
using Api = UccAPI;
using Office = Microsoft.Office.Interop.Outlook;
using Svc = UccWrapper.UccServiceReference;

namespace OutlookConnector.Tests
{
   /// <summary>
   /// The Outlook connector as the example host starts it (AddinModule over the Outlook stand-in
   /// with Bob as the Outlook contact "Robert Brown", 102), against the client logged in as alice.
   /// </summary>
   public sealed class OutlookConnectorTests : IDisposable
   {
      /// <summary>
      /// xUnit builds a new instance of the class for each test, so each test gets its own
      /// application object, contact and add-in.
      /// </summary>
      private readonly Office.Application m_outlook = new Office.Application();
      private readonly AddinModule m_addin;
      private readonly string m_bobEntryId;
      /// <summary>
      /// This stays null until StartAliceAndAddin runs, and Dispose relies on that to skip closing
      /// a client the test never started.
      /// </summary>
      private FormMain m_form;

      public OutlookConnectorTests()
      {
         // The contact goes into the default contacts folder, which is where the add-in's searches
         // and resolver find it in the tests below.
         var contact = (Office.ContactItem)m_outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderContacts).Items.Add(Office.OlItemType.olContactItem);
         contact.FirstName = "Robert";
         contact.LastName = "Brown";
         contact.BusinessTelephoneNumber = "102";
         contact.Save();
         // The entry id is kept so the incoming-call test can check that the call row links to
         // this exact item.
         m_bobEntryId = contact.EntryID;
         // The add-in is created only after the contact has been saved.
         m_addin = new AddinModule(m_outlook);
      }

      private MainControlViewModel Vm => m_addin.MainControlViewModel;

      private void StartAliceAndAddin()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         m_form = ClientTestSupport.RunMainWindow();
         ClientTestSupport.WaitUntil(() => m_form.TelephonyConnected, "alice is not logged in");
         // The add-in starts only after the client reports telephony connected; the next wait
         // fails the test if the add-in never reports the client as connected.
         m_addin.OnStartupComplete();
         ClientTestSupport.WaitUntil(() => Vm.IsCyterenClientConnected, "the add-in does not connect to the client");
      }

      private static Api.UccServerConnection LoginBob(BlockingCollection<Api.UccNewCallEvent> calls)
      {
         // Bob's connection runs inside the test process, apart from the client window. The
         // handler collects every UccNewCallEvent it raises, both for calls he receives and for
         // the call he places.
         var bob = new Api.UccServerConnection("OutlookConnector.Tests", new Version(1, 0), 0, false, false, false, true, "OutlookConnector.Tests.bob");
         bob.EventQueue.AddEventHandler(e => { if (e is Api.UccNewCallEvent n) calls.Add(n); });
         bob.Login(new Api.UccConnectionSettings { NetworkHost = "localhost", LoginId = "bob", SecurePassword = PasswordEncryption.StringToSecureString("bob123"), UseChatClient = false },
            Api.UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
         // The connection state is polled until it reads Online, so callers get a connection ready
         // to place and receive calls.
         ClientTestSupport.WaitUntil(() => bob.ConnectionState() == Api.UccServerConnectionState.Online, "bob is not logged in");
         return bob;
      }

      public void Dispose()
      {
         // Every test starts the add-in, so it is shut down first, whether or not a client window
         // was opened.
         m_addin.OnBeginShutdown();
         if (m_form == null)
            return;
         ClientTestSupport.Close(m_form);
         // The next client publishes its address only after this one has taken its own away.
         ClientTestSupport.WaitUntil(() =>
         {
            // A new watcher is made and disposed on every poll of the wait.
            using (var watcher = new UccClientWatcher(false))
               return !watcher.IsUccClientRunning;
         }, "the client is still published");
      }

      [Fact]
      public void WithoutClientTheAddinIsDisconnectedAndStillFindsOutlookContacts()
      {
         // Only the add-in starts here and no client is running, so both connection checks must
         // read false.
         m_addin.OnStartupComplete();
         Assert.False(Vm.IsCyterenClientConnected);
         Assert.False(Vm.CallController.IsConnected());

         // ToList().Wait() collects every hit of the search and blocks until it completes. With
         // "rob", only the contact made in the constructor matches, and it shows as its name
         // followed by its business number.
         var hits = Vm.Search("rob").ToList().Wait();
         Assert.Equal("Robert Brown 102", Assert.Single(hits).ToString());
      }

      [Fact]
      public void DialledContactRingsAtBobAndHangUpEndsTheCall()
      {
         StartAliceAndAddin();
         var bobCalls = new BlockingCollection<Api.UccNewCallEvent>();
         // Bob's connection is disposed when the block ends, which is before Dispose closes the
         // client.
         using (LoginBob(bobCalls))
         {
            // Setting the selected search hit is what dials: after this assignment, with nothing
            // else pressed, the test expects 102 to ring at bob's.
            Vm.SelectedItem = Vm.Search("Robert").ToList().Wait().Single(h => h.Number == "102");

            // The test waits up to 20000 ms for bob's new-call event; the peer number 101 checked
            // next is alice's, the caller's.
            Assert.True(bobCalls.TryTake(out Api.UccNewCallEvent atBob, 20000), "bob does not ring");
            Assert.Equal("101", atBob.Call.PeerNumber);
            CallViewModel call = null;
            // The assignment inside the lambda hands the found row out of the wait; the outgoing
            // row is picked by !IsIncoming.
            ClientTestSupport.WaitUntil(() => (call = Vm.Calls.FirstOrDefault(c => c.Number == "102" && !c.IsIncoming)) != null, "the call is not listed");

            call.HangUpCommand.Execute(null);
            ClientTestSupport.WaitUntil(() => Vm.Calls.Count == 0, "the call is still listed");
         }
      }

      [Fact]
      public void CallFromBobIsListedWithHisOutlookContactAndComesIntoTheCallHistory()
      {
         StartAliceAndAddin();
         var bobCalls = new BlockingCollection<Api.UccNewCallEvent>();
         using (var bob = LoginBob(bobCalls))
         {
            // Bob dials alice's number 101. His own new-call event, collected by LoginBob,
            // supplies the call id used later to hang up.
            bob.PlaceCallEx("101", Api.UccPhoneNumberSource.IsUserInput, false);
            Assert.True(bobCalls.TryTake(out Api.UccNewCallEvent fromBob, 20000), "bob's call is not placed");
            CallViewModel call = null;
            ClientTestSupport.WaitUntil(() => (call = Vm.Calls.FirstOrDefault(c => c.Number == "102" && c.IsIncoming)) != null, "the call is not listed");

            // The caller's Outlook contact is linked to the row; the name the server gives is kept over Outlook's.
            ClientTestSupport.WaitUntil(() => call.MapiEntryId == m_bobEntryId, "the Outlook contact is not linked");
            Assert.Equal("Bob Brown", call.FullName);
            // Bob ends the call from his side, and the add-in's list must then become empty.
            bob.HangupCall(fromBob.Call.UciCallId);
            ClientTestSupport.WaitUntil(() => Vm.Calls.Count == 0, "the call is still listed");
         }

         // The history comes from the client when the add-in connects.
         m_addin.OnBeginShutdown();
         m_addin.OnStartupComplete();
         // CallHistory may still be null right after the restart; the ?. combined with == true
         // counts that as not there yet.
         ClientTestSupport.WaitUntil(() => Vm.CallHistory?.Any(h => h.CalledNumber == "102") == true, "the call is not in the history");
      }

      /// <summary>
      /// The client asks the add-in's resolver through a duplex callback that waits for a reply,
      /// which Mono's WCF does not deliver: the resolver's callback methods are called here as the
      /// client's call would run them.
      /// </summary>
      [Fact]
      public void ResolverGivesTheClientOutlookNamesAndTheCalendarState()
      {
         StartAliceAndAddin();
         // Lookups start only after the resolver reports that the Outlook contacts have been read.
         ClientTestSupport.WaitUntil(() => Vm.CallController.IsResolverReady(), "the contacts are not read");

         // 102 is the business number of the constructor's contact. 103 matches no Outlook
         // contact, so that lookup returns false.
         Assert.True(Vm.CallController.ResolveNumberToName(out string name, out Svc.UccResolvedContact contact, "102"));
         Assert.Equal("Robert Brown", name);
         Assert.Equal("Robert Brown", contact.Name);
         Assert.False(Vm.CallController.ResolveNumberToName(out name, out contact, "103"));
         // The lower-case "brown" still finds the contact, so the test expects the name search to
         // ignore case.
         Assert.True(Vm.CallController.FindContactsByName(out Svc.UccResolvedContact[] found, "brown"));
         Assert.Equal("Robert Brown", Assert.Single(found).Name);

         // With nothing in the calendar, the state is Free.
         Assert.Equal(Svc.UccOfficeCalendarState.Free, Vm.CallController.GetOfficeCalendarState());
         var meeting = (Office.AppointmentItem)m_outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderCalendar).Items.Add(Office.OlItemType.olAppointmentItem);
         // The meeting runs from five minutes ago to 25 minutes from now, so the current time
         // falls inside it; the state is then polled until it turns Busy.
         meeting.Start = DateTime.Now.AddMinutes(-5);
         meeting.End = DateTime.Now.AddMinutes(25);
         meeting.Save();
         ClientTestSupport.WaitUntil(() => Vm.CallController.GetOfficeCalendarState() == Svc.UccOfficeCalendarState.Busy, "the calendar state stays free");
      }
   }
}
