using System;
using System.IO;
using System.Linq;
using UccAPI;
using Xunit;

namespace UccAPI.Tests
{
    [Collection("servers")]
    public class VoicemailFaxTests
    {
        private static readonly DateTime From = DateTime.Now.AddDays(-1), To = DateTime.Now.AddDays(1);

        /// <summary>Bob leaves alice a message on her mailbox (8101); alice lists, plays, files and deletes it.</summary>
        [Fact]
        public void VoicemailIsListedPlayedMovedAndDeleted()
        {
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            using (var bob = TestClient.LoggedIn("bob", chat: false))
            {
                UccMailbox mailbox = alice.Connection.GetMailboxes().Single();
                Assert.Equal("1101", mailbox.MailboxId);

                string callId = bob.Connection.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
                bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateConnected);
                bob.Connection.HangupCall(callId);

                UccVoicemailListEntry left = alice.WaitFor<UccVoicemailListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal("102", left.PhoneNumber);
                Assert.Equal("Bob Brown", left.Name);
                Assert.Equal(UccVoicemailFolder.VoicemailInbox, left.Folder);
                UccMessageWaitingIndicationInfoEvent mwi = alice.WaitFor<UccMessageWaitingIndicationInfoEvent>(e => e.NewMessagesCount > 0);
                Assert.Equal("1101", mwi.VoiceMailboxId);

                var inbox = alice.Connection.GetVoicemailList(To, From, "1101", UccVoicemailFolder.VoicemailInbox,
                    UccVoicemailListEntryProperties.StartTime, UccOrderDirection.OrderDescending, 0, 10);
                Assert.Contains(inbox, v => v.VoicemailId == left.VoicemailId);

                alice.Connection.PhoneClient.PlayRecording(left.VoicemailId, UccRecordingFileType.UccRecordingFileVoicemail);
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == left.VoicemailId && e.PlaybackState == UccWavePlaybackState.Playing);
                // Ticks that find the player stopped repeat the last position; the end itself reports the full length.
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == left.VoicemailId && e.PlaybackState == UccWavePlaybackState.PlaybackStopped
                    && e.CurrentTime == e.TotalTime && e.TotalTime >= TimeSpan.FromSeconds(1));

                alice.Connection.MoveVoicemailListEntry(left.VoicemailId, UccVoicemailFolder.VoicemailPrivate);
                UccVoicemailListChangedEvent moved = alice.WaitFor<UccVoicemailListChangedEvent>(e => e.OldVoicemailIds != null && e.OldVoicemailIds.Contains(left.VoicemailId));
                UccVoicemailListEntry kept = moved.MovedEntries.Single();
                Assert.Equal(UccVoicemailFolder.VoicemailPrivate, kept.Folder);
                using (FileStream recording = alice.Connection.GetVoicemailFile(kept.VoicemailId))
                {
                    Assert.True(recording.Length > 44);
                }

                alice.Connection.CallMailboxWithPhone(mailbox.MailboxId, "SIP/101");
                UccCall listening = alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.CallState == UccCallState.CallStateVoicemailMain).Call;
                Assert.Equal("8101", listening.PeerNumber);
                alice.Connection.HangupCall(listening.UciCallId);
                alice.WaitFor<UccCallRemovedEvent>(e => e.CallId == listening.UciCallId);

                alice.Connection.DeleteVoicemailListEntry(kept.VoicemailId);
                alice.WaitFor<UccVoicemailListChangedEvent>(e => e.DeletedVoicemailIds != null && e.DeletedVoicemailIds.Contains(kept.VoicemailId));
                Assert.DoesNotContain(alice.Connection.GetVoicemailList(To, From, null, UccVoicemailFolder.VoicemailPrivate,
                    UccVoicemailListEntryProperties.StartTime, UccOrderDirection.OrderDescending, 0, 10), v => v.VoicemailId == kept.VoicemailId);
            }
        }

        /// <summary>A PDF of that many pages (enough for the server's page count) in the temp folder.</summary>
        private static string WritePdf(int pages)
        {
            string path = Path.Combine(Path.GetTempPath(), "UccAPI.Tests-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(path, "%PDF-1.4\n1 0 obj << /Type /Pages /Count " + pages + " >> endobj\n"
                + string.Concat(Enumerable.Range(2, pages).Select(i => i + " 0 obj << /Type /Page /Parent 1 0 R >> endobj\n")) + "%%EOF\n");
            return path;
        }

        /// <summary>Alice faxes a PDF and a cover text to bob (102): the fax runs through its states and lands in both lists.</summary>
        [Fact]
        public void FaxIsSentListedMovedAndDeleted()
        {
            string pdf = WritePdf(2), text = Path.ChangeExtension(pdf, ".txt");
            File.WriteAllText(text, "Cover page");
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            using (var bob = TestClient.LoggedIn("bob", chat: false))
            {
                string faxId = alice.Connection.SendFax("102", "fax-" + Guid.NewGuid().ToString("N"), text, pdf, true);
                Assert.NotEmpty(faxId);
                Assert.Equal(UccFaxState.FaxProceeding, alice.WaitFor<UccNewFaxEvent>(e => e.Fax.FaxId == faxId).Fax.State);
                alice.WaitFor<UccFaxRemovedEvent>(e => e.FaxId == faxId);
                // Sending, then sent: both events carry the one fax object, which shows the last state.
                UccFax sent = alice.Events<UccFaxStateChangedEvent>().Where(e => e.Fax.FaxId == faxId).Select(e => e.Fax).Distinct().Single();
                Assert.Equal(2, alice.Events<UccFaxStateChangedEvent>().Count(e => e.Fax.FaxId == faxId));
                Assert.Equal(UccFaxState.FaxSent, sent.State);
                Assert.Equal(3, sent.TotalPages);
                Assert.Equal(3, sent.SentPages);
                Assert.False(File.Exists(pdf) || File.Exists(text));

                UccFaxListEntry outgoing = alice.WaitFor<UccFaxListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal(UccFaxFolder.FaxSent, outgoing.Folder);
                Assert.False(outgoing.IsIncomingFax);
                Assert.Equal("102", outgoing.PhoneNumber);
                UccFaxListEntry received = bob.WaitFor<UccFaxListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal(UccFaxFolder.FaxNew, received.Folder);
                Assert.Equal("101", received.PhoneNumber);
                Assert.Equal("Alice Adams", received.Name);
                Assert.Equal(3, received.Pages);
                Assert.Contains(bob.Connection.GetFaxList(To, From, UccFaxFolder.FaxNew, null, UccFaxListEntryProperties.receptionTime,
                    UccOrderDirection.OrderDescending, 0, 10), f => f.FaxId == received.FaxId);
                using (var reader = new StreamReader(bob.Connection.GetFaxFile(received.FaxId)))
                {
                    Assert.StartsWith("%PDF", reader.ReadToEnd());
                }

                bob.Connection.MoveFaxListEntry(received.FaxId, UccFaxFolder.FaxOld);
                UccFaxListEntry filed = bob.WaitFor<UccFaxListChangedEvent>(e => e.MovedEntries != null).MovedEntries.Single();
                Assert.Equal(UccFaxFolder.FaxOld, filed.Folder);
                bob.Connection.DeleteFaxListEntry(filed.FaxId);
                bob.WaitFor<UccFaxListChangedEvent>(e => e.DeletedFaxIds != null && e.DeletedFaxIds.Contains(filed.FaxId));
                alice.Connection.DeleteFaxListEntry(outgoing.FaxId);
                alice.WaitFor<UccFaxListChangedEvent>(e => e.DeletedFaxIds != null && e.DeletedFaxIds.Contains(outgoing.FaxId));
                Assert.Empty(bob.Connection.GetFaxList(To, From, UccFaxFolder.FaxOld, null, UccFaxListEntryProperties.receptionTime,
                    UccOrderDirection.OrderDescending, 0, 10).Where(f => f.FaxId == filed.FaxId));
            }
        }

        /// <summary>Alice records a call to her mailbox: the recording is listed, played and deleted.</summary>
        [Fact]
        public void RecordingIsListedPlayedAndDeleted()
        {
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            {
                string callId = alice.Connection.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
                alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateVoicemailMain);
                alice.Connection.PhoneClient.Monitor(callId);
                alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.IsRecorder);
                alice.Connection.HangupCall(callId);

                UccMonitorListEntry recording = alice.WaitFor<UccMonitorListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal("8101", recording.PhoneNumber);
                Assert.Contains(alice.Connection.GetMonitorList(To, From, UccMonitorListEntryProperties.Monitortimestart, UccOrderDirection.OrderDescending, 0, 10),
                    m => m.MonitorId == recording.MonitorId);

                alice.Connection.PhoneClient.PlayRecording(recording.MonitorId, UccRecordingFileType.UccRecordingFileMonitor);
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == recording.MonitorId && e.FileType == UccRecordingFileType.UccRecordingFileMonitor
                    && e.PlaybackState == UccWavePlaybackState.Playing);
                alice.Connection.PhoneClient.StopVoicemailPlayback(true);
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == recording.MonitorId && e.PlaybackState == UccWavePlaybackState.PlaybackStopped);

                alice.Connection.DeleteMonitorListEntry(recording.MonitorId);
                alice.WaitFor<UccMonitorListChangedEvent>(e => e.DeletedMonitorIds != null && e.DeletedMonitorIds.Contains(recording.MonitorId));
                Assert.DoesNotContain(alice.Connection.GetMonitorList(To, From, UccMonitorListEntryProperties.Monitortimestart, UccOrderDirection.OrderDescending, 0, 10),
                    m => m.MonitorId == recording.MonitorId);
            }
        }
    }
}
