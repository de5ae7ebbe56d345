using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using org.jivesoftware.smack;
using org.jivesoftware.smack.filter;
using org.jivesoftware.smack.packet;

namespace UccAPI.Tests
{
   /// <summary>
   /// The chat history lives in the client's settings folder (Mono: $XDG_CONFIG_HOME), one
   /// database per own JabberID: each chat test class gets its own folder, removed after it.
   /// </summary>
   public sealed class ChatHistoryFolder : IDisposable
   {
      private readonly string m_folder = Path.Combine(Path.GetTempPath(), "UccAPI.Tests-chat-" + Guid.NewGuid().ToString("N"));
      private readonly string m_previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

      public ChatHistoryFolder()
      {
         Directory.CreateDirectory(m_folder);
         Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_folder);
      }

      public void Dispose()
      {
         Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_previous);
         Directory.Delete(m_folder, true);
      }
   }

   /// <summary>
   /// What the chat tests share: the users' JabberIDs and waiting for states that no event reports.
   /// </summary>
   internal static class ChatTestSupport
   {
      public const string Domain = TestClient.Host;
      public const string Alice = "alice@" + Domain;
      public const string Bob = "bob@" + Domain;
      public const string Carol = "carol@" + Domain;

      /// <summary>
      /// Logged in with chat, once the server's roster (every user is in a group) has arrived.
      /// </summary>
      public static TestClient LoggedIn(string loginId)
      {
         var client = TestClient.LoggedIn(loginId, chat: true);
         Until(() => client.Connection.ChatClient.RosterManager.GetRosterGroupNames().Count != 0, loginId + "'s roster");
         return client;
      }

      public static void Until(Func<bool> condition, string what, int timeoutMs = 15000)
      {
         var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
         while (!condition())
         {
            if (DateTime.UtcNow > end)
            {
               throw new TimeoutException("not within " + timeoutMs + " ms: " + what);
            }
            Thread.Sleep(50);
         }
      }
   }

   /// <summary>
   /// The stanzas one client's XMPP connection receives, as XML, for checks of what a peer sent.
   /// </summary>
   internal sealed class ReceivedStanzas : PacketListener, PacketFilter
   {
      private readonly List<string> m_stanzas = new List<string>();

      public ReceivedStanzas(TestClient client)
      {
         client.Connection.ChatClient.OpenFireConnection.addPacketListener(this, this);
      }

      public bool accept(Packet packet) => true;

      public void processPacket(Packet packet)
      {
         lock (m_stanzas)
         {
            m_stanzas.Add(packet.toXML());
         }
      }

      public string WaitFor(Func<string, bool> match, string what)
      {
         string found = null;
         ChatTestSupport.Until(() =>
         {
            lock (m_stanzas)
            {
               found = m_stanzas.FirstOrDefault(match);
            }
            return found != null;
         }, what);
         return found;
      }
   }
}
