/*
 * Runs two multi-user chat scenarios between two logged-in clients. The first is a temporary room
 * with a subject: the second client is invited, gets a message and leaves. The second is a
 * persistent room that is created, listed, joined and destroyed. Each client names the same room
 * by its own session id, so the room's JabberId links the two, and every step filters session
 * events by id and SessionInfo kind.
 */
using System;
using System.Linq;
using UccAPI;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class GroupChatTests : IClassFixture<ChatHistoryFolder>
   {
      /// <summary>
      /// Shorthand for a wait on a chat session event; the predicate picks the session and the kind
      /// of change.
      /// </summary>
      private static UccChatSessionEvent Session(TestClient client, Func<UccChatSessionEvent, bool> match) => client.WaitFor(match);

      [Fact]
      public void TemporaryRoomWithSubjectInvitationAutoJoinAndOccupantsComingAndGoing()
      {
         using (var alice = LoggedIn("alice"))
         using (var bob = LoggedIn("bob"))
         {
            var room = alice.Connection.ChatClient.CreateTemporaryMultiUserChat("Release planning");
            var created = Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.SessionCreated);
            Assert.True(created.IsMultiUserChat);
            Assert.Equal("Release planning", created.Subject);
            Assert.EndsWith("@chatrooms." + Domain, created.JabberId);

            alice.Connection.ChatClient.InviteToMultiUserChatSessionAsync(room, Bob, true);
            // Bob's session is found by the room's JabberId and an inbound SessionCreated, and its
            // id then filters every later bob-side event; the test makes no accept call before it.
            var atBob = Session(bob, e => e.JabberId == created.JabberId && e.SessionInfo == UccChatSessionInfo.SessionCreated && !e.Outbound).SessionId;
            Session(bob, e => e.SessionId == atBob && e.SessionInfo == UccChatSessionInfo.SubjectChanged && e.Subject == "Release planning");
            var joined = Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.PeerJoinedMultiUserChat);
            Assert.Equal("Bob Brown", joined.DisplayName);

            alice.Connection.ChatClient.SendChatMessageToSession(room, "Welcome", true);
            var welcome = bob.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.SessionId == atBob && e.ChatMessage.MessageText == "Welcome");
            Assert.True(welcome.IsMultiUserChat);
            Assert.Equal(Alice, welcome.ChatMessage.JabberIdPeer);
            Assert.Equal("Alice Adams", welcome.ChatMessage.DisplayName);

            bob.Connection.ChatClient.LeaveChatSessionAsync(atBob);
            Session(bob, e => e.SessionId == atBob && e.SessionInfo == UccChatSessionInfo.SessionClosed);
            var left = Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.PeerLeftMultiUserChat);
            Assert.Equal("Bob Brown", left.DisplayName);
            // The same JabberId in the join and leave events shows both are about the same
            // occupant.
            Assert.Equal(joined.JabberId, left.JabberId);
            alice.Connection.ChatClient.LeaveChatSessionAsync(room);
            Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.SessionClosed);
         }
      }

      [Fact]
      public void PersistentRoomIsCreatedListedJoinedAndDestroyed()
      {
         // Eight hex digits of a new GUID make the persistent room's name unique to this run.
         var name = "Team " + Guid.NewGuid().ToString("N").Substring(0, 8);
         // The expected JID goes through the same library helper rather than being written out,
         // since the name holds a space.
         var jabberId = UccUtils.RemoveInvalidCharactersFromChatRoomName(name) + "@chatrooms." + Domain;
         using (var alice = LoggedIn("alice"))
         using (var bob = LoggedIn("bob"))
         {
            var room = alice.Connection.ChatClient.CreateOrJoinPersistentMultiUserChat(name, "The team's room", true);
            Assert.Equal(jabberId, Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.SessionCreated).JabberId);
            var rooms = alice.Connection.ChatClient.GetPersistentMultiUserChatRooms();
            Assert.Contains(rooms, r => r.JabberId == jabberId && r.IsPersistent && r.RosterGroupName == string.Empty);
            // The sales room already exists on the server with the roster group Sales; the new
            // room has none.
            Assert.Contains(rooms, r => r.JabberId == "sales@chatrooms." + Domain && r.RosterGroupName == "Sales");

            var atBob = bob.Connection.ChatClient.CreateOrJoinPersistentMultiUserChat(name, string.Empty, false);
            Assert.Equal(jabberId, Session(bob, e => e.SessionId == atBob && e.SessionInfo == UccChatSessionInfo.SessionCreated).JabberId);
            Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.PeerJoinedMultiUserChat);

            // Destroying returns true and also closes alice's still-open session in that room.
            Assert.True(alice.Connection.ChatClient.DestroyPersistentMultiUserChat(jabberId));
            Session(alice, e => e.SessionId == room && e.SessionInfo == UccChatSessionInfo.SessionClosed);
            Assert.DoesNotContain(alice.Connection.ChatClient.GetPersistentMultiUserChatRooms(), r => r.JabberId == jabberId);
         }
      }
   }
}
