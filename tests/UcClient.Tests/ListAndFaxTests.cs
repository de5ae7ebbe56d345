/*
 * xUnit creates a new instance for each test. The constructor therefore starts alice's client and
 * logs bob in through UccAPI every time, and Dispose logs bob out and closes the window. All of
 * bob's events are collected in a list under a lock, because the event handler and the polling
 * test code both use it. BobsCall scans that list for his latest call in a given state. Panel
 * opens a list panel through one of FormMain's public toggle methods and returns the widget the
 * caller picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UccAPI;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// Alice's call list, voicemail and fax panels and her fax queue in the client, bob through
   /// UccAPI in the test's process.
   /// </summary>
   public sealed class ListAndFaxTests : IDisposable
   {
      private readonly FormMain m_form;
      private readonly UccServerConnection m_bob;
      private readonly List<UccEventBase> m_bobEvents = new List<UccEventBase>();

      public ListAndFaxTests()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         m_form = ClientTestSupport.RunMainWindow();
         m_bob = new UccServerConnection("UcClient.Tests", new Version(1, 0), 0, false, false, false, true, "UcClient.Tests.bob");
         m_bob.EventQueue.AddEventHandler(e => { lock (m_bobEvents) m_bobEvents.Add(e); });
         m_bob.Login(new UccConnectionSettings
         {
            NetworkHost = "localhost", LoginId = "bob", SecurePassword = PasswordEncryption.StringToSecureString("bob123"),
            UciPort = 5222, UciServerPort = 7222, RestPort = 7280, SipPort = 5060, UseChatClient = false,
         }, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
         // Both logins must finish before a test starts: alice's telephony link in the window and
         // bob's connection state.
         ClientTestSupport.WaitUntil(() => m_form.TelephonyConnected && m_bob.ConnectionState() == UccServerConnectionState.Online, "alice and bob are not logged in");
      }

      public void Dispose()
      {
         // Bob logs out first, then alice's window closes.
         m_bob.Logout();
         m_bob.Dispose();
         ClientTestSupport.Close(m_form);
      }

      private T Panel<T>(string toggle, Func<ControlDockPanelArea, T> widget)
      {
         var area = (ControlDockPanelArea)typeof(FormMain).GetField("dockPanelArea", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_form);
         // GetMethod without binding flags finds only public methods, so the toggle name must be a
         // public method of FormMain.
         m_form.Invoke(new MethodInvoker(() => typeof(FormMain).GetMethod(toggle).Invoke(m_form, null)));
         return widget(area);
      }

      private bool OnGui(Func<bool> condition) => (bool)m_form.Invoke(condition);

      private UccCall BobsCall(UccCallState state)
      {
         lock (m_bobEvents)
         {
            // Each event is mapped to its call if it is a new-call or state-change event, and to
            // null otherwise; then the last call in the wanted state is taken. For example,
            // New(Ringback) followed by Changed(Connected) and a query for Connected returns the
            // second call.
            return m_bobEvents.Select(e => (e as UccNewCallEvent)?.Call ?? (e as UccCallStateChangedEvent)?.Call).LastOrDefault(c => c?.CallState == state);
         }
      }

      private static string WritePdf()
      {
         // A new GUID in the name gives each test its own file in the temp folder.
         string path = Path.Combine(Path.GetTempPath(), "UcClient.Tests-" + Guid.NewGuid().ToString("N") + ".pdf");
         File.WriteAllText(path, "%PDF-1.4\n1 0 obj << /Type /Pages /Count 1 >> endobj\n2 0 obj << /Type /Page /Parent 1 0 R >> endobj\n%%EOF\n");
         return path;
      }

      [Fact]
      public void MissedCallFromBobIsListedAndCallingBackRingsBob()
      {
         WidgetCallList callList = Panel("OnShowCallListToggle", a => a.CallListWidget);
         string callId = m_bob.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
         // Ringback on bob's side means alice's phone is ringing; hanging up then leaves alice
         // with a missed call.
         ClientTestSupport.WaitUntil(() => BobsCall(UccCallState.CallStateRingback) != null, "alice's phone does not ring");
         m_bob.HangupCall(callId);

         ListViewItem missed = null;
         // The missed call must show bob's number 102 in column 2 and be drawn in red.
         ClientTestSupport.WaitUntil(() => OnGui(() => (missed = callList.ListView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[2].Text == "102" && i.Text.StartsWith("\u2190") && i.ForeColor == System.Drawing.Color.Red)) != null),
            "the missed call is not listed in red as incoming");
         Assert.Equal("Bob Brown", missed.SubItems[1].Text);
         // The expected balloon is the MessageMissedCall resource formatted with bob's name and
         // number.
         ClientTestSupport.WaitUntil(() => ClientTestSupport.BalloonText(m_form) == string.Format(UccUtils.GetString("MessageMissedCall"), "Bob Brown (102)"), "no missed-call balloon");

         // Selection and call-back run in one Invoke so the item is selected before
         // CallBackSelected reads the selection.
         m_form.Invoke(new MethodInvoker(() => { missed.Selected = true; callList.CallBackSelected(); }));
         ClientTestSupport.WaitUntil(() => BobsCall(UccCallState.CallStateRinging) != null, "bob's phone does not ring");
         // The call id is taken from bob's ringing call event so that exactly that call is ended.
         m_bob.HangupCall(BobsCall(UccCallState.CallStateRinging).UciCallId);
      }

      [Fact]
      public void VoicemailIsListedPlayedAndDeleted()
      {
         WidgetVoicemailList voicemails = Panel("OnShowVoicemailListToggle", a => a.VoicemailListWidget);
         // The dialled 8101 is expected to reach alice's mailbox; bob's call turning Connected
         // shows that something answered.
         string callId = m_bob.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
         ClientTestSupport.WaitUntil(() => BobsCall(UccCallState.CallStateConnected) != null, "bob does not reach alice's mailbox");
         m_bob.HangupCall(callId);

         ListViewItem message = null;
         ClientTestSupport.WaitUntil(() => OnGui(() => (message = voicemails.ListView.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[2].Text == "102")) != null),
            "the voicemail is not listed");
         m_form.Invoke(new MethodInvoker(() => { message.Selected = true; voicemails.PlaySelected(); }));
         // Playback must be seen first as Playing and then as Stopped.
         ClientTestSupport.WaitUntil(() => OnGui(() => voicemails.PlaybackText.StartsWith("Playing")), "the voicemail does not play");
         ClientTestSupport.WaitUntil(() => OnGui(() => voicemails.PlaybackText.StartsWith("Stopped")), "the playback does not end");

         m_form.Invoke(new MethodInvoker(() => voicemails.DeleteSelected()));
         // The deleted message is looked up by its item Name, which stays readable after the item
         // is removed.
         ClientTestSupport.WaitUntil(() => OnGui(() => !voicemails.ListView.Items.ContainsKey(message.Name)), "the voicemail is not deleted");
      }

      [Fact]
      public void PdfFaxedFromTheDialogArrivesInBobsFaxList()
      {
         WidgetFaxList faxes = Panel("OnShowFaxListToggle", a => a.FaxListWidget);
         string pdf = WritePdf();
         // BeginInvoke returns at once, leaving the GUI thread to show the fax dialog while the
         // test polls for it.
         m_form.BeginInvoke(new MethodInvoker(() => FaxQueue.ShowSendFaxDialog(string.Empty, string.Empty, null, new List<string> { pdf }, true)));
         FormSendFax dialog = null;
         ClientTestSupport.WaitUntil(() => (dialog = (FormSendFax)m_form.Invoke(new Func<FormSendFax>(() =>
            Application.OpenForms.OfType<FormSendFax>().FirstOrDefault()))) != null, "no fax dialog");
         // Setting DialogResult closes the dialog with OK, and the queue then sends the PDF to
         // 102.
         dialog.Invoke(new MethodInvoker(() => { dialog.FaxNumber = "102"; dialog.DialogResult = DialogResult.OK; }));

         // Bob's fax list event must carry alice's number 101 as the sender.
         ClientTestSupport.WaitUntil(() => { lock (m_bobEvents) return m_bobEvents.OfType<UccFaxListChangedEvent>().Any(e => e.NewEntry?.PhoneNumber == "101"); }, "bob gets no fax");
         // The reception window runs from tomorrow back to yesterday, newest first, so a fax
         // received today falls inside it.
         Assert.Contains(m_bob.PhoneClient.GetFaxList(DateTime.Now.AddDays(1), DateTime.Now.AddDays(-1), UccFaxFolder.FaxNew, null,
            UccFaxListEntryProperties.receptionTime, UccOrderDirection.OrderDescending, 0, 10), f => f.PhoneNumber == "101" && f.Name == "Alice Adams");
         ClientTestSupport.WaitUntil(() => OnGui(() => faxes.ListView.Items.Cast<ListViewItem>().Any(i => i.Text.StartsWith("\u2192") && i.SubItems[2].Text == "102")),
            "alice's fax list does not show the sent fax");
         // A finished fax sent from the dialog leaves the queue empty and its PDF deleted.
         ClientTestSupport.WaitUntil(() => !File.Exists(pdf) && !FaxQueue.AreFaxesWaitingInQueue(), "the fax is not finished or its PDF not deleted");
      }

      [Fact]
      public void SerialFaxReportsASentFaxAndAMissingPdf()
      {
         string pdf = WritePdf(), missing = Path.ChangeExtension(pdf, ".missing.pdf");
         string input = Path.ChangeExtension(pdf, ".csv"), report = Path.ChangeExtension(pdf, ".report.csv");
         // Each line holds a quoted number and a quoted PDF path separated by a semicolon. The
         // second line's path is never written, so that fax must fail.
         File.WriteAllLines(input, new[] { $"\"102\";\"{pdf}\"", $"\"103\";\"{missing}\"" });
         m_form.Invoke(new MethodInvoker(() => FaxQueue.SendSerialFax(input, report, false, 2)));

         string[] lines = null;
         // Polls until the report holds one line per input line.
         ClientTestSupport.WaitUntil(() => (lines = File.ReadAllLines(report)).Length == 2, "the report has not two lines");
         string[] sent = lines.Single(l => l.StartsWith("\"102\"")).Split(';'), failed = lines.Single(l => l.StartsWith("\"103\"")).Split(';');
         // The sent line starts with the number twice, then the path, FaxSent, 0 and 1/1.
         Assert.Equal(new[] { "\"102\"", "\"102\"", $"\"{pdf}\"", "\"FaxSent\"", "\"0\"", "\"1/1\"" }, sent.Take(6));
         // For the failed line, the columns after the first are an empty quoted field, the path,
         // FaxFailed, 0 and 0/0.
         Assert.Equal(new[] { "\"\"", $"\"{missing}\"", "\"FaxFailed\"", "\"0\"", "\"0/0\"" }, failed.Skip(1).Take(5));
         // Unlike the fax sent from the dialog, the serial fax leaves its input PDF in place.
         Assert.True(File.Exists(pdf));
      }
   }
}
