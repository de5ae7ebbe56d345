using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Targets;
using UccAPI;
using UccApiRegistryWindowsService = UccApiRegistryService.UccApiRegistryWindowsService;
using UccWrapper;
using UccWrapper.UccRegistryServiceReference;
using Xunit;
using Svc = UccWrapper.UccServiceReference;

namespace UcClient.Tests
{
   /// <summary>
   /// The running client's services as the programs beside it use them: its command line in a
   /// second process, the fax printer plug-in, the watcher, the registry service and an event
   /// callback.
   /// </summary>
   public sealed class ServiceHostTests
   {
      static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServiceHostTests).Assembly.Location), "../../../../.."));

      [CallbackBehavior(UseSynchronizationContext = false)]
      sealed class EventSink : Svc.UccServerConnectionCallback, IUccClientRegistryCallback
      {
         public readonly BlockingCollection<Svc.UccEventBase> Events = new BlockingCollection<Svc.UccEventBase>();
         public void OnUccEvent(Svc.UccEventBase uccEvent) => Events.Add(uccEvent);
         public void ClientRegistered(UccClientInformation info) { }
         public void ClientChanged(UccClientInformation info) { }
         public void ClientUnregistered(UccClientInformation info) { }
      }

      static NetTcpBinding Binding()
      {
         var binding = new NetTcpBinding(SecurityMode.Transport);
         binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
         return binding;
      }

      static Process Start(string exe, string arguments)
      {
         var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, exe) + "\" " + arguments) { UseShellExecute = false };
         return Process.Start(start);
      }

      static void WaitForExit(Process process)
      {
         try
         {
            Assert.True(process.WaitForExit(60000), "the second process did not end");
            Assert.Equal(0, process.ExitCode);
         }
         finally
         {
            if (!process.HasExited)
               process.Kill();
         }
      }

      static FormMain StartAlice()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         ClientTestSupport.WaitUntil(() => form.TelephonyConnected, "alice is not logged in");
         return form;
      }

      [Fact]
      public void SecondStartsPhoneNumberRingsBobAndTheClientIsListedAndReportsEventsWhileItRuns()
      {
         var registryService = new UccApiRegistryWindowsService();
         string registryAddress = registryService.Open();
         var sink = new EventSink();
         var registry = new UccClientRegistryClient(new InstanceContext(sink), Binding(), new EndpointAddress(registryAddress));
         FormMain form = StartAlice();
         try
         {
            EndpointAddress address;
            using (var watcher = new UccClientWatcher(false))
            {
               Assert.True(watcher.IsUccClientRunning);
               address = watcher.TcpEndpointAddress;
            }
            ClientTestSupport.WaitUntil(() => registry.GetClients().Any(c => c.WindowsUserName == Environment.UserName && c.NamedPipe == address.Uri.ToString()), "the client is not registered");

            var events = new Svc.UccServerConnectionClient(new InstanceContext(sink), Binding(), address);
            events.RegisterCallback((int)(Svc.UccEventTypeFlag.NewCall | Svc.UccEventTypeFlag.CallStateChanged));
            Assert.True(events.IsCallbackRegistered());
            Assert.Equal(Svc.UccServerConnectionState.Connected, events.ConnectionState());

            using (var bob = new UccServerConnection("UcClient.Tests", new Version(1, 0), 0, false, false, false, true, "UcClient.Tests.bob"))
            {
               var bobCalls = new BlockingCollection<UccNewCallEvent>();
               bob.EventQueue.AddEventHandler(e => { if (e is UccNewCallEvent n) bobCalls.Add(n); });
               bob.Login(new UccConnectionSettings { NetworkHost = "localhost", LoginId = "bob", SecurePassword = PasswordEncryption.StringToSecureString("bob123"), UseChatClient = false },
                  UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
               ClientTestSupport.WaitUntil(() => bob.ConnectionState() == UccServerConnectionState.Online, "bob is not logged in");

               WaitForExit(Start("001_UcClient/src/bin/Debug/net48/UcClient.exe", "/PHONENUMBER=102"));

               Assert.True(bobCalls.TryTake(out UccNewCallEvent atBob, 20000), "bob does not ring");
               Assert.Equal("101", atBob.Call.PeerNumber);
               Assert.True(sink.Events.TryTake(out Svc.UccEventBase newCall, 20000), "no event at the callback");
               var call = Assert.IsType<Svc.UccNewCallEvent>(newCall).CallEventParams;
               Assert.Equal("102", call.PeerNumberWithoutPublicAccessPrefix);
               Assert.True(call.IsCaller);
               bob.HangupCall(atBob.Call.UciCallId);
            }
            ((ICommunicationObject)events).Abort();
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
         try
         {
            ClientTestSupport.WaitUntil(() => registry.GetClients().All(c => c.WindowsUserName != Environment.UserName), "the client is still registered");
            using (var watcher = new UccClientWatcher(false))
               Assert.False(watcher.IsUccClientRunning);
         }
         finally
         {
            registry.Abort();
            registryService.Close();
         }
      }

      [Fact]
      public void FaxPrinterPlugInsFileReachesTheClientsFaxDialog()
      {
         string folder = Path.Combine(Path.GetTempPath(), "UcClient.Tests.fax");
         Directory.CreateDirectory(folder);
         File.WriteAllText(Path.Combine(folder, "letter.pdf"), "%PDF-1.4\n%%EOF\n");
         var faxQueueLog = new MemoryTarget { Layout = "${message}" };
         LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();
         config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, faxQueueLog, "UcClient.FaxQueue");
         LogManager.Configuration = config;

         FormMain form = StartAlice();
         try
         {
            WaitForExit(Start("006_UccNlog/src/FaxDriverPlugIn/bin/Debug/net48/FaxDriverPlugIn.exe", $"\"/FOLDER={folder}\" /FILES=letter.pdf"));
            ClientTestSupport.WaitUntil(() => faxQueueLog.Logs.Any(l => l.Contains(Path.Combine(folder, "letter.pdf"))), "the fax dialog did not get the file");
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void WithoutRunningClientTheCommandLineSaysItIsNotRunning()
      {
         using (var watcher = new UccClientWatcher(false))
            Assert.False(watcher.IsUccClientRunning);

         bool handled = false;
         var thread = new Thread(() => handled = (bool)typeof(FormMain).Assembly.GetType("UcClient.Program")
            .GetMethod("ParseAndHandleCommandLineArgs", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { "/PHONENUMBER=102" } }));
         thread.SetApartmentState(ApartmentState.STA);
         thread.Start();

         Form box = null;
         ClientTestSupport.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == UccUtils.GetString("ApplicationName"))) != null, "no message");
         string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
         box.Invoke(new MethodInvoker(box.Close));
         Assert.True(thread.Join(10000));
         Assert.True(handled);
         Assert.Equal(UccUtils.GetString("ErrorUcClientNotRunning"), text);
      }
   }
}
