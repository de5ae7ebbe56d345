/*
 * Opens the registry service in-process and talks to it over net.tcp as two parties. A duplex
 * client registers a callback and receives notifications, while a plain channel registers and
 * unregisters clients. A blocking queue carries each callback, formatted as one line, to the test
 * thread, which checks the lines in order. The address is read from the machine registry and must
 * equal the one that Open returned.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ServiceModel;
using Microsoft.Win32;
using UccApiRegistryService;
using UccWrapper.UccRegistryServiceReference;
using Xunit;
using ClientInfo = UccWrapper.UccRegistryServiceReference.UccClientInformation;

namespace UccApiRegistryService.Tests
{
   public class RegistryServiceTests
   {
      /// <summary>
      /// Callbacks are not posted to a synchronization context, so they can be delivered while the
      /// test thread is blocked in Next.
      /// </summary>
      [CallbackBehavior(UseSynchronizationContext = false)]
      class Listener : IUccClientRegistryCallback
      {
         /// <summary>
         /// Callbacks add lines from service threads, and Next takes them on the test thread.
         /// </summary>
         public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
         public void ClientRegistered(ClientInfo info) => Events.Add("Registered " + info.WindowsUserName + " " + info.Index);
         public void ClientChanged(ClientInfo info) => Events.Add("Changed " + info.WindowsUserName + " " + info.Index + " " + info.NamedPipe);
         public void ClientUnregistered(ClientInfo info) => Events.Add("Unregistered " + info.WindowsUserName);

         public string Next()
         {
            // Fails the test if no callback arrives within 10 seconds.
            Assert.True(Events.TryTake(out string e, TimeSpan.FromSeconds(10)), "no event");
            return e;
         }
      }

      /// <summary>
      /// The callback client and the registrar channel both use this Transport-security binding
      /// with Windows credentials.
      /// </summary>
      static NetTcpBinding Binding()
      {
         var binding = new NetTcpBinding(SecurityMode.Transport);
         binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
         return binding;
      }

      /// <summary>
      /// Builds the service-side contract type, not the proxy type aliased as ClientInfo.
      /// </summary>
      static UccApiRegistryService.UccClientInformation Client(string user, string pipe) =>
         new UccApiRegistryService.UccClientInformation { WindowsUserName = user, NamedPipe = pipe };

      [Fact]
      public void ListenerSeesRegistrationsChangesAndUnregistrations()
      {
         var service = new UccApiRegistryWindowsService();
         string opened = service.Open();
         try
         {
            // Connect the way the TSP does: the address from the registry, Transport/Windows.
            string address = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT").GetValue("RegistryServiceTcpBinding");
            Assert.Equal(opened, address);
            Assert.StartsWith("net.tcp://127.0.0.1:", address);

            var listener = new Listener();
            var registry = new UccClientRegistryClient(new InstanceContext(listener), Binding(), new EndpointAddress(address));
            // No callback is registered on this client until RegisterCallback is called.
            Assert.False(registry.IsCallbackRegistered());
            registry.RegisterCallback();
            Assert.True(registry.IsCallbackRegistered());

            var registrar = new ChannelFactory<IUccClientRegistar>(Binding(), new EndpointAddress(address)).CreateChannel();
            registrar.RegisterClient(Client("alice", "pipe-a"));
            registrar.RegisterClient(Client("bob", "pipe-b"));
            // Indexes follow registration order, 0 then 1.
            Assert.Equal("Registered alice 0", listener.Next());
            Assert.Equal("Registered bob 1", listener.Next());

            // Registering ALICE changes the existing alice entry: the name matches without regard
            // to case, index 0 and the stored spelling stay, and only the pipe is updated.
            registrar.RegisterClient(Client("ALICE", "pipe-a2"));
            Assert.Equal("Changed alice 0 pipe-a2", listener.Next());
            ClientInfo[] clients = registry.GetClients();
            Assert.Equal(new[] { "alice", "bob" }, clients.Select(c => c.WindowsUserName));
            Assert.Equal(new[] { "pipe-a2", "pipe-b" }, clients.Select(c => c.NamedPipe));
            // Each client has its own PermanentLineId.
            Assert.NotEqual(clients[0].PermanentLineId, clients[1].PermanentLineId);

            // Unregistering needs only the user name, so the pipe is left null.
            registrar.UnregisterClient(Client("alice", null));
            Assert.Equal("Unregistered alice", listener.Next());
            Assert.Equal(new[] { "bob" }, registry.GetClients().Select(c => c.WindowsUserName));
            // Mono's duplex session channel does not finish Close (it times out): abort it.
            registry.Abort();
            ((ICommunicationObject)registrar).Close();
         }
         finally
         {
            // Closing the service in finally runs even when an assertion fails.
            service.Close();
         }
      }
   }
}
