/*
 * Logs in through Login itself rather than a helper, so every connection state event from the
 * start can be checked. With the right password the client reaches Online with chat, UCI and REST
 * up and the address book permission granted, passing only through Connecting, and logout ends in
 * LoggedOut. A wrong password ends in ConnectionFailed with error code 401.
 */
using System.Linq;
using UccAPI;
using Xunit;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class LoginTests
   {
      [Fact]
      public void LoginReachesAllThreeServersAndLogoutEndsIt()
      {
         var client = new TestClient("alice");
         client.Connection.Login(TestClient.Settings("alice", "alice123"), UccXmppPresenceState.ucXmppPresenceStateOnline, 1, "here");
         UccServerConnectionStateEvent online = client.WaitFor<UccServerConnectionStateEvent>(e => e.ChatConnected);

         Assert.Equal(UccServerConnectionState.Online, online.ConnectionState);
         Assert.True(online.UciConnected);
         Assert.True(client.Connection.RestApiWrapper.IsLoggedIn);
         Assert.True(client.Connection.IsPermissionGranted("addressbook"));
         var states = client.Events<UccServerConnectionStateEvent>().Select(e => e.ConnectionState).Distinct().ToArray();
         // Distinct drops repeated events of one state; the array compare also expects Connecting
         // to come before Online.
         Assert.Equal(new[] { UccServerConnectionState.Connecting, UccServerConnectionState.Online }, states);

         client.Connection.Logout();
         client.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.LoggedOut);
         Assert.False(client.Connection.RestApiWrapper.IsLoggedIn);
         Assert.Equal(UccServerConnectionState.LoggedOut, client.Connection.ConnectionState());
         // The client is not in a using block here, so it is disposed by hand.
         client.Connection.Dispose();
      }

      [Fact]
      public void WrongPasswordEndsInConnectionFailed()
      {
         var client = new TestClient("bob");
         client.Connection.Login(TestClient.Settings("bob", "wrong"), UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
         UccServerConnectionStateEvent failed = client.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.ConnectionFailed);

         Assert.Equal(401, failed.ErrorCode);
         Assert.False(failed.UciConnected);
         client.Connection.Dispose();
      }
   }
}
