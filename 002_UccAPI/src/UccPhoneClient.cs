/*
 * Turns headset button presses into call actions and manages video for the SIP calls behind UCI
 * calls. Each headset callback only hands its work to EnqueueSequentialAction. The matching Handle
 * method then accepts, rejects, hangs up, dials, redials, sends DTMF, or toggles hold and
 * conference state on the active calls. Video requests map a UCI call id to its SIP call record
 * and act through m_sipClient. The one call that carries video is tracked in
 * m_currentVideoCallUciCallId and m_currentVideoCallSipCallId. SIP video events update the SIP
 * record and its UCI call under m_activeCallsLock, then publish a call-state-changed event.
 */
using Busylight;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.v30.client;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using UccSipPhone;

namespace UccAPI
{
    /// <summary>
    /// Represents a SIP phone device which is attached to the server by
    /// extending/extracting configuration via REST.
    /// Provides API for phone related functionality as making calls,
    /// playing DTMF, dealing with callbacks, etc.
    /// User provides the handling of requests. System handles events.
    /// </summary>
    public partial class UccPhoneClient : UccSequentialActionProcessor, UciCallEvents, UciVoicemailListEvents, UciConferenceCallEvents,
                                      UciCallListEvents, UciCdrDataEvents, UciGroupEvents, UciFaxListEvents, UciFaxEvents, UciPhoneEvents, UciCcbsCallEvents, UciMonitorListEvents
    {
        private readonly Logger m_logger;
        private bool m_logCdr;
        private bool m_logPresence;
        /// <summary>
        /// In this code it is used for the terminal-server check before the headset SDK is set up,
        /// and for the TAPI link that also receives video call state.
        /// </summary>
        private UccServerConnection m_serverConnection;

        private UciProxy m_proxy;

        #region Asynchronous requests

        // Each UciPhoneClient instance holds a reference to new request instances.
        // They share the same http and are rooted at the same UCI-url
        // For now: Initialize requests now and always!
        private bool m_allRequestsInitialized;
        private UciPhoneRequests m_phoneRequests;
        private bool m_registeredPhoneEvents;
        private bool m_registeredCallListEvents;
        private bool m_registeredMonitorListEvents;
        /// <summary>
        /// When this is null, GetImageOfHash returns null without asking the cache or the server.
        /// </summary>
        private UciCallRequests m_callRequests;
        private UciCcbsCallRequests m_ccbsCallRequests;
        private UciConferenceCallRequests m_conferenceCallRequests;
        private UciVoicemailListRequests m_voicemailListRequests;
        private UciMonitorListRequests m_monitorListRequests;
        private UciCallListRequests m_callListRequests;
        private UciFaxListRequests m_faxListRequests;
        private UciFaxRequests m_faxRequests;
        private UciGroupRequests m_groupRequests;
        #endregion

        private UccConnectionSettings m_connectionSettings;
        // The user's password, sent with the soft phone registration, in the old encrypted form PasswordEncryption.Decrypt reads.
        internal string EncryptedPassword { get; set; } = string.Empty;
        private BusyLightWrapper m_busyLightWrapper;
        private UccSipClient m_sipClient;
        private JabraDeviceServiceWrapper m_jabraDeviceServiceWrapper;
        private SennheiserDeviceWrapper m_sennheiserDeviceWrapper;
        private PlantronicsWrapper m_plantronicsWrapper;

        // For playback of ALL voice mails
        private UccSoundPlayer m_ringingSoundPlayer;
        private string m_ringingSound;
        private bool m_isRinging;
        private UccSoundPlayer m_voicemailRecordingsPlayer;
        private UccSoundPlayer m_notificationSoundPlayer;
        private UccSoundPlayer m_testWavePlayer;
        private int m_voicemailPlaybackDeviceId;
        private int m_ringingDeviceId;
        private string m_currentVoicemailPlaybackFile;
        private string m_currentVoicemailPlaybackEntryId;
        private TimeSpan m_currentVoicemailPlaybackTotalTime;
        private TimeSpan m_currentVoicemailPlaybackCurrentTime;
        private Timer m_voicemailPlaybackProgressTimer;
        private Timer m_AudioLinkDelayTimer;
        private bool m_isHandlingWmDeviceChange;

        /// <summary>
        /// Every UCI call this client knows of. The flash-button handler walks it in order under
        /// m_activeCallsLock, so list order decides which parked call is picked.
        /// </summary>
        private List<UccCallInternal> m_activeUciCalls;
        /// <summary>
        /// The same UCI calls keyed by UCI call id. It is used to find the call that a SIP record
        /// or a video request refers to.
        /// </summary>
        private Dictionary<string, UccCallInternal> m_uciCallIdDictionary;
        /// <summary>
        /// Id of the single UCI call that carries video now. Empty means none, and HasVideo and
        /// RemoveVideoIfRequired then treat the call as having nothing to remove.
        /// </summary>
        private string m_currentVideoCallUciCallId = string.Empty;
        /// <summary>
        /// SIP call id paired with the field above. It starts out null, and RemoveVideo treats null
        /// or empty as matching any active SIP call.
        /// </summary>
        private string m_currentVideoCallSipCallId;

        // to avoid timing issues when trying to accept multiple calls at the same time
        private bool m_isAcceptingSecondaryCall;

        /// <summary>
        /// Active SIP calls. GetSipCallInfoFromUciCallId scans this list as a fallback, and
        /// RemoveVideo picks its target from it.
        /// </summary>
        private List<UccSipCallInfo> m_activeSipCalls;
        /// <summary>
        /// Keyed by SIP call id. A SIP video event for an id missing here is dropped.
        /// </summary>
        private Dictionary<string, UccSipCallInfo> m_sipCallId2SipCallInfoDictionary;
        /// <summary>
        /// Keyed by UCI call id and checked before the list scan over m_activeSipCalls.
        /// </summary>
        private Dictionary<string, UccSipCallInfo> m_uciCallId2SipCallInfoDictionary;
        private List<UccConferenceRoomInternal> m_conferenceRooms;
        private Dictionary<string, UccConferenceRoomInternal> m_conferenceRoomDictionary;
        private List<UccMailbox> m_mailboxInfos;
        private List<UccGroupSetting> m_groupSettings;
        private HashSet<int> m_groupIds;
        private Dictionary<string, string> m_groupNameDictionary;
        /// <summary>
        /// HandleOnJabraRedialPressed dials entry 0 and locks the list itself while doing so.
        /// </summary>
        private List<UccRedialInfo> m_redialList;
        private HashSet<string> m_redialNumbersMap;
        private Dictionary<string, UccFax> m_sentFaxes;
        private ConcurrentDictionary<string, string> m_tempFaxPdfFiles;
        private ConcurrentDictionary<string, string> m_tempFaxTextFiles;
        private UccPhoneNumberConverter m_phoneNumberConverter;
        private UccPhoneNumberFormat m_tapiCallerIdFormat;

        private string m_primaryPhone;

        private List<string> m_phoneIds;

        /// <summary>
        /// The lambda captures the event args, so the handler still sees them when the queued
        /// action runs.
        /// </summary>
        private void OnJabraHookPressedEvent(object sender, EventArgs e)
        {
            EnqueueSequentialAction(() => { HandleOnJabraHookPressedEvent(e); }, "OnJabraHookPressedEvent");
        }

        /// <summary>
        /// Args of any other type are ignored, and while CanAcceptCalls is false the press is only
        /// logged. Lifting the hook accepts the longest-ringing SIP call; putting it back hangs up
        /// the connected SIP call.
        /// </summary>
        private void HandleOnJabraHookPressedEvent(EventArgs e)
        {
            var jabraHookEventArgs = e as JabraHookEventArgs;
            if (jabraHookEventArgs == null)
                return;
            m_logger.Info("Hook off: {0}", jabraHookEventArgs.HookOff);

            if (!CanAcceptCalls)
                return;

            if (jabraHookEventArgs.HookOff)
            {
                UccUtils.WriteSupportLog("Jabra: Accept longest ringing SIP call");
                DoAcceptLongestRingingSipCall();
            }
            else
            {
                UccUtils.WriteSupportLog("Jabra: Hangup connected SIP call");
                DoHangupConnectedSipCall();
            }
        }

        private void OnJabraDeviceServiceWrapper_RejectCallPressed(object sender, EventArgs e)
        {
            EnqueueSequentialAction(HandleOnJabraDeviceServiceWrapperRejectCallPressed, "OnJabraDeviceServiceWrapper_RejectCallPressed");
        }

        /// <summary>
        /// Acts only while CanAcceptCalls holds. It targets the longest-ringing SIP call, never a
        /// connected one.
        /// </summary>
        private void HandleOnJabraDeviceServiceWrapperRejectCallPressed()
        {
            m_logger.Info("");
            if (!CanAcceptCalls)
                return;

            UccUtils.WriteSupportLog("Jabra: Reject longest ringing SIP call");
            DoRejectLongestRingingSipCall();
        }

        /// <summary>
        /// The number is captured in the lambda and dialed later by the queued handler.
        /// </summary>
        private void OnHeadsetButtonDialPhoneNumber(string phoneNumber)
        {
            EnqueueSequentialAction(() => { HandleOnHeadsetButtonDialPhoneNumber(phoneNumber); }, "OnHeadsetButtonDialPhoneNumber");
        }

        /// <summary>
        /// Dials through the local SIP device name and marks the number as user input, the same way
        /// a redial is placed.
        /// </summary>
        private void HandleOnHeadsetButtonDialPhoneNumber(string phoneNumber)
        {
            UccUtils.WriteSupportLog(string.Format("Headset: Dial {0}", phoneNumber));
            PlaceCallEx(phoneNumber, SipDeviceNameWithPrefix, UccPhoneNumberSource.IsUserInput);
        }

        private void OnHeadsetButtonDialDtmf(string phoneNumber)
        {
            EnqueueSequentialAction(() => { HandleOnHeadsetButtonDialDtmf(phoneNumber); }, "OnHeadsetButtonDialDtmf");
        }

        /// <summary>
        /// The whole digit string goes unchanged to PlayDtmfIntoActiveCall; no splitting or
        /// checking happens here.
        /// </summary>
        private void HandleOnHeadsetButtonDialDtmf(string phoneNumber)
        {
            UccUtils.WriteSupportLog(string.Format("Headset: Send DTMF {0}", phoneNumber));
            PlayDtmfIntoActiveCall(phoneNumber);
        }

        private void OnJabraRedialPressed(object sender, EventArgs e)
        {
            EnqueueSequentialAction(HandleOnJabraRedialPressed, "OnJabraRedialPressed");
        }

        /// <summary>
        /// With an empty redial list nothing is dialed. PlaceCallEx runs while m_redialList is
        /// locked, so other code locking the list waits until it returns.
        /// </summary>
        private void HandleOnJabraRedialPressed()
        {
            UccUtils.WriteSupportLog("Jabra: Redial");
            lock (m_redialList)
            {
                if (m_redialList.Count == 0)
                    return;
                PlaceCallEx(m_redialList[0].PhoneNumber, SipDeviceNameWithPrefix, UccPhoneNumberSource.IsUserInput);
            }
        }

        private void OnJabraFlashPressed(object sender, EventArgs e)
        {
            EnqueueSequentialAction(HandleOnJabraFlashPressed, "OnJabraFlashPressed");
        }

        /// <summary>
        /// The scan records a connected or consult call, an active conference, the first parked
        /// call and the last inactive conference. It stops at the first connected call or active
        /// conference that belongs to the local SIP device. Example: the calls parked A, inactive
        /// conference R and connected local B lead to holding B. Without B, R is rejoined and A
        /// stays parked.
        /// </summary>
        private void HandleOnJabraFlashPressed()
        {
            // Without a local SIP device name the press is ignored.
            if (string.IsNullOrEmpty(SipDeviceNameWithPrefix))
            {
                m_logger.Trace("-> ignore");
                return;
            }
            var foundRequestedCallType = false;
            var connectedCallId = string.Empty;
            var activeConferenceRoomId = string.Empty;
            var parkedCallId = string.Empty;
            var parkedConferenceRoomId = string.Empty;

            // Only ids are collected under the lock; the hold, leave, join or resume call runs
            // after the lock is released.
            lock (m_activeCallsLock)
            {
                foreach (var call in m_activeUciCalls)
                {
                    switch (call.CallState)
                    {
                        case UccCallState.CallStateConnected:
                        // Consult calls count as connected, so flash puts them on hold too.
                        case UccCallState.CallStateConsult:
                            {
                                if (!IsUciCallRelatedToLocalSipDevice(call))
                                {
                                    m_logger.Trace("Ignore UCI call {0}, no local SIP call", call.UciCallId);
                                    continue;
                                }
                                foundRequestedCallType = true;
                                connectedCallId = call.UciCallId;
                                m_logger.Info("Found connected call {0}", connectedCallId);
                            }
                            break;
                        case UccCallState.CallStateParked:
                            {
                                // Keeps the first parked call in list order; later parked calls
                                // are skipped.
                                if (!string.IsNullOrEmpty(parkedCallId))
                                {
                                    // already have a parked call
                                    continue;
                                }
                                parkedCallId = call.UciCallId;
                                m_logger.Info("Found parked call {0}", parkedCallId);
                            }
                            break;
                        case UccCallState.CallStateConferenceActive:
                            {
                                if (!IsUciCallRelatedToLocalSipDevice(call))
                                {
                                    m_logger.Trace("Ignore UCI call {0}, no local SIP call", call.UciCallId);
                                    continue;
                                }
                                foundRequestedCallType = true;
                                activeConferenceRoomId = call.ConferenceRoomId;
                                m_logger.Info("Found active conference call {0}", activeConferenceRoomId);
                            }
                            break;
                        case UccCallState.CallStateConferenceInactive:
                            {
                                // There is no guard here, so with several inactive conferences the
                                // last one in the list wins.
                                parkedConferenceRoomId = call.ConferenceRoomId;
                                m_logger.Info("Found parked conference call {0}", parkedConferenceRoomId);
                            }
                            break;
                        // Calls still being set up are left alone by flash.
                        case UccCallState.CallStateIncoming:
                        case UccCallState.CallStateOutgoing:
                        case UccCallState.CallStateRinging:
                        case UccCallState.CallStateRingback:
                            break;
                    }
                    if (foundRequestedCallType) // in Cyteren we can only hold calls/conferences belonging to THIS device
                        break;
                }
            }

            // Once the scan is done the priority is: hold the connected call, else leave the
            // active conference, else rejoin a parked conference, else resume the parked call.
            // Only one of the first two ids can be set, because the loop stops on either.
            if (!string.IsNullOrEmpty(connectedCallId))
            {
                UccUtils.WriteSupportLog(string.Format("Jabra flash pressed -> Put call on hold {0}", connectedCallId));
                DoHold(connectedCallId);
            }
            else if (!string.IsNullOrEmpty(activeConferenceRoomId))
            {
                UccUtils.WriteSupportLog(string.Format("Jabra flash pressed -> Leave conference {0}", activeConferenceRoomId));
                DoLeaveConference(activeConferenceRoomId);
            }
            else if (!string.IsNullOrEmpty(parkedConferenceRoomId))
            {
                UccUtils.WriteSupportLog(string.Format("Jabra flash pressed -> Join conference {0}", parkedConferenceRoomId));
                DoJoinToConference(parkedConferenceRoomId, string.Empty);
            }
            else if (!string.IsNullOrEmpty(parkedCallId))
            {
                UccUtils.WriteSupportLog(string.Format("Jabra flash pressed -> Resume call {0}", parkedCallId));
                DoResume(parkedCallId, string.Empty);
            }
        }

        /// <summary>
        /// Does nothing on a terminal server, in a headless client, or when the headset SDK is not
        /// installed. An existing wrapper is reused. The three headset events are subscribed before
        /// InitializeSennheiserSdk is called.
        /// </summary>
        private void EstablishSennheiserSdkConnection()
        {
            if (m_serverConnection.IsRunningOnTerminalServer())
                return;

            if (IsHeadlessClient)
                return;

            if (!SennheiserDeviceWrapper.IsSennheiserSdkInstalled())
                return;
            if (m_sennheiserDeviceWrapper == null)
                m_sennheiserDeviceWrapper = new SennheiserDeviceWrapper();

            m_sennheiserDeviceWrapper.IncomingCallAccepted += OnSennheiserDeviceWrapperIncomingCallAccepted;
            m_sennheiserDeviceWrapper.IncomingCallRejected += OnSennheiserDeviceWrapperIncomingCallRejected;
            m_sennheiserDeviceWrapper.CallEnded += OnSennheiserDeviceWrapperCallEnded;
            m_sennheiserDeviceWrapper.InitializeSennheiserSdk();
        }

        private void OnSennheiserDeviceWrapperCallEnded(string callId)
        {
            EnqueueSequentialAction(() => { HandleOnSennheiserDeviceWrapperCallEnded(callId); }, "OnSennheiserDeviceWrapperCallEnded");
        }

        /// <summary>
        /// The headset reports the call id as text, and a value that does not parse as an integer
        /// is dropped. Account 0 is used, so "7" becomes HangupCall(0, 7).
        /// </summary>
        private void HandleOnSennheiserDeviceWrapperCallEnded(string callId)
        {
            // Disconnect SIP call.
            var accId = 0;
            var intCallId = 0;
            if (!int.TryParse(callId, out intCallId))
                return;

            UccUtils.WriteSupportLog(string.Format("Sennheiser: Hangup call {0}", intCallId));
            m_sipClient.HangupCall(accId, intCallId);
        }

        private void OnSennheiserDeviceWrapperIncomingCallRejected(string callId)
        {
            EnqueueSequentialAction(() => { HandleOnSennheiserDeviceWrapperIncomingCallRejected(callId); }, "OnSennheiserDeviceWrapperIncomingCallRejected");
        }

        /// <summary>
        /// Rejecting an incoming call goes through HangupCall, just like ending a connected one.
        /// </summary>
        private void HandleOnSennheiserDeviceWrapperIncomingCallRejected(string callId)
        {
            // Reject incoming SIP call.
            var accId = 0;
            var intCallId = 0;
            if (!int.TryParse(callId, out intCallId))
                return;

            UccUtils.WriteSupportLog(string.Format("Sennheiser: Reject call {0}", intCallId));
            m_sipClient.HangupCall(accId, intCallId);
        }

        private void OnSennheiserDeviceWrapperIncomingCallAccepted(string callId)
        {
            EnqueueSequentialAction(() => { HandleOnSennheiserDeviceWrapperIncomingCallAccepted(callId); }, "OnSennheiserDeviceWrapperIncomingCallAccepted");
        }

        /// <summary>
        /// Parses the id the same way as the other two handlers, but passes it to AcceptCall on
        /// account 0.
        /// </summary>
        private void HandleOnSennheiserDeviceWrapperIncomingCallAccepted(string callId)
        {
            // Accept incoming SIP call.
            var accId = 0;
            var intCallId = 0;
            if (!int.TryParse(callId, out intCallId))
                return;

            UccUtils.WriteSupportLog(string.Format("Sennheiser: Accept call {0}", intCallId));
            m_sipClient.AcceptCall(accId, intCallId);
        }

        /// <summary>
        /// Does nothing when no wrapper exists. Handlers are removed before the SDK connection is
        /// terminated. The field is cleared, so a later EstablishSennheiserSdkConnection builds a
        /// new wrapper.
        /// </summary>
        private void TerminateSennheiserSdkConnection()
        {
            if (m_sennheiserDeviceWrapper == null)
                return;

            m_logger.Trace("");
            m_sennheiserDeviceWrapper.IncomingCallAccepted -= OnSennheiserDeviceWrapperIncomingCallAccepted;
            m_sennheiserDeviceWrapper.IncomingCallRejected -= OnSennheiserDeviceWrapperIncomingCallRejected;
            m_sennheiserDeviceWrapper.CallEnded -= OnSennheiserDeviceWrapperCallEnded;
            m_sennheiserDeviceWrapper.TerminateSdkConnection();
            m_sennheiserDeviceWrapper = null;
        }

        private void OnPlantronicsWrapperCallEnded(int callId)
        {
            EnqueueSequentialAction(() => { HandleOnPlantronicsWrapperCallEnded(callId); }, "OnPlantronicsWrapperCallEnded");
        }

        /// <summary>
        /// These events carry integer call ids, so no parsing is needed; account 0 is used as in
        /// the text-id handlers.
        /// </summary>
        private void HandleOnPlantronicsWrapperCallEnded(int callId)
        {
            // Disconnect SIP call.
            var accId = 0;
            UccUtils.WriteSupportLog(string.Format("Plantronics: Hangup call {0}", callId));
            m_sipClient.HangupCall(accId, callId);
        }

        private void OnPlantronicsWrapperIncomingCallAccepted(int callId)
        {
            EnqueueSequentialAction(() => { HandleOnPlantronicsWrapperIncomingCallAccepted(callId); }, "OnPlantronicsWrapperIncomingCallAccepted");
        }

        private void HandleOnPlantronicsWrapperIncomingCallAccepted(int callId)
        {
            // Accept incoming SIP call.
            var accId = 0;
            UccUtils.WriteSupportLog(string.Format("Plantronics: Accept call {0}", callId));
            m_sipClient.AcceptCall(accId, callId);
        }

        private void OnPlantronicsWrapperIncomingCallRejected(int callId)
        {
            EnqueueSequentialAction(() => { HandleOnPlantronicsWrapperIncomingCallRejected(callId); }, "OnPlantronicsWrapperIncomingCallRejected");
        }

        /// <summary>
        /// Rejection also goes through HangupCall on account 0.
        /// </summary>
        private void HandleOnPlantronicsWrapperIncomingCallRejected(int callId)
        {
            // Reject incoming SIP call.
            var accId = 0;
            UccUtils.WriteSupportLog(string.Format("Plantronics: Reject call {0}", callId));
            m_sipClient.HangupCall(accId, callId);
        }

        /// <summary>
        /// Get the avatar image for the avatar hash that is contained e.g. in a call.
        /// </summary>
        /// <param name="avatarHash"></param>
        /// <returns></returns>
        public Image GetImageOfHash(string avatarHash)
        {
            if (m_callRequests == null)
                return null;

            Image bitmap = null;

            try
            {
                if (!string.IsNullOrEmpty(avatarHash))
                {
                    bitmap = UccBitmapCache.GetCachedBitmapFromHash(avatarHash);
                    if (bitmap == null)
                    {
                        m_logger.Trace("getImageOfHash({0})", avatarHash);
                        var result = m_callRequests.getImageOfHash(avatarHash);
                        if (result != null)
                        {
                            bitmap = UccBitmapCache.GetCachedBitmapFromUciImage(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnException("GetImageOfHash caught an exception.", ex);
            }

            return bitmap;
        }

        /// <summary>
        /// Keeps video on at most one call: if another UCI call holds it, video is first removed
        /// there with RTP video paused and no still image. A null device selects capture device 0.
        /// If the UCI call has no SIP record, or its SIP call is not connecting or confirmed, the
        /// method returns without calling the SIP client.
        /// </summary>
        public void AddVideo(string uciCallId, UccSipVideoDevice uccSipVideoDevice)
        {
            m_logger.Info("AddVideo to UCI call {0}", uciCallId);
            if (m_sipClient == null)
                return;

            var captureDeviceId = 0;
            if (uccSipVideoDevice != null)
            {
                captureDeviceId = uccSipVideoDevice.DeviceId;
            }
            // Adding video again to the call that already holds it skips the removal step.
            if (!string.IsNullOrEmpty(m_currentVideoCallUciCallId) && (m_currentVideoCallUciCallId != uciCallId))
            {
                RemoveVideo(m_currentVideoCallUciCallId, m_currentVideoCallSipCallId, true, false);
            }

            try
            {
                var sipCallInfo = GetSipCallInfoFromUciCallId(uciCallId);
                if (sipCallInfo == null)
                {
                    m_logger.Warn(string.Format("No SIP call related to UCI Call {0}, cannot add video", uciCallId));
                    return;
                }
                m_logger.Trace("SIP Call {0}, ID: {1}, state: {2}, reason: {3}", sipCallInfo.PjSuaCallId, sipCallInfo.SipCallId, sipCallInfo.PjSuaCallState, sipCallInfo.PjSuaCallReason);
                // Only accept video for certain calls.
                switch (sipCallInfo.PjSuaCallState)
                {
                    case CallStates.UCC_PJSIP_INV_STATE_NULL: // UNKNOWN
                    case CallStates.UCC_PJSIP_INV_STATE_CALLING: // CALLING
                    case CallStates.UCC_PJSIP_INV_STATE_INCOMING: // INCOMING
                    case CallStates.UCC_PJSIP_INV_STATE_EARLY: // EARLY
                    case CallStates.UCC_PJSIP_INV_STATE_DISCONNECTED: // DISCONNECTED
                        break;
                    // Add video if SIP call is confirmed / connected / happening now.
                    case CallStates.UCC_PJSIP_INV_STATE_CONNECTING: // CONNECTING
                    case CallStates.UCC_PJSIP_INV_STATE_CONFIRMED: // CONFIRMED
                        {
                            UccUtils.WriteSupportLog(string.Format("AddVideo to SIP call: {0}", sipCallInfo.SipCallId));
                            try
                            {
                                // The tracking fields are set before the SIP client call and reset
                                // if it throws. This way HasVideo does not report a call whose
                                // video could not be added.
                                m_currentVideoCallUciCallId = uciCallId;
                                m_currentVideoCallSipCallId = sipCallInfo.SipCallId;
                                m_sipClient.AddVideo(sipCallInfo.PjSuaCallId, captureDeviceId);
                            }
                            catch (Exception exception)
                            {
                                m_logger.ErrorException("AddVideo", exception);
                                m_currentVideoCallUciCallId = string.Empty;
                                m_currentVideoCallSipCallId = string.Empty;
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("AddVideo", ex);
            }
        }

        /// <summary>
        /// The call must be in the UCI dictionary and have a SIP record, otherwise nothing happens.
        /// The lookups run under m_activeCallsLock, which GetSipCallInfoFromUciCallId takes again.
        /// C# locks are re-entrant for the same thread, so this nested lock does not block.
        /// </summary>
        internal void ChangeVideoCaptureDevice(string uciCallId, UccSipVideoDevice uccSipVideoDevice)
        {
            if (uccSipVideoDevice == null)
                return;

            if (m_sipClient == null)
                return;

            m_logger.Info(string.Format("UCI call {0}, {1}", uciCallId, uccSipVideoDevice.Name));

            UccCallInternal uccCall;
            UccSipCallInfo sipCallInfo;
            lock (m_activeCallsLock)
            {
                if (!m_uciCallIdDictionary.TryGetValue(uciCallId, out uccCall))
                {
                    return;
                }
                sipCallInfo = GetSipCallInfoFromUciCallId(uciCallId);
                if (sipCallInfo == null)
                    return;
            }
            try
            {
                // The device ids on both records and the state-changed event are updated only
                // after the SIP client accepts the switch. If it throws, both records keep the old
                // device.
                m_sipClient.ChangeVideoCaptureDevice(sipCallInfo.PjSuaCallId, uccSipVideoDevice.DeviceId);
                sipCallInfo.VideoCaptureDevice = uccSipVideoDevice.DeviceId;
                uccCall.VideoCaptureDevice = uccSipVideoDevice.DeviceId;
                var callEventParams = uccCall.GetCallEventParams();
                ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(callEventParams));
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("ChangeVideoCaptureDevice", ex);
            }
        }

        /// <summary>
        /// Bitrate and frame rate come from the quality level, while width and height come from the
        /// chosen format. The same maximum bitrate fills both bitrate arguments, and the device's
        /// screen-capture flag is passed along. A null device, format or SIP client makes the
        /// method a no-op.
        /// </summary>
        internal void ChangeVideoFormat(string uciCallId, UccVideoQuality uccVideoQuality, UccSipVideoDevice uccSipVideoDevice, UccSipVideoFormat uccSipVideoFormat)
        {
            if (uccSipVideoDevice == null)
                return;
            if (uccSipVideoFormat == null)
                return;

            if (m_sipClient == null)
                return;

            m_logger.Info(string.Format("UCI call {0}", uciCallId));
            try
            {
                var sipCallInfo = GetSipCallInfoFromUciCallId(uciCallId);
                if (sipCallInfo == null)
                    return;
                var bpsMax = UccServerConnection.GetMaxBpsFromVideoQuaility(uccVideoQuality);
                var fps = UccServerConnection.GeFpsNumFromVideoQuaility(uccVideoQuality);
                m_sipClient.ChangeVideoFormat(sipCallInfo.PjSuaCallId, uccSipVideoFormat.Width, uccSipVideoFormat.Height, fps, 1, bpsMax, bpsMax, uccSipVideoDevice.IsScreenCaptureDevice);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("ChangeVideoFormat", ex);
            }
        }

        /// <summary>
        /// Screen capture devices take precedence: if any has a format, its size is used with the
        /// screen flag set and the quality table is skipped.
        /// </summary>
        public void SetDefaultVideoFormat(UccVideoQuality uccVideoQuality)
        {
            if (m_sipClient == null)
                return;

            m_logger.Info(string.Format("{0}", uccVideoQuality));
            var bpsMax = UccServerConnection.GetMaxBpsFromVideoQuaility(uccVideoQuality);
            var width = 0;
            var height = 0;
            var fps = UccServerConnection.GeFpsNumFromVideoQuaility(uccVideoQuality);

            // Check for screen sharing device and use this video size.
            List<UccSipVideoDevice> uccSipVideoDevices = null;
            GetAvailableVideoDevices(ref uccSipVideoDevices);
            UccSipVideoDevice biggestDevice = null;
            // Find the device with the highest resolution.
            foreach (var uccSipVideoDevice in uccSipVideoDevices)
            {
                if (!uccSipVideoDevice.IsScreenCaptureDevice)
                    continue;
                if (uccSipVideoDevice.VideoFormats.Count == 0)
                    continue;
                if (biggestDevice == null)
                {
                    biggestDevice = uccSipVideoDevice;
                    continue;
                }
                if (uccSipVideoDevice.VideoFormats[0].Width > biggestDevice.VideoFormats[0].Width)
                {
                    biggestDevice = uccSipVideoDevice;
                    continue;
                }
                if ((uccSipVideoDevice.VideoFormats[0].Width == biggestDevice.VideoFormats[0].Width) &&
                    (uccSipVideoDevice.VideoFormats[0].Height > biggestDevice.VideoFormats[0].Height))
                {
                    biggestDevice = uccSipVideoDevice;
                    continue;
                }
            }

            if (biggestDevice != null)
            {
                width = biggestDevice.VideoFormats[0].Width;
                height = biggestDevice.VideoFormats[0].Height;
                m_sipClient.SetDefaultVideoFormat(width, height, fps, 1, bpsMax, bpsMax, true);
                return;
            }

            // Without a usable screen device the size follows the quality level. Lowest and any
            // unlisted level get 352x288, low and medium get 720x480, high gets 1280x720 and
            // highest gets 1920x1080.
            try
            {
                switch (uccVideoQuality)
                {
                    case UccVideoQuality.UccVideoLowest:
                        width = 352;
                        height = 288;
                        break;
                    case UccVideoQuality.UccVideoLow:
                        width = 720;
                        height = 480;
                        break;
                    case UccVideoQuality.UccVideoMedium:
                        width = 720;
                        height = 480;
                        break;
                    case UccVideoQuality.UccVideoHigh:
                        width = 1280;
                        height = 720;
                        break;
                    case UccVideoQuality.UccVideoHighest:
                        width = 1920;
                        height = 1080;
                        break;
                    default:
                        width = 352;
                        height = 288;
                        break;
                }
                m_sipClient.SetDefaultVideoFormat(width, height, fps, 1, bpsMax, bpsMax, false);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("ChangeVideoFormat", ex);
            }
        }

        /// <summary>
        /// -1 stands for both an empty id and a UCI call with no SIP record, so callers must test
        /// for it before using the value.
        /// </summary>
        private int GetPjSuaCallIdFromUciCallId(string uciCallId)
        {
            if (string.IsNullOrEmpty(uciCallId))
                return -1;

            var sipCallInfo = GetSipCallInfoFromUciCallId(uciCallId);
            if (sipCallInfo == null)
                return -1;
            return sipCallInfo.PjSuaCallId;
        }

        /// <summary>
        /// The dictionary is checked first. On a miss, the active SIP calls are scanned for the
        /// first record whose UciCallId matches, which covers records the dictionary lacks. Returns
        /// null for an empty id or when nothing matches.
        /// </summary>
        private UccSipCallInfo GetSipCallInfoFromUciCallId(string uciCallId)
        {
            if (string.IsNullOrEmpty(uciCallId))
                return null;
            lock (m_activeCallsLock)
            {
                UccSipCallInfo sipCallInfo;
                if (m_uciCallId2SipCallInfoDictionary.TryGetValue(uciCallId, out sipCallInfo))
                {
                    return sipCallInfo;
                }
                foreach (var sci in m_activeSipCalls)
                {
                    if (sci.UciCallId != uciCallId)
                        continue;
                    return sci;
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the id equals the tracked video call. With nothing tracked the answer is
        /// false, even for an empty argument.
        /// </summary>
        internal bool HasVideo(string uciCallId)
        {
            if (string.IsNullOrEmpty(m_currentVideoCallUciCallId))
            {
                return false;
            }
            return m_currentVideoCallUciCallId == uciCallId;
        }

        /// <summary>
        /// Acts only for the call that holds video. On hangup both flags are false, so RemoveVideo
        /// only clears the tracking and does not ask the SIP client to stop video.
        /// </summary>
        public void RemoveVideoIfRequired(string uciCallId, bool isFromHangup = false)
        {
            if (string.IsNullOrEmpty(m_currentVideoCallUciCallId))
                return;

            if (m_currentVideoCallUciCallId != uciCallId)
                return;

            RemoveVideo(m_currentVideoCallUciCallId, m_currentVideoCallSipCallId, !isFromHangup, !isFromHangup);
            // Blocks the calling thread for 250 ms after each removal.
            Thread.Sleep(250);
        }

        /// <summary>
        /// Looks for the first active SIP call that matches sipCallId (any call when it is null or
        /// empty) and is connecting or confirmed. That call's tracking is cleared and the search
        /// ends. If no such call exists, the tracking fields stay as they were.
        /// </summary>
        internal void RemoveVideo(string uciCallId, string sipCallId, bool pauseRtpVideo, bool sendStillImage)
        {
            m_logger.Info("RemoveVideo from UCI call {0}, SIP call {1}", uciCallId, sipCallId);
            if (m_sipClient == null)
                return;

            try
            {
                lock (m_activeCallsLock)
                {
                    foreach (var sipCallInfo in m_activeSipCalls)
                    {
                        m_logger.Trace("SIP Call {0}, ID: {1}, state: {2}, reason: {3}", sipCallInfo.PjSuaCallId, sipCallInfo.SipCallId, sipCallInfo.PjSuaCallState, sipCallInfo.PjSuaCallReason);
                        if (!string.IsNullOrEmpty(sipCallId) && (sipCallId != sipCallInfo.SipCallId))
                            continue;
                        // Only remove video for certain calls.
                        switch (sipCallInfo.PjSuaCallState)
                        {
                            case CallStates.UCC_PJSIP_INV_STATE_NULL: // UNKNOWN
                            case CallStates.UCC_PJSIP_INV_STATE_CALLING: // CALLING
                            case CallStates.UCC_PJSIP_INV_STATE_INCOMING: // INCOMING
                            case CallStates.UCC_PJSIP_INV_STATE_EARLY: // EARLY
                            case CallStates.UCC_PJSIP_INV_STATE_DISCONNECTED: // DISCONNECTED
                                break;
                            // Remove video if SIP call is confirmed / connected / happening now.
                            case CallStates.UCC_PJSIP_INV_STATE_CONNECTING: // CONNECTING
                            case CallStates.UCC_PJSIP_INV_STATE_CONFIRMED: // CONFIRMED
                                {
                                    UccUtils.WriteSupportLog(string.Format("RemoveVideo from SIP call: {0}", sipCallInfo.SipCallId));
                                    try
                                    {
                                        m_currentVideoCallSipCallId = string.Empty;
                                        m_currentVideoCallUciCallId = string.Empty;
                                        // The SIP client is asked to drop video only when at least
                                        // one flag is set, and sendStillImage is passed through as
                                        // given. Example: pause true and still false call
                                        // RemoveVideo(id, false); both false skip the call.
                                        if (pauseRtpVideo | sendStillImage)
                                            m_sipClient.RemoveVideo(sipCallInfo.PjSuaCallId, sendStillImage);
                                    }
                                    catch (Exception exception)
                                    {
                                        m_logger.ErrorException("RemoveVideo", exception);
                                    }
                                    return;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("RemoveVideo", ex);
            }
        }

        /// <summary>
        /// Width and height go to the SIP client by reference and come back as it leaves them. Any
        /// exception, including one from a null SIP client, is logged and the method returns 0.
        /// </summary>
        internal int ShowPreviewWindow(int captureDeviceId, ref int width, ref int height)
        {
            var returnValue = 0;
            try
            {
                returnValue = m_sipClient.ShowPreviewWindow(captureDeviceId, ref width, ref height);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }
            return returnValue;
        }

        internal void ClosePreviewWindow(int captureDeviceId)
        {
            try
            {
                m_sipClient.ClosePreviewWindow(captureDeviceId);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }
        }

        /// <summary>
        /// This overload takes no capture device; as in the one above, failures are only logged.
        /// </summary>
        internal void ClosePreviewWindow()
        {
            try
            {
                m_sipClient.ClosePreviewWindow();
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }
        }

        /// <summary>
        /// Only queues HandleSipVideoStateChangedEvent through EnqueueSequentialEvent, with every
        /// argument captured. An exception from queuing is logged rather than passed back.
        /// </summary>
        private void SipUserAgent_SipVideoStateChangedEvent(int accountId, string sipCallId, int hWndPeer, int width, int height, bool receivingVideo, int captureDevice, bool transmittingVideo, bool justReceivedRtpData)
        {
            // Set peer video window width and height.
            try
            {
                EnqueueSequentialEvent(() => { HandleSipVideoStateChangedEvent(accountId, sipCallId, hWndPeer, width, height, receivingVideo, captureDevice, transmittingVideo, justReceivedRtpData); }, "OnSipVideoStateChangedEvent");
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }
        }

        /// <summary>
        /// Applies a SIP video event to the SIP record and then to its UCI call, all under
        /// m_activeCallsLock. Events for unknown SIP calls are dropped. Records with no UCI call
        /// id, or whose UCI call is unknown, are still updated, but nothing is published.
        /// </summary>
        private void HandleSipVideoStateChangedEvent(int accountId, string sipCallId, int hWndPeer, int width, int height, bool receivingVideo, int captureDevice, bool transmittingVideo, bool justReceivedRtpData)
        {
            m_logger.Info("Video state changed. Call: {0}. Peer video window handle: {1}, width: {5}, height: {6}, receiving: {2}, capture device: {3}, transmitting: {4}, just received RTP data: {7}", sipCallId, hWndPeer, receivingVideo, captureDevice, transmittingVideo, width, height, justReceivedRtpData);
            lock (m_activeCallsLock)
            {
                UccSipCallInfo sipCallInfo = null;
                if (!m_sipCallId2SipCallInfoDictionary.TryGetValue(sipCallId, out sipCallInfo))
                {
                    m_logger.Trace(string.Format("SipCall {0} not yet in dictionary, cannot update video state.", sipCallId));
                    return;
                }
                // A new size is stored only when both width and height are non-zero; otherwise the
                // last stored size for this SIP call is reused. Example: an event with 640x480 is
                // stored, and a later 0x0 or 640x0 event reports 640x480 again. With no stored
                // size the zeros pass through.
                if ((width != 0) && (height != 0))
                {
                    m_lastKnownVideoSizeDictionary[sipCallId] = new Size(width, height);
                }
                else
                {
                    Size videoSize;
                    if (m_lastKnownVideoSizeDictionary.TryGetValue(sipCallId, out videoSize))
                    {
                        width = videoSize.Width;
                        height = videoSize.Height;
                        m_logger.Info(string.Format("Use last known size: {0}x{1}", width, height));
                    }
                }
                sipCallInfo.PeerVideoWindowHandle = hWndPeer;
                sipCallInfo.PeerVideoWidth = width;
                sipCallInfo.PeerVideoHeight = height;
                sipCallInfo.ReceivingVideo = receivingVideo;
                sipCallInfo.VideoCaptureDevice = captureDevice;
                sipCallInfo.TransmittingVideo = transmittingVideo;
                // Once any event reports fresh RTP data, ReceivedVideoRtp stays true for the call.
                if (justReceivedRtpData)
                    sipCallInfo.ReceivedVideoRtp = true;

                if (string.IsNullOrEmpty(sipCallInfo.UciCallId))
                {
                    m_logger.Trace(string.Format("SipCall {0} does not contain UCI Call ID, cannot update video state.", sipCallId));
                    return;
                }
                UccCallInternal uccCall = null;
                if (!m_uciCallIdDictionary.TryGetValue(sipCallInfo.UciCallId, out uccCall))
                {
                    m_logger.Trace(string.Format("SipCall {0} referes to unknown UCI Call ID {1}, cannot update video state.", sipCallId, sipCallInfo.UciCallId));
                    return;
                }
                m_logger.Trace("Update UCI call {0} with video state from SIP call {1}", uccCall.UciCallId, sipCallId);
                // The UCI call counts as receiving video only when the SIP layer says so and RTP
                // data has arrived at least once.
                uccCall.UpdateVideoMediaState(hWndPeer, width, height, receivingVideo && sipCallInfo.ReceivedVideoRtp, captureDevice, transmittingVideo);
                var callEventParams = uccCall.GetCallEventParams();
                ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(callEventParams));

                // The same event parameters also go to the TAPI link when one exists; without a
                // link the method ends after queuing the event.
                var uccTapiLink = m_serverConnection.m_uccTapiLink;
                if (uccTapiLink == null)
                    return;
                uccTapiLink.SendCallStateEvent(callEventParams);
            }
        }
    }
}
