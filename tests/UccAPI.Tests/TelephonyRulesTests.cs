/*
 * Checks the conversions and bookkeeping the telephony code relies on: UCI enum values mapped to
 * client enums, state and numbers of a UccCallInternal updated from hand-built UCI calls, number
 * cleaning and splitting by a converter with fixed dial parameters, and call list entries built
 * from UCI records. The last two tests feed UCI records and events straight into the
 * UccPhoneClient of a client that is not logged in, and check the events and call list it
 * produces. UciCall and Constants build the inputs, and Converter serves every number check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using Xunit;

namespace UccAPI.Tests
{
   /// <summary>
   /// The rules the telephony jobs rest on: UCI values and calls as the client sees them, number conversion,
   /// call list entries and call id changes.
   /// </summary>
   [Collection("servers")]
   public class TelephonyRulesTests
   {
      /// <summary>
      /// Outside line "0", area "89", country "DE"; the expected numbers below follow from these,
      /// e.g. a typed "1234567" normalizes to "+49891234567".
      /// </summary>
      private static readonly UccPhoneNumberConverter Converter = new UccPhoneNumberConverter("0", "89", "DE", 3, false, null);

      private static IEnumerable<T> Constants<T>()
      {
         // Reads each public static field of T and casts its value, which lists the constants of a
         // UCI enum type; every such field must hold a T.
         return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (T)f.GetValue(null));
      }

      private static Call UciCall(string id, CallState state, bool caller, string callerNumber, string calledNumber, params string[] channels)
      {
         // Only the fields the tests need are set; each channel name is added to the call's
         // channel list, and passing none gives a call without a channel.
         var call = new Call();
         call.setId(id);
         call.setState(state);
         call.setCaller(new java.lang.Boolean(caller));
         call.setCallerNumber(callerNumber);
         call.setCalledNumber(calledNumber);
         foreach (string channel in channels)
         {
            call.getChannelNames().add(channel);
         }
         return call;
      }

      [Fact]
      public void UciCallStatesForwardTypesAndCcbsStatesMapByName()
      {
         foreach (CallState state in Constants<CallState>())
         {
            // Builds the expected enum name by capitalizing each underscore-separated word and
            // lowercasing the rest, e.g. a name ON_HOLD would give CallStateOnHold; Enum.Parse
            // ignores case.
            string name = "CallState" + string.Concat(state.toString().Split('_').Select(w => w[0] + w.Substring(1).ToLowerInvariant()));
            Assert.Equal((UccCallState)Enum.Parse(typeof(UccCallState), name, true), UccUtils.ConvertCallState(state));
         }
         // Forward types and CCBS states must keep the UCI spelling exactly, since their ToString
         // is compared with the UCI toString.
         Assert.All(Constants<ForwardType>(), t => Assert.Equal(t.toString(), UccUtils.ConvertForwardType(t).ToString()));
         Assert.All(Constants<CcbsCallState>(), s => Assert.Equal(s.toString(), UccUtils.ConvertCcbsCallState(s).ToString()));
         Assert.Equal(UccCallState.CallStateNone, UccUtils.ConvertCallState(null));
         Assert.Equal(UccForwardType.NONE, UccUtils.ConvertForwardType(null));
      }

      [Fact]
      public void ConnectedCountsOnlyOnceTheCallHasAChannelAndAHeldCallKeepsItsPeer()
      {
         // an outgoing call reported connected before any channel exists is not yet trusted
         var call = new UccCallInternal(UciCall("c1", CallState.CONNECTED, true, "101", "102"), Converter, "SIP/101-soft", UccPhoneNumberFormat.PhoneNumberNational, true, "rules");
         // An outgoing CONNECTED report without a channel is shown as incoming and does not count
         // as connected.
         Assert.Equal(UccCallState.CallStateIncoming, call.CallState);
         Assert.False(call.WasConnected);
         // The same report with a channel makes the call connected; as caller, its peer is the
         // called number 102.
         call.Update(UciCall("c1", CallState.CONNECTED, true, "101", "102", "SIP/101-00000001"), out _);
         Assert.Equal(UccCallState.CallStateConnected, call.CallState);
         Assert.True(call.WasConnected);
         Assert.Equal("102", call.PeerNumber);

         // held: the server reports caller and called the other way round
         call.Update(UciCall("c1", CallState.PARKED, true, "102", "101", "SIP/101-00000001"), out _);
         // Although the parked report swaps caller and called numbers, peer and own number keep
         // their values.
         Assert.Equal(UccCallState.CallStateParked, call.CallState);
         Assert.Equal("102", call.PeerNumber);
         Assert.Equal("101", call.OwnNumber);

         // a state that is not connected (here ringing) makes later connected reports trusted at once
         var incoming = new UccCallInternal(UciCall("c2", CallState.RINGING, false, "00301234567", "101"), Converter, "SIP/101-soft", UccPhoneNumberFormat.PhoneNumberCanonical, true, "rules");
         // This CONNECTED report has no channel and is accepted at once, because the call was seen
         // ringing first.
         incoming.Update(UciCall("c2", CallState.CONNECTED, false, "00301234567", "101"), out _);
         Assert.Equal(UccCallState.CallStateConnected, incoming.CallState);
         // The asserted canonical form drops the outside-line "0" of "00301234567" and puts "+49"
         // in place of the national "0"; PeerNumberTapi of the public UccCall wrapper gives the
         // same string.
         Assert.Equal("+49 301234567", incoming.PeerNumberCanonical);
         Assert.Equal("+49 301234567", new UccCall(incoming).PeerNumberTapi);
      }

      [Fact]
      public void NumbersAreMadeDialableAndSplitIntoTheirForms()
      {
         // dialable: internal, emergency and PBX numbers stay; outside numbers get the outside line and prefixes
         Assert.Equal("102", Converter.CleanAndFixDialstring(" 1-02 ", UccPhoneNumberSource.IsUserInput));
         Assert.Equal("112", Converter.CleanAndFixDialstring("112", UccPhoneNumberSource.IsUserInput));
         // The own country code becomes the national "089", placed behind the outside line "0".
         Assert.Equal("0089123456", Converter.CleanAndFixDialstring("tel:+49 (89) 123456", UccPhoneNumberSource.CallToLink));
         // A foreign number becomes "00" plus the country code, again behind the outside line: "0"
         // + "00431234567".
         Assert.Equal("000431234567", Converter.CleanAndFixDialstring("+43 1234567", UccPhoneNumberSource.IsUserInput));
         Assert.Equal("0301234", Converter.CleanAndFixDialstring("301234", UccPhoneNumberSource.IsUserInput));
         // Numbers from TAPI are dialed as given, without the outside line that user input gets.
         Assert.Equal("301234", Converter.CleanAndFixDialstring("301234", UccPhoneNumberSource.IsFromTapi));

         // a caller id of the PBX carries the outside line prefix
         Converter.ConvertPhoneNumber("00891234567", UccPhoneNumberSource.IsUciCallerId, out string withoutPrefix, out string national, out string canonical);
         // The leading outside-line "0" is removed for the prefixless and national forms; the
         // canonical form shows the area in parentheses, unlike NormalizeNumber's output.
         Assert.Equal(new[] { "0891234567", "0891234567", "+49 (89) 1234567" }, new[] { withoutPrefix, national, canonical });
         Converter.ConvertPhoneNumber("000431234567", UccPhoneNumberSource.IsUciCallerId, out withoutPrefix, out national, out canonical);
         Assert.Equal(new[] { "00431234567", "00431234567", "+43 1234567" }, new[] { withoutPrefix, national, canonical });
         // a typed local number is in the own area; internal numbers stay as they are
         Assert.Equal("+49891234567", Converter.NormalizeNumber("1234567", UccPhoneNumberSource.IsUserInput));
         Converter.ConvertPhoneNumber("102", UccPhoneNumberSource.IsUciCallerId, out withoutPrefix, out national, out canonical);
         // A short internal number is the same in all three forms.
         Assert.Equal(new[] { "102", "102", "102" }, new[] { withoutPrefix, national, canonical });
      }

      [Fact]
      public void CallListEntriesTakeThePeerByDirectionAndCdrsOnlyAnnounceChanges()
      {
         var groups = new Dictionary<string, string> { ["1"] = "Sales" };
         var outbound = new UccCallListEntry(new CallListEntry("7", new java.util.Date(0), -5, CallListEntryDirection.OUTBOUND, CallListEntryResult.ANSWERED,
            "101 ", " 0301234", "---", "1", null), groups);
         // For outbound entries the phone number is the called side and the own number the caller,
         // both trimmed of surrounding spaces.
         Assert.Equal(new[] { "0301234", "101" }, new[] { outbound.PhoneNumber, outbound.OwnNumber });
         Assert.False(outbound.Inbound);
         // "---" counts as no name.
         Assert.False(outbound.HasName);
         // A negative duration (-5) is reported as zero.
         Assert.Equal(TimeSpan.Zero, outbound.Duration);
         // Group id "1" is looked up in the groups map passed to the constructor.
         Assert.Equal("Sales", outbound.GroupName);
         Assert.True(outbound.IsGroupCall);
         var inbound = new UccCallListEntry(new CallListEntry("8", new java.util.Date(0), 65, CallListEntryDirection.INBOUND, CallListEntryResult.MISSED,
            "0301234", "101", "Dora Diaz", null, null), groups);
         // Inbound reverses the roles: the caller is the phone number and the called side the own
         // number.
         Assert.Equal(new[] { "0301234", "101" }, new[] { inbound.PhoneNumber, inbound.OwnNumber });
         Assert.Equal(UccCdrCallResult.CdrMissed, inbound.CallResult);
         Assert.True(inbound.HasName);
         // Durations are in seconds: 65 becomes one minute five seconds.
         Assert.Equal(TimeSpan.FromSeconds(65), inbound.Duration);

         // CDRs (servers without call list events): a fax record announces nothing, a recorded call the monitor list too
         using (var client = new TestClient("alice"))
         {
            client.Connection.PhoneClient.callCdrEvent(new CdrDataInfo(1, 0, "ANSWERED", "u1", "102", "101", "102", true, false));
            client.Connection.PhoneClient.callCdrEvent(new CdrDataInfo(2, 0, "ANSWERED", "u2", "102", "101", "102", false, true));
            // The monitor list event comes from the second record; the single CdrListChanged event
            // counted afterwards shows the first record raised none.
            client.WaitFor<UccMonitorListChangedEvent>();
            Assert.Single(client.Events<UccCdrListChangedEvent>());
         }
      }

      [Fact]
      public void CallIdChangeOntoAKnownIdReplacesThatCall()
      {
         using (var client = new TestClient("alice"))
         {
            UccPhoneClient phone = client.Connection.PhoneClient;
            phone.HandleReceiveCallState(UciCall("old", CallState.PARKED, true, "102", "101", "SIP/101-00000001"));
            phone.HandleReceiveCallState(UciCall("new", CallState.RINGBACK, true, "101", "103", "SIP/101-00000002"));
            // The change maps "old" onto "new", an id the ringback call already has.
            phone.HandleCallChangesIdEvent(new CallIdChanges("old", "new"));

            client.WaitFor<UccCallIdChangedEvent>(e => e.OldCallId == "old" && e.NewCallId == "new");
            // The call that held "new" is announced as removed and replaced by the renamed parked
            // call.
            client.WaitFor<UccCallRemovedEvent>(e => e.CallId == "new");
            Assert.Equal(new[] { "new" }, phone.GetCallIds());
            // The call now under "new" is the former parked call with peer 102, not the ringback
            // call to 103.
            Assert.Equal("102", phone.GetCallState("new").PeerNumber);
            // A later HANGUP for the old id finds no call, so the list stays unchanged.
            phone.HandleReceiveCallState(UciCall("old", CallState.HANGUP, true, "102", "101"));
            Assert.Equal(new[] { "new" }, phone.GetCallIds());
         }
      }
   }
}
