/*
 * Checks the PBX call list and the redial list over logged-in TestClients in the shared servers
 * collection. ReadCallList reads stored records, and the tests compare them with entries pushed in
 * UccCdrListChangedEvent. Calls are set up and torn down with TelephonyCallTests helpers, and each
 * step waits for the far end to drop a call before the next one, so events from one call are not
 * matched by the next.
 */
using System;
using System.IO;
using System.Linq;
using UccSettingsUtils;
using Xunit;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class CallListTests
   {
      /// <summary>
      /// Reads calls from one day ago through one hour ahead, both directions and any result, no
      /// filter text, newest first, from offset 0 and at most 100 entries.
      /// </summary>
      private static System.Collections.Generic.List<UccCallListEntry> ReadCallList(TestClient client)
      {
         return client.Connection.PhoneClient.GetCallList(DateTime.Now.AddHours(1), DateTime.Now.AddDays(-1), UccCdrCallDirection.CdrDirectionBoth,
            UccCdrCallResult.CdrResultBoth, string.Empty, UccCallListEntryProperties.CdrStartTime, UccOrderDirection.OrderDescending, 0, 100);
      }

      [Fact]
      public void CallListReadCallBackAndDelete()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         {
            // alice calls bob at 102 and hangs up after the call connects, so bob's record is
            // inbound and answered.
            var (aliceId, bobId) = TelephonyCallTests.Connect(alice, bob, "102");
            alice.Connection.HangupCall(aliceId);
            // Bob's record shows the caller, alice, by her number 101 and her directory name.
            UccCallListEntry entry = bob.WaitFor<UccCdrListChangedEvent>(e => e.NewEntry != null && e.NewEntry.PhoneNumber == "101").NewEntry;
            Assert.True(entry.Inbound);
            Assert.Equal(UccCdrCallResult.CdrAnswered, entry.CallResult);
            Assert.Equal("Alice Adams", entry.Name);
            // The record read back has the id pushed in the event and adds bob's own number.
            UccCallListEntry read = ReadCallList(bob).First(e => e.Id == entry.Id);
            Assert.Equal("102", read.OwnNumber);
            // The start time must lie within a minute of the local clock, so a shifted time zone
            // fails here.
            Assert.True(Math.Abs((read.StartTime - DateTime.Now).TotalMinutes) < 1);

            // The call back takes its number from the record, so it rings at alice, 101.
            string callBack = bob.Connection.PhoneClient.PlaceCallbackCallWithPhone(entry.Id, string.Empty, null);
            UccCall atAlice = TelephonyCallTests.Ringing(alice, bob);
            // Ringback at bob means alice is ringing; the call is dropped unanswered.
            TelephonyCallTests.WaitState(bob, callBack, UccCallState.CallStateRingback);
            bob.Connection.HangupCall(callBack);
            TelephonyCallTests.WaitRemoved(alice, atAlice.UciCallId);

            bob.Connection.PhoneClient.DeleteCallListEntry(entry.Id);
            // The deletion is confirmed by its event before the list is read again.
            bob.WaitFor<UccCdrListChangedEvent>(e => e.DeletedCdrIds != null && e.DeletedCdrIds.Contains(entry.Id));
            Assert.DoesNotContain(ReadCallList(bob), e => e.Id == entry.Id);
         }
      }

      [Fact]
      public void CallProtocolKeepsNewestPerNumberAndLeavesOutGroupCallsUnlessAsked()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         {
            // alice calls the Sales group (bob rings), then bob directly twice
            foreach (string number in new[] { "600", "102", "102" })
            {
               string id = alice.Connection.PlaceCallEx(number, UccPhoneNumberSource.IsFromUnknownSource, false);
               string atBob = TelephonyCallTests.Ringing(bob, alice).UciCallId;
               TelephonyCallTests.WaitState(alice, id, UccCallState.CallStateRingback);
               alice.Connection.HangupCall(id);
               TelephonyCallTests.WaitRemoved(bob, atBob);
               // Each pass waits for bob's new record and checks its group flag: true only for the
               // Sales number 600. ClearEvents then keeps the next pass from matching this event.
               bob.WaitFor<UccCdrListChangedEvent>(e => e.NewEntry != null && e.NewEntry.IsGroupCall == (number == "600"));
               bob.ClearEvents();
            }
            // Inbound missed calls, newest three: the two direct calls, then the group call.
            var newest = bob.Connection.PhoneClient.GetCallList(DateTime.Now.AddHours(1), DateTime.Now.AddDays(-1), UccCdrCallDirection.CdrInbound,
               UccCdrCallResult.CdrMissed, string.Empty, UccCallListEntryProperties.CdrStartTime, UccOrderDirection.OrderDescending, 0, 3);
            Assert.Equal(new[] { false, false, true }, newest.Select(e => e.IsGroupCall));
            Assert.Equal("Sales", newest[2].GroupName);

            // With count 2 and flags false, true, the reply tagged 'direct' starts with the newest
            // direct call and holds no group call and no older record for 101.
            bob.Connection.PhoneClient.RequestCallProtocolAsync(2, false, true, "direct");
            var direct = bob.WaitFor<UccRedialListChangedEvent>(e => e.RequestId == "direct").Entries;
            Assert.Equal(newest[0].Id, direct[0].Id);
            Assert.DoesNotContain(direct, e => e.IsGroupCall || (e.PhoneNumber == "101" && e.Id != newest[0].Id));

            // With flags true, false, the reply tagged 'all' is the two newest records in order,
            // both direct calls from 101, so a repeated number is kept here.
            bob.Connection.PhoneClient.RequestCallProtocolAsync(2, true, false, "all");
            var all = bob.WaitFor<UccRedialListChangedEvent>(e => e.RequestId == "all").Entries;
            Assert.Equal(newest.Take(2).Select(e => e.Id), all.Select(e => e.Id));
         }
      }

      [Fact]
      public void RedialListNamesDialledNumbersAndKeepsItsOrderThroughSaveAndLoad()
      {
         // The test writes redialList.xml in the settings directory, so any file there is read
         // first and, in finally, written back or deleted if there was none.
         string file = Path.Combine(UccSettingsLoader.GetSettingsDirectory("UccClient"), "redialList.xml");
         string saved = File.Exists(file) ? File.ReadAllText(file) : null;
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            try
            {
               foreach (TestClient callee in new[] { carol, bob })
               {
                  // The number is dialled with a leading space; the redial entry still shows it
                  // without.
                  string id = alice.Connection.PlaceCallEx(" " + TelephonyCallTests.Numbers[callee.LoginId], UccPhoneNumberSource.IsFromUnknownSource, false);
                  string ringing = TelephonyCallTests.Ringing(callee, alice).UciCallId;
                  TelephonyCallTests.WaitState(alice, id, UccCallState.CallStateRingback);
                  alice.Connection.HangupCall(id);
                  TelephonyCallTests.WaitRemoved(callee, ringing);
               }
               // Newest first: bob, called last, heads the list; each entry reads as the callee's
               // name followed by the number in parentheses.
               string[] expected = { "Bob Brown (102)", "Carol Clark (103)" };
               Assert.Equal(expected, alice.Connection.PhoneClient.RedialList.Select(r => r.ToString()));

               alice.Connection.PhoneClient.SaveRedialList();
               // The list is empty after clearing, so whatever LoadRedialList brings back came
               // from the saved file.
               alice.Connection.PhoneClient.ClearRedialList(true);
               Assert.Empty(alice.Connection.PhoneClient.RedialList);
               alice.Connection.PhoneClient.LoadRedialList();
               Assert.Equal(expected, alice.Connection.PhoneClient.RedialList.Select(r => r.ToString()));
            }
            finally
            {
               if (saved == null)
               {
                  File.Delete(file);
               }
               else
               {
                  File.WriteAllText(file, saved);
               }
            }
         }
      }
   }
}
