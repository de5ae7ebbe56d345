using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UccAPI;
using UcClient;
using Xunit;

namespace UccAPI.Tests
{
   /// <summary>
   /// The UC server stand-in and prosody that .ci/run starts; other ports through UCC_UCI_PORT,
   /// UCC_REST_PORT, UCC_SIP_PORT, UCC_XMPP_PORT.
   /// </summary>
   [CollectionDefinition("servers", DisableParallelization = true)]
   public class ServersCollection
   {
   }

   /// <summary>
   /// One user's UccServerConnection as the client creates it, with every event it hands out.
   /// </summary>
   public sealed class TestClient : IDisposable
   {
      public const string Host = "localhost";
      private readonly List<UccEventBase> m_events = new List<UccEventBase>();

      public TestClient(string loginId)
      {
         LoginId = loginId;
         Connection = new UccServerConnection("UccAPI.Tests", new Version(1, 0), 0, false, false, false, true, "UccAPI.Tests." + loginId);
         Connection.EventQueue.AddEventHandler(OnEvent);
      }

      /// <summary>A desktop client (not headless): only there do headsets and the ringing sound work.</summary>
      public TestClient(string loginId, bool headless)
      {
         LoginId = loginId;
         Connection = new UccServerConnection("UccAPI.Tests", new Version(1, 0), 0, false, false, false, headless, "UccAPI.Tests." + loginId);
         Connection.EventQueue.AddEventHandler(OnEvent);
      }

      public string LoginId { get; }

      public UccServerConnection Connection { get; }

      public static int Port(string name, int defaultPort)
      {
         string value = Environment.GetEnvironmentVariable(name);
         return string.IsNullOrEmpty(value) ? defaultPort : int.Parse(value);
      }

      public static UccConnectionSettings Settings(string loginId, string password)
      {
         return new UccConnectionSettings
         {
            NetworkHost = Host,
            LoginId = loginId,
            SecurePassword = PasswordEncryption.StringToSecureString(password),
            UciPort = Port("UCC_XMPP_PORT", 5222),
            UciServerPort = Port("UCC_UCI_PORT", 7222),
            RestPort = Port("UCC_REST_PORT", 7280),
            SipPort = Port("UCC_SIP_PORT", 5060),
         };
      }

      /// <summary>
      /// Logs in with the password of the server's data file (login + "123") and waits until the
      /// telephony, REST and (where asked) chat parts are up and the client has read its phones
      /// (a reading still under way could overwrite a primary phone the test sets).
      /// </summary>
      public static TestClient LoggedIn(string loginId, bool chat = true, bool softPhone = false)
      {
         var client = new TestClient(loginId);
         UccConnectionSettings settings = Settings(loginId, loginId + "123");
         settings.UseChatClient = chat;
         settings.UseSoftPhone = softPhone;
         client.Connection.Login(settings, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
         client.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.Online
            && (!chat || e.ChatConnected) && (!softPhone || e.SipConnected));
         client.WaitFor<UccPhoneSelectionChangedEvent>();
         return client;
      }

      private void OnEvent(UccEventBase uccEvent)
      {
         lock (m_events)
         {
            m_events.Add(uccEvent);
            Monitor.PulseAll(m_events);
         }
      }

      public List<T> Events<T>() where T : UccEventBase
      {
         lock (m_events)
         {
            return m_events.OfType<T>().ToList();
         }
      }

      /// <summary>
      /// The first event of type T (seen before or arriving within the timeout) that matches.
      /// </summary>
      public T WaitFor<T>(Func<T, bool> match = null, int timeoutMs = 15000) where T : UccEventBase
      {
         DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
         lock (m_events)
         {
            while (true)
            {
               T found = m_events.OfType<T>().FirstOrDefault(e => match == null || match(e));
               if (found != null)
               {
                  return found;
               }
               TimeSpan left = end - DateTime.UtcNow;
               if (left <= TimeSpan.Zero)
               {
                  throw new TimeoutException($"{LoginId}: no {typeof(T).Name} within {timeoutMs} ms; seen: "
                     + string.Join(", ", m_events.Select(e => e.ToString())));
               }
               Monitor.Wait(m_events, left);
            }
         }
      }

      public void ClearEvents()
      {
         lock (m_events)
         {
            m_events.Clear();
         }
      }

      public void Dispose()
      {
         Connection.Logout();
         Connection.Dispose();
      }
   }
}
