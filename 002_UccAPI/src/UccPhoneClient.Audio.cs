/*
 * Handles the phone-related events and audio work of the client. It reacts to soft phone
 * registrations, phone list changes and primary phone changes. It works out from the active SIP
 * calls whether the user is in a call, being rung or being knocked, and it drives the ringing
 * sound and the connected headset wrappers from that result. It resolves the preferred microphone,
 * speaker and ringing devices from the stored settings, and it forwards RTP statistics and level
 * changes to the SIP client. The call list is read under m_activeCallsLock, and the ringing sound
 * player object doubles as the lock for m_isRinging. A one-shot delay timer and device-change
 * notifications both re-enter DetermineRequiredAudioAndRingingState with isDelayed set to true.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;

using de.cyteren.integration.uci.java.v30;
using de.cyteren.integration.uci.java.v30.exception;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.actions;
using java.text;
using java.util;
using de.cyteren.integration.uci.java.v30.messages;
using System.IO;
using UccSipPhone;
using System.Text;
using BusylightSDK;
using JabraHidTelephonyApi;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.IO.Compression;
using UccAPI.Properties;

namespace UccAPI
{
    public partial class UccPhoneClient : UccSequentialActionProcessor,
        UciCallEvents,
        UciVoicemailListEvents,
        UciConferenceCallEvents,
        UciCallListEvents,
        UciCdrDataEvents,
        UciGroupEvents,
        UciFaxListEvents,
        UciFaxEvents,
        UciPhoneEvents,
        UciCcbsCallEvents,
        UciMonitorListEvents
    {      

        /// <summary>
        /// Acts only when the registered SIP user id equals the id of this client's own SIP phone,
        /// compared as strings. In that case the session is logged out and listeners get a
        /// connection-failed state with a localized message and the code 10002.
        /// </summary>
        public void newSoftPhoneRegisteredEvent(
            SoftPhoneRegistrationInfo spri)
        {
            m_logger.Trace("SIP user id: {0}", spri.getSipUserId());
            // A different id means the registration belongs to another user's device, so the event
            // is ignored.
            if (m_sipClient.SipUserId != spri.getSipUserId()) {
                m_logger.Trace("Don't care, device is different from own SIP phone user id {0}",
                    m_sipClient.SipUserId);
                return;
            }

            // This is another SIP phone device (of the same user) that got registered.
            // SIP phones, currently, can be registered only by one single client...
            //We got kicked out, inform the user!
            UccUtils.WriteSupportLog("SIP Phone device has been kicked out by 2nd client instance");

            // Logout runs before the state change is raised, so listeners see the failure only
            // after the session has already been closed.
            m_serverConnection.Logout();
            m_serverConnection.OnConnectionStateChanged(UccServerConnectionState.ConnectionStateUciConnectionFailed,
                UccUtils.GetString("ConnectionErrorKickedOffByOtherClient"),
                10002);
        }

        /// <summary>
        /// Copies the Java list into a .NET list, skipping null entries. It then sorts the list
        /// together with the primary phone and queues a selection-changed event. A null idList
        /// gives an empty list.
        /// </summary>
        public void phonesChangedEvent(java.util.List idList)
        {
            m_logger.Trace("");

            List<string> phoneIds = new List<string>();
            try {
                if (idList != null) {
                    for (int i = 0; i < idList.size(); i++) {
                        // An element that is not a string throws here. The catch below logs it,
                        // and the ids collected before that element are kept.
                        string id = (string)idList.get(i);
                        if (id != null) {
                            phoneIds.Add(id);
                        }
                    }
                }
            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }

            // The field is replaced with a new list rather than filled in place. SortPhoneIds then
            // reorders this new list in place.
            m_phoneIds = phoneIds;
            UccUtils.SortPhoneIds(m_phoneIds, m_primaryPhone);

            // The event gets its own copy of the list, so later re-sorts of m_phoneIds do not
            // change what is already queued.
            ServerConnection.EventQueue.Enqueue(
                new UccPhoneSelectionChangedEvent(m_primaryPhone,
                    new List<string>(m_phoneIds)));
        }

        /// <summary>
        /// Stores the new primary phone id and re-sorts the current id list around it. It then
        /// queues the same kind of selection-changed event as phonesChangedEvent, again with a
        /// snapshot of the list.
        /// </summary>
        public void primaryPhoneChangedEvent(string phoneId)
        {
            m_logger.Trace("New primary phone: {0}",
                phoneId);
            m_primaryPhone = phoneId;

            UccUtils.SortPhoneIds(m_phoneIds,
                m_primaryPhone);

            ServerConnection.EventQueue.Enqueue(
                new UccPhoneSelectionChangedEvent(m_primaryPhone,
                    new List<string>(m_phoneIds)));
        }

        /// <summary>
        /// Scans m_activeSipCalls under m_activeCallsLock to count connected and ringing calls and
        /// to pick the oldest ringing call. From those counts it derives the in-call, ringing and
        /// knocking flags and publishes the m_longestRinging* fields. It starts or stops the
        /// ringing sound on each change of state and plays the second-call notice when knocking.
        /// Finally it sets the state of every connected headset wrapper. isDelayed is true when
        /// called from the delay timer or from a device change. hasNewRingingCall only affects
        /// knocking.
        /// </summary>
        internal void DetermineRequiredAudioAndRingingState(
            bool isDelayed,
            bool hasNewRingingCall)
        {
            // Headless clients have no sound and no headsets, so nothing is evaluated.
            if (IsHeadlessClient) {
                return;
            }

            m_logger.Trace("Delayed: {0}, new incoming call {1}",
                isDelayed, hasNewRingingCall);

            lock (m_activeCallsLock) {
                // Any pending delayed re-evaluation is cancelled first. The timer is re-armed at
                // the end only when the Jabra branch defers its release.
                m_AudioLinkDelayTimer?.Change(Timeout.Infinite, Timeout.Infinite);

                bool inCall = false;
                bool ringing = false;
                bool knocking = false;
                bool voicemailPlaying = false;

                int callIdRingingCallToPickUp = -1;
                int accountIdRingingCallToPickUp = -1;

                // A paused voicemail counts as playing too. This only matters for the Jabra
                // branch, which keeps the device hooked while voicemail is active.
                if ((m_voicemailRecordingsPlayer.IsPlaying()) || (m_voicemailRecordingsPlayer.IsPaused())) {
                    voicemailPlaying = true;
                }

                int ringingCallsCount = 0;
                int connectedCallsCount = 0;

                int longestRingingPjSuaAccountId = -1;
                int longestRingingPjSuaCallId = -1;

                string longestRingingSipCallId = string.Empty;
                string longestRingingUciCallId = string.Empty;

                string longestRingingAlertInfoHeaderValue = string.Empty;

                string longestRingingPeerNumber = string.Empty;
                string longestRingingPeerName = string.Empty;
                string longestRingingDisplayName = string.Empty;
                string longestRingingCyteRenPhoneId = string.Empty;
                string longestRingingUCPPhoneId = string.Empty;


                // MaxValue is the start value, so the first ringing call always wins. With the
                // strict comparison, the earlier call in list order wins when two timestamps are
                // equal.
                DateTime longestRingingCallDateTime = DateTime.MaxValue;

                foreach (UccSipCallInfo callInfo in m_activeSipCalls) {
                    m_logger.Trace("SIP Call {0}, ID: {1}, state: {2}, reason: {3}",
                        callInfo.PjSuaCallId,
                        callInfo.SipCallId,
                        callInfo.PjSuaCallState,
                        callInfo.PjSuaCallReason);

                    switch (callInfo.PjSuaCallState) {
                        // An outgoing call that is still being set up counts as connected, so it
                        // blocks ringing and makes knocking possible.
                        case CallStates.UCC_PJSIP_INV_STATE_CALLING: {                      //Actually an outgoing call that is being initiated.
                            connectedCallsCount++;
                        }
                        break;

                        case CallStates.UCC_PJSIP_INV_STATE_EARLY: {                        //Incoming call that is being signalled.
                            // An early-state call counts as ringing only when its last reason is
                            // RINGING and its incoming-call event has been received. Any other
                            // early call is not counted at all.
                            if ((callInfo.PjSuaCallReason == (int)UccSipStatusCode.UCC_PJSIP_SC_RINGING)
                                && (callInfo.ReceivedIncomingSipCallEvent)) {
                                ringingCallsCount++;

                                // Example: call A was created at t=5 s and call B at t=2 s, with A
                                // listed first. A replaces MaxValue, then B replaces A because 2 <
                                // 5, so B is the longest-ringing call.
                                if (callInfo.TimestampCreated < longestRingingCallDateTime) {
                                    longestRingingCallDateTime = callInfo.TimestampCreated;

                                    longestRingingPjSuaAccountId = callInfo.PjSuaAccId;
                                    longestRingingPjSuaCallId = callInfo.PjSuaCallId;
                                    longestRingingSipCallId = callInfo.SipCallId;
                                    longestRingingUciCallId = callInfo.UciCallId;

                                    longestRingingAlertInfoHeaderValue = callInfo.AlertInfoHeaderValue;

                                    UccCallInternal calledInfo = null;
                                    // The display name prefers PeerName, then PeerNumber. The peer
                                    // name and number are copied as they are for the Plantronics
                                    // wrapper.
                                    if (m_uciCallIdDictionary.TryGetValue(longestRingingUciCallId, out calledInfo)) {
                                        if (!string.IsNullOrEmpty(calledInfo.PeerName)) {
                                            longestRingingDisplayName = calledInfo.PeerName;
                                        }
                                        else if (!string.IsNullOrEmpty(calledInfo.PeerNumber)) {
                                            longestRingingDisplayName = calledInfo.PeerNumber;
                                        }


                                        longestRingingPeerName = calledInfo.PeerName;
                                        longestRingingPeerNumber = calledInfo.PeerNumber;
                                    }
                                }
                            }
                        }
                        break;

                        case CallStates.UCC_PJSIP_INV_STATE_CONNECTING:                     //In-progress calls.
                        // The pjsua ids of the last connecting or confirmed call in the list are
                        // kept. The knocking notice and the Sennheiser and Plantronics calls use
                        // them.
                        case CallStates.UCC_PJSIP_INV_STATE_CONFIRMED: {                    //Ongoing calls.
                            connectedCallsCount++;
                            callIdRingingCallToPickUp = callInfo.PjSuaCallId;
                            accountIdRingingCallToPickUp = callInfo.PjSuaAccId;
                        }
                        break;

                        default: {
                        }
                        break;
                    }
                }

                // The checks run in this priority: connected calls, then accepting a secondary
                // call, then ringing calls, then idle. Example: one confirmed call plus one
                // ringing call with hasNewRingingCall set gives inCall and knocking without
                // ringing.
                if (connectedCallsCount > 0) {
                    inCall = true;
                    ringing = false;

                    //Some regular annoying knocking if
                    if (hasNewRingingCall) {
                        // Knocking needs both the caller's flag for a new ringing call and at
                        // least one call that passed the ringing check above.
                        if (ringingCallsCount > 0) {
                            //currently in call and a new ringing call arrived
                            knocking = true;
                        }
                    }
                }
                else if (m_isAcceptingSecondaryCall) {          //this must be "below" connectedCallsCount>0 because we want to determine knocking when 2nd call is signalled on 1st call.
                    inCall = true;
                    ringing = false;
                }
                else if (ringingCallsCount > 0) {
                    inCall = false;
                    ringing = true;
                    knocking = false;
                }
                else {
                    inCall = false;
                    ringing = false;
                    knocking = false;
                }

                m_logger.Trace(string.Format("Count connected: {0}, count ringing: {1}, accepting 2nd call: {2}, " +
                    "in a Call: {3}, ringing: {4}, knocking: {5}",
                    connectedCallsCount, ringingCallsCount, m_isAcceptingSecondaryCall, inCall, ringing, knocking));

                // The longest-ringing fields hold real values only while ringing. Otherwise they
                // are reset to -1 or empty, so readers never see a stale call.
                if (ringing) {
                    m_longestRingingCallId = longestRingingPjSuaCallId;
                    m_longestRingingAccountId = longestRingingPjSuaAccountId;
                    m_longestRingingSipCallId = longestRingingSipCallId;
                    m_longestRingingAlertInfoHeaderValue = longestRingingAlertInfoHeaderValue;
                }
                else {
                    m_longestRingingCallId = -1;
                    m_longestRingingAccountId = -1;
                    m_longestRingingSipCallId = string.Empty;
                    m_longestRingingAlertInfoHeaderValue = string.Empty;
                }

                // Sound starts and stops only when the state changes. A second ringing call
                // therefore does not restart the tone chosen for the first one. m_isRinging is set
                // by StartRinging only after playback is started or a download is queued.
                if (ringing && !m_isRinging) {
                    UccUtils.WriteSupportLog("Start ringing");

                    StartRinging(longestRingingAlertInfoHeaderValue);
                }

                if (!ringing && m_isRinging) {
                    UccUtils.WriteSupportLog("Stop ringing");

                    StopRinging();
                }

                // Knocking is only set when a connected call exists, so the id is normally valid
                // here. The check still keeps -1 away from the notification.
                if (knocking && (callIdRingingCallToPickUp != -1)) {
                    Play2ndCallNotification(accountIdRingingCallToPickUp,
                        callIdRingingCallToPickUp);
                }

                bool useTimer = false;
                // The Jabra branches run in this priority: voicemail, in a call, ringing, then
                // release. When none applies on an immediate call, useTimer defers the release by
                // 2000 ms. The timer then re-enters with isDelayed true and reaches the release
                // branch, unless a newer evaluation cancels it first. A short gap between calls
                // therefore does not drop the device.
                if (m_jabraDeviceServiceWrapper != null && m_jabraDeviceServiceWrapper.AnyDeviceConnected) {
                    if (voicemailPlaying) {
                        m_logger.Trace("Playing voicemail -> Jabra device required");
                        // Each branch issues LockAsync before changing hook, ringer and caller id.
                        // Only the release branch below calls UnLockAsync.
                        m_jabraDeviceServiceWrapper.LockAsync();
                        m_jabraDeviceServiceWrapper.SetHookStateAsync(true);
                        m_jabraDeviceServiceWrapper.SetRingerAsync(false);
                        m_jabraDeviceServiceWrapper.SetCallerIdAsync(string.Empty);
                    }
                    else if (inCall) {
                        m_logger.Trace("In a call -> Jabra device required");
                        m_jabraDeviceServiceWrapper.LockAsync();
                        m_jabraDeviceServiceWrapper.SetHookStateAsync(true);
                        m_jabraDeviceServiceWrapper.SetRingerAsync(false);
                        m_jabraDeviceServiceWrapper.SetCallerIdAsync(string.Empty);
                    }
                    else if (ringing) {
                        m_logger.Trace("Ringing -> Jabra device should be ringing");
                        m_jabraDeviceServiceWrapper.LockAsync();
                        m_jabraDeviceServiceWrapper.SetHookStateAsync(false);
                        m_jabraDeviceServiceWrapper.SetRingerAsync(true);
                        // Only the ringing state passes a caller id to the device; every other
                        // branch clears it.
                        m_jabraDeviceServiceWrapper.SetCallerIdAsync(longestRingingDisplayName);
                    }
                    else if (isDelayed || m_jabraDeviceServiceWrapper.IsRinging) {
                        m_logger.Trace("Audio not required -> Jabra device not required");
                        m_jabraDeviceServiceWrapper.LockAsync();
                        m_jabraDeviceServiceWrapper.SetHookStateAsync(false);
                        m_jabraDeviceServiceWrapper.SetRingerAsync(false);
                        m_jabraDeviceServiceWrapper.SetCallerIdAsync(string.Empty);

                        //enable busylight only if telephony is not muted, independent of whether the headset is present or not.
                        m_jabraDeviceServiceWrapper.SetHeadsetBusylightAsync(
                            (m_serverConnection.IsTelephonyDnd || (m_serverConnection.ChatClient.OwnPresenceState == UccXmppPresenceState.DoNotDisturb)));
                        m_jabraDeviceServiceWrapper.UnLockAsync();
                    }
                    else {
                        useTimer = true;
                    }
                }

                // The Sennheiser wrapper has no delay. It is set inactive as soon as neither a
                // call nor ringing is present, and call ids are passed as strings.
                if (m_sennheiserDeviceWrapper != null && m_sennheiserDeviceWrapper.IsHeadsetConnected) {
                    if (inCall) {
                        m_logger.Trace("In a call -> Sennheiser device required");
                        m_sennheiserDeviceWrapper.SetHeadsetConnected(callIdRingingCallToPickUp.ToString(), string.Empty);
                    }
                    else if (ringing) {
                        m_logger.Trace("Ringing -> Sennheiser device should be ringing");
                        m_sennheiserDeviceWrapper.SetHeadsetRinging(m_longestRingingCallId.ToString(), string.Empty);
                    }
                    else {
                        m_logger.Trace("Audio not required -> Sennheiser device not required");
                        m_sennheiserDeviceWrapper.SetHeadsetInactive();
                    }
                }

                if (m_plantronicsWrapper != null && m_plantronicsWrapper.IsHeadsetConnected) {
                    if (inCall) {
                        m_logger.Trace("In a call -> Plantronics device required");
                        m_plantronicsWrapper.SetHeadsetConnectedAsync(longestRingingCyteRenPhoneId,
                            longestRingingUCPPhoneId,
                            callIdRingingCallToPickUp);
                    }
                    else if (ringing) {
                        m_logger.Trace("Ringing -> Plantronics device should be ringing");
                        // Ringing gets the peer number and name of the oldest ringing call
                        // together with m_longestRingingCallId, which was set just above.
                        m_plantronicsWrapper.SetHeadsetRingingAsync(longestRingingPeerNumber,
                            longestRingingPeerName, 
                            m_longestRingingCallId);
                    }
                    else {
                        m_logger.Trace("Audio not required -> Plantronics device not required");
                        m_plantronicsWrapper.SetHeadsetInactiveAsync();
                    }
                }

                // The timer is one-shot: it is due in 2000 ms, and an infinite period means it
                // does not repeat.
                if (useTimer) {
                    m_logger.Trace("Start timer");
                    m_AudioLinkDelayTimer?.Change(2000, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Prefers a ringtone named by a download link in the Alert-Info header, played from the
        /// temp cache or downloaded in the background. When there is no link, or resolving it
        /// throws, it falls back to the configured m_ringingSound file on m_ringingDeviceId.
        /// m_isRinging becomes true only once playback starts or a download is queued.
        /// </summary>
        void StartRinging(string alertInfoHeaderValue)
        {
            m_logger.Trace("alert-info: {0}", 
                alertInfoHeaderValue);

            if (IsHeadlessClient) {
                return;
            }

            // A local copy keeps the empty check, the file check and the Start call on the same
            // value, even if m_ringingSound changes meanwhile.
            string ringingSoundToUse = m_ringingSound;              //local copy

            try {
                if (!string.IsNullOrEmpty(alertInfoHeaderValue)) {
                    string downloadLinkFromAlertInfoHeaderValue = 
                        UccUtils.ParseDownloadLinkFromAlertInfoHeaderValue(alertInfoHeaderValue);

                    if (!string.IsNullOrEmpty(downloadLinkFromAlertInfoHeaderValue)) {
                        // The link path sets m_isRinging itself, so the default sound must not
                        // also be started.
                        PlayCachedRingingSoundOrDownloadAndPlay(downloadLinkFromAlertInfoHeaderValue);
                        return;
                    }
                }
            }
            catch (Exception exc) {
                // A failed parse or a rejected file name from
                // PlayCachedRingingSoundOrDownloadAndPlay ends up here, and the default sound is
                // then used.
                m_logger.ErrorException("Retreiving ringing file failed.", exc);
            }

            if (string.IsNullOrEmpty(ringingSoundToUse)) {
                return;
            }

            // A missing default file leaves m_isRinging false, so the next evaluation will try to
            // start ringing again.
            if (!File.Exists(ringingSoundToUse)) {
                UccUtils.WriteSupportLog(
                    string.Format("Ringing sound missing: {0}",
                        ringingSoundToUse));
                return;
            }

            // The player lock also guards m_isRinging against StopRinging and the background
            // download.
            lock (m_ringingSoundPlayer) {
                try {
                    UccUtils.WriteSupportLog(
                        string.Format("Play ringing sound: {0}",
                            ringingSoundToUse));
                    m_ringingSoundPlayer.Start(ringingSoundToUse,
                        m_ringingDeviceId,
                        true);
                    m_isRinging = true;
                }
                catch (Exception) {
                }
            }
        }


        /// <summary>
        /// Maps the link to a local file name in the temp directory. It plays that file if it
        /// already exists, or else starts a background download. A null file name or one of four
        /// characters or fewer throws, so StartRinging falls back to the default sound; for example
        /// "abcd" throws and "abcde" passes.
        /// </summary>
        void PlayCachedRingingSoundOrDownloadAndPlay(
            string downloadLinkFromAlertInfoHeaderValue)
        {
            string filename = UccUtils.BuildLocalFilenameFromAlertInfoHeaderDownloadLink(
                downloadLinkFromAlertInfoHeaderValue);
            if (string.IsNullOrEmpty(filename) || (filename.Length <= 4)) {
                throw new Exception(
                    string.Format("Filename {0} from download link {1} too short.",
                        filename, 
                        downloadLinkFromAlertInfoHeaderValue));
            }

            string tempPath = Path.GetTempPath();
            // The same link maps to the same file name, so each later call with that link reuses
            // the downloaded file.
            string localFullPath = Path.Combine(tempPath, filename);

            lock (m_ringingSoundPlayer) {
                try {
                    if (File.Exists(localFullPath)) {
                        UccUtils.WriteSupportLog(
                            string.Format("Play ringing sound from cache: {0}",
                                localFullPath));
                        m_ringingSoundPlayer.Start(localFullPath, m_ringingDeviceId, true);
                    }
                    else {
                        // The download runs on a thread-pool task so the caller, which holds
                        // m_activeCallsLock, is not blocked by network I/O.
                        Task.Factory.StartNew(() => {
                            try {
                                DownloadRingingSoundAndPlayAsync(downloadLinkFromAlertInfoHeaderValue, localFullPath);
                            }
                            catch (Exception eTask) {
                                m_logger.ErrorException(@"DownloadRingingSoundAndPlayAsync",
                                    eTask);
                            }
                        });
                    }
                    // The flag is set even while the download is still pending. StopRinging clears
                    // it in the meantime, and the download task checks it before it starts
                    // playback.
                    m_isRinging = true;
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Runs on a background task and downloads synchronously. On failure it plays the default
        /// m_ringingSound, and on success it records the file and plays it. In both cases playback
        /// starts only if m_isRinging is still true under the player lock, so a StopRinging that
        /// happened during the download takes effect.
        /// </summary>
        private void DownloadRingingSoundAndPlayAsync(string downloadLinkFromAlertInfoHeaderValue, string localFullPath)
        {
            try {
                UccWebClient client = new UccWebClient();

                m_logger.Info("Download: {0} -> {1}", 
                    downloadLinkFromAlertInfoHeaderValue, 
                    localFullPath);

                try {
                    client.DownloadFile(
                        downloadLinkFromAlertInfoHeaderValue,
                        localFullPath);
                }
                catch (Exception eDl) {
                    //this may happen quite frequently, e.g. if a SIP Client is kicked out by another SIP client, then the new client compiches with the one just logging out
                    m_logger.ErrorException(
                        string.Format("Could not download file {0}",
                            downloadLinkFromAlertInfoHeaderValue),
                        eDl);

                    //if there is still no other ringing call, play the default ringing sound as defined in the configured scenario
                    try {
                        lock (m_ringingSoundPlayer) {
                            // Ringing has stopped since the download began, so there is nothing
                            // left to play.
                            if (!m_isRinging) {
                                return;
                            }

                            UccUtils.WriteSupportLog(
                                string.Format("Play default ringing sound {0}",
                                    m_ringingSound));

                            // Any exception from starting the default sound is swallowed by the
                            // empty catch below.
                            m_ringingSoundPlayer.Start(m_ringingSound,
                                m_ringingDeviceId,
                                true);
                        }
                    }
                    catch (Exception) {
                    }

                    return;
                }
                
                // The path of each completed download is recorded in m_downloadedRingingSounds.
                m_downloadedRingingSounds.Add(localFullPath);

                m_logger.Info("Downloaded: {0} -> {1}",
                    downloadLinkFromAlertInfoHeaderValue,
                    localFullPath);

                lock (m_ringingSoundPlayer) {
                    // The same stop check is made after a successful download as after a failed
                    // one.
                    if (!m_isRinging) {
                        return;
                    }

                    UccUtils.WriteSupportLog(
                        string.Format("Play ringing sound from cache: {0}",
                            localFullPath));
                    m_ringingSoundPlayer.Start(localFullPath,
                        m_ringingDeviceId,
                        true);
                }

            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }
        }

        /// <summary>
        /// Clears the flag and stops the player under the player lock. A download still in flight
        /// will then see m_isRinging as false and not start playback.
        /// </summary>
        void StopRinging()
        {
            if (IsHeadlessClient) {
                return;
            }

            lock (m_ringingSoundPlayer) {
                m_isRinging = false;
                m_ringingSoundPlayer.Stop();
            }
        }

        /// <summary>
        /// The timer is disarmed before re-evaluating. isDelayed true lets the Jabra release branch
        /// run instead of deferring again.
        /// </summary>
        void OnAudioLinkDelayTimer_Elapsed(object sender)
        {
            m_AudioLinkDelayTimer?.Change(Timeout.Infinite, Timeout.Infinite);

            DetermineRequiredAudioAndRingingState(true, false);
        }

        /// <summary>
        /// Lists microphone-capable devices in the order of MicrophoneDeviceOrder. Errors are
        /// logged, and audioDevices keeps whatever GetAvailableDevices had assigned before the
        /// failure.
        /// </summary>
        public void GetAvailableMicrophoneDevices(ref List<UccSipPhone.UccSipAudioDevice> audioDevices)
        {
            try {
                GetAvailableDevices(
                    ref audioDevices,
                    Settings.Default.MicrophoneDeviceOrder,
                    true, false);
            }
            catch (Exception exc) {
                m_logger.ErrorException("GetAvailableMicrophoneDevices", exc);
            }
        }

        /// <summary>
        /// Filters on speaker capability and orders the list by SpeakersDeviceOrder.
        /// </summary>
        public void GetAvailableSpeakersDevices(ref List<UccSipPhone.UccSipAudioDevice> audioDevices)
        {
            try {
                GetAvailableDevices(
                    ref audioDevices,
                    Settings.Default.SpeakersDeviceOrder,
                    false, true);
            }
            catch (Exception exc) {
                m_logger.ErrorException("GetAvailableSpeakersDevices", exc);
            }
        }

        /// <summary>
        /// Ringing devices are also filtered on speaker capability but are ordered by the separate
        /// RingingDeviceOrder setting.
        /// </summary>
        public void GetAvailableRingingDevices(ref List<UccSipPhone.UccSipAudioDevice> audioDevices)
        {
            try {
                GetAvailableDevices(
                    ref audioDevices,
                    Settings.Default.RingingDeviceOrder,
                    false, true);
            }
            catch (Exception exc) {
                m_logger.ErrorException("GetAvailableRinginglDevices", exc);
            }
        }

        /// <summary>
        /// Stores the device names in list order as the priority order for each role. The device
        /// ids are not stored. Outside headless mode it then saves the settings to audio.config and
        /// re-applies them at once. In headless mode the settings change in memory only.
        /// </summary>
        public void SetVoiceDeviceOrder(List<UccSipPhone.UccSipAudioDevice> microphoneDevices, List<UccSipPhone.UccSipAudioDevice> speakersDevices, List<UccSipPhone.UccSipAudioDevice> ringingDevices)
        {
            m_logger.Trace("");

            List<string> microphoneNames = new List<string>();
            List<string> speakerNames = new List<string>();
            List<string> ringingNames = new List<string>();

            foreach (UccSipAudioDevice device in microphoneDevices) {
                m_logger.Trace("Microphone: {0}, ID: {1}", device.Name, device.DeviceId);
                //no test if available. In extreme situation device may arrive and leave while this loop is running
                microphoneNames.Add(device.Name);
            }
            // ReadAndApplyVoiceDeviceSettings and GetAvailableDevices read this string back with
            // StringToStringList.
            Settings.Default.MicrophoneDeviceOrder = UccUtils.StringListToString(microphoneNames);

            foreach (UccSipAudioDevice device in speakersDevices) {
                m_logger.Trace("Speakers: {0}, ID: {1}", device.Name, device.DeviceId);
                //no test if available. In extreme situation device may arrive and leave while this loop is running
                speakerNames.Add(device.Name);
            }
            Settings.Default.SpeakersDeviceOrder = UccUtils.StringListToString(speakerNames);

            foreach (UccSipAudioDevice device in ringingDevices) {
                m_logger.Trace("Ringing: {0}, ID: {1}", device.Name, device.DeviceId);
                //no test if available. In extreme situation device may arrive and leave while this loop is running
                ringingNames.Add(device.Name);
            }
            Settings.Default.RingingDeviceOrder = UccUtils.StringListToString(ringingNames);

            if (!IsHeadlessClient) {
                //save settings to file
                UccSettingsUtils.UccSettingsLoader.SaveSettings(UccAPI.Properties.Settings.Default, "UccClient", "audio.config");

                // Re-applying here makes the new first-choice devices take effect without waiting
                // for a device change.
                ReadAndApplyVoiceDeviceSettings();
            }
        }

        /// <summary>
        /// Picks the microphone and the speakers as the first configured name, in configured order,
        /// that exactly matches a plugged-in device with that capability. Id 0 is used when none
        /// matches. The speaker id also becomes the voicemail playback device. Ringing may fall
        /// back to a partial name match. Only the microphone and speaker ids go to the SIP user
        /// agent; m_ringingDeviceId is used by the ringing sound player.
        /// </summary>
        internal void ReadAndApplyVoiceDeviceSettings()
        {
            if (IsHeadlessClient) {
                return;
            }

            try {
                List<UccSipAudioDevice> availableVoiceDevices = null;
                m_sipClient.SipUserAgent.GetAvailableVoiceDevices(ref availableVoiceDevices);

                // When the agent returns no list, all device ids, including the ringing and
                // voicemail ones, keep their previous values.
                if (availableVoiceDevices == null) {
                    return;
                }

                foreach (UccSipAudioDevice device in availableVoiceDevices) {
                    m_logger.Trace("Plugged in device: {0} with ID {1}. Has speaker: {2}. Has microphone: {3}",
                        device.Name, device.DeviceId, device.HasSpeaker, device.HasMicrophone);
                }

                int microphoneId = 0;                                       //default microphone pjsip device (typically headset device if plugged in)
                int speakersId = 0;                                         //default speaker device pjsip device (typically headset device if plugged in)

                //always update voice device
                List<string> microphoneNames = UccUtils.StringToStringList(Settings.Default.MicrophoneDeviceOrder);
                List<string> speakerNames = UccUtils.StringToStringList(Settings.Default.SpeakersDeviceOrder);
                List<string> ringingNames = UccUtils.StringToStringList(Settings.Default.RingingDeviceOrder);

                /*
                 * Code to find configured device that is plugged in
                 * status: corresponding to the list of unique names 
                 */

                //try to find the microphone device
                //maybe a Skype or another client is connected, this may mess up sound devices.
                bool preferredAudioInDeviceFound = false;
                // The outer loop runs over configured names, so configured order decides priority.
                // Example: with configured order [A, B] and B listed before A by the agent, A is
                // chosen.
                foreach (string microphoneName in microphoneNames) {
                    foreach (UccSipAudioDevice pluggedInAudioDevice in availableVoiceDevices) {
                        if (pluggedInAudioDevice.HasMicrophone &&
                            microphoneName == pluggedInAudioDevice.Name) {
                            microphoneId = pluggedInAudioDevice.DeviceId;
                            preferredAudioInDeviceFound = true;

                            m_logger.Trace("Found plugged microphone device {0} with ID {1}",
                                microphoneName, microphoneId);

                            break;
                        }
                    }
                    if (preferredAudioInDeviceFound) {
                        break;
                    }
                }

                //try to find the speaker device
                //maybe a Skype or another client is connected, this may mess up sound devices.
                bool preferredAudioOutDeviceFound = false;
                foreach (string speakerName in speakerNames) {
                    foreach (UccSipAudioDevice pluggedInAudioDevice in availableVoiceDevices) {
                        if (pluggedInAudioDevice.HasSpeaker &&
                            speakerName == pluggedInAudioDevice.Name) {
                            speakersId = pluggedInAudioDevice.DeviceId;
                            preferredAudioOutDeviceFound = true;

                            m_logger.Trace("Found plugged speakers device {0} with ID {1}",
                                speakerName, speakersId);
                            
                            break;
                        }
                    }
                    if (preferredAudioOutDeviceFound) {
                        break;
                    }
                }

                m_voicemailPlaybackDeviceId = speakersId;               //defaut playback device pjsip device (typically headset device if plugged in)

                //same for ringing
                bool preferredAudioRingingOutDeviceFound = false;
                bool anyAudioOutRingingDevicePluggedIn = false;
                int fallbackAudioRingingOutDeviceId = -1;
                string fallbackSettingsName = string.Empty;
                string fallbackDeviceName = string.Empty;

                // An exact match ends both loops. A plugged-in speaker whose name only contains a
                // configured name is kept as the fallback. Only the first such partial match, in
                // configured order, is kept.
                foreach (string ringingName in ringingNames) {
                    foreach (UccSipAudioDevice pluggedInAudioDevice in availableVoiceDevices) {
                        if (pluggedInAudioDevice.HasSpeaker) {
                            if (ringingName == pluggedInAudioDevice.Name) {
                                m_ringingDeviceId = pluggedInAudioDevice.DeviceId;
                                preferredAudioRingingOutDeviceFound = true;

                                m_logger.Trace("Found plugged ringing device {0} with ID {1}",
                                    ringingName, m_ringingDeviceId);

                                break;
                            }
                            else if (pluggedInAudioDevice.Name.Contains(ringingName) 
                                && (fallbackAudioRingingOutDeviceId == -1)) {
                                fallbackAudioRingingOutDeviceId = pluggedInAudioDevice.DeviceId;

                                fallbackSettingsName = ringingName;
                                fallbackDeviceName = pluggedInAudioDevice.Name;
                                anyAudioOutRingingDevicePluggedIn = true;
                            }
                        }
                    }
                    // An exact match for a later configured name still overrides a partial match
                    // recorded earlier, because only an exact match ends the search.
                    if (preferredAudioRingingOutDeviceFound) {
                        break;
                    }
                }

                //fallback on ringing, may happen in update situation, driver names change -> use first real match
                if (!preferredAudioRingingOutDeviceFound &
                    anyAudioOutRingingDevicePluggedIn) {
                    m_ringingDeviceId = fallbackAudioRingingOutDeviceId;

                    m_logger.Trace("Expecting update situation. Found plugged ringing device {0} (old name: {1}) with ID {2}",
                        fallbackDeviceName, fallbackSettingsName, m_ringingDeviceId);
                }
                else if (!preferredAudioRingingOutDeviceFound) {
                    // With no exact or partial match, ringing falls back to device 0.
                    m_ringingDeviceId = 0; 
                }

                m_sipClient.SipUserAgent.SetVoiceDevices(microphoneId, speakersId);
            }
            catch (Exception exc) {
                m_logger.ErrorException("ReadAndApplyVoiceDeviceSettings", exc);
            }
        }

        /// <summary>
        /// Reports the ids currently set in the SIP client rather than the configured names.
        /// </summary>
        public void GetCurrentVoiceDevices(ref int microphoneId, ref int speakersId)
        {
            m_sipClient.GetCurrentVoiceDevices(ref microphoneId, ref speakersId);
        }

        /// <summary>
        /// Builds the list a settings view shows. Configured entries come first in configured
        /// order, each marked as plugged in or given a not-plugged-in suffix, followed by every
        /// other plugged-in device with the required capability. When no configured name matches
        /// exactly and devices are present, a second pass retries with the names of plugged-in
        /// devices that contain a configured name.
        /// </summary>
        public void GetAvailableDevices(ref List<UccSipPhone.UccSipAudioDevice> audioDevices, string settingsValue, bool searchMicrophone, bool searchSpeakers)
        {
            m_logger.Trace("");

            try {
                // The caller's list is replaced up front. An empty agent result therefore gives an
                // empty list, and an exception leaves whatever was added so far.
                audioDevices = new List<UccSipAudioDevice>();

                List<UccSipAudioDevice> availableVoiceDevices = null;
                m_sipClient.SipUserAgent.GetAvailableVoiceDevices(ref availableVoiceDevices);

                if (availableVoiceDevices == null)
                {
                    return;
                }

                foreach (UccSipAudioDevice device in availableVoiceDevices) {
                    m_logger.Trace("Plugged in device: {0} with ID {1}. Has speaker: {2}. Has microphone: {3}",
                        device.Name, device.DeviceId, device.HasSpeaker, device.HasMicrophone);
                }

                List<string> settingNames = UccUtils.StringToStringList(settingsValue);

                if (settingNames.Count > 0) {
                    /*
                     * Code to find configured device that is plugged in
                     * status: corresponding to the list of unique names 
                     */
                    //try to find the device in a maximum of two steps:
                    //1st check configured names against plugged in devices and get matches (maximum: all configured devices are plugged in).
                    //2nd: as fallback in case no match was found (no configured device is plugged in), check configured names for partial matches
                    //this helps in update scenarios where names of devices are changed (e.g. new driver)

                    for (int i = 0; i < 2; i++) {

                        int matches = 0;

                        foreach (string settingName in settingNames) {
                            // A placeholder entry is created for each configured name; it is
                            // filled in only when the name is found plugged in.
                            UccSipAudioDevice device = new UccSipAudioDevice(settingName);

                            foreach (UccSipAudioDevice pluggedInDevice in availableVoiceDevices) {

                                // When both search flags are true, a device needs both a
                                // microphone and a speaker to count.
                                if (searchMicrophone && !pluggedInDevice.HasMicrophone) {
                                    continue;
                                }

                                if (searchSpeakers && !pluggedInDevice.HasSpeaker) {
                                    continue;
                                }

                                if (settingName == pluggedInDevice.Name) {
                                    device.DeviceId = pluggedInDevice.DeviceId;
                                    device.Name = pluggedInDevice.Name;
                                    device.FriendlyName = pluggedInDevice.FriendlyName;
                                    device.HasMicrophone = pluggedInDevice.HasMicrophone;
                                    device.HasSpeaker = pluggedInDevice.HasSpeaker;
                                    device.IsPluggedIn = true;
                                    matches++;

                                    m_logger.Trace("Device is plugged in: {0}", settingName);
                                    break;
                                }
                            }

                            if (!device.IsPluggedIn) {
                                // Unmatched configured names stay in the list so the user can
                                // still see their configured choice.
                                device.FriendlyName = device.FriendlyName + UccUtils.GetString("SoundDeviceSuffixNotPlugggedIn");
                            }

                            audioDevices.Add(device);
                        }

                        // One exact match is enough to keep this pass's list, including the
                        // entries that are not plugged in.
                        if (matches > 0) {
                                m_logger.Trace("Found at least one configured audio device, configuration appears to be ok.");
                            break;
                        }
                        
                        // With nothing plugged in at all, the configured names are kept as they
                        // are and no correction is tried.
                        if (availableVoiceDevices.Count == 0) {
                            m_logger.Trace("No configured device found, but no plugged in device neither, keep configured devices in list.");
                            break;
                        }

                        // Otherwise the configured entries are dropped before the retry or the
                        // final pass.
                        audioDevices.Clear();
                        
                        // The correction runs only after the first pass. Each plugged-in device
                        // whose name contains a configured name replaces that name, and the second
                        // pass then matches those device names exactly.
                        if (i < 1) {
                            //2nd search attempt if no matches found by 1st search
                            List<string> settingNamesCorrected = new List<string>();

                            //test if configured device names can be matched to current ones (update in driver names...)
                            foreach (string settingName in settingNames) {
                                foreach (var pluggedInDevice in availableVoiceDevices) {
                                    if (searchMicrophone && !pluggedInDevice.HasMicrophone) {
                                        continue;
                                    }
                                    if (searchSpeakers && !pluggedInDevice.HasSpeaker) {
                                        continue;
                                    }

                                    //correct partial matches, this may happen in update situations, driver names change
                                    //-> search if a configured name is contained in an available device name
                                    //e.g.: configured: "HEADSET NAME", found device: "HEADSET NAME V1"

                                    if (pluggedInDevice.Name.Contains(settingName)) {
                                        m_logger.Trace("Corrected configured device name: {0} -> {1}",
                                            settingName,
                                            pluggedInDevice.Name);
                                        settingNamesCorrected.Add(pluggedInDevice.Name);
                                    }
                                }
                            }

                            settingNames = settingNamesCorrected;
                            if (settingNames.Count != 0) {
                                continue;
                            }

                            // No partial match either, so the loop ends with an empty configured
                            // part and only the plugged-in devices below are listed.
                            m_logger.Info("Expecting update situation. No configured device is still present, could not match 'old device names' with new names -> ignored all configured devices");
                            break;
                        }

                        // Reached after the second pass also finds no exact match, for example
                        // when a corrected device was unplugged in the meantime.
                        m_logger.Info("Expecting update situation. No configured device is still present -> ignored all configured devices");
                    }
                }

                //copy all PJSIP devices into list that are not already configured.
                foreach (UccSipAudioDevice pluggedInDevice in availableVoiceDevices) {
                    bool hadDevice = false;

                    foreach (UccSipAudioDevice device in audioDevices) {
                        if (device.Name == pluggedInDevice.Name) {
                            hadDevice = true;
                            break;
                        }
                    }

                    if (hadDevice) {
                        continue;
                    }

                    if (searchMicrophone && !pluggedInDevice.HasMicrophone) {
                        continue;
                    }
                    if (searchSpeakers && !pluggedInDevice.HasSpeaker) {
                        continue;
                    }

                    audioDevices.Add(pluggedInDevice);
                    m_logger.Trace("Found new device: {0}", pluggedInDevice.Name);
                }
            }
            catch (Exception exc) {
                m_logger.ErrorException("GetAvailableDevices", exc);
            }
        }

        

        /// <summary>
        /// Moves the refresh onto a thread-pool task so the caller returns at once. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        public void OnWmDeviceChanged()
        {
            if (IsHeadlessClient) {
                return;
            }

            Task.Factory.StartNew(() => {
                try {
                    HandleOnWmDeviceChanged();
                }
                catch (Exception exc) {
                    m_logger.ErrorException("OnWmDeviceChanged", exc);
                }
            });
        }

        void HandleOnWmDeviceChanged()
        {
            m_logger.Trace("");

            // A notification that arrives while a refresh is running is dropped, not queued. The
            // flag is cleared in finally, so a failed refresh does not block later ones.
            if (m_isHandlingWmDeviceChange) {
                return;
            }

            try {
                m_isHandlingWmDeviceChange = true;

                // The SIP client refreshes its device lists first, so the settings lookup and the
                // video cache see the current devices. The headset state is then re-evaluated with
                // isDelayed true, so a newly plugged or removed headset is updated at once.
                m_sipClient.RefreshVoiceAndVideoDevices();

                ReadAndApplyVoiceDeviceSettings();
                CacheAvailableVideoDevices();

                m_busyLightWrapper.OnWmDeviceChanged();

                DetermineRequiredAudioAndRingingState(true, false);
            }
            catch (Exception exc) {
                m_logger.ErrorException("RefreshDeviceList", exc);
            }
            finally {
                m_isHandlingWmDeviceChange = false;
            }
        }

        /// <summary>
        /// Maps the UCI call id to its pjsua call id under m_activeCallsLock and calls the int
        /// overload. An unknown id or an exception returns false with every counter at zero.
        /// </summary>
        public bool GetRtpStats(string uciCallId, out uint txPackets, out uint rxPackets, out uint txLoss, out uint rxLoss)
        {
            txPackets = 0;
            rxPackets = 0;
            txLoss = 0;
            rxLoss = 0;

            try {
                lock (m_activeCallsLock) {
                    UccSipCallInfo callInfo = null;
                    if (!m_uciCallId2SipCallInfoDictionary.TryGetValue(uciCallId, out callInfo)) {
                        return false;
                    }

                    return GetRtpStats(callInfo.PjSuaCallId, out txPackets, out rxPackets, out txLoss, out rxLoss);
                }
            }
            catch (Exception exc) {
                m_logger.ErrorException("SetRxLevel", exc);
            }
            return false;
        }

        /// <summary>
        /// The outputs are zeroed before the SIP client call, so they are defined even when it
        /// throws.
        /// </summary>
        public bool GetRtpStats(int callId, out uint txPackets, out uint rxPackets, out uint txLoss, out uint rxLoss)
        {
            txPackets = 0;
            rxPackets = 0;
            txLoss = 0;
            rxLoss = 0;

            try {
                return m_sipClient.GetRtpStats(callId, out txPackets, out rxPackets, out txLoss, out rxLoss);
            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }

            return false;
        }

        /// <summary>
        /// Video counterpart of the UCI-id overload: the same lookup under the lock, and the same
        /// result of false with zero counters on failure.
        /// </summary>
        public bool GetVideoRtpStats(string uciCallId, out uint txPackets, out uint rxPackets, out uint txLoss, out uint rxLoss)
        {
            txPackets = 0;
            rxPackets = 0;
            txLoss = 0;
            rxLoss = 0;

            try {
                lock (m_activeCallsLock) {
                    UccSipCallInfo callInfo = null;
                    if (!m_uciCallId2SipCallInfoDictionary.TryGetValue(uciCallId, out callInfo)) {
                        return false;
                    }

                    return GetVideoRtpStats(callInfo.PjSuaCallId, out txPackets, out rxPackets, out txLoss, out rxLoss);
                }
            }
            catch (Exception exc) {
                m_logger.ErrorException("SetRxLevel", exc);
            }
            return false;
        }

        /// <summary>
        /// Like the audio overload, the counters are zeroed first and every exception yields false.
        /// </summary>
        public bool GetVideoRtpStats(int callId, out uint txPackets, out uint rxPackets, out uint txLoss, out uint rxLoss)
        {
            txPackets = 0;
            rxPackets = 0;
            txLoss = 0;
            rxLoss = 0;

            try {
                return m_sipClient.GetVideoRtpStats(callId, out txPackets, out rxPackets, out txLoss, out rxLoss);
            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }

            return false;
        }


        /// <summary>
        /// Sets the level directly by pjsua call id. Unlike the UCI-id overload, it neither stores
        /// TxLevel nor updates the mute state.
        /// </summary>
        internal void SetTxLevel(int callId, float level)
        {
            try {
                m_sipClient.SetTxLevel(callId, level);
            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }
        }

        internal void SetRxLevel(int callId, float level)
        {
            try {
                m_sipClient.SetRxLevel(callId, level);
            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }
        }

        /// <summary>
        /// Both levels stay 0 and the result is false when the SIP client throws.
        /// </summary>
        internal bool GetSignalLevel(int callId, out uint txLevel, out uint rxLevel)
        {
            txLevel = 0;
            rxLevel = 0;

            try {
                return m_sipClient.GetSignalLevel(callId, out txLevel, out rxLevel);
            }
            catch (Exception exc) {
                m_logger.ErrorException(string.Empty, exc);
            }

            return false;
        }


        /// <summary>
        /// Mute maps to a level of exactly 0.0 and unmute to 1.0. Through the UCI-id overload, the
        /// call's mute state and its event follow the change.
        /// </summary>
        internal void SetTxMute(string uciCallId, bool mute)
        {
            m_logger.Info("UCI call {0}. Mute: {1}", uciCallId, mute);
            SetTxLevel(uciCallId, mute ? 0.0f : 1.0f);
        }

        /// <summary>
        /// Receive muting uses the same mapping to 0.0 and 1.0.
        /// </summary>
        internal void SetRxMute(string uciCallId, bool mute)
        {
            m_logger.Info("UCI call {0}. Mute: {1}", uciCallId, mute);
            SetRxLevel(uciCallId, mute ? 0.0f : 1.0f);
        }

        /// <summary>
        /// Stores the level on the SIP call info and applies it to the pjsua call. It then updates
        /// IsSipCallMuted on the matching UCI call and queues a call-state event only when that
        /// value changes. An unknown UCI id or a missing SIP client makes it do nothing.
        /// </summary>
        internal void SetTxLevel(string uciCallId, float level)
        {
            m_logger.Info("UCI call {0}. Level: {1}", uciCallId, level);

            if (m_sipClient == null) {
                return;
            }

            try {
                lock (m_activeCallsLock) {
                    UccSipCallInfo callInfo = null;
                    if (!m_uciCallId2SipCallInfoDictionary.TryGetValue(uciCallId, out callInfo)) {
                        return;
                    }

                    // The stored level is set before the SIP client call, so it is kept even if
                    // that call throws.
                    callInfo.TxLevel = level;

                    m_sipClient.SetTxLevel(callInfo.PjSuaCallId, level);

                    UccCallInternal callInternal = null;
                    m_uciCallIdDictionary.TryGetValue(uciCallId, out callInternal);
                    if (callInternal == null) {
                        return;
                    }

                    // Only exactly 0.0 counts as muted, so a level of 0.5 leaves the call unmuted.
                    bool isMute = (level == 0.0f);
                    // The event is raised only on a real change. Muting twice in a row queues one
                    // event, not two.
                    if (callInternal.IsSipCallMuted != isMute) {
                        callInternal.IsSipCallMuted = isMute;

                        m_logger.Info("UCI call {0}. Level: {1}: SIP call muted: {2}", uciCallId, level, isMute);
                        ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(callInternal.GetCallEventParams()));
                    }
                }
            }
            catch (Exception exc) {
                m_logger.ErrorException("SetTxLevel", exc);
            }
        }
    }
}
