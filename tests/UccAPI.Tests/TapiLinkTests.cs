/*
 * Drives calls through the TAPI link. Alice is licensed for the soft phone, makes it her primary
 * phone and opens the link on a free loopback port, and the nested Bridge connects there as the
 * telephony bridge would. Bridge writes XML requests to the socket, while a background thread
 * collects the XML events the client sends back; WaitFor and WaitState block until a matching
 * event has arrived, optionally ignoring events counted earlier. Bob and carol are logged-in
 * clients whose side of each call is driven and checked through TelephonyCallTests helpers.
 * Whatever the outcome, the finally block stops the link and restores SIP/101 as alice's primary
 * phone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class TapiLinkTests
   {
      /// <summary>The telephony bridge's end of the link: sends requests, collects the events.</summary>
      private sealed class Bridge : IDisposable
      {
         /// <summary>
         /// Shared by Send on the test thread and the reader thread.
         /// </summary>
         private readonly TcpClient m_tcp;
         /// <summary>
         /// Guarded by locking the list itself, which is also the monitor that WaitFor sleeps on.
         /// </summary>
         private readonly List<XElement> m_events = new List<XElement>();

         public Bridge(int port)
         {
            m_tcp = new TcpClient("127.0.0.1", port);
            // A background thread, so a reader blocked on the socket does not keep the process
            // alive.
            new Thread(Read) { IsBackground = true }.Start();
         }

         private void Read()
         {
            var buffer = new byte[4096];
            // Holds text received but not yet consumed; a read can end in the middle of an event,
            // and the rest completes it on a later read.
            string data = string.Empty;
            int read;
            try
            {
               // Loops until the peer closes the stream and Read returns 0; an IOException from
               // the stream also ends the thread without failing the test.
               while ((read = m_tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0)
               {
                  // Decoded with Encoding.Default, the same encoding Send uses.
                  data += Encoding.Default.GetString(buffer, 0, read);
                  int end;
                  // Each pass takes one complete event; "</event>" is 8 characters long, so end +
                  // 8 is the index just past it, e.g. "<event><X/></event>" has end 11 and spans
                  // indexes 0 to 18.
                  while ((end = data.IndexOf("</event>", StringComparison.Ordinal)) >= 0)
                  {
                     int start = data.IndexOf("<event>", StringComparison.Ordinal);
                     // The wrapper is parsed, but its first child, such as CallState, is what gets
                     // stored, so WaitFor compares inner element names.
                     XElement element = XElement.Parse(data.Substring(start, end + 8 - start)).Elements().First();
                     data = data.Substring(end + 8);
                     lock (m_events)
                     {
                        m_events.Add(element);
                        // Wakes every WaitFor blocked in Monitor.Wait so it searches the list
                        // again.
                        Monitor.PulseAll(m_events);
                     }
                  }
               }
            }
            catch (IOException)
            {
            }
         }

         public void Send(string request)
         {
            // Callers pass only the inner element; each request goes out wrapped in a request
            // element.
            byte[] bytes = Encoding.Default.GetBytes("<request>" + request + "</request>");
            m_tcp.GetStream().Write(bytes, 0, bytes.Length);
         }

         /// <summary>How many events arrived so far (for WaitFor's from).</summary>
         public int Count
         {
            // Locked because the reader thread may be adding events while the test reads the
            // count.
            get { lock (m_events) { return m_events.Count; } }
         }

         /// <summary>
         /// Waits up to 15 seconds. A null match accepts any event with that name, and from skips
         /// earlier events, so a state reported before a count was taken cannot satisfy the wait.
         /// </summary>
         public XElement WaitFor(string name, Func<XElement, bool> match = null, int from = 0)
         {
            DateTime end = DateTime.UtcNow.AddSeconds(15);
            lock (m_events)
            {
               while (true)
               {
                  // Events are never removed, and the search always starts again at from, so an
                  // event that arrived before the call can satisfy it, as can one already used by
                  // an earlier wait.
                  XElement found = m_events.Skip(from).FirstOrDefault(e => e.Name == name && (match == null || match(e)));
                  if (found != null)
                  {
                     return found;
                  }
                  TimeSpan left = end - DateTime.UtcNow;
                  if (left <= TimeSpan.Zero)
                  {
                     // The timeout message lists every event seen, with its attributes, to show
                     // what arrived instead.
                     throw new TimeoutException($"no {name} event; seen: " + string.Join(", ", m_events.Select(e => e.Name + " " + string.Join(" ", e.Attributes()))));
                  }
                  // Wait releases the lock so the reader can add events; it returns on PulseAll or
                  // when the remaining time runs out, and the loop then searches again.
                  Monitor.Wait(m_events, left);
               }
            }
         }

         public XElement WaitState(string callId, string state, int from = 0)
         {
            // A null callId accepts a call with any id, for calls whose id the test does not know
            // yet, such as an incoming one.
            return WaitFor("CallState", e => (callId == null || (string)e.Attribute("uciCallId") == callId) && (string)e.Attribute("callState") == state, from);
         }

         public void Dispose()
         {
            m_tcp.Close();
         }
      }

      private static int FreePort()
      {
         // Port 0 lets the OS pick a free loopback port; the listener stops at once so
         // StartTapiLink can bind that number.
         var listener = new TcpListener(IPAddress.Loopback, 0);
         listener.Start();
         int port = ((IPEndPoint)listener.LocalEndpoint).Port;
         listener.Stop();
         return port;
      }

      [Fact]
      public void BridgeRequestsDriveCallsAndGetTheirStates()
      {
         using (new SoftPhoneLicense("alice"))
         using (var alice = TestClient.LoggedIn("alice", chat: false, softPhone: true))
         using (var bob = TestClient.LoggedIn("bob", chat: false))
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            alice.Connection.SetDialParameters("0", "89", "DE", 3, UccPhoneNumberFormat.PhoneNumberNational, false);
            string softPhone = alice.Connection.PhoneClient.SipDeviceNameWithPrefix;
            // The wait makes sure the soft phone is alice's primary phone before the link starts.
            alice.Connection.PhoneClient.SetPrimaryPhoneId(softPhone);
            alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == softPhone);
            int port = FreePort();
            Assert.True(alice.Connection.StartTapiLink(port));
            try
            {
               using (var bridge = new Bridge(port))
               {
                  // The first event awaited is the connection state, whose attributes show both
                  // the UCI and SIP connections up.
                  XElement connection = bridge.WaitFor("ConnectionState");
                  Assert.Equal("True", (string)connection.Attribute("uciConnected"));
                  Assert.Equal("True", (string)connection.Attribute("sipConnected"));
                  bridge.Send("<KeepAlive id='k1'/>");
                  // The client answers a KeepAlive with an event that carries the same id.
                  bridge.WaitFor("KeepAlive", e => (string)e.Attribute("id") == "k1");

                  // placeCall, hold, resume, DTMF
                  bridge.Send("<placeCall number='102' requestedUciCallId='tapi-1'/>");
                  // requestedUciCallId lets the bridge choose the call's id, so "tapi-1" names
                  // this call in every later request.
                  bridge.WaitState("tapi-1", "Ringback");
                  // Bob's ringing call from alice is answered on bob's side through DeskPhone.
                  DeskPhone.Answer("bob", TelephonyCallTests.Ringing(bob, alice).UciCallId);
                  XElement connected = bridge.WaitState("tapi-1", "Connected");
                  Assert.Equal("102", (string)connected.Element("Peer").Attribute("number"));
                  bridge.Send("<holdCall uciCallId='tapi-1'/>");
                  bridge.WaitState("tapi-1", "Parked");
                  // Counting the events before the resume makes the next wait skip the Connected
                  // event that came before the hold.
                  int held = bridge.Count;
                  bridge.Send("<resumeCall uciCallId='tapi-1'/>");
                  bridge.WaitState("tapi-1", "Connected", held);
                  bridge.Send("<playDtmf uciCallId='tapi-1' digits='5'/>");

                  // consultation call to carol, then bob and carol are joined
                  int resumed = bridge.Count;
                  bridge.Send("<placeConsultationCall uciCallId='tapi-1' number='103'/>");
                  // The consultation call parks the original call; the count taken just before
                  // skips the earlier Parked event.
                  bridge.WaitState("tapi-1", "Parked", resumed);
                  string carolId = TelephonyCallTests.Ringing(carol, alice).UciCallId;
                  DeskPhone.Answer("carol", carolId);
                  // The bridge did not choose the consultation call's id, so it is read from the
                  // first Consult state event.
                  string consultId = (string)bridge.WaitFor("CallState", e => (string)e.Attribute("callState") == "Consult").Attribute("uciCallId");
                  // The transfer joins bob and carol, and both of alice's calls are removed.
                  bridge.Send($"<transferCall uciCallId='{consultId}' uciCallOnHoldId='tapi-1'/>");
                  bridge.WaitFor("CallRemoved", e => (string)e.Attribute("uciCallId") == "tapi-1");
                  bridge.WaitFor("CallRemoved", e => (string)e.Attribute("uciCallId") == consultId);
                  // After the transfer bob's call has a new id, and carol's hangup ends that call.
                  string bobId = bob.WaitFor<UccCallIdChangedEvent>().NewCallId;
                  carol.Connection.HangupCall(carolId);
                  TelephonyCallTests.WaitRemoved(bob, bobId);

                  // bob's call is forwarded to carol
                  int before = bridge.Count;
                  string toAlice = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                  // Bob calls alice; her ringing call's id is taken from the first Ringing event
                  // after the count, whatever that id is.
                  string ringing = (string)bridge.WaitState(null, "Ringing", before).Attribute("uciCallId");
                  // Forwarding to 103 removes the call at alice, makes carol's phone ring, and
                  // leaves bob in ringback.
                  bridge.Send($"<forwardCall uciCallId='{ringing}' number='103'/>");
                  bridge.WaitFor("CallRemoved", e => (string)e.Attribute("uciCallId") == ringing);
                  TelephonyCallTests.Ringing(carol, bob);
                  TelephonyCallTests.WaitState(bob, toAlice, UccCallState.CallStateRingback);
                  bob.Connection.HangupCall(toAlice);
                  TelephonyCallTests.WaitRemoved(bob, toAlice);

                  // bob's next call is accepted; bob hands it on to carol, so alice's call takes a new id
                  before = bridge.Count;
                  toAlice = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
                  ringing = (string)bridge.WaitState(null, "Ringing", before).Attribute("uciCallId");
                  bridge.Send($"<acceptCall uciCallId='{ringing}'/>");
                  bridge.WaitState(ringing, "Connected");
                  TelephonyCallTests.WaitState(bob, toAlice, UccCallState.CallStateConnected);
                  bob.Connection.Hold(toAlice);
                  TelephonyCallTests.WaitState(bob, toAlice, UccCallState.CallStateParked);
                  var (toCarol, atCarol) = TelephonyCallTests.Connect(bob, carol, "103");
                  // Bob's transfer gives alice's call a new id, which reaches the bridge through
                  // CallIdChanged; later requests must use the new id.
                  bob.Connection.Transfer(toCarol, toAlice);
                  string renamed = (string)bridge.WaitFor("CallIdChanged", e => (string)e.Attribute("oldUciCallId") == ringing).Attribute("newUciCallId");
                  bridge.WaitState(renamed, "Connected");
                  // Hanging up alice's renamed call also ends the call at carol.
                  bridge.Send($"<hangupCall uciCallId='{renamed}'/>");
                  bridge.WaitFor("CallRemoved", e => (string)e.Attribute("uciCallId") == renamed);
                  TelephonyCallTests.WaitRemoved(carol, atCarol);
               }
            }
            finally
            {
               alice.Connection.StopTapiLink();
               // Drops the events gathered so far, so the wait below matches only an event raised
               // after this point.
               alice.ClearEvents();
               alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101");
               alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101");
            }
         }
      }
   }
}
