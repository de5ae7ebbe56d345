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
            return XElement.Parse(stanzas.WaitFor(s => s.StartsWith("<presence") && s.Contains("from='" + from + "/") && s.Contains(what), what));
        }

        [Fact]
        public void OwnPresencePriorityAndMessageReachThePeerWithTheRosterNames()
        {
            using (var bob = LoggedIn("bob"))
            {
                var atBob = new ReceivedStanzas(bob);
                using (var alice = LoggedIn("alice"))
                {
                    var chat = alice.Connection.ChatClient;
                    Until(() => chat.RosterManager.GetDisplayNameForJabberId(Bob) == "Bob Brown", "alice's roster names bob");
                    Until(() => bob.Connection.ChatClient.RosterManager.GetPresencesForJabberid(Alice).Any(p => p.IsWinClient), "bob sees alice's client online");

                    chat.SetOwnPresence(UccXmppPresenceState.DoNotDisturb, 5, "in a meeting");
                    var dnd = PresenceOf(atBob, Alice, "in a meeting");
                    Assert.Equal("dnd", (string)dnd.Element("show"));
                    Assert.Equal("5", (string)dnd.Element("priority"));
                    Assert.Equal(UccXmppPresenceState.DoNotDisturb, alice.Connection.OwnPresenceState);

                    chat.SetOwnPresencePrio(-1);
                    var negative = PresenceOf(atBob, Alice, "<priority>-1</priority>");
                    Assert.Equal("xa", (string)negative.Element("show"));

                    chat.SetOwnPresence(UccXmppPresenceState.AppearOffline, 1, "away");
                    Until(() => !bob.Connection.ChatClient.RosterManager.GetPresencesForJabberid(Alice).Any(), "bob sees alice offline");

                    chat.OwnOfflineMessage = "gone home";
                }
                var offline = PresenceOf(atBob, Alice, "gone home");
                Assert.Equal("unavailable", (string)offline.Attribute("type"));
            }
        }
    }
}
