/*
 * End-to-end tests drive one or two logged-in clients against the running servers and check
 * voicemail, fax and call-recording lists through the events each client collects. One further
 * test builds list entries straight from server-side objects, with no connection. Each flow
 * follows the same rhythm: call a PhoneClient method, block in WaitFor until the matching event
 * arrives, then assert on it or query the list again. WaitFor returns the first match ever
 * collected, so a test clears the event log before it waits a second time on a type it has already
 * matched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using UccAPI;
using Xunit;

namespace UccAPI.Tests
{
    /// <summary>
    /// The servers collection runs these tests one at a time; they share the same accounts and
    /// mailboxes on the servers.
    /// </summary>
    [Collection("servers")]
    public class VoicemailFaxTests
    {
        /// <summary>
        /// Both values are set once, when the class loads, to one day either side of that moment,
        /// so any entry created during the run falls inside the window. The list queries below pass
        /// To as their first argument and From as their second.
        /// </summary>
        private static readonly DateTime From = DateTime.Now.AddDays(-1), To = DateTime.Now.AddDays(1);

        /// <summary>Bob leaves alice a message on her mailbox (8101); alice lists, plays, files and deletes it.</summary>
        [Fact]
        public void VoicemailIsListedPlayedMovedAndDeleted()
        {
            // chat: false skips waiting for a chat connection at login; the client still waits for
            // telephony and its phone list before the test goes on.
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            using (var bob = TestClient.LoggedIn("bob", chat: false))
            {
                // Single fails the test unless alice has exactly one mailbox.
                UccMailbox mailbox = alice.Connection.PhoneClient.GetMailboxes().Single();
                Assert.Equal("1101", mailbox.MailboxId);

                // bob dials alice's mailbox number and waits until that call, matched by its id,
                // is connected before hanging up, which leaves the message.
                string callId = bob.Connection.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
                bob.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateConnected);
                bob.Connection.HangupCall(callId);

                // Only the list-change event that carries a NewEntry announces the arrived
                // message; the number and folder on it describe bob's call.
                UccVoicemailListEntry left = alice.WaitFor<UccVoicemailListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal("102", left.PhoneNumber);
                Assert.Equal("Bob Brown", left.Name);
                Assert.Equal(UccVoicemailFolder.VoicemailInbox, left.Folder);
                // Matching on a positive count means an event with no new messages, such as one
                // from before the message arrived, cannot satisfy this wait.
                UccMessageWaitingIndicationInfoEvent mwi = alice.WaitFor<UccMessageWaitingIndicationInfoEvent>(e => e.NewMessagesCount > 0);
                Assert.Equal("1101", mwi.VoiceMailboxId);

                // Querying the inbox again, sorted by start time descending, checks that the
                // server's list holds the entry the event announced.
                var inbox = alice.Connection.PhoneClient.GetVoicemailList(To, From, "1101", UccVoicemailFolder.VoicemailInbox,
                    UccVoicemailListEntryProperties.StartTime, UccOrderDirection.OrderDescending, 0, 10);
                Assert.Contains(inbox, v => v.VoicemailId == left.VoicemailId);

                // Playback events are matched to this message by EntryId; the first wait confirms
                // that playback started before the second waits for its end.
                alice.Connection.PhoneClient.PlayRecording(left.VoicemailId, UccRecordingFileType.UccRecordingFileVoicemail);
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == left.VoicemailId && e.PlaybackState == UccWavePlaybackState.Playing);
                // Ticks that find the player stopped repeat the last position; the end itself reports the full length.
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == left.VoicemailId && e.PlaybackState == UccWavePlaybackState.PlaybackStopped
                    && e.CurrentTime == e.TotalTime && e.TotalTime >= TimeSpan.FromSeconds(1));

                // After the move, the test finds the event through OldVoicemailIds and follows the
                // entry in MovedEntries, using kept.VoicemailId from here on instead of
                // left.VoicemailId.
                alice.Connection.PhoneClient.MoveVoicemailListEntry(left.VoicemailId, UccVoicemailFolder.VoicemailPrivate);
                UccVoicemailListChangedEvent moved = alice.WaitFor<UccVoicemailListChangedEvent>(e => e.OldVoicemailIds != null && e.OldVoicemailIds.Contains(left.VoicemailId));
                UccVoicemailListEntry kept = moved.MovedEntries.Single();
                Assert.Equal(UccVoicemailFolder.VoicemailPrivate, kept.Folder);
                // The file is fetched for the moved entry, and the using block disposes the
                // FileStream before the test goes on.
                using (FileStream recording = alice.Connection.PhoneClient.GetVoicemailFile(kept.VoicemailId))
                {
                    Assert.True(recording.Length > 44);
                }

                // Calling the mailbox from the SIP/101 phone gives a call in the
                // CallStateVoicemailMain state, with the mailbox number 8101 as its peer.
                alice.Connection.PhoneClient.CallMailboxWithPhone(mailbox.MailboxId, "SIP/101");
                UccCall listening = alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.CallState == UccCallState.CallStateVoicemailMain).Call;
                Assert.Equal("8101", listening.PeerNumber);
                alice.Connection.HangupCall(listening.UciCallId);
                // Waiting for the call's removal means it is gone before the entry is deleted and
                // the message-waiting state is queried.
                alice.WaitFor<UccCallRemovedEvent>(e => e.CallId == listening.UciCallId);

                // The deletion is confirmed by id in DeletedVoicemailIds, then by a fresh query of
                // the private folder that passes null for the mailbox id.
                alice.Connection.PhoneClient.DeleteVoicemailListEntry(kept.VoicemailId);
                alice.WaitFor<UccVoicemailListChangedEvent>(e => e.DeletedVoicemailIds != null && e.DeletedVoicemailIds.Contains(kept.VoicemailId));
                Assert.DoesNotContain(alice.Connection.PhoneClient.GetVoicemailList(To, From, null, UccVoicemailFolder.VoicemailPrivate,
                    UccVoicemailListEntryProperties.StartTime, UccOrderDirection.OrderDescending, 0, 10), v => v.VoicemailId == kept.VoicemailId);

                // Without clearing, the message-waiting event collected earlier would satisfy the
                // wait below instead of the reply to this query.
                alice.ClearEvents();
                alice.Connection.PhoneClient.GetCurrentMessageWaitingState();
                Assert.Equal("Alice", alice.WaitFor<UccMessageWaitingIndicationInfoEvent>().VoiceMailboxName);
            }
        }

        /// <summary>A PDF of that many pages (enough for the server's page count) in the temp folder.</summary>
        private static string WritePdf(int pages)
        {
            // A fresh GUID in the name keeps files from different runs apart; the .txt and
            // .empty.pdf companions used by the tests are derived from this path.
            string path = Path.Combine(Path.GetTempPath(), "UccAPI.Tests-" + Guid.NewGuid().ToString("N") + ".pdf");
            // Object 1 is the page tree, with /Count set to pages, and Enumerable.Range(2, pages)
            // adds that many page objects, numbered from 2, that each point back to it. For pages
            // = 2 it writes objects 2 and 3.
            File.WriteAllText(path, "%PDF-1.4\n1 0 obj << /Type /Pages /Count " + pages + " >> endobj\n"
                + string.Concat(Enumerable.Range(2, pages).Select(i => i + " 0 obj << /Type /Page /Parent 1 0 R >> endobj\n")) + "%%EOF\n");
            return path;
        }

        /// <summary>Alice faxes a PDF and a cover text to bob (102): the fax runs through its states and lands in both lists.</summary>
        [Fact]
        public void FaxIsSentListedMovedAndDeleted()
        {
            // The cover text gets the PDF's random name with a .txt extension.
            string pdf = WritePdf(2), text = Path.ChangeExtension(pdf, ".txt");
            File.WriteAllText(text, "Cover page");
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            using (var bob = TestClient.LoggedIn("bob", chat: false))
            {
                // SendFax returns the fax id; the final true argument goes with the check further
                // down that both input files are gone afterwards.
                string faxId = alice.Connection.PhoneClient.SendFax("102", "fax-" + Guid.NewGuid().ToString("N"), text, pdf, true);
                Assert.NotEmpty(faxId);
                // The new-fax event is matched to this send by its id, and it shows the fax in
                // FaxProceeding.
                Assert.Equal(UccFaxState.FaxProceeding, alice.WaitFor<UccNewFaxEvent>(e => e.Fax.FaxId == faxId).Fax.State);
                // Events<T> only takes a snapshot and never waits, so the test first waits for the
                // removal event and only then reads the state changes for this fax.
                alice.WaitFor<UccFaxRemovedEvent>(e => e.FaxId == faxId);
                // Sending, then sent: both events carry the one fax object, which shows the last state.
                UccFax sent = alice.Events<UccFaxStateChangedEvent>().Where(e => e.Fax.FaxId == faxId).Select(e => e.Fax).Distinct().Single();
                // Exactly two state changes are expected. The page counts of 3 are one more than
                // the two pages WritePdf declared, with the cover text sent alongside.
                Assert.Equal(2, alice.Events<UccFaxStateChangedEvent>().Count(e => e.Fax.FaxId == faxId));
                Assert.Equal(UccFaxState.FaxSent, sent.State);
                Assert.Equal(3, sent.TotalPages);
                Assert.Equal(3, sent.SentPages);
                Assert.False(File.Exists(pdf) || File.Exists(text));

                // The sender's list gains an outgoing entry in the sent folder that shows the
                // receiver's number 102.
                UccFaxListEntry outgoing = alice.WaitFor<UccFaxListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal(UccFaxFolder.FaxSent, outgoing.Folder);
                Assert.False(outgoing.IsIncomingFax);
                Assert.Equal("102", outgoing.PhoneNumber);
                // bob's client gets its own list event: the received entry is in FaxNew with the
                // sender's number 101 and the same three pages.
                UccFaxListEntry received = bob.WaitFor<UccFaxListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal(UccFaxFolder.FaxNew, received.Folder);
                Assert.Equal("101", received.PhoneNumber);
                Assert.Equal("Alice Adams", received.Name);
                Assert.Equal(3, received.Pages);
                // A server query of bob's new-fax folder, with null as the fourth argument, must
                // also contain the received entry.
                Assert.Contains(bob.Connection.PhoneClient.GetFaxList(To, From, UccFaxFolder.FaxNew, null, UccFaxListEntryProperties.receptionTime,
                    UccOrderDirection.OrderDescending, 0, 10), f => f.FaxId == received.FaxId);
                // The fax file comes back as a stream, and its text must start with %PDF, just as
                // WritePdf's output does.
                using (var reader = new StreamReader(bob.Connection.PhoneClient.GetFaxFile(received.FaxId)))
                {
                    Assert.StartsWith("%PDF", reader.ReadToEnd());
                }

                // Filing moves the entry to FaxOld; the entry is taken from MovedEntries, and its
                // id is the one deleted next.
                bob.Connection.PhoneClient.MoveFaxListEntry(received.FaxId, UccFaxFolder.FaxOld);
                UccFaxListEntry filed = bob.WaitFor<UccFaxListChangedEvent>(e => e.MovedEntries != null).MovedEntries.Single();
                Assert.Equal(UccFaxFolder.FaxOld, filed.Folder);
                bob.Connection.PhoneClient.DeleteFaxListEntry(filed.FaxId);
                bob.WaitFor<UccFaxListChangedEvent>(e => e.DeletedFaxIds != null && e.DeletedFaxIds.Contains(filed.FaxId));
                // Sender and receiver have separate lists, so each deletes its own copy and waits
                // for its own DeletedFaxIds event.
                alice.Connection.PhoneClient.DeleteFaxListEntry(outgoing.FaxId);
                alice.WaitFor<UccFaxListChangedEvent>(e => e.DeletedFaxIds != null && e.DeletedFaxIds.Contains(outgoing.FaxId));
                // Filtering by the deleted id must leave nothing in bob's FaxOld list.
                Assert.Empty(bob.Connection.PhoneClient.GetFaxList(To, From, UccFaxFolder.FaxOld, null, UccFaxListEntryProperties.receptionTime,
                    UccOrderDirection.OrderDescending, 0, 10).Where(f => f.FaxId == filed.FaxId));
            }
        }

        /// <summary>Alice records a call to her mailbox: the recording is listed, played and deleted.</summary>
        [Fact]
        public void RecordingIsListedPlayedAndDeleted()
        {
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            {
                // alice calls her own mailbox and waits for the main voicemail state before
                // recording starts.
                string callId = alice.Connection.PlaceCallEx("8101", UccPhoneNumberSource.IsFromUnknownSource, false);
                alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.CallState == UccCallState.CallStateVoicemailMain);
                // Monitor starts recording the call. Waiting for IsRecorder confirms the recording
                // is running before the hangup ends it.
                alice.Connection.PhoneClient.Monitor(callId);
                alice.WaitFor<UccCallStateChangedEvent>(e => e.Call.UciCallId == callId && e.Call.IsRecorder);
                alice.Connection.HangupCall(callId);

                // The recording's list entry shows the dialled mailbox number 8101.
                UccMonitorListEntry recording = alice.WaitFor<UccMonitorListChangedEvent>(e => e.NewEntry != null).NewEntry;
                Assert.Equal("8101", recording.PhoneNumber);
                Assert.Contains(alice.Connection.PhoneClient.GetMonitorList(To, From, UccMonitorListEntryProperties.Monitortimestart, UccOrderDirection.OrderDescending, 0, 10),
                    m => m.MonitorId == recording.MonitorId);

                // Playback of a recording is matched on both EntryId and FileType, since a monitor
                // id and a voicemail id are different kinds of entry.
                alice.Connection.PhoneClient.PlayRecording(recording.MonitorId, UccRecordingFileType.UccRecordingFileMonitor);
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == recording.MonitorId && e.FileType == UccRecordingFileType.UccRecordingFileMonitor
                    && e.PlaybackState == UccWavePlaybackState.Playing);
                // A stop before the end must still raise PlaybackStopped for that entry.
                alice.Connection.PhoneClient.StopVoicemailPlayback(true);
                alice.WaitFor<UccWavePlaybackStateEvent>(e => e.EntryId == recording.MonitorId && e.PlaybackState == UccWavePlaybackState.PlaybackStopped);

                // The deletion is confirmed by the DeletedMonitorIds event, then by a fresh list
                // query.
                alice.Connection.PhoneClient.DeleteMonitorListEntry(recording.MonitorId);
                alice.WaitFor<UccMonitorListChangedEvent>(e => e.DeletedMonitorIds != null && e.DeletedMonitorIds.Contains(recording.MonitorId));
                Assert.DoesNotContain(alice.Connection.PhoneClient.GetMonitorList(To, From, UccMonitorListEntryProperties.Monitortimestart, UccOrderDirection.OrderDescending, 0, 10),
                    m => m.MonitorId == recording.MonitorId);
            }
        }

        /// <summary>The server's list entries as the client shows them: folder, the peer's number and name, group name, duration.</summary>
        [Fact]
        public void ListEntriesMapTheServersEntries()
        {
            // Only group id 1 is mapped, so an entry with any other group id gets an empty group
            // name.
            var groups = new Dictionary<string, string> { { "1", "Sales" } };
            // All entries share one timestamp, given in milliseconds, so the converted Timestamp
            // can be checked against the same input.
            var time = new java.util.Date(1700000000000L);

            // The padded number " 0301234 " comes out trimmed, the name "---" gives HasName false,
            // group 1 maps to Sales, 75 seconds formats as 1:15, and an entry in the private
            // folder is not new.
            var voicemail = new UccVoicemailListEntry(new VoicemailListEntry("7", time, 75, VoicemailListEntryFolder.Private, " 0301234 ", "8101",
                "---", "1", "1101", "Alice"), groups);
            Assert.Equal(new object[] { UccVoicemailFolder.VoicemailPrivate, "0301234", false, "Sales", "1:15", false },
                new object[] { voicemail.Folder, voicemail.PhoneNumber, voicemail.HasName, voicemail.GroupName, voicemail.FormattedDuration, voicemail.IsNew });
            Assert.Equal(UccUtils.ConvertUciTimestampWithAdjustment(time), voicemail.Timestamp);
            // Group 9 is not in the map, so GroupName is empty; a real name gives HasName true,
            // and an inbox entry counts as new.
            var unknownGroup = new UccVoicemailListEntry(new VoicemailListEntry("8", time, 5, VoicemailListEntryFolder.INBOX, "102", "8101",
                "Bob Brown", "9", "1101", "Alice"), groups);
            Assert.Equal(new object[] { true, string.Empty, true }, new object[] { unknownGroup.HasName, unknownGroup.GroupName, unknownGroup.IsNew });

            // PhoneNumber is 102 on both fax entries: the sent one takes it from the second number
            // argument, the received one from the first. The received entry's group 1 maps to
            // Sales.
            var sent = new UccFaxListEntry(new FaxListEntry("9", time, FaxListEntryFolder.SENT, "101", "102", "Bob Brown", null, 3, false), groups);
            var received = new UccFaxListEntry(new FaxListEntry("10", time, FaxListEntryFolder.PRIVATE, "102", "101", "Bob Brown", "1", 2, true), groups);
            Assert.Equal(new object[] { false, "102", UccFaxFolder.FaxSent }, new object[] { sent.IsIncomingFax, sent.PhoneNumber, sent.Folder });
            Assert.Equal(new object[] { true, "102", UccFaxFolder.FaxPrivate, "Sales", true },
                new object[] { received.IsIncomingFax, received.PhoneNumber, received.Folder, received.GroupName, received.IsPartial });

            // The end comes 90000 ms after the start, so EndTimestamp minus Timestamp is 90
            // seconds, and the 90-second duration formats as 1:30. With the third number empty,
            // PhoneNumber is 102.
            var recorded = new UccMonitorListEntry(new MonitorListEntry("11", time, new java.util.Date(1700000090000L), 90, "102", "101", "", "/x.wav"));
            // When the third number is filled in, as on this entry, PhoneNumber takes it instead
            // of 102.
            var calledBack = new UccMonitorListEntry(new MonitorListEntry("12", time, time, 0, "102", "101", "0301234", "/y.wav"));
            Assert.Equal(new object[] { "102", "1:30", TimeSpan.FromSeconds(90) }, new object[] { recorded.PhoneNumber, recorded.FormattedDuration, recorded.EndTimestamp - recorded.Timestamp });
            Assert.Equal("0301234", calledBack.PhoneNumber);
        }

        /// <summary>A fax to a number without fax fails; its temporary PDF is removed all the same. No fax goes out for an empty or missing PDF.</summary>
        [Fact]
        public void FaxToAnUnknownNumberFailsAndEmptyPdfsAreRefused()
        {
            // The empty file gets its own name, derived from the same random path.
            string pdf = WritePdf(1), empty = Path.ChangeExtension(pdf, ".empty.pdf");
            File.WriteAllText(empty, string.Empty);
            try
            {
                using (var alice = TestClient.LoggedIn("alice", chat: false))
                {
                    // Each refused send returns an empty id at once: the first for an empty PDF,
                    // the next for a path that does not exist, and the last for a blank number.
                    Assert.Empty(alice.Connection.PhoneClient.SendFax("102", string.Empty, null, empty, false));
                    Assert.Empty(alice.Connection.PhoneClient.SendFax("102", string.Empty, null, pdf + ".missing", false));
                    Assert.Empty(alice.Connection.PhoneClient.SendFax(" ", string.Empty, null, pdf, false));

                    // SendFaxAsync returns no id, so the test picks its own fax id to find the
                    // events.
                    string faxId = "fax-" + Guid.NewGuid().ToString("N");
                    // With the final true argument, the PDF is expected to be removed even though
                    // the send fails.
                    alice.Connection.PhoneClient.SendFaxAsync("0999", faxId, null, pdf, true);
                    alice.WaitFor<UccNewFaxEvent>(e => e.Fax.FaxId == faxId);
                    alice.WaitFor<UccFaxRemovedEvent>(e => e.FaxId == faxId);
                    // The last state change for this fax carries the outcome, so Last is used
                    // rather than First.
                    Assert.Equal(UccFaxState.FaxFailed, alice.Events<UccFaxStateChangedEvent>().Last(e => e.Fax.FaxId == faxId).Fax.State);
                    Assert.False(File.Exists(pdf));
                    // A single new-fax event in the whole log shows that the three refused sends
                    // raised none.
                    Assert.Single(alice.Events<UccNewFaxEvent>());
                }
            }
            finally
            {
                // File.Delete does nothing for a file that is already gone, so this cleanup works
                // whether or not the send removed the PDF.
                File.Delete(pdf);
                File.Delete(empty);
            }
        }

        /// <summary>A paused recording resumes where it stopped when it is played again; stop reports the position reached.</summary>
        [Fact]
        public void PausedRecordingResumesWhenPlayedAgain()
        {
            // The 3000 given here goes with the three-second TotalTime asserted below.
            string wave = SoftPhoneTests.WriteWave(3000);
            try
            {
                using (var alice = TestClient.LoggedIn("alice", chat: false))
                {
                    UccPhoneClient phone = alice.Connection.PhoneClient;
                    // This overload plays a local wave file under the entry id local-1, which the
                    // caller chooses, instead of a recording from the server.
                    phone.PlayRecording("local-1", UccRecordingFileType.UccRecordingFileVoicemail, wave);
                    // Waiting until past 300 ms puts the pause partway into the file, so the later
                    // positions are compared against one that is not zero.
                    alice.WaitFor<UccWavePlaybackStateEvent>(e => e.PlaybackState == UccWavePlaybackState.Playing && e.CurrentTime > TimeSpan.FromMilliseconds(300));
                    phone.PauseVoicemailPlayback();
                    UccWavePlaybackStateEvent paused = alice.WaitFor<UccWavePlaybackStateEvent>(e => e.PlaybackState == UccWavePlaybackState.Paused);
                    Assert.True(phone.IsVoicemailPlaybackPaused());
                    Assert.Equal(TimeSpan.FromSeconds(3), paused.TotalTime);

                    // Cleared so that the wait below cannot return the Playing event from the
                    // first run.
                    alice.ClearEvents();
                    phone.PlayRecording("local-1", UccRecordingFileType.UccRecordingFileVoicemail, wave);
                    UccWavePlaybackStateEvent resumed = alice.WaitFor<UccWavePlaybackStateEvent>(e => e.PlaybackState == UccWavePlaybackState.Playing);
                    // A resumed position no lower than the paused one shows that playback went on
                    // from where it stopped rather than starting over.
                    Assert.True(resumed.CurrentTime >= paused.CurrentTime);
                    // A stop before the end reports a position short of the total and clears the
                    // paused flag.
                    phone.StopVoicemailPlayback(true);
                    UccWavePlaybackStateEvent stopped = alice.WaitFor<UccWavePlaybackStateEvent>(e => e.PlaybackState == UccWavePlaybackState.PlaybackStopped);
                    Assert.Equal("local-1", stopped.EntryId);
                    Assert.True(stopped.CurrentTime < stopped.TotalTime);
                    Assert.False(phone.IsVoicemailPlaybackPaused());
                }
            }
            finally
            {
                // The wave file is removed even when an assertion has failed.
                File.Delete(wave);
            }
        }
    }
}
