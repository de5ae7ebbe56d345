/*
 * Checks that remote-control input sent from alice's chat client reaches bob's chat events only
 * while bob offers control to alice. A move sent before any offer must reach bob's XMPP connection
 * yet raise no event; then alice subscribes to bob's node, bob enables control, seven inputs must
 * arrive in sending order, and bob finally withdraws the offer.
 */
using System.Collections.Generic;
using UccAPI;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class RemoteControlTests : IClassFixture<ChatHistoryFolder>
   {
      [Fact]
      public void InputEventsAndOffersOverThePeersPubSubNodeReachThePeer()
      {
         using (var alice = LoggedIn("alice"))
         using (var bob = LoggedIn("bob"))
         {
            // The handlers run off the test thread, so every access to the list locks it; each
            // input is kept as one string so the whole sequence can be checked by a single
            // assertion.
            var input = new List<string>();
            var atBob = bob.Connection.ChatClient;
            atBob.RemoteControlMouseMovedEvent += (x, y) => { lock (input) input.Add($"move {x},{y}"); };
            atBob.RemoteControlMouseButtonEvent += (x, y, button, down) => { lock (input) input.Add($"button {x},{y} {button} {down}"); };
            atBob.RemoteControlMouseWheelEvent += (dx, dy) => { lock (input) input.Add($"wheel {dx},{dy}"); };
            atBob.RemoteControlKeypressEvent += (pressed, wParam, lParam, character, flags) => { lock (input) input.Add($"key {pressed} {wParam:X} {lParam:X} {character} {flags:X}"); };
            atBob.RemoteControlCommandEvent += name => { lock (input) input.Add("command " + name); };

            // input from alice is dropped until bob lets her control his desktop
            var fromAlice = alice.Connection.ChatClient;
            // Seeing the stanza on bob's own connection shows the early move really arrived, so
            // the empty list after it means the input was dropped and not merely still on its way.
            var atBobsConnection = new ReceivedStanzas(bob);
            fromAlice.SendMouseMoveEvent(Bob, 1, 1);
            atBobsConnection.WaitFor(s => s.Contains("x-cyteren-remotecontrol"), "alice's input reaches bob's connection");
            lock (input) Assert.Empty(input);

            // The listener only keeps stanzas that arrive after it is added, so it is created
            // before AddVideoCallPeer to be sure the subscription result is caught.
            var subscribed = new ReceivedStanzas(alice);
            alice.Connection.RemoteControlAdapter.AddVideoCallPeer(Bob);
            subscribed.WaitFor(s => s.Contains("type='result'") && s.Contains("subscription=\"subscribed\""), "alice subscribed to bob's node");
            bob.Connection.RemoteControlAdapter.EnableRemoteControlByPeer(Alice);
            Until(() => alice.Connection.RemoteControlAdapter.IsRemoteControlOfferedByPeer(Bob), "bob's offer reaches alice");

            fromAlice.SendMouseMoveEvent(Bob, 10, 20);
            fromAlice.SendMouseButtonEvent(Bob, 10, 20, UccMouseButton.UccMouseButtonRight, true);
            fromAlice.SendMouseWheelEvent(Bob, 0, -120);
            fromAlice.SendKeypressEvent(Bob, true, 0x10, 0x2A0001, string.Empty);
            fromAlice.SendKeypressEvent(Bob, true, 0x41, 0x1E0001, "A");
            fromAlice.SendKeypressEvent(Bob, false, 0x10, 0xC02A0001, string.Empty);
            fromAlice.SendCommandEvent(Bob, "Minimize");
            // No single event marks the end, so the count is polled; seven is the number of sends
            // above.
            Until(() => { lock (input) return input.Count == 7; }, "bob gets the seven inputs");
            // The strings follow the sending order; the command sent as "Minimize" is expected in
            // lower case.
            Assert.Equal(new[] { "move 10,20", "button 10,20 UccMouseButtonRight True", "wheel 0,-120", "key True 10 2A0001 \u0010 20000",
                                 "key True 41 1E0001 A 20000", "key False 10 C02A0001 \u0010 0", "command minimize" }, input);

            bob.Connection.RemoteControlAdapter.DisableRemoteControlByPeer();
            Until(() => !alice.Connection.RemoteControlAdapter.IsRemoteControlOfferedByPeer(Bob), "bob withdraws the offer");
         }
      }
   }
}
