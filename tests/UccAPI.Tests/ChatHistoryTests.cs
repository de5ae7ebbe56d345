/*
 * Checks the local chat history: messages alice and bob exchange are stored per buddy and per
 * session, found by search, read back into a new session after alice logs in again, and cleared.
 * The ChatHistoryFolder fixture serves the whole class, and the second login relies on history
 * written during the first. Storing happens after delivery, so the first block polls with Until
 * before reading.
 */
using System;
using System.Linq;
using UccAPI;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class ChatHistoryTests : IClassFixture<ChatHistoryFolder>
   {
      [Fact]
      public void MessagesAreKeptPerBuddyAndSessionReadBackAfterLoginAndCleared()
      {
         using (var bob = LoggedIn("bob"))
         {
            using (var alice = LoggedIn("alice"))
            {
               var history = alice.Connection.ChatClient.ChatHistoryManager;
               var sessionId = alice.Connection.CreateChatSession(Bob, true);
               alice.Connection.ChatClient.SendChatMessageToSession(sessionId, "Kept for later", true);
               var atBob = bob.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText == "Kept for later").ChatMessage;
               bob.Connection.ChatClient.SendChatMessageToSession(atBob.SessionId, "Noted", true);
               alice.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText == "Noted");

               UccChatHistoryBuddy buddy = null;
               // Polls until bob's buddy entry exists and one of its sessions, of any date, holds
               // both messages.
               Until(() => (buddy = history.GetChatHistoryBuddyByJabberId(Bob)) != null
                           && history.GetChatHistorySessionsForBuddy(buddy.BuddyKey, DateTime.MinValue, DateTime.MaxValue, string.Empty)
                                     .Any(s => history.GetChatHistoryMessagesForSession(s.SessionKey).Count == 2), "both messages stored");
               Assert.Equal("Bob Brown", buddy.Name);
               // The lower-case search 'noted' finds the session with 'Noted', so the search
               // ignores case; it must match exactly one session.
               var session = history.GetChatHistorySessionsForBuddy(buddy.BuddyKey, DateTime.MinValue, DateTime.MaxValue, "noted").Single();
               Assert.False(session.IsGroupChat);
               Assert.Equal(new[] { Alice, Bob }, session.Participants.Select(p => p.JabberId).OrderBy(j => j));
               // Messages come in the order sent, Outbound true only for alice's own.
               Assert.Equal(new[] { "Kept for later|True", "Noted|False" },
                            history.GetChatHistoryMessagesForSession(session.SessionKey).Select(m => m.MessageText + "|" + m.Outbound));
               Assert.Empty(history.GetChatHistorySessionsForBuddy(buddy.BuddyKey, DateTime.MinValue, DateTime.MaxValue, "never written"));
            }
         }

         // A fresh login with both earlier clients disposed, so what is found here comes from the
         // stored history.
         using (var alice = LoggedIn("alice"))
         {
            Assert.True(alice.Connection.HasChatHistory(Bob));
            var sessionId = alice.Connection.CreateChatSession(Bob, true);
            // Opening a session with bob fills it with the stored messages in order.
            Assert.Equal(new[] { "Kept for later", "Noted" }, alice.Connection.ChatClient.GetMessagesForSession(sessionId).Select(m => m.MessageText));

            // The archive synchronization asks for XEP-0136 collections, which prosody does not offer.
            var stanzas = new ReceivedStanzas(alice);
            alice.Connection.ChatClient.UpdateChatHistoryFromServerNow();
            stanzas.WaitFor(s => s.StartsWith("<iq") && s.Contains("type='error'") && s.Contains("service-unavailable"), "the server's refusal");

            // HasChatHistory turns false right after clearing, with no wait.
            alice.Connection.ChatClient.ClearChatHistory();
            Assert.False(alice.Connection.HasChatHistory(Bob));
         }
      }
   }
}
