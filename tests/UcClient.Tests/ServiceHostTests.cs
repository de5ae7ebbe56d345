/*
 * These tests start the client in process with the alice login and then reach it from outside, as
 * neighbouring programs do. A watcher finds its TCP endpoint, an in-process registry service lists
 * it, a WCF duplex client subscribes to its call events, and second processes run under mono hand
 * it command-line arguments. Executables are found relative to Root. Start echoes a child
 * process's stderr, and WaitForExit requires exit code 0. Each test closes the form in finally;
 * the first one also checks that the client then leaves the registry and the watcher.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using UccAPI;
using UccAPI.Tests;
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
      /// <summary>
      /// CodeBase gives the assembly's build location rather than a shadow copy. Going five folders
      /// up from it reaches the folder that paths such as
      /// "001_UcClient/src/bin/Debug/net48/UcClient.exe" are relative to.
      /// </summary>
      static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServiceHostTests).Assembly.CodeBase).LocalPath), "../../../../.."));

      /// <summary>
      /// With no synchronization context, callbacks run on WCF's own threads. Events therefore
      /// arrive while the test thread is blocked in TryTake.
      /// </summary>
      [CallbackBehavior(UseSynchronizationContext = false)]
      sealed class EventSink : Svc.UccServerConnectionCallback, IUccClientRegistryCallback
      {
         /// <summary>
         /// A BlockingCollection lets the test wait for the next event with a timeout.
         /// </summary>
         public readonly BlockingCollection<Svc.UccEventBase> Events = new BlockingCollection<Svc.UccEventBase>();
         public void OnUccEvent(Svc.UccEventBase uccEvent) => Events.Add(uccEvent);
         /// <summary>
         /// The registry callbacks are required by the duplex contract but not used by these tests.
         /// </summary>
         public void ClientRegistered(UccClientInformation info) { }
         public void ClientChanged(UccClientInformation info) { }
         public void ClientUnregistered(UccClientInformation info) { }
      }

      static NetTcpBinding Binding()
      {
         // Both the registry and the client's event endpoint are opened with this binding: TCP
         // with transport security and Windows credentials.
         var binding = new NetTcpBinding(SecurityMode.Transport);
         binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
         return binding;
      }

      static Process Start(string exe, string arguments)
      {
         // The executable path is quoted so that a Root containing spaces stays one argument.
         // Stderr is redirected so the child's errors appear in the test output.
         var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, exe) + "\" " + arguments) { UseShellExecute = false, RedirectStandardError = true };
         Process process = Process.Start(start);
         process.ErrorDataReceived += (s, e) => Console.Error.WriteLine(e.Data);
         // Asynchronous reading must be started, or the ErrorDataReceived handler never runs.
         process.BeginErrorReadLine();
         return process;
      }

      static void WaitForExit(Process process)
      {
         try
         {
            // Waits up to 60 seconds, and the child must exit with code 0.
            Assert.True(process.WaitForExit(60000), "the second process did not end");
            Assert.Equal(0, process.ExitCode);
         }
         finally
         {
            // Kills the child after a timeout or a failed assertion, so no stray process outlives
            // the test.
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
         // The registry is opened before the client starts, so the client can register itself when
         // it comes up.
         var registryService = new UccApiRegistryWindowsService();
         string registryAddress = registryService.Open();
         var sink = new EventSink();
         var registry = new UccClientRegistryClient(new InstanceContext(sink), Binding(), new EndpointAddress(registryAddress));
         FormMain form = StartAlice();
         try
         {
            EndpointAddress address;
            // The watcher is used only to learn that the client runs and where its TCP endpoint
            // is; it is disposed right after.
            using (var watcher = new UccClientWatcher(false))
            {
               Assert.True(watcher.IsUccClientRunning);
               address = watcher.TcpEndpointAddress;
            }
            // The registry entry must match both the current Windows user and the endpoint URI
            // found by the watcher.
            ClientTestSupport.WaitUntil(() => registry.GetClients().Any(c => c.WindowsUserName == Environment.UserName && c.NamedPipe == address.Uri.ToString()), "the client is not registered");

            // The call leaves an entry in alice's call list; it is deleted again for the other tests.
            var aliceCdrs = new BlockingCollection<UccCdrListChangedEvent>();
            // Subscribed before the call is placed, so the call-list events it causes cannot be
            // missed.
            form.ServerConnection.EventQueue.AddEventHandler(e => { if (e is UccCdrListChangedEvent c) aliceCdrs.Add(c); });
            var events = new Svc.UccServerConnectionClient(new InstanceContext(sink), Binding(), address);
            // Subscribes to new-call and call-state events only; the flags are combined and passed
            // as an int.
            events.RegisterCallback((int)(Svc.UccEventTypeFlag.NewCall | Svc.UccEventTypeFlag.CallStateChanged));
            Assert.True(events.IsCallbackRegistered());
            Assert.Equal(Svc.UccServerConnectionState.Connected, events.ConnectionState());

            using (TestClient bob = TestClient.LoggedIn("bob", chat: false))
            {
               // A second client process given /PHONENUMBER=102 must pass the number to the
               // running client, which dials it and exits with code 0.
               WaitForExit(Start("001_UcClient/src/bin/Debug/net48/UcClient.exe", "/PHONENUMBER=102"));

               // Peer number 101 is the running client's login, so this is the call that the
               // command line started.
               UccNewCallEvent atBob = bob.WaitFor<UccNewCallEvent>(e => e.Call.PeerNumber == "101");
               // The first event at the callback must arrive within 20 seconds and must be the new
               // call.
               Assert.True(sink.Events.TryTake(out Svc.UccEventBase newCall, 20000), "no event at the callback");
               var call = Assert.IsType<Svc.UccNewCallEvent>(newCall).CallEventParams;
               // IsCaller is true because the running client dialled out.
               Assert.Equal("102", call.PeerNumberWithoutPublicAccessPrefix);
               Assert.True(call.IsCaller);
               bob.Connection.HangupCall(atBob.Call.UciCallId);
               // The first call-list event must carry a new entry; its id is used below to delete
               // it.
               Assert.True(aliceCdrs.TryTake(out UccCdrListChangedEvent cdr, 20000) && cdr.NewEntry != null, "no call list entry");
               string alicesCdr = cdr.NewEntry.Id;
               form.ServerConnection.PhoneClient.DeleteCallListEntry(alicesCdr);
               // The called side's entry is deleted too, and the test waits for the event
               // confirming it.
               string bobsCdr = bob.WaitFor<UccCdrListChangedEvent>(e => e.NewEntry != null).NewEntry.Id;
               bob.Connection.PhoneClient.DeleteCallListEntry(bobsCdr);
               bob.WaitFor<UccCdrListChangedEvent>(e => e.DeletedCdrIds != null && e.DeletedCdrIds.Contains(bobsCdr));
               // The next call-list event at the running client must report that its own entry was
               // deleted.
               Assert.True(aliceCdrs.TryTake(out cdr, 20000) && cdr.DeletedCdrIds != null && cdr.DeletedCdrIds.Contains(alicesCdr), "alice's entry is not deleted");
            }
            ((ICommunicationObject)events).Abort();
         }
         finally
         {
            // Closing the form here lets the block below check that the client unregisters.
            ClientTestSupport.Close(form);
         }
         try
         {
            // After the client closes it must leave the registry, and a new watcher must no longer
            // find it.
            ClientTestSupport.WaitUntil(() => registry.GetClients().All(c => c.WindowsUserName != Environment.UserName), "the client is still registered");
            using (var watcher = new UccClientWatcher(false))
               Assert.False(watcher.IsUccClientRunning);
         }
         finally
         {
            // Abort, unlike Close, does not throw on a faulted channel, so cleanup in finally
            // cannot hide the test's own failure.
            registry.Abort();
            registryService.Close();
         }
      }

      [Fact]
      public void FaxPrinterPlugInsAndCommandLinesPdfReachTheClientsFaxDialog()
      {
         // The fixed temp folder is reused between runs; CreateDirectory does nothing when it
         // already exists.
         string folder = Path.Combine(Path.GetTempPath(), "UcClient.Tests.fax");
         Directory.CreateDirectory(folder);
         string pdf = Path.Combine(folder, "letter.pdf");
         // The file holds only a PDF header and end marker.
         File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
         FormMain form = StartAlice();
         try
         {
            // The plug-in gets the folder and the file name as separate arguments. The folder
            // argument is quoted because the temp path may contain spaces.
            WaitForExit(Start("006_UccNlog/src/FaxDriverPlugIn/bin/Debug/net48/FaxDriverPlugIn.exe", $"\"/FOLDER={folder}\" /FILES=letter.pdf"));
            // The dialog must list the full path that was built from the folder and the file name.
            Assert.Contains(pdf, CancelFaxDialog(form));
            // The same file given as a plain argument to a second client process must reach the
            // same dialog.
            WaitForExit(Start("001_UcClient/src/bin/Debug/net48/UcClient.exe", pdf));
            Assert.Contains(pdf, CancelFaxDialog(form));
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      /// <summary>The files the open fax dialog shows; the dialog is cancelled.</summary>
      static string CancelFaxDialog(FormMain form)
      {
         // Found on the GUI thread and kept through the assignment inside the poll.
         FormSendFax dialog = null;
         ClientTestSupport.WaitUntil(() => (dialog = (FormSendFax)form.Invoke(new Func<FormSendFax>(() =>
            Application.OpenForms.OfType<FormSendFax>().FirstOrDefault(f => f.Visible)))) != null, "no fax dialog");
         // The file names are the labels inside the dialog's first container, joined with "|".
         // Assert.Contains then searches for the path within that joined text.
         string files = (string)dialog.Invoke(new Func<string>(() => string.Join("|", dialog.Controls[0].Controls.OfType<Label>().Select(l => l.Text))));
         // Setting DialogResult on a modal dialog closes it.
         dialog.Invoke(new MethodInvoker(() => dialog.DialogResult = DialogResult.Cancel));
         // Waits until no fax dialog is open, so the next lookup cannot find this one again.
         ClientTestSupport.WaitUntil(() => (bool)form.Invoke(new Func<bool>(() => !Application.OpenForms.OfType<FormSendFax>().Any())), "the fax dialog stays open");
         return files;
      }

      [Fact]
      public void WithoutRunningClientTheCommandLineSaysItIsNotRunning()
      {
         // The test needs no client running, because the command line must fall back to its
         // message.
         using (var watcher = new UccClientWatcher(false))
            Assert.False(watcher.IsUccClientRunning);

         bool handled = false;
         // The private method is called on its own thread because it shows a modal message box and
         // would block the test. WinForms needs that thread to be STA.
         var thread = new Thread(() => handled = (bool)typeof(FormMain).Assembly.GetType("UcClient.Program")
            .GetMethod("ParseAndHandleCommandLineArgs", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { "/PHONENUMBER=102" } }));
         thread.SetApartmentState(ApartmentState.STA);
         thread.Start();

         Form box = null;
         // The message box is recognised by a caption equal to the application name.
         ClientTestSupport.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == UccUtils.GetString("ApplicationName"))) != null, "no message");
         // The shown text is read from the box's private field msgbox_text.
         string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
         // Closing the box on its own thread lets the command-line handler return.
         box.Invoke(new MethodInvoker(box.Close));
         Assert.True(thread.Join(10000));
         // The handler must report the arguments as handled even though no client was running.
         Assert.True(handled);
         Assert.Equal(UccUtils.GetString("ErrorUcClientNotRunning"), text);
      }
   }
}
