/*
 * Voicemail and recording features of the phone client: a recording is downloaded and played
 * through a wave player, voicemail entries are listed, deleted and moved, calls are placed into
 * voicemails and mailboxes, the mailbox list is cached, and server callbacks are turned into
 * client events. Playback works through shared fields: the last requested id and type decide
 * whether a finished background download still plays, and the current file, entry, type and times
 * feed a 100 ms progress timer that polls the player. Every state change and every change to the
 * voicemail list reaches callers as an event on ServerConnection.EventQueue, not as a return
 * value. Each mutating operation is queued through EnqueueSequentialAction, so the operations run
 * one after another, and each worker copies m_voicemailListRequests into a local before use. List
 * queries, file and URL lookups and the mailbox cache run synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using java.util;
using NLog;
using uci = de.cyteren.integration.uci;
using de.cyteren.integration.uci.java.v30;
using OrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection;
using VoicemailListEntryProperties = de.cyteren.integration.uci.java.v30.values.VoicemailListEntryProperties;
using System.Threading.Tasks;
using System.Xml.Serialization;

// ReSharper disable LocalizableElement

namespace UccAPI
{
    public partial class UccPhoneClient : UccSequentialActionProcessor,
            uci.java.v30.messages.events.UciCallEvents,
            uci.java.v30.messages.events.UciVoicemailListEvents,
            uci.java.v30.messages.events.UciConferenceCallEvents,
            uci.java.v30.messages.events.UciCallListEvents,
            uci.java.v30.messages.events.UciCdrDataEvents,
            uci.java.v30.messages.events.UciGroupEvents,
            uci.java.v30.messages.events.UciFaxListEvents,
            uci.java.v30.messages.events.UciFaxEvents,
            uci.java.v30.messages.events.UciPhoneEvents,
            uci.java.v30.messages.events.UciCcbsCallEvents,
            uci.java.v30.messages.events.UciMonitorListEvents
    {
        // ----------------------------------------------------------------------------------------------------
        // Wave device playback methods

        public void PlayRecording(string voicemailId, UccRecordingFileType recordingFileType)
        {
            // Public entry point: a recording that was already downloaded plays at once from its
            // cached local path; otherwise it is fetched on a background task. Both request
            // objects must exist even when only one kind of file is wanted, or nothing happens.
            m_logger.Info("File id: {0}, file type: {1}", voicemailId, recordingFileType);

            if (string.IsNullOrEmpty(voicemailId))
                return;
            if (m_voicemailListRequests == null)
                return;
            if (m_monitorListRequests == null)
                return;

            try
            {
                string localPath = "";

                // store requested playback info for comparison in following thread
                m_lastRequestedPlaybackFileId = voicemailId;
                m_lastRequestedPlaybackFileType = recordingFileType;

                // The cache is keyed by id alone; on a miss TryGetValue leaves localPath null,
                // which the empty check below treats as not cached.
                m_downloadedRecordings.TryGetValue(voicemailId, out localPath);
                if (!string.IsNullOrEmpty(localPath))
                {
                    m_logger.Info("Already cached: {0}", localPath);
                    PlayRecording(voicemailId, recordingFileType, localPath);
                    return;
                }

                // The download runs on a thread-pool task so the caller is not blocked; the outer
                // catch only covers starting the task, and failures during the download are logged
                // by the inner handler.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        java.io.File audioFile = null;
                        m_logger.Info("Download file: {0}, {1}", voicemailId, recordingFileType);
                        // The file type picks the request object: voicemails come from the
                        // voicemail list requests, every other type from the monitor list
                        // requests.
                        if (recordingFileType == UccRecordingFileType.UccRecordingFileVoicemail)
                        {
                            audioFile = m_voicemailListRequests.getVoicemailFile(voicemailId);
                        }
                        else
                        {
                            audioFile = m_monitorListRequests.getMonitorFile(voicemailId);
                        }
                        if (audioFile == null)
                            return;

                        // localPath here is the variable captured from the enclosing method,
                        // reused for the downloaded path.
                        localPath = audioFile.getAbsolutePath();
                        m_logger.Info("Download done: {0}", localPath);
                        if (string.IsNullOrEmpty(localPath))
                            return;

                        // The path is cached even when the recording is not played below, so a
                        // later request for the same id plays without downloading again.
                        m_downloadedRecordings[voicemailId] = localPath;

                        // Plays only if this is still the most recent request. Example: the user
                        // asks for A and then for B while A downloads; when A finishes, the last
                        // requested id is B, so A is cached but stays silent.
                        if (recordingFileType != m_lastRequestedPlaybackFileType)
                            return;
                        if (voicemailId != m_lastRequestedPlaybackFileId)
                            return;

                        PlayRecording(voicemailId, recordingFileType, localPath);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("File download", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("PlayRecording", ex);
            }
        }

        /// <summary>
        /// Plays a file that is already local. It resumes when the same path is paused; otherwise
        /// it resets the playback state and starts a new playback, with the same guards as the
        /// public overload plus a required local path.
        /// </summary>
        internal void PlayRecording(string voicemailId, UccRecordingFileType recordingFileType, string localPath)
        {
            m_logger.Info("File id: {0}, file type: {1}, local path: {2}", voicemailId, recordingFileType, localPath);

            if (string.IsNullOrEmpty(voicemailId))
                return;
            if (m_voicemailListRequests == null)
                return;
            if (m_monitorListRequests == null)
                return;
            if (string.IsNullOrEmpty(localPath))
                return;

            try
            {
                // if the same file is paused: resume
                if (localPath == m_currentVoicemailPlaybackFile
                        && m_voicemailRecordingsPlayer.IsPaused())
                {
                    // Resuming keeps the stored total and current times and restarts the progress
                    // ticks.
                    m_voicemailRecordingsPlayer.Resume();
                    m_voicemailPlaybackProgressTimer.Change(100, 100);
                    return;
                }

                // init playback state
                m_currentVoicemailPlaybackFile = localPath;
                m_currentVoicemailPlaybackEntryId = voicemailId;
                m_currentVoicemailPlaybackFileType = recordingFileType;
                // Times are reset to zero so that progress events sent before the first timer poll
                // report 0 rather than the previous recording's values.
                m_currentVoicemailPlaybackTotalTime = new TimeSpan();
                m_currentVoicemailPlaybackCurrentTime = new TimeSpan();

                // start new playback
                m_voicemailRecordingsPlayer.Start(localPath, m_voicemailPlaybackDeviceId, false);
                // A due time and period of 100 ms give a progress poll every 100 ms until the
                // timer is set to Timeout.Infinite.
                m_voicemailPlaybackProgressTimer.Change(100, 100);

                // Audio and ringing state are re-evaluated after every playback change, here with
                // both flags false.
                DetermineRequiredAudioAndRingingState(false, false);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("PlayRecording", ex);
            }
        }

        /// <summary>
        /// The timer is stopped before pausing so no further progress poll runs after the Paused
        /// event; that event carries the times from the last poll.
        /// </summary>
        public void PauseVoicemailPlayback()
        {
            m_voicemailPlaybackProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_voicemailRecordingsPlayer.Pause();

            var playbackStateEvent = new UccWavePlaybackStateEvent(UccWavePlaybackState.Paused,
                m_currentVoicemailPlaybackTotalTime, m_currentVoicemailPlaybackCurrentTime,
                m_currentVoicemailPlaybackFileType, m_currentVoicemailPlaybackEntryId);
            ServerConnection.EventQueue.Enqueue(playbackStateEvent);

            DetermineRequiredAudioAndRingingState(false, false);
        }

        /// <summary>
        /// No event is sent here; the next timer poll reports the Playing state along with fresh
        /// times.
        /// </summary>
        public void ResumeVoicemailPlayback()
        {
            m_voicemailPlaybackProgressTimer.Change(100, 100);
            m_voicemailRecordingsPlayer.Resume();
            DetermineRequiredAudioAndRingingState(false, false);
        }

        public bool IsVoicemailPlaybackPaused()
        {
            return m_voicemailRecordingsPlayer.IsPaused();
        }

        /// <summary>
        /// Clearing the current file means a later PlayRecording of the same path starts a new
        /// playback instead of resuming. The flag is only passed on to the audio state check.
        /// </summary>
        public void StopVoicemailPlayback(bool turnOffSoundDeviceImmediately)
        {
            m_voicemailPlaybackProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_currentVoicemailPlaybackFile = "";
            m_voicemailRecordingsPlayer.Stop();

            // notify state playback stopped
            var playbackStateEvent = new UccWavePlaybackStateEvent(UccWavePlaybackState.PlaybackStopped,
                m_currentVoicemailPlaybackTotalTime, m_currentVoicemailPlaybackCurrentTime,
                m_currentVoicemailPlaybackFileType, m_currentVoicemailPlaybackEntryId);
            ServerConnection.EventQueue.Enqueue(playbackStateEvent);

            DetermineRequiredAudioAndRingingState(turnOffSoundDeviceImmediately, false);
        }

        /// <summary>
        /// Handler for the end of playback raised by the player. It sets the current time to the
        /// total so the last event shows the recording as complete. Unlike StopVoicemailPlayback it
        /// leaves m_currentVoicemailPlaybackFile set.
        /// </summary>
        void OnVoicemailRecordingsPlayer_PlaybackStopped(object sender, EventArgs e)
        {
            m_voicemailPlaybackProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            m_currentVoicemailPlaybackCurrentTime = m_currentVoicemailPlaybackTotalTime;

            // notify state playback stopped
            var playbackStateEvent = new UccWavePlaybackStateEvent(UccWavePlaybackState.PlaybackStopped,
                m_currentVoicemailPlaybackTotalTime, m_currentVoicemailPlaybackCurrentTime,
                m_currentVoicemailPlaybackFileType, m_currentVoicemailPlaybackEntryId);
            ServerConnection.EventQueue.Enqueue(playbackStateEvent);

            // turn off audio and ringing
            DetermineRequiredAudioAndRingingState(false, false);
        }

        /// <summary>
        /// Runs on each 100 ms tick of the progress timer. Times are refreshed only while the
        /// player is Paused or Playing; in PlaybackStopped the last values are kept. An event
        /// carrying the polled state is queued on every tick, whatever the state.
        /// </summary>
        void OnVoicemailPlaybackProgressTimer_Elapsed(object sender)
        {
            var playbackState = m_voicemailRecordingsPlayer.GetState();
            switch (playbackState)
            {
                case UccWavePlaybackState.Paused:
                    m_currentVoicemailPlaybackTotalTime = m_voicemailRecordingsPlayer.GetTotalTime();
                    m_currentVoicemailPlaybackCurrentTime = m_voicemailRecordingsPlayer.GetCurrentTime();

                    break;

                case UccWavePlaybackState.Playing:
                    m_currentVoicemailPlaybackTotalTime = m_voicemailRecordingsPlayer.GetTotalTime();
                    m_currentVoicemailPlaybackCurrentTime = m_voicemailRecordingsPlayer.GetCurrentTime();
                    break;

                case UccWavePlaybackState.PlaybackStopped:
                    break;
            }

            var playbackStateEvent = new UccWavePlaybackStateEvent(playbackState,
                m_currentVoicemailPlaybackTotalTime, m_currentVoicemailPlaybackCurrentTime,
                m_currentVoicemailPlaybackFileType, m_currentVoicemailPlaybackEntryId);
            ServerConnection.EventQueue.Enqueue(playbackStateEvent);
        }


        /// <summary>
        /// Synchronous query: the client enums are mapped to protocol values, the server is asked
        /// for one page of entries, and each entry is wrapped. Returns an empty list when the
        /// request object is missing or any step throws; entries added before an exception are
        /// discarded together with the list.
        /// </summary>
        public List<UccVoicemailListEntry> GetVoicemailList(DateTime endDate, DateTime startDate, string mailboxFilter, UccVoicemailFolder folder, UccVoicemailListEntryProperties orderBy,
                                                                            UccOrderDirection orderDirection, int startOffset, int requestCount)
        {
            List<UccVoicemailListEntry> returnValue = new List<UccVoicemailListEntry>();
            try
            {
                if (m_voicemailListRequests != null)
                {
                    // Both bounds go through the same adjusting conversion, and they are passed on
                    // in the same end-then-start order as received.
                    java.util.Date convertedEndDate = UccUtils.ConvertUciTimestampWithAdjustment(endDate);
                    java.util.Date convertedStartDate = UccUtils.ConvertUciTimestampWithAdjustment(startDate);

                    uci.java.v30.values.VoicemailListEntryFolder convertedVoicemailFolder;
                    // Any folder other than Old or Private, Inbox included, maps to INBOX.
                    switch (folder)
                    {
                        case UccVoicemailFolder.VoicemailOld:
                            convertedVoicemailFolder = de.cyteren.integration.uci.java.v30.values.VoicemailListEntryFolder.Old;
                            break;
                        case UccVoicemailFolder.VoicemailPrivate:
                            convertedVoicemailFolder = de.cyteren.integration.uci.java.v30.values.VoicemailListEntryFolder.Private;
                            break;
                        default:
                            convertedVoicemailFolder = de.cyteren.integration.uci.java.v30.values.VoicemailListEntryFolder.INBOX;
                            break;
                    }

                    VoicemailListEntryProperties convertedOrderBy;
                    // An unlisted property, such as a start-time value, falls back to sorting by
                    // startTime.
                    switch (orderBy)
                    {
                        case UccVoicemailListEntryProperties.CallDescription:
                            convertedOrderBy = VoicemailListEntryProperties.callDescription;
                            break;
                        case UccVoicemailListEntryProperties.CalledNumber:
                            convertedOrderBy = VoicemailListEntryProperties.calledNumber;
                            break;
                        case UccVoicemailListEntryProperties.CallerNumber:
                            convertedOrderBy = VoicemailListEntryProperties.callerNumber;
                            break;
                        case UccVoicemailListEntryProperties.Duration:
                            convertedOrderBy = VoicemailListEntryProperties.duration;
                            break;
                        case UccVoicemailListEntryProperties.GroupId:
                            convertedOrderBy = VoicemailListEntryProperties.groupId;
                            break;
                        case UccVoicemailListEntryProperties.MailboxId:
                            convertedOrderBy = VoicemailListEntryProperties.mailboxId;
                            break;
                        case UccVoicemailListEntryProperties.MailboxName:
                            convertedOrderBy = VoicemailListEntryProperties.mailboxName;
                            break;
                        case UccVoicemailListEntryProperties.VoicemailFolder:
                            convertedOrderBy = VoicemailListEntryProperties.folder;
                            break;
                        case UccVoicemailListEntryProperties.VoicemailId:
                            convertedOrderBy = VoicemailListEntryProperties.id;
                            break;
                        default:
                            convertedOrderBy = VoicemailListEntryProperties.startTime;
                            break;
                    }

                    OrderDirection convertedOrderDirection;
                    // Only OrderAscending maps to ASCENDING; every other value sorts descending.
                    switch (orderDirection)
                    {
                        case UccOrderDirection.OrderAscending:
                            convertedOrderDirection = OrderDirection.ASCENDING;
                            break;
                        default:
                            convertedOrderDirection = OrderDirection.DESCENDING;
                            break;
                    }
                    uci.java.v30.types.VoicemailList voicemailList = m_voicemailListRequests.getVoicemailList(convertedEndDate, convertedStartDate,
                                                                mailboxFilter, convertedVoicemailFolder, convertedOrderBy,
                                                                convertedOrderDirection, startOffset, requestCount);
                    if (voicemailList != null)
                    {
                        var items = voicemailList.getEntries();
                        if (items != null)
                        {
                            // The Java list is walked by index and cast item by item; null entries
                            // are skipped, and each wrapper receives the shared group-name
                            // dictionary.
                            for (int i = 0; i < items.size(); i++)
                            {
                                var voicemailListEntry = (uci.java.v30.types.VoicemailListEntry)items.get(i);
                                if (voicemailListEntry != null)
                                {
                                    var uccVoicemailListEntry = new UccVoicemailListEntry(voicemailListEntry, m_groupNameDictionary);
                                    returnValue.Add(uccVoicemailListEntry);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("GetVoicemailList", ex);
            }

            return returnValue;
        }

        /// <summary>
        /// Queues the delete and returns at once; success is reported only through a
        /// UccVoicemailListChangedEvent.
        /// </summary>
        public void DeleteVoicemailListEntry(string voicemailId)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoDeleteVoicemailListEntry(voicemailId);
            }, "DeleteVoicemailListEntry", false);
        }

        private void DoDeleteVoicemailListEntry(string voicemailId)
        {
            if (string.IsNullOrEmpty(voicemailId))
                return;

            // The check and the call below use the same reference, even if the field is replaced
            // in the meantime.
            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            try
            {
                voicemailListRequests.deleteVoicemailListEntry(voicemailId);
                // The change event is queued only after the server call returns without throwing;
                // a failure is logged and no event is sent.
                ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent());
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("DeleteVoicemail", ex);
            }
        }

        internal void DeleteVoicemailEntries(List<string> voicemailIds)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoDeleteVoicemailEntries(voicemailIds);
            }, "DeleteVoicemailEntries", false);
        }

        /// <summary>
        /// Batch delete: null or empty ids are dropped, e.g. ["a", "", "b"] becomes [a, b]; if none
        /// remain, the server is not called and no event is sent.
        /// </summary>
        private void DoDeleteVoicemailEntries(List<string> voicemailIds)
        {
            if (voicemailIds == null)
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            // A java.util.LinkedList is built because the request API takes Java collections.
            var convertedVoicemailIds = new LinkedList();

            foreach (var voicemailId in voicemailIds)
            {
                if (string.IsNullOrEmpty(voicemailId))
                    continue;

                convertedVoicemailIds.add(voicemailId);
            }
            if (convertedVoicemailIds.size() == 0)
                return;

            try
            {
                voicemailListRequests.deleteVoicemailListEntries(convertedVoicemailIds);
                ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent());


            }
            catch (Exception ex)
            {
                m_logger.ErrorException("DeleteVoicemail", ex);
            }

        }

        public void MoveVoicemailListEntry(string voicemailId, UccVoicemailFolder voicemailFolder)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoMoveVoicemailListEntry(voicemailId, voicemailFolder);
            }, "MoveVoicemailListEntry", false);
        }

        private void DoMoveVoicemailListEntry(string voicemailId, UccVoicemailFolder voicemailFolder)
        {
            if (string.IsNullOrEmpty(voicemailId))
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            // Starting at INBOX means any enum value not listed in the switch moves the entry to
            // the inbox.
            uci.java.v30.values.VoicemailListEntryFolder convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.INBOX;
            switch (voicemailFolder)
            {
                case UccVoicemailFolder.VoicemailInbox:
                    convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.INBOX;
                    break;

                case UccVoicemailFolder.VoicemailPrivate:
                    convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.Private;
                    break;

                case UccVoicemailFolder.VoicemailOld:
                    convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.Old;
                    break;
            }

            try
            {
                voicemailListRequests.moveVoicemailListEntry(voicemailId, convertedVoicemailFolder);

                ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent());
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("MoveVoicemail", ex);
            }
        }

        internal void MoveVoicemailListEntries(List<string> voicemailIds, UccVoicemailFolder voicemailFolder)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoMoveVoicemailListEntries(voicemailIds, voicemailFolder);
            }, "MoveVoicemailListEntries", false);
        }

        /// <summary>
        /// Batch move: ids are filtered as in the batch delete, the folder is mapped as in the
        /// single move, and one server call moves all remaining ids.
        /// </summary>
        private void DoMoveVoicemailListEntries(List<string> voicemailIds, UccVoicemailFolder voicemailFolder)
        {
            if (voicemailIds == null)
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            var convertedVoicemailIds = new LinkedList();

            foreach (var voicemailId in voicemailIds)
            {
                if (string.IsNullOrEmpty(voicemailId))
                    continue;

                convertedVoicemailIds.add(voicemailId);
            }
            if (convertedVoicemailIds.size() == 0)
                return;

            uci.java.v30.values.VoicemailListEntryFolder convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.INBOX;
            switch (voicemailFolder)
            {
                case UccVoicemailFolder.VoicemailInbox:
                    convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.INBOX;
                    break;

                case UccVoicemailFolder.VoicemailPrivate:
                    convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.Private;
                    break;

                case UccVoicemailFolder.VoicemailOld:
                    convertedVoicemailFolder = uci.java.v30.values.VoicemailListEntryFolder.Old;
                    break;
            }

            try
            {
                voicemailListRequests.moveVoicemailListEntries(convertedVoicemailIds, convertedVoicemailFolder);

                ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent());
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("MoveVoicemails", ex);
            }
        }

        internal void CallVoicemailWithPhone(string voicemailId, string phoneId)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoCallVoicemailWithPhone(voicemailId, phoneId);
            }, "CallVoicemailWithPhone", false);
        }

        /// <summary>
        /// phoneId is not checked here and goes to the server as given.
        /// </summary>
        private void DoCallVoicemailWithPhone(string voicemailId, string phoneId)
        {
            if (string.IsNullOrEmpty(voicemailId))
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            try
            {
                // The current primary call is held or disconnected, with an empty argument, before
                // the server dials into the voicemail.
                HoldOrDisconnectPrimaryCall("");
                voicemailListRequests.callVoicemailWithPhone(voicemailId, phoneId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("CallVoicemailWithPhone", ex);
            }
        }

        internal void CallVoicemailWithNumber(string voicemailId, string number)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoCallVoicemailWithNumber(voicemailId, number);
            }, "CallVoicemailWithNumber", false);
        }

        /// <summary>
        /// Both the voicemail id and the target number are required; if either is empty, nothing is
        /// dialed.
        /// </summary>
        private void DoCallVoicemailWithNumber(string voicemailId, string number)
        {
            if (string.IsNullOrEmpty(voicemailId))
                return;

            if (string.IsNullOrEmpty(number))
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            try
            {
                HoldOrDisconnectPrimaryCall("");
                voicemailListRequests.callVoicemailWithNumber(voicemailId, number);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("CallVoicemailWithNumber", ex);
            }
        }

        public void CallMailboxWithPhone(string mailboxId, string phoneId)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoCallMailboxWithPhone(mailboxId, phoneId);
            }, "CallMailboxWithPhone", false);
        }

        /// <summary>
        /// Only the mailbox id is required; phoneId is passed unchecked.
        /// </summary>
        private void DoCallMailboxWithPhone(string mailboxId, string phoneId)
        {
            if (string.IsNullOrEmpty(mailboxId))
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            try
            {
                HoldOrDisconnectPrimaryCall("");
                voicemailListRequests.callMailboxWithPhone(mailboxId, phoneId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("CallMailboxWithPhone", ex);
            }
        }

        internal void CallMailboxWithNumber(string mailboxId, string number)
        {
            // enqueue
            EnqueueSequentialAction(delegate
            {
                DoCallMailboxWithNumber(mailboxId, number);
            }, "CallMailboxWithNumber", false);
        }

        private void DoCallMailboxWithNumber(string mailboxId, string number)
        {
            if (string.IsNullOrEmpty(mailboxId))
                return;

            if (string.IsNullOrEmpty(number))
                return;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return;

            try
            {
                // As with the voicemail callbacks, the primary call is dealt with before the
                // mailbox is dialed.
                HoldOrDisconnectPrimaryCall("");
                voicemailListRequests.callMailboxWithNumber(mailboxId, number);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("CallMailboxWithNumber", ex);
            }
        }

        /// <summary>
        /// Synchronous lookup. Returns string.Empty for an empty id, a missing request object or a
        /// thrown exception; otherwise it returns whatever the server gives back.
        /// </summary>
        internal string GetVoicemailFileUrl(string voicemailId)
        {
            if (string.IsNullOrEmpty(voicemailId))
                return string.Empty;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return string.Empty;

            var voicemailFileUrl = string.Empty;

            try
            {
                voicemailFileUrl = voicemailListRequests.getVoicemailFileUrl(voicemailId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("GetVoicemailFileUrl", ex);
            }

            return voicemailFileUrl;
        }

        /// <summary>
        /// Downloads synchronously on the caller's thread, without using or filling the playback
        /// cache, and opens the file with FileMode.Open. The caller owns the returned stream and
        /// must dispose it; null covers every failure.
        /// </summary>
        internal FileStream GetVoicemailFile(string voicemailId)
        {
            if (string.IsNullOrEmpty(voicemailId))
                return null;

            var voicemailListRequests = m_voicemailListRequests;
            if (voicemailListRequests == null)
                return null;

            try
            {
                var audioFile = voicemailListRequests.getVoicemailFile(voicemailId);
                if (audioFile != null)
                {
                    var filePath = audioFile.getAbsolutePath();
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        return new FileStream(filePath, FileMode.Open);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("GetVoicemailFile", ex);
            }

            return null;
        }

        /// <summary>
        /// The cache is cleared before any check, so with no request object, no voicemail
        /// permission, a null list or an exception, it ends up empty, or partly filled if a later
        /// mailbox fails inside the loop.
        /// </summary>
        void CacheMailboxesFromServer()
        {
            m_mailboxInfos.Clear();

            if (m_voicemailListRequests == null)
                return;

            if (!m_serverConnection.IsVoicemailAllowed)
            {
                m_logger.Trace("No permission voicemail");
                return;
            }

            try
            {
                var mailboxList = m_voicemailListRequests.getMailboxes();
                if (mailboxList == null)
                    return;

                // cache mailbox attributes
                for (int i = 0; i < mailboxList.size(); i++)
                {
                    var mailbox = (uci.java.v30.types.Mailbox)mailboxList.get(i);
                    if (mailbox != null)
                    {
                        var uccMailboxinfo = new UccMailbox(mailbox.getId(), mailbox.getName());
                        m_mailboxInfos.Add(uccMailboxinfo);

                        m_logger.Info("Mailbox: ID: {0}, name: {1}", uccMailboxinfo.MailboxId, uccMailboxinfo.MailboxName);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("CacheMailboxesFromServer", ex);
            }
        }

        /// <summary>
        /// Returns a copy so callers cannot change the cached list.
        /// </summary>
        public List<UccMailbox> GetMailboxes()
        {
            return new List<UccMailbox>(m_mailboxInfos);
        }

        /// <summary>
        /// Server callback for a new entry: it is dropped when voicemail is not allowed; otherwise
        /// it is wrapped, written to the support log and queued as a change event carrying the
        /// entry.
        /// </summary>
        public void newVoicemailListEntry(uci.java.v30.types.VoicemailListEntry vle)
        {
            m_logger.Trace("");

            if (!m_serverConnection.IsVoicemailAllowed)
            {
                m_logger.Trace("No permission voicemail");
                return;
            }

            var uccVleNew = new UccVoicemailListEntry(vle, m_groupNameDictionary);
            UccUtils.WriteSupportLog(string.Format("newVoicemailListEntry. Phone number: {0}, name: {1}, timestamp: {2}, duration: {3}",
                                                uccVleNew.PhoneNumber, uccVleNew.Name, uccVleNew.Timestamp, uccVleNew.FormattedDuration));
            ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent(uccVleNew));
        }

        /// <summary>
        /// Server callback for deleted entries: each item is cast to string and empty ids are
        /// dropped; the event is queued even when no ids remain. Unlike the new-entry callback, no
        /// permission check is done.
        /// </summary>
        public void deletedVoicemailListEntries(java.util.List deletedVoicemailEntries)
        {
            if (deletedVoicemailEntries == null)
                return;

            var convertedDeletedVoicemailIds = new List<string>();
            for (int i = 0; i < deletedVoicemailEntries.size(); i++)
            {
                var voicemailId = (string)deletedVoicemailEntries.get(i);
                if (!string.IsNullOrEmpty(voicemailId))
                {
                    convertedDeletedVoicemailIds.Add(voicemailId);
                }
            }
            ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent(convertedDeletedVoicemailIds));
        }

        /// <summary>
        /// Server callback for moved entries: each item yields its old id and its new entry data.
        /// The two lists stay index-aligned, so oldVoicemailIds[i] belongs to convertedEntries[i];
        /// old ids are not filtered for empty values.
        /// </summary>
        public void movedVoicemailListEntries(java.util.List movedVoicemailEntryDataList)
        {
            if (movedVoicemailEntryDataList == null)
                return;

            var convertedEntries = new List<UccVoicemailListEntry>();
            var oldVoicemailIds = new List<string>();

            for (int i = 0; i < movedVoicemailEntryDataList.size(); i++)
            {
                var movedEntry = (uci.java.v30.types.VoicemailListEntryMovedData)movedVoicemailEntryDataList.get(i);

                var entryData = movedEntry.getVoicemailListEntry();
                var voicemailId = movedEntry.getOldVoicemailId();
                oldVoicemailIds.Add(voicemailId);

                var movedVoicemailEntry = new UccVoicemailListEntry(entryData, m_groupNameDictionary);
                convertedEntries.Add(movedVoicemailEntry);
            }
            ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent(oldVoicemailIds, convertedEntries));
        }

        /// <summary>
        /// Only sends the request; nothing is returned here, and errors are logged.
        /// </summary>
        public void GetCurrentMessageWaitingState()
        {
            if (m_callRequests == null)
                return;

            try
            {
                m_callRequests.getCurrentMessageWaitingState();
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("getCurrentMessageWaitingState", ex);
            }
        }

        /// <summary>
        /// A null or non-numeric count parses to 0 ("3" gives 3, "" gives 0). The support log is
        /// written before the permission check, so it records these events even for users without
        /// the voicemail privilege; this check reads m_voicemailAllowed directly rather than
        /// IsVoicemailAllowed.
        /// </summary>
        public void newMessageWaitingIndicationEvent(uci.java.v30.types.MessageWaitingIndicationInfo mwii)
        {
            try
            {
                String messageWatingIndication = mwii.getMessageWatingIndication();
                String newMessageCount = mwii.getNewMessagesCount();
                String voiceMailBoxId = mwii.getVoiceMailBoxId();
                String voiceMailBoxName = mwii.getVoiceMailBoxName();

                int newMessageCountInt = 0;
                Int32.TryParse(newMessageCount, out newMessageCountInt);

                UccUtils.WriteSupportLog(string.Format("New MWI: {0}, count: {1}, mailbox id: {2}, mailbox name: {3}",
                                        messageWatingIndication, newMessageCountInt,
                                        voiceMailBoxId, voiceMailBoxName));

                if (!m_serverConnection.m_voicemailAllowed)
                {
                    m_logger.Info("Ignore MWI event -> user has no privilege voicemail");
                    return;
                }

                ServerConnection.EventQueue.Enqueue(new UccMessageWaitingIndicationInfoEvent(messageWatingIndication,
                                                                                                newMessageCountInt,
                                                                                                voiceMailBoxId,
                                                                                                voiceMailBoxName));
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("newMessageWaitingIndicationEvent", ex);
            }
        }

        /// <summary>
        /// Shape of the redial list for XmlSerializer; [XmlElement] on the list writes each entry
        /// as a repeated element with no wrapper element.
        /// </summary>
        public class RedialListStore
        {
            [XmlElement]
            public List<RedialListStoreEntry> RedialListEntries { get; set; }
        }

        /// <summary>
        /// One redial entry, stored as two XML attributes.
        /// </summary>
        public class RedialListStoreEntry
        {
            [XmlAttribute("PhoneNumber")]
            public string PhoneNumber { get; set; }

            [XmlAttribute("Name")]
            public string Name { get; set; }

            /// <summary>
            /// Copies the phone number and name from a redial info object when the list is saved.
            /// </summary>
            public RedialListStoreEntry(UccRedialInfo redialInfo)
            {
                PhoneNumber = redialInfo.PhoneNumber;
                Name = redialInfo.Name;
            }

            /// <summary>
            /// XmlSerializer needs a parameterless constructor to create entries while reading.
            /// </summary>
            public RedialListStoreEntry()
            {
            }

        }

    }
}
