/*
 * Drives two logged-in chat clients on the servers through one one-to-one session. It checks the
 * session events, message delivery with a delivery receipt, typing notifications in both
 * directions and the stored history. It also checks the carbon of a message alice sends from a
 * second, raw XMPP connection. Receipts collects what the receipt manager reports on alice's
 * connection, and Until polls it because no client event carries receipts. Each step waits for the
 * event of the step before it, so the assertions rely on that order.
 */
using System.Collections.Generic;
using System.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.receipts;
using UccAPI;
using UcClient;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   /// <summary>
   /// Sharing the "servers" collection keeps xUnit from running these tests in parallel with the
   /// other server tests. The class fixture gives this class its own chat history folder.
   /// </summary>
   [Collection("servers")]
   public class ChatSessionTests : IClassFixture<ChatHistoryFolder>
   {
      /// <summary>
      /// The listener may be called on a thread other than the test's, so Ids is locked both here
      /// and where the test polls it.
      /// </summary>
      private sealed class Receipts : ReceiptReceivedListener
      {
         public readonly List<string> Ids = new List<string>();

         public void onReceiptReceived(string fromJid, string toJid, string receiptId)
         {
            lock (Ids)
            {
               // One string per receipt, sender then id, for example "bob@host/res 42". The test
               // can then match the sending resource by prefix and the packet id by suffix.
               Ids.Add(fromJid + " " + receiptId);
            }
         }
      }

      [Fact]
      public void ChatWithReceiptsTypingNotificationsAndCarbonsOfAnotherResource()
      {
         using (var alice = LoggedIn("alice"))
         using (var bob = LoggedIn("bob"))
         {
            var receipts = new Receipts();
            DeliveryReceiptManager.getInstanceFor(alice.Connection.ChatClient.OpenFireConnection).addReceiptReceivedListener(receipts);
            // The first open to bob's bare JabberID must report SessionCreated as an outbound
            // session.
            var sessionId = alice.Connection.CreateChatSession(Bob, true);
            alice.WaitFor<UccChatSessionEvent>(e => e.SessionId == sessionId && e.SessionInfo == UccChatSessionInfo.SessionCreated && e.Outbound);
            // A request for bob at another resource is expected to return the same session id and
            // report SessionReOpened rather than create a second session.
            Assert.Equal(sessionId, alice.Connection.CreateChatSession(Bob + "/other", false));
            alice.WaitFor<UccChatSessionEvent>(e => e.SessionId == sessionId && e.SessionInfo == UccChatSessionInfo.SessionReOpened);

            // The returned packet id is the id that bob's receipt must carry back.
            var packetId = alice.Connection.ChatClient.SendChatMessageToSession(sessionId, "Hello Bob", true);
            var atBob = bob.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText == "Hello Bob").ChatMessage;
            Assert.Equal(Alice, atBob.JabberIdPeer);
            Assert.Equal("Alice Adams", atBob.DisplayName);
            Assert.False(atBob.Outbound);
            // Any of bob's resources may send the receipt, so only the bare JID plus "/" is
            // required before the id.
            Until(() => { lock (receipts.Ids) return receipts.Ids.Any(r => r.StartsWith(Bob + "/") && r.EndsWith(" " + packetId)); }, "bob's receipt");

            bob.Connection.ChatClient.SendTypingNotificationToSession(atBob.SessionId, true);
            alice.WaitFor<UccChatSessionEvent>(e => e.SessionId == sessionId && e.SessionInfo == UccChatSessionInfo.ReceiveComposingNotification);
            bob.Connection.ChatClient.SendChatMessageToSession(atBob.SessionId, "Hi Alice", true);
            alice.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.SessionId == sessionId && e.ChatMessage.MessageText == "Hi Alice" && !e.ChatMessage.Outbound);
            // The history keeps both directions in the order they arrived.
            Assert.Equal(new[] { "Hello Bob", "Hi Alice" }, alice.Connection.ChatClient.GetMessagesForSession(sessionId).Select(m => m.MessageText));

            // Alice writes to bob from her phone: her desktop client gets the carbon.
            var settings = TestClient.Settings("alice", "alice123");
            // A plain smack connection under the resource "phone" bypasses alice's client, so her
            // client can learn of the message only as a carbon.
            var phone = new XMPPConnection(new ConnectionConfiguration(Domain, settings.UciPort));
            phone.connect();
            // The XMPP password is derived from the stored secure password in the same way the
            // client derives it.
            phone.login("alice", PasswordEncryption.GetXmppSecret("alice", settings.SecurePassword, false), "phone");
            var fromPhone = new Message(Bob, Message.Type.chat);
            fromPhone.setBody("Sent from the phone");
            phone.sendPacket(fromPhone);
            var carbon = alice.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText == "Sent from the phone").ChatMessage;
            phone.disconnect();
            // WasCarbonCopy is on the event, not the message, so the event is found by the message
            // it carries. Single also asserts that there was only one such event.
            Assert.True(alice.Events<UccChatMessageEvent>().Single(e => e.ChatMessage == carbon).WasCarbonCopy);
            Assert.True(carbon.Outbound);
            Assert.Equal(sessionId, carbon.SessionId);

            // Leaving a one to one chat keeps it: typing notifications still reach bob after it.
            bob.ClearEvents();
            // The leave is not awaited. The typing notification sent right after it must still
            // reach bob.
            alice.Connection.ChatClient.LeaveChatSessionAsync(sessionId);
            alice.Connection.ChatClient.SendTypingNotificationToSession(sessionId, false);
            bob.WaitFor<UccChatSessionEvent>(e => e.SessionId == atBob.SessionId && e.SessionInfo == UccChatSessionInfo.ReceiveIdleNotification);
            // Opening bob again after the leave returns the same session id.
            Assert.Equal(sessionId, alice.Connection.CreateChatSession(Bob, true));
         }
      }
   }
}
