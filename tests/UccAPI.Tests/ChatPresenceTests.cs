/*
 * Follows alice's own presence as bob's client receives it. Stanzas are collected at bob from
 * before alice logs in, and PresenceOf waits for a presence from one of alice's resources that
 * contains a given text, then parses it as XML. The steps run in order on one login, each changing
 * state, priority or message and checking show and priority in what bob gets, and end with the
 * stanza sent when alice's client is disposed.
 */
using System.Linq;
using System.Xml.Linq;
using UccAPI;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class ChatPresenceTests : IClassFixture<ChatHistoryFolder>
   {
      private static XElement PresenceOf(ReceivedStanzas stanzas, string from, string what)
      {
         // The from match ends in '/', so it needs a full id with a resource; the searched text
         // also serves as the failure message.
         return XElement.Parse(stanzas.WaitFor(s => s.StartsWith("<presence") && s.Contains("from='" + from + "/") && s.Contains(what), what));
      }

      [Fact]
      public void OwnPresencePriorityAndMessageReachThePeerWithTheRosterNames()
      {
         using (var bob = LoggedIn("bob"))
         {
            var atBob = new ReceivedStanzas(bob);
            using (var alice = new TestClient("alice"))
            {
               alice.Connection.Login(TestClient.Settings("alice", "alice123"), UccXmppPresenceState.DoNotDisturb, 3, "Busy");
               alice.WaitFor<UccServerConnectionStateEvent>(e => e.ChatConnected);
               var login = PresenceOf(atBob, Alice, "Busy");
               Assert.Equal("dnd", (string)login.Element("show"));
               Assert.Equal("3", (string)login.Element("priority"));
               Assert.Equal(UccXmppPresenceState.DoNotDisturb, alice.Connection.OwnPresenceState);
               // While alice is in do not disturb, creating a chat session with bob returns an
               // empty id.
               Assert.Equal(string.Empty, alice.Connection.CreateChatSession(Bob, true));

               var chat = alice.Connection.ChatClient;
               Until(() => chat.RosterManager.GetDisplayNameForJabberId(Bob) == "Bob Brown", "alice's roster names bob");
               Until(() => bob.Connection.ChatClient.RosterManager.GetPresencesForJabberid(Alice).Any(p => p.IsWinClient), "bob sees alice's client online");

               chat.SetOwnPresence(UccXmppPresenceState.Available, 3, "Busy");
               chat.SetOwnPresenceMessage("In a meeting");
               var available = PresenceOf(atBob, Alice, "In a meeting");
               // Available sends no show element, and the priority 3 is kept.
               Assert.Null(available.Element("show"));
               Assert.Equal("3", (string)available.Element("priority"));

               alice.Connection.SetOwnPresencePrio(-1);
               // A negative priority turns show into xa, and a session is refused again as under
               // do not disturb.
               Assert.Equal("xa", (string)PresenceOf(atBob, Alice, "<priority>-1</priority>").Element("show"));
               Assert.Equal(string.Empty, alice.Connection.CreateChatSession(Bob, true));

               chat.SetOwnPresence(UccXmppPresenceState.AppearOffline, 1, "Away");
               Until(() => !bob.Connection.ChatClient.RosterManager.GetPresencesForJabberid(Alice).Any(), "bob sees alice offline");

               // Set just before alice is disposed; the unavailable presence bob then receives
               // carries this text.
               chat.OwnOfflineMessage = "Gone home";
            }
            Assert.Equal("unavailable", (string)PresenceOf(atBob, Alice, "Gone home").Attribute("type"));
         }
      }
   }
}
