/*
 * Builds phone conferences on the servers with desk-phone clients and follows them through the
 * events each client receives. Of takes the conference call out of either a new or a state-changed
 * event. Member waits for the first such report about a number that meets a condition. Member
 * searches all events since the last ClearEvents, so a test clears them when an older report would
 * also match. The TelephonyCallTests helpers connect calls and wait for states and removals, and
 * DeskPhone answers a dial-out for carol.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace UccAPI.Tests
{
   /// <summary>
   /// The same collection as the other server tests, so xUnit does not run them in parallel.
   /// </summary>
   [Collection("servers")]
   public class ConferenceTests
   {
      private static UccConferenceCall Of(UccEventBase e)
      {
         // Other event types give null, which the pattern in Member rejects.
         return (e as UccNewConferenceCallEvent)?.ConferenceCall ?? (e as UccConferenceCallStateChangedEvent)?.ConferenceCall;
      }

      /// <summary>The first report (since the events were last cleared) of the member with that number that matches.</summary>
      private static UccConferenceCall Member(TestClient client, string number, Func<UccConferenceCall, bool> match = null)
      {
         // With no match, the first report about that number is taken whatever its state.
         return Of(client.WaitFor<UccEventBase>(e => Of(e) is UccConferenceCall c && c.PhoneNumber == number && (match == null || match(c))));
      }

      [Fact]
      public void RoomFromTwoCallsWithSpeakingRulesDialOutJoinLeaveAndQuit()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            // Connect returns alice's id for the call and bob's id for the same call.
            var (toBob, bobId) = TelephonyCallTests.Connect(alice, bob, "102");
            // Bob's call is parked before alice places the second call.
            alice.Connection.Hold(toBob);
            TelephonyCallTests.WaitState(alice, toBob, UccCallState.CallStateParked);
            var (toCarol, carolId) = TelephonyCallTests.Connect(alice, carol, "103");

            // Both of alice's calls are merged into one room.
            alice.Connection.PhoneClient.Conference(new List<string> { toBob, toCarol }, string.Empty);
            string roomId = alice.WaitFor<UccNewConferenceEvent>().ConferenceCall.RoomId;
            // Alice's call to bob turns into the conference leg, while her call to carol leaves
            // her call list.
            TelephonyCallTests.WaitState(alice, toBob, UccCallState.CallStateConferenceActive);
            TelephonyCallTests.WaitState(bob, bobId, UccCallState.CallStateConferenceActive);
            TelephonyCallTests.WaitRemoved(alice, toCarol);
            UccConferenceCall bobInRoom = Member(alice, "102");
            UccConferenceCall carolInRoom = Member(alice, "103");
            // Alice, number 101, is the room's admin.
            Assert.True(Member(alice, "101").IsAdmin);
            Assert.Equal(new[] { roomId }, alice.Connection.PhoneClient.GetAllConferences());
            // Three members: alice, bob and carol.
            Assert.Equal(3, alice.Connection.PhoneClient.GetAllConferenceCallsInRoom(roomId).Count);

            // the admin mutes one member, bob asks to talk; then speaking rules for the room
            alice.Connection.PhoneClient.MuteToConference(carolInRoom.UciCallId, true);
            // The mute and the listen change must both show in one report about carol.
            alice.Connection.PhoneClient.ListenToConference(carolInRoom.UciCallId, false);
            Member(alice, "103", c => c.IsMuted && !c.IsListening);
            bob.Connection.PhoneClient.WantToTalkToConference(bobInRoom.UciCallId);
            Member(alice, "102", c => c.WantsToTalk);
            // After AllHearInRoom, bob, who asked to talk, is reported muted.
            alice.Connection.PhoneClient.AllHearInRoom(roomId);
            Member(alice, "102", c => c.IsMuted);
            // Without this clear, the next Member calls could match reports from before
            // OnlyOneCanSpeakInRoom, such as carol's earlier mute.
            alice.ClearEvents();
            alice.Connection.PhoneClient.OnlyOneCanSpeakInRoom(bobInRoom.UciCallId);
            Member(alice, "102", c => !c.IsMuted);
            // With no condition, the first report about carol since the clear must already show
            // her muted.
            Assert.True(Member(alice, "103").IsMuted);
            alice.Connection.PhoneClient.AllCanSpeakInRoom(roomId);
            // AllCanSpeakInRoom clears carol's mute and gives her listening back.
            Member(alice, "103", c => !c.IsMuted && c.IsListening);

            // carol is hung up and called back into the room; then she leaves and joins again
            alice.Connection.PhoneClient.HangupConferenceCall(carolInRoom.UciCallId);
            // Carol's member is gone before she is dialled back into the room.
            alice.WaitFor<UccConferenceCallRemovedEvent>(e => e.ConferenceCallId == carolInRoom.UciCallId);
            alice.Connection.PhoneClient.CallNumberToConference(roomId, "103");
            // The dial-out reaches carol as a new call whose peer number is the room id.
            UccCall dialOut = carol.WaitFor<UccNewCallEvent>(e => e.Call.PeerNumber == roomId).Call;
            // Carol's desk phone has no client, so the answer goes to the server over UCI.
            DeskPhone.Answer("carol", dialOut.UciCallId);
            TelephonyCallTests.WaitState(carol, dialOut.UciCallId, UccCallState.CallStateConferenceActive);
            carol.Connection.PhoneClient.LeaveConference(roomId);
            TelephonyCallTests.WaitRemoved(carol, dialOut.UciCallId);
            carol.Connection.PhoneClient.JoinToConference(roomId, string.Empty);
            // Joining creates a new call on carol's side whose ConferenceRoomId is the room.
            string joined = carol.WaitFor<UccNewCallEvent>(e => e.Call.ConferenceRoomId == roomId).Call.UciCallId;

            // When the admin quits, the room ends, and bob's and carol's calls are removed as
            // well.
            alice.Connection.PhoneClient.QuitConference(roomId);
            alice.WaitFor<UccConferenceRemovedEvent>(e => e.RoomId == roomId);
            TelephonyCallTests.WaitRemoved(bob, bobId);
            TelephonyCallTests.WaitRemoved(carol, joined);
            Assert.Empty(alice.Connection.PhoneClient.GetAllConferences());
         }
      }

      [Fact]
      public void ManagedRoomStartsByIdAndOthersJoin()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         {
            // A managed room started by id is expected to come with alice as an already active
            // admin.
            alice.Connection.PhoneClient.StartManagedConferenceById("room-alice", string.Empty);
            UccConferenceCall admin = alice.WaitFor<UccNewConferenceEvent>(e => e.ConferenceCall.RoomId == "room-alice").ConferenceCall;
            Assert.Equal(UccCallState.CallStateConferenceActive, admin.CallState);
            bob.Connection.PhoneClient.JoinToConference("room-alice", string.Empty);
            // Bob joins as a member, not an admin. Member waits for alice's report about him.
            Assert.False(Member(alice, "102").IsAdmin);
            alice.Connection.PhoneClient.QuitConference("room-alice");
            // Bob, a member, also receives the room's removal.
            bob.WaitFor<UccConferenceRemovedEvent>(e => e.RoomId == "room-alice");
         }
      }
   }
}
