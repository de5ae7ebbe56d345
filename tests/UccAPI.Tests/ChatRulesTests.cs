/*
 * Pins helper rules and XMPP parsing directly, then two behaviours over logged-in clients. Parser
 * and RawExtension build parser and extension objects through non-public constructors by
 * reflection, so providers read, and connections send, literal XML. The theories cover jabber id
 * splitting and presence mapping; the facts cover cleaning of names and messages, legacy delay
 * stamps, archived collections, answers to pings, ignored forged carbons and roster pushes, and
 * the idle detector where input time is unknown.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using org.jivesoftware.smack.packet;
using org.xmlpull.v1;
using UccAPI;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class ChatRulesTests : IClassFixture<ChatHistoryFolder>
   {
      /// <summary>The parser the XMPP connection hands a provider, on the start tag of the element.</summary>
      private static XmlPullParser Parser(string xml) =>
         (XmlPullParser)Activator.CreateInstance(typeof(XmlPullParser), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { XElement.Parse(xml) }, null);

      /// <summary>An extension element sent as the given XML.</summary>
      private static PacketExtension RawExtension(string xml) =>
         (PacketExtension)Activator.CreateInstance(typeof(XmlExtension), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { XElement.Parse(xml) }, null);

      /// <summary>
      /// The resource is everything after the first slash, so a later slash stays in it; an id
      /// without '@' gives the whole bare id as login id; null gives empty strings and no resource.
      /// </summary>
      [Theory]
      [InlineData("anna@pbx.example/Office", "anna@pbx.example", "Office", "anna", true)]
      [InlineData("anna@pbx.example/Office/2", "anna@pbx.example", "Office/2", "anna", true)]
      [InlineData("anna@pbx.example", "anna@pbx.example", "", "anna", false)]
      [InlineData("pbx.example/admin", "pbx.example", "admin", "pbx.example", true)]
      [InlineData(null, "", "", "", false)]
      public void JabberIdsSplitIntoBareIdResourceAndLoginId(string jabberId, string bare, string resource, string loginId, bool hasResource)
      {
         Assert.Equal(bare, UccUtils.RemoveResourceFromJabberId(jabberId));
         Assert.Equal(resource, UccUtils.GetResourceFromJabberId(jabberId));
         Assert.Equal(loginId, UccUtils.GetUserIdFromJabberId(jabberId));
         Assert.Equal(hasResource, UccUtils.JabberIdContainsResource(jabberId));
      }

      /// <summary>
      /// Both unavailable states map to type unavailable with mode away; the default state counts
      /// as available.
      /// </summary>
      [Theory]
      [InlineData(UccXmppPresenceState.ucXmppPresenceStateDefault, Presence.Type.available, Presence.Mode.available)]
      [InlineData(UccXmppPresenceState.Available, Presence.Type.available, Presence.Mode.available)]
      [InlineData(UccXmppPresenceState.DoNotDisturb, Presence.Type.available, Presence.Mode.dnd)]
      [InlineData(UccXmppPresenceState.Unavailable, Presence.Type.unavailable, Presence.Mode.away)]
      [InlineData(UccXmppPresenceState.AppearOffline, Presence.Type.unavailable, Presence.Mode.away)]
      public void OwnPresenceStatesBecomePresenceTypeAndShow(UccXmppPresenceState state, Presence.Type type, Presence.Mode mode)
      {
         // The starting values differ from every expected result, so each assert shows
         // ConvertPresence wrote that ref.
         var actualType = Presence.Type.error;
         var actualMode = Presence.Mode.chat;
         UccUtils.ConvertPresence(state, ref actualType, ref actualMode);
         Assert.Equal(type, actualType);
         Assert.Equal(mode, actualMode);
      }

      [Fact]
      public void PresenceMessagesAndRoomNamesAreCleaned()
      {
         // Each line break character becomes a space and the ends are trimmed: ' In\r\na
         // meeting\t' gives 'In  a meeting' with two spaces.
         Assert.Equal("In  a meeting", UccUtils.CleanChatPresenceStateMessae(" In\r\na meeting\t"));
         Assert.Equal(string.Empty, UccUtils.CleanChatPresenceStateMessae(null));
         // Room names are lower-cased and trimmed, '&' is dropped and a run of spaces becomes one
         // underscore: ' Sales &  Support ' gives 'sales_support', 'R&D Team' gives 'rd_team'.
         Assert.Equal("sales_support", UccUtils.RemoveInvalidCharactersFromChatRoomName(" Sales &  Support "));
         Assert.Equal("rd_team", UccUtils.GetChatRoomNameFromPbxRosterGroupName("R&D Team"));
         // A space, an '@' or an empty name makes a room name invalid.
         Assert.True(UccUtils.IsChatRoomNameValid("sales_support"));
         Assert.False(UccUtils.IsChatRoomNameValid("sales support"));
         Assert.False(UccUtils.IsChatRoomNameValid("sales@support"));
         Assert.False(UccUtils.IsChatRoomNameValid(string.Empty));
      }

      [Fact]
      public void LegacyDelayStampIsReadAsUtcAndOtherStampsAsUnknown()
      {
         // The legacy stamp has no date separators and no zone and is read as UTC.
         var delay = (DelayExtension)new DelayExtensionProvider().parseExtension(
            Parser("<x xmlns='jabber:x:delay' stamp='20020410T21:34:11' from='juliet@capulet.com'>Offline storage</x>"));
         Assert.Equal(new DateTime(2002, 4, 10, 21, 34, 11, DateTimeKind.Utc), delay.GetDate().ToUniversalTime());
         Assert.Equal("juliet@capulet.com", delay.GetFrom());
         Assert.Equal("Offline storage", delay.GetContent());

         // The dashed form with Z is not read by this provider and yields DateTime.MinValue.
         var modern = (DelayExtension)new DelayExtensionProvider().parseExtension(Parser("<x xmlns='jabber:x:delay' stamp='2002-04-10T21:34:11Z'/>"));
         Assert.Equal(DateTime.MinValue, modern.GetDate());
      }

      [Fact]
      public void ArchivedCollectionIsReadWithItsMessagesAndPage()
      {
         // Each message keeps its secs offset; from elements are inbound, to elements outbound;
         // the note is not a message; the RSM first index becomes IndexAt and count becomes Count.
         var chat = (IqChatPacket)new ChatIQProvider().parseIQ(Parser(
            "<chat xmlns='urn:xmpp:archive' with='juliet@capulet.com/chamber' start='1469-07-21T02:56:15Z'>"
            + "<from secs='0'><body>Art thou not Romeo?</body></from><to secs='11'><body>Neither, fair saint.</body></to>"
            + "<note utc='1469-07-21T03:04:35Z'>She might fancy me.</note>"
            + "<set xmlns='http://jabber.org/protocol/rsm'><first index='100'>0</first><last>1</last><count>250</count></set></chat>"));
         Assert.Equal("juliet@capulet.com/chamber", chat.With);
         Assert.Equal("1469-07-21T02:56:15Z", chat.Start);
         Assert.Equal(new[] { "0 False Art thou not Romeo?", "11 True Neither, fair saint." }, chat.Messages.Select(m => $"{m.Seconds} {m.Outbound} {m.Body}"));
         Assert.Equal(100, chat.Set.IndexAt);
         Assert.Equal(250, chat.Set.Count);
      }

      [Fact]
      public void PeersPingsAreAnsweredButTheirCarbonsAndRosterPushesIgnored()
      {
         using (var alice = LoggedIn("alice"))
         using (var bob = LoggedIn("bob"))
         {
            // alice's full jabber id with resource, so the ping and the roster push reach her
            // running session.
            var aliceResource = alice.Connection.ChatClient.OwnFullJabberId;
            // Bob's raw XMPP connection sends stanzas his client API does not build.
            var bobConnection = bob.Connection.ChatClient.OpenFireConnection;
            var atBob = new ReceivedStanzas(bob);
            var ping = new IqPingRequest();
            ping.setTo(aliceResource);
            bobConnection.sendPacket(ping);
            atBob.WaitFor(s => s.StartsWith("<iq") && s.Contains("id='" + ping.getPacketID() + "'") && s.Contains("type='result'"), "alice's answer to the ping");

            // A carbon of a message alice supposedly sent from another resource, but it comes from
            // bob.
            var forgedCarbon = new Message(Alice);
            forgedCarbon.addExtension(RawExtension("<sent xmlns='urn:xmpp:carbons:2'><forwarded xmlns='urn:xmpp:forward:0'>"
               + "<message xmlns='jabber:client' from='" + Alice + "/phone' to='" + Carol + "' type='chat'><body>Forged</body></message></forwarded></sent>"));
            bobConnection.sendPacket(forgedCarbon);
            // A roster set from bob, not from alice's server, adding an unknown contact.
            var forgedPush = new IqRosterPacket();
            forgedPush.setType(IQ.Type.SET);
            forgedPush.setTo(aliceResource);
            forgedPush.Items.Add(new UccRosterEntry("mallory@" + Domain, "Mallory", "both", null));
            bobConnection.sendPacket(forgedPush);

            // A real message sent after both forgeries on the same connection; once it arrives the
            // forgeries have been handled too, so their absence can be checked.
            var sessionId = bob.Connection.CreateChatSession(Alice, false);
            bob.Connection.ChatClient.SendChatMessageToSession(sessionId, "After the forgeries", false);
            alice.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText == "After the forgeries");
            Assert.DoesNotContain(alice.Events<UccChatMessageEvent>(), e => e.ChatMessage.MessageText == "Forged");
            Assert.False(alice.Connection.ChatClient.RosterManager.IsKnownJabberId("mallory@" + Domain));
            Assert.True(alice.Connection.ChatClient.RosterManager.IsKnownJabberId(Bob));
         }
      }

      [Fact]
      public void IdleDetectionIsOffAtZeroAndCountsAsActiveWhereTheInputTimeIsUnknown()
      {
         // Mono on Linux has no GetLastInputInfo: the detector cannot tell the idle time.
         Assert.Equal(0U, IdleStateDetector.GetIdleMilliseconds());
         // With the idle time read as 0, the detector stays active even at 300 seconds, and
         // neither change of IdleTimeSeconds raises IdleStateChanged.
         using (var detector = new IdleStateDetector(0))
         {
            var changes = 0;
            detector.IdleStateChanged += idle => changes++;
            Assert.False(detector.IsIdle);
            detector.IdleTimeSeconds = 300;
            Assert.False(detector.IsIdle);
            detector.IdleTimeSeconds = 0;
            Assert.Equal(0, changes);
         }
      }
   }
}
