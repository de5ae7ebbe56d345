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
    }
}
