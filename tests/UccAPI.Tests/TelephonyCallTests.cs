/*
 * Drives telephony scenarios between alice, bob and carol, whose numbers are 101, 102 and 103, and
 * checks each step through the events every TestClient has recorded. The static helpers place a
 * call, find it ringing at the callee, answer it with the callee's desk phone over UCI, and wait
 * for a state or a removal by call id; the tests chain them. WaitFor also returns events seen
 * earlier, so tests call ClearEvents wherever an older matching event would end a wait too soon.
 * The "servers" collection keeps these tests from running in parallel against the shared server
 * and users.
 */
using System.Collections.Generic;
using System.Linq;
using UccAPI;
using Xunit;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class TelephonyCallTests
   {
      /// <summary>
      /// Maps a login id to the number the server reports as that user's PeerNumber; Ringing uses
      /// it to pick out the caller's call, and a login missing here throws KeyNotFoundException.
      /// </summary>
      internal static readonly Dictionary<string, string> Numbers = new Dictionary<string, string> { ["alice"] = "101", ["bob"] = "102", ["carol"] = "103" };

      /// <summary>
      /// caller dials the callee's number; the callee's desk phone answers. Returns both call ids once both are connected.
      /// </summary>
      internal static (string callerId, string calleeId) Connect(TestClient caller, TestClient callee, string number)
      {
         // The caller's id comes back at once; the callee's call has an id of its own, found only
         // in the callee's events.
         string callerId = caller.Connection.PlaceCallEx(number, UccPhoneNumberSource.IsFromUnknownSource, false);
         string calleeId = Ringing(callee, caller).UciCallId;
         // The answer goes over a separate UCI login, so both clients learn of it only through
         // events, hence the two waits for connected.
         DeskPhone.Answer(callee.LoginId, calleeId);
         WaitState(caller, callerId, UccCallState.CallStateConnected);
         WaitState(callee, calleeId, UccCallState.CallStateConnected);
         return (callerId, calleeId);
      }

      /// <summary>The call ringing at callee from caller's number (none gone or renamed since).</summary>
      internal static UccCall Ringing(TestClient callee, TestClient caller)
      {
         string number = Numbers[caller.LoginId];
         // Because WaitFor also searches the event history, an earlier call from the same number
         // would match too; calls removed or renamed since are excluded. Example: in the transfer
         // test bob's first call from 101 was renamed and its new id removed, so the second
         // Ringing(bob, alice) skips it.
         return callee.WaitFor<UccNewCallEvent>(e => e.Call.CallState == UccCallState.CallStateRinging && e.Call.PeerNumber == number
            && !callee.Events<UccCallRemovedEvent>().Any(r => r.CallId == e.Call.UciCallId)
            && !callee.Events<UccCallIdChangedEvent>().Any(r => r.OldCallId == e.Call.UciCallId)).Call;
      }

      internal static UccCall WaitState(TestClient client, string callId, UccCallState state)
      {
         // The first matching state change in the history wins, including one from before the last
         // action, which is why the tests clear events before waiting for a state the call already
         // had once.
         return client.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == state).Call;
      }

      internal static void WaitRemoved(TestClient client, string callId)
      {
         client.WaitFor<UccCallRemovedEvent>(e => e.CallId == callId);
      }

      [Fact]
      public void PlaceAnswerHoldResumeDtmfMonitorHangup()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         {
            // Dialling 102 reaches bob's desk phone.
            string aliceId = alice.Connection.PlaceCallEx("102", UccPhoneNumberSource.IsFromUnknownSource, false);
            UccCall ringing = Ringing(bob, alice);
            Assert.Equal("Alice Adams", ringing.PeerName);
            // The caller sees ringback while the callee's call rings.
            WaitState(alice, aliceId, UccCallState.CallStateRingback);
            DeskPhone.Answer("bob", ringing.UciCallId);
            Assert.Equal("Bob Brown", WaitState(alice, aliceId, UccCallState.CallStateConnected).PeerName);

            alice.Connection.Hold(aliceId);
            Assert.Equal("102", WaitState(alice, aliceId, UccCallState.CallStateParked).PeerNumber);
            // The call was connected before Hold, so without clearing, the next wait for connected
            // would return that old event at once.
            alice.ClearEvents();
            alice.Connection.Resume(aliceId, string.Empty);
            WaitState(alice, aliceId, UccCallState.CallStateConnected);
            alice.Connection.PlayDtmf(aliceId, "12#");
            alice.Connection.PhoneClient.Monitor(aliceId);
            // Monitoring marks alice's call as recorder, with alice as its record owner, and bob's
            // call as recorded.
            Assert.True(alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == aliceId && e.Call.IsRecorder).Call.IsRecordOwner);
            bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == ringing.UciCallId && e.Call.IsRecorded);

            alice.Connection.HangupCall(aliceId);
            WaitRemoved(bob, ringing.UciCallId);
            WaitRemoved(alice, aliceId);
            // After hangup the monitor list gains an entry for the number alice called.
            alice.WaitFor<UccMonitorListChangedEvent>(e => e.NewEntry != null && e.NewEntry.PhoneNumber == "102");
            Assert.Empty(alice.Connection.GetActiveCalls());
         }
      }

      [Fact]
      public void PlaceWithPhoneWithNumberAndRequestedId()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         {
            // Places the call through the phone named in the second argument instead of the
            // primary phone.
            string withPhone = alice.Connection.PlaceCallWithPhoneEx("102", "SIP/101-soft", UccPhoneNumberSource.IsFromUnknownSource, false);
            string bobId = Ringing(bob, alice).UciCallId;
            WaitState(alice, withPhone, UccCallState.CallStateRingback);
            alice.Connection.HangupCall(withPhone);
            WaitRemoved(bob, bobId);

            // With a requested id the returned id equals it, so the test can name the call before
            // any event.
            string asked = alice.Connection.PhoneClient.PlaceCallWithPhone("102", string.Empty, "asked-id-1");
            Assert.Equal("asked-id-1", asked);
            WaitState(alice, asked, UccCallState.CallStateRingback);
            alice.Connection.HangupCall(asked);
            WaitRemoved(alice, asked);

            // Bob sees the given number as the peer, not 101, so Ringing cannot find this call and
            // the new-call event is matched by that number.
            string withNumber = alice.Connection.PhoneClient.PlaceCallWithNumber("102", "+4917012345", string.Empty);
            UccCall atBob = bob.WaitFor<UccNewCallEvent>(e => e.Call.PeerNumber == "+4917012345").Call;
            WaitState(alice, withNumber, UccCallState.CallStateRingback);
            alice.Connection.HangupCall(withNumber);
            WaitRemoved(bob, atBob.UciCallId);
         }
      }

      [Fact]
      public void AcceptOnSoftPhoneHoldsTheCallBeforeAndSwitchPhone()
      {
         // The licence is granted before the logins and, disposed last, taken back after every
         // client has logged out.
         using (new SoftPhoneLicense("alice", "bob"))
         using (var alice = TestClient.LoggedIn("alice", chat: false, softPhone: true))
         using (var bob = TestClient.LoggedIn("bob", chat: false, softPhone: true))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            // a phone the server refuses leaves bob's primary phone as it was, and the selection shows it again
            bob.ClearEvents();
            // Events were cleared first because the login already waited for a selection event
            // that likely names SIP/102; the new event shows the refused phone left SIP/102 in
            // place.
            bob.Connection.PhoneClient.SetPrimaryPhoneId("SIP/999");
            bob.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/102");
            Assert.Equal("SIP/102", bob.Connection.PhoneClient.PrimaryPhoneId);

            string softPhone = bob.Connection.PhoneClient.SipDeviceNameWithPrefix;
            bob.Connection.PhoneClient.SetPrimaryPhoneId(softPhone);
            bob.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == softPhone);
            // The finally block returns bob's primary phone to SIP/102 even when a step fails, so
            // later tests find his desk phone selected.
            try
            {
               string aliceId = alice.Connection.PlaceCallEx("102", UccPhoneNumberSource.IsFromUnknownSource, false);
               string first = AcceptOnSoftPhone(bob, alice);
               WaitState(alice, aliceId, UccCallState.CallStateConnected);

               // a call placed from the queue (as the TAPI link does) while talking on the soft phone puts that call on hold first
               bob.Connection.PhoneClient.PlaceCallEx("103", string.Empty, UccPhoneNumberSource.IsFromUnknownSource, true, "second-of-bob");
               // Bob's first call is parked before carol's phone rings.
               WaitState(bob, first, UccCallState.CallStateParked);
               string carolId = Ringing(carol, bob).UciCallId;
               WaitState(bob, "second-of-bob", UccCallState.CallStateRingback);
               bob.Connection.HangupCall("second-of-bob");
               WaitRemoved(carol, carolId);
               WaitRemoved(bob, "second-of-bob");
               // The first call was connected before, so events are cleared before Resume to wait
               // for a fresh connected state.
               bob.ClearEvents();
               bob.Connection.Resume(first, string.Empty);
               WaitState(bob, first, UccCallState.CallStateConnected);

               // alice's call moves from her desk phone to her soft phone, which takes it
               Assert.False(alice.Connection.PhoneClient.GetCallState(aliceId).HasLocalSipPhoneCall);
               alice.Connection.PhoneClient.SwitchPhone(aliceId);
               alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == aliceId && e.Call.CanAcceptSwitchPhone);
               alice.Connection.AcceptCall(aliceId);
               alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == aliceId && e.Call.HasLocalSipPhoneCall && !e.Call.CanAcceptSwitchPhone);
               alice.Connection.HangupCall(aliceId);
               // Alice hanging up also ends bob's side of the call.
               WaitRemoved(bob, first);
            }
            finally
            {
               // Bob already had a SIP/102 selection event from earlier, so clearing makes the
               // wait see the new one.
               bob.ClearEvents();
               bob.Connection.PhoneClient.SetPrimaryPhoneId("SIP/102");
               bob.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/102");
            }
         }
      }

      /// <summary>callee takes the call ringing on its soft phone from caller; returns its id once connected.</summary>
      private static string AcceptOnSoftPhone(TestClient callee, TestClient caller)
      {
         string id = Ringing(callee, caller).UciCallId;
         // The local SIP leg may show up on the new-call event or on a later state change, so the
         // wait takes any event type and reads the call from either kind; AcceptCall follows only
         // once that leg exists.
         callee.WaitFor<UccEventBase>(e => ((e as UccNewCallEvent)?.Call ?? (e as UccCallStateChangedEvent)?.Call) is UccCall c
            && c.UciCallId == id && c.HasLocalSipPhoneCall);
         callee.Connection.AcceptCall(id);
         WaitState(callee, id, UccCallState.CallStateConnected);
         return id;
      }

      [Fact]
      public void ParkAndPickUpFromOrbit()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            var (aliceId, bobId) = Connect(alice, bob, "102");
            // Parking into orbit 7001 removes alice's call, while bob's call stays and shows 7001
            // as its peer.
            alice.Connection.PhoneClient.ParkAndOrbit(aliceId, "7001", string.Empty);
            WaitRemoved(alice, aliceId);
            bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobId && e.Call.PeerNumber == "7001");

            // Carol dials the orbit number; bob's same call id connects to 103 with forward type
            // PICKUP.
            string carolId = carol.Connection.PlaceCallEx("7001", UccPhoneNumberSource.IsFromUnknownSource, false);
            UccCall picked = bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobId && e.Call.CallState == UccCallState.CallStateConnected
               && e.Call.PeerNumber == "103").Call;
            Assert.Equal("103", picked.PeerNumber);
            Assert.Equal(UccForwardType.PICKUP, picked.ForwardType);
            WaitState(carol, carolId, UccCallState.CallStateConnected);
            carol.Connection.HangupCall(carolId);
            WaitRemoved(bob, bobId);
         }
      }

      [Fact]
      public void BusyCalleeOffersCcbsAndCallsBackWhenFree()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            // Bob and carol are talking, so carol is busy when alice calls her and CCBS is offered
            // on alice's call.
            var (bobId, carolId) = Connect(bob, carol, "103");
            string aliceId = alice.Connection.PlaceCallEx("103", UccPhoneNumberSource.IsFromUnknownSource, false);
            alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == aliceId && e.Call.CcbsCallState == UccCcbsCallState.CCBS_AVAILABLE);
            Assert.True(alice.Connection.PhoneClient.CCBS(aliceId));
            alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == aliceId && e.Call.CcbsCallState == UccCcbsCallState.CCBS_ACTIVE);

            // Once bob hangs up, carol is free: alice gets a new call to 103 with an id other than
            // her first, and carol's phone rings from alice.
            bob.Connection.HangupCall(bobId);
            WaitRemoved(carol, carolId);
            UccCall callback = alice.WaitFor<UccNewCallEvent>(e => e.Call.UciCallId != aliceId && e.Call.PeerNumber == "103").Call;
            UccCall atCarol = Ringing(carol, alice);
            alice.Connection.HangupCall(callback.UciCallId);
            WaitRemoved(carol, atCarol.UciCallId);
         }
      }

      [Fact]
      public void TransferForwardAndTransferToVoicemail()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            // alice holds bob, calls carol and joins the two
            var (toBob, bobId) = Connect(alice, bob, "102");
            // Bob is held before alice's second call, the one that is then transferred with him.
            alice.Connection.Hold(toBob);
            WaitState(alice, toBob, UccCallState.CallStateParked);
            var (toCarol, carolId) = Connect(alice, carol, "103");
            alice.Connection.Transfer(toCarol, toBob);
            WaitRemoved(alice, toBob);
            WaitRemoved(alice, toCarol);
            // the held party's call goes on under a new id
            bobId = bob.WaitFor<UccCallIdChangedEvent>(e => e.OldCallId == bobId).NewCallId;
            UccCall bobNow = bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobId && e.Call.PeerNumber == "103").Call;
            Assert.Equal(UccForwardType.TRANSFER, bobNow.ForwardType);
            Assert.Equal("101", bobNow.ForwarderNumber);
            // Bob has exactly one call left, the one under the new id.
            Assert.Equal(new[] { bobId }, bob.Connection.PhoneClient.GetCallIds());
            bob.Connection.HangupCall(bobId);
            WaitRemoved(carol, carolId);

            // bob forwards alice's ringing call to carol
            string aliceId = alice.Connection.PlaceCallEx("102", UccPhoneNumberSource.IsFromUnknownSource, false);
            // Ringing skips bob's earlier call from 101 because its id was renamed.
            bob.Connection.ForwardEx(Ringing(bob, alice).UciCallId, "103", UccPhoneNumberSource.IsFromUnknownSource);
            // Carol's earlier call from 101 was removed, so Ringing finds only the forwarded one,
            // with CFI and bob's number as forwarder.
            UccCall forwarded = Ringing(carol, alice);
            Assert.Equal(UccForwardType.CFI, forwarded.ForwardType);
            Assert.Equal("102", forwarded.ForwarderNumber);

            // carol sends it on to bob's mailbox
            carol.Connection.PhoneClient.TransferToVoicemailBox(forwarded.UciCallId, "1102");
            WaitRemoved(carol, forwarded.UciCallId);
            alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == aliceId && e.Call.PeerNumber == "8102");
            alice.Connection.HangupCall(aliceId);
            WaitRemoved(alice, aliceId);
         }
      }

      [Fact]
      public void ConsultationCallAndItsTransfer()
      {
         using (var alice = TestClient.LoggedIn("alice", chat: false))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            (string toBob, string bobId) = Connect(alice, bob, "102");
            // The consultation call parks the call to bob, and its new-call event names that call
            // as its reference.
            alice.Connection.PlaceConsultationCallEx("103", toBob, UccPhoneNumberSource.IsFromUnknownSource);
            WaitState(alice, toBob, UccCallState.CallStateParked);
            UccCall consult = alice.WaitFor<UccNewCallEvent>(e => e.Call.IsConsultationCall).Call;
            Assert.Equal(toBob, consult.ReferenceCallForConsultation);
            string carolId = Ringing(carol, alice).UciCallId;
            DeskPhone.Answer("carol", carolId);
            // After carol answers, alice's consultation call is in the consult state.
            WaitState(alice, consult.UciCallId, UccCallState.CallStateConsult);

            // Transferring the consultation removes both of alice's calls; bob's call is renamed
            // and shows 103 with forward type TRANSFER.
            alice.Connection.PhoneClient.TransferConsultationCall(consult.UciCallId);
            WaitRemoved(alice, consult.UciCallId);
            WaitRemoved(alice, toBob);
            bobId = bob.WaitFor<UccCallIdChangedEvent>(e => e.OldCallId == bobId).NewCallId;
            Assert.Equal("103", bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == bobId && e.Call.ForwardType == UccForwardType.TRANSFER).Call.PeerNumber);
            carol.Connection.HangupCall(carolId);
            WaitRemoved(bob, bobId);
         }
      }
   }
}
