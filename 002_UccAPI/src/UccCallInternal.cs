/*
 * Mirrors one call reported by the UCI layer and adds data from the local SIP phone. The
 * constructor resets the state through Init and then applies the first UCI snapshot through
 * Update(Call). Later UCI snapshots arrive through the same method. CCBS state, SIP call info, the
 * local SIP call link and video state arrive through the other Update overloads, SetLocalSipCallId
 * and UpdateVideoMediaState. A connected state reported by UCI is held back as untrusted until SIP
 * call ids, channel names, a local SIP call or TrustState confirm it, so CallState can lag
 * UntrustedCallState. Update(Call), Update(SipCallInfo) and SetLocalSipCallId end in WriteToLog,
 * which writes a support log snapshot only when its text changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NLog;
using UccSipPhone;
using UccNlog;

namespace UccAPI
{
    /// <summary>
    /// Represents a call in progress.
    /// </summary>
    internal class UccCallInternal
    {
        /**
         * Use string.IsNullOrEmpty to check if a value is set.
         */
        private bool m_trustConnectedState = false;
        private string m_avatarHash;
        private string m_calledName;
        private string m_calledNumber;
        private bool m_isCaller;
        private string m_callerName;
        private string m_callerNumber;
        private string m_forwarderName;               // Name of the last caller leaving the peer
        private string m_forwarderNumber;             // Number of the last caller leaving the peer
        /// <summary>
        /// Converted forms of m_forwarderNumber produced by m_phoneNumberConverter. They are
        /// recomputed only when the forwarder number text changes and are set to empty strings when
        /// it is empty.
        /// </summary>
        private string m_forwarderNumberWithoutPublicAccessPrefix;
        private string m_forwarderNumberWithoutOwnCountryCode;
        private string m_forwarderNumberCanonical;
        private string m_forwarderNumberTapi;        // telephony format of the forwarder number
        private UccForwardType m_forwardType;
        private string m_ownNumber;
        private string m_ownNumberTapi;        // telephony format of the own number
        private string m_peerNumber;           // PCX based number notation
        /// <summary>
        /// Converted forms of m_peerNumber. Update recomputes them only when the peer number text
        /// differs from the previous snapshot, and clears them when the number is empty.
        /// </summary>
        private string m_peerNumberWithoutPublicAccessPrefix;
        private string m_peerNumberWithoutOwnCountryCode;
        private string m_peerNumberCanonical;
        private string m_peerNumberTapi;    // telephony format od the peer number
        /// <summary>
        /// True when the UCI snapshot carried a non-empty peer name. PeerName then prefers that
        /// name over m_resolvedPeerName.
        /// </summary>
        private bool m_hasPeerName;
        /// <summary>
        /// Name and image path stored by SetResolvedPeerName for the current canonical peer number.
        /// Update clears both when the peer number changes or becomes empty, so a result for an
        /// earlier peer is not shown.
        /// </summary>
        private string m_resolvedPeerName;
        private string m_resolvedPeerImagePath;
        /// <summary>
        /// Sticky flag. It is set the first time the visible call state is connected-like, together
        /// with m_connectedTimestamp, and only Init clears it.
        /// </summary>
        private bool m_wasConnected;
        private bool m_isCcbsCall;
        /// <summary>
        /// Set by Update(CcbsCall) when the CCBS state is CCBS_POSSIBLE. While it is true,
        /// Update(Call) leaves the caller, called, avatar and Jabber id fields as they were.
        /// </summary>
        private bool m_isBusyAndCcbsPossible;
        private UccCcbsCallState m_ccbsCallState;
        /// <summary>
        /// Filled by Update(SipCallInfo) from the same SIP reason value as m_pjSuaCallReason.
        /// </summary>
        private int m_callReason = 0;
        private int m_asteriskCause = 0;
        private int m_pjSuaCallState = 0;
        private int m_pjSuaCallReason = 0;
        private DateTime m_createdTimestamp = DateTime.Now;
        private DateTime m_connectedTimestamp;
        private string m_doorlineCamUrl;
        private string m_doorlineDtmfCode;
        private int m_doorlineImageProviderId = 0;
        private string m_groupId;
        private bool m_isGroupCall;
        private string m_uciCallId;
        private string m_referenceCallForConsultation;
        private bool m_isConsultationCall = false;
        private string m_conferenceRoomId;
        /// <summary>
        /// Sticky flag: once any snapshot carried a conference room id, it stays true even after
        /// the room id becomes empty again.
        /// </summary>
        private bool m_isOrWasConferenceCall;
        private bool m_isConferenceAdmin;
        private string m_peerJabberId;
        private bool m_isRecorded;
        private bool m_isRecorder;
        private bool m_isRecordOwner;
        /// <summary>
        /// m_callState is what callers see and m_untrustedCallState is the last state converted
        /// from UCI. The two differ only while a connected report is held back, for example
        /// CallState Incoming while UCI says Connected.
        /// </summary>
        private UccCallState m_callState;
        private UccCallState m_untrustedCallState;
        private HashSet<string> m_sipCallIds;               // Related by the CallInfoListener:Updates
        private string m_localSipDeviceId;
        private HashSet<string> m_channelNames;      // SIP channel names related to the call, the local channel is the own SIP device id
        private string m_channelNamesForTrace;       // values from m_channelNames are copied to here, so the cache doesn't need to be locked fpr tracing
        private HashSet<string> m_phoneNames;        // SIP channel names related to the call, other than the own phone
        private string m_phoneNamesForTrace;         // values from m_phoneNames are copied to here, so the cache doesn't need to be locked fpr tracing
        /// <summary>
        /// True when the local SIP device id occurs in the joined channel names; it is recomputed
        /// on every Update(Call).
        /// </summary>
        private bool m_hasLocalChannel;
        private bool m_isSipCallMuted;
        /// <summary>
        /// Last non-blank asserted identity header value seen on the SIP side; blank values from
        /// later updates do not clear it.
        /// </summary>
        private string m_assertedIdentity = String.Empty;
        private string m_localSipCallId;            // This call has a matching phone instance call with this SIP id
        private bool m_canAcceptSwitchPhoneCall;
        private int m_hWndPeerVideo;
        private int m_videoWidth;
        private int m_videoHeight;
        private bool m_receivingVideo;
        private int m_videoCaptureDevice;
        private bool m_transmittingVideo;
        private UccPhoneNumberConverter m_phoneNumberConverter;
        /// <summary>
        /// Selects which converted number form is copied into the *Tapi fields. Any value other
        /// than Canonical, International or National leaves those fields unchanged.
        /// </summary>
        private UccPhoneNumberFormat m_tapiPhoneNumberFormat;
        private readonly Logger m_logger;
        /// <summary>
        /// Hash of the last snapshot text written by WriteToLog, used to suppress repeating an
        /// identical snapshot.
        /// </summary>
        private int m_lastLogMessageHash;
        private List<UccConferenceCallInternal> m_conferenceCalls;
        private object m_callInfoLock = new object();
        private string m_ownNumberWithoutPublicAccessPrefix = string.Empty;
        private string m_ownNumberWithoutOwnCountryCode = string.Empty;
        private string m_ownNumberCanonical = string.Empty;
        private string m_ownName = string.Empty;
        private string m_peerName = string.Empty;

        internal UccCallInternal(de.cyteren.integration.uci.java.v30.types.Call uciCall,
                                 UccPhoneNumberConverter phoneNumberConverter, string localSipDeviceId,
                                 UccPhoneNumberFormat tapiPhoneNumberFormat, bool isHeadlessClient, string loggerName)
        {
            // Must be set first because it chooses the logger: a named logger for headless
            // clients, the class logger otherwise.
            IsHeadlessClient = isHeadlessClient;
            m_logger = (IsHeadlessClient) ? LogManager.GetLogger(loggerName) : LogManager.GetCurrentClassLogger();
            m_phoneNumberConverter = phoneNumberConverter;
            m_localSipDeviceId = localSipDeviceId;
            m_tapiPhoneNumberFormat = tapiPhoneNumberFormat;

            // Init must run before Update: Update clears m_sipCallIds and reads
            // m_channelNamesForTrace, and Init creates both.
            Init();

            // The first snapshot always starts from the empty state, so the peerChanged result is
            // not needed here and is discarded.
            bool peerChanged;
            Update(uciCall, out peerChanged);
        }

        /// <summary>
        /// Records the CCBS state. Only CCBS_POSSIBLE sets m_isBusyAndCcbsPossible and any other
        /// state clears it, so a later Update(Call) resumes copying caller and called data once
        /// CCBS moves on. Unlike the other updates, it writes no log snapshot.
        /// </summary>
        internal void Update(de.cyteren.integration.uci.java.v30.types.CcbsCall ccbsCall)
        {
            de.cyteren.integration.uci.java.v30.values.CcbsCallState uciCcbsCallState = ccbsCall.getCcbsCallState();
            m_ccbsCallState = UccUtils.ConvertCcbsCallState(uciCcbsCallState);
            if (m_ccbsCallState == UccCcbsCallState.CCBS_POSSIBLE)
            {
                m_isBusyAndCcbsPossible = true;
            }
            else
            {
                m_isBusyAndCcbsPossible = false;
            }

        }

        /// <summary>
        /// Applies one UCI call snapshot. The previous peer, own and forwarder values are captured
        /// first, so number conversions run only on change and peerChanged can be computed at the
        /// end. Any exception is logged and swallowed. Fields assigned before the failing step keep
        /// their new values, and peerChanged stays false because it is set only at the end.
        /// </summary>
        internal void Update(de.cyteren.integration.uci.java.v30.types.Call uciCall, out bool peerChanged)
        {
            peerChanged = false;

            // Taken once so that the connected timestamp below refers to the moment this snapshot
            // was processed.
            DateTime updateTimestamp = DateTime.Now;

            try
            {
                string prevPeerNumber = m_peerNumber;
                string prevPeerName = m_peerName;
                string prevOwnNumber = m_ownNumber;
                string prevForwarderNumber = m_forwarderNumber;

                // BUG in Cyteren: the list contains empty Strings instead of null sometimes
                java.util.List sipCallIds = uciCall.getSipCallIds();
                // Cleared on every update, even when UCI sends no list, so the set holds only ids
                // from the current snapshot. Blank ids and repeats are dropped.
                m_sipCallIds.Clear();
                if (sipCallIds != null)
                {
                    for (int i = 0; i < sipCallIds.size(); i++)
                    {
                        String idStr = (String)sipCallIds.get(i);
                        if (!string.IsNullOrEmpty(idStr) && !m_sipCallIds.Contains(idStr))
                        {
                            m_sipCallIds.Add(idStr);
                        }
                    }
                }

                java.util.List channelNames = uciCall.getChannelNames();
                // Unlike the SIP call ids, channel names are replaced only when UCI sends a list.
                // A null list keeps the previous names and trace text.
                if (channelNames != null)
                {
                    m_channelNames.Clear();
                    m_channelNamesForTrace = string.Empty;
                    for (int i = 0; i < channelNames.size(); i++)
                    {
                        String channelName = (String)channelNames.get(i);
                        if (!string.IsNullOrEmpty(channelName))
                        {
                            if (string.IsNullOrEmpty(m_channelNamesForTrace))
                            {
                                m_channelNamesForTrace = channelName;
                            }
                            else
                            {
                                // Builds trace text such as "a, b, c" in list order. The trace
                                // keeps repeated names, while the set below stores each name once.
                                m_channelNamesForTrace = string.Format("{0}, {1}", m_channelNamesForTrace, channelName);
                            }
                            m_channelNames.Add(channelName);
                        }
                    }
                }
                // Count of the current set, which may still come from an earlier snapshot when
                // this one had no channel list.
                var channelNamesCount = m_channelNames.Count;

                // A substring test on the joined trace text. With device id "201", a channel named
                // "PJSIP/201-0001" sets the flag.
                m_hasLocalChannel = !string.IsNullOrEmpty(m_localSipDeviceId) && m_channelNamesForTrace.Contains(m_localSipDeviceId);

                // The converted UCI state is always stored as the untrusted state. The logic below
                // decides whether callers see it.
                m_untrustedCallState = UccUtils.ConvertCallState(uciCall.getState());
                // Once trust is on, every later state is shown as reported; only Init switches
                // trust off again.
                if (m_trustConnectedState)
                {
                    m_callState = m_untrustedCallState;
                }
                else
                {
                    switch (m_untrustedCallState)
                    {
                        // Any of these states is shown as reported and also switches trust on for
                        // all later updates of this call.
                        case UccCallState.CallStateRinging:
                        case UccCallState.CallStateRingback:
                        case UccCallState.CallStateParked:
                        case UccCallState.CallStateConferenceActive:
                        case UccCallState.CallStateLoginLogout:
                        case UccCallState.CallStateVoicemailLinked:
                        case UccCallState.CallStateVoicemailMain:
                        case UccCallState.CallStateConsult:
                        case UccCallState.CallStateConferenceConsult:
                        case UccCallState.CallStateConferenceInactive:
                        case UccCallState.CallStateCCBS:
                            m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Trust call state {0}", m_untrustedCallState);
                            m_trustConnectedState = true;
                            m_callState = m_untrustedCallState;
                            break;
                        case UccCallState.CallStateConnected:
                            // OutgoingCall provides this state prematurely, we check for sipCallIds, channelNames
                            if (m_sipCallIds.Count > 0)
                            {
                                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Linked to {1} SIP calls -> trust call state {0}", m_untrustedCallState, m_sipCallIds.Count);
                                m_trustConnectedState = true;
                                m_callState = m_untrustedCallState;
                            }
                            else if (m_channelNames.Count > 0)
                            {
                                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Linked to {1} channels -> trust call state {0}", m_untrustedCallState, channelNamesCount);
                                m_trustConnectedState = true;
                                m_callState = m_untrustedCallState;
                            }
                            else
                            {
                                // Neither SIP ids nor channels link the call yet, so the visible
                                // state is kept. NeedsReEvaluationOfConnectedState reports true
                                // until trust is gained. Example: a first snapshot saying
                                // Connected with no links gives CallState Incoming and
                                // UntrustedCallState Connected.
                                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Not linked to SIP calls -> don't trust call state {0}", m_untrustedCallState);
                                if (m_callState == UccCallState.CallStateNone)
                                {
                                    // first update, we know nothing about this call -> better anything instead of none
                                    m_callState = UccCallState.CallStateIncoming;
                                }
                            }
                            break;
                        // The remaining states, such as incoming, outgoing and hangup, are shown
                        // without switching trust on, so a later premature connected report can
                        // still be held back.
                        default:
                            m_callState = m_untrustedCallState;
                            break;
                    }
                }
                // check if the call is busy but CCBS is possible
                // if this is the case we do not update any properties
                // because CCBS will take over the state and other properties.
                // We only kee all all updates of the call state!
                if (m_isBusyAndCcbsPossible == false)
                {
                    m_isCaller = uciCall.isCaller().booleanValue();
                    m_avatarHash = uciCall.getAvatarHash();
                    m_peerJabberId = uciCall.getJabberId();
                    m_calledName = uciCall.getCalledName().Trim();
                    m_calledNumber = uciCall.getCalledNumber().Trim();
                    m_callerName = uciCall.getCallerName().Trim();
                    m_callerNumber = uciCall.getCallerNumber().Trim();
                }

                // For parked calls only the peer is assigned, taken from the same side that
                // otherwise supplies the own number. The own number and name keep their previous
                // values.
                if (m_callState == UccCallState.CallStateParked)
                {
                    // for parked calls called/caller name seem to be switched
                    if (m_isCaller)
                    {
                        m_peerNumber = m_callerNumber;
                        m_peerName = m_callerName;
                    }
                    else
                    {
                        m_peerNumber = m_calledNumber;
                        m_peerName = m_calledName;
                    }
                }
                else
                {
                    // Normal case: when m_isCaller is set the own side is the caller, so own and
                    // peer come from opposite ends. Example: a call from 201 to 0301234 gives own
                    // 201 and peer 0301234.
                    if (m_isCaller)
                    {
                        m_ownNumber = m_callerNumber;
                        m_ownName = m_callerName;
                        m_peerNumber = m_calledNumber;
                        m_peerName = m_calledName;
                    }
                    else
                    {
                        m_ownNumber = m_calledNumber;
                        m_ownName = m_calledName;
                        m_peerNumber = m_callerNumber;
                        m_peerName = m_callerName;
                    }
                }

                // Only the UCI name counts here; a resolved name never sets this flag.
                m_hasPeerName = !string.IsNullOrEmpty(m_peerName);

                // An empty peer number clears every derived form and the resolution result. The
                // TAPI peer number is then refreshed below from these cleared values.
                if (string.IsNullOrEmpty(m_peerNumber))
                {
                    m_peerNumberWithoutPublicAccessPrefix = string.Empty;
                    m_peerNumberWithoutOwnCountryCode = string.Empty;
                    m_peerNumberCanonical = string.Empty;
                    m_resolvedPeerName = string.Empty;
                    m_resolvedPeerImagePath = string.Empty;
                }
                else if (m_peerNumber != prevPeerNumber)
                {
                    m_phoneNumberConverter.ConvertPhoneNumber(m_peerNumber, UccPhoneNumberSource.IsUciCallerId,
                        out m_peerNumberWithoutPublicAccessPrefix, out m_peerNumberWithoutOwnCountryCode,
                        out m_peerNumberCanonical);
                    // A new peer invalidates the earlier resolution. SetResolvedPeerName fills
                    // these fields again only for the new canonical number.
                    m_resolvedPeerName = string.Empty;
                    m_resolvedPeerImagePath = string.Empty;
                }

                // Same scheme as for the peer. On parked calls m_ownNumber is unchanged, so this
                // branch keeps the earlier conversion.
                if (string.IsNullOrEmpty(m_ownNumber))
                {
                    m_ownNumberWithoutPublicAccessPrefix = string.Empty;
                    m_ownNumberWithoutOwnCountryCode = string.Empty;
                    m_ownNumberCanonical = string.Empty;
                }
                else if (m_ownNumber != prevOwnNumber)
                {
                    m_phoneNumberConverter.ConvertPhoneNumber(m_ownNumber, UccPhoneNumberSource.IsUciCallerId,
                        out m_ownNumberWithoutPublicAccessPrefix, out m_ownNumberWithoutOwnCountryCode,
                        out m_ownNumberCanonical);
                }

                // Copies the configured form into the TAPI fields. For example, National copies
                // the numbers without the own country code.
                switch (m_tapiPhoneNumberFormat)
                {
                    case UccPhoneNumberFormat.PhoneNumberCanonical:
                        m_peerNumberTapi = m_peerNumberCanonical;
                        m_ownNumberTapi = m_ownNumberCanonical;
                        break;
                    case UccPhoneNumberFormat.PhoneNumberInternational:
                        m_peerNumberTapi = m_peerNumberWithoutPublicAccessPrefix;
                        m_ownNumberTapi = m_ownNumberWithoutPublicAccessPrefix;
                        break;
                    case UccPhoneNumberFormat.PhoneNumberNational:
                        m_peerNumberTapi = m_peerNumberWithoutOwnCountryCode;
                        m_ownNumberTapi = m_ownNumberWithoutOwnCountryCode;
                        break;
                }

                // Forwarder data is read on every update, including while the call is busy and
                // CCBS is possible.
                m_forwarderName = uciCall.getForwarderCallerIdName().Trim();
                m_forwarderNumber = uciCall.getForwarderCallerIdNumber().Trim();
                m_forwardType = UccUtils.ConvertForwardType(uciCall.getForwardType());
                if (string.IsNullOrEmpty(m_forwarderNumber))
                {
                    m_forwarderNumberWithoutPublicAccessPrefix = string.Empty;
                    m_forwarderNumberWithoutOwnCountryCode = string.Empty;
                    m_forwarderNumberCanonical = string.Empty;
                }
                else if (m_forwarderNumber != prevForwarderNumber)
                {
                    m_phoneNumberConverter.ConvertPhoneNumber(m_forwarderNumber, UccPhoneNumberSource.IsUciCallerId,
                        out m_forwarderNumberWithoutPublicAccessPrefix, out m_forwarderNumberWithoutOwnCountryCode,
                        out m_forwarderNumberCanonical);
                }

                // The TAPI forwarder number follows the same format choice as the peer and own
                // numbers above.
                switch (m_tapiPhoneNumberFormat)
                {
                    case UccPhoneNumberFormat.PhoneNumberCanonical:
                        m_forwarderNumberTapi = m_forwarderNumberCanonical;
                        break;
                    case UccPhoneNumberFormat.PhoneNumberInternational:
                        m_forwarderNumberTapi = m_forwarderNumberWithoutPublicAccessPrefix;
                        break;
                    case UccPhoneNumberFormat.PhoneNumberNational:
                        m_forwarderNumberTapi = m_forwarderNumberWithoutOwnCountryCode;
                        break;
                }

                // The doorline URL and DTMF code are taken as reported. The image provider id is
                // read only when a URL is present.
                m_doorlineCamUrl = uciCall.getDoorlineCamUrl();
                m_doorlineDtmfCode = uciCall.getDoorlineDtmfCode();
                if (!string.IsNullOrEmpty(m_doorlineCamUrl))
                {
                    // A failure while reading the provider id is ignored, and the id keeps its
                    // previous value.
                    try
                    {
                        m_doorlineImageProviderId = uciCall.getDoorlineImageProviderId().intValue();
                    }
                    catch (Exception )
                    {
                        // ignore the exception
                    }
                }

                // Group, id and consultation fields are overwritten on every snapshot, including
                // UciCallId, so a value set through its setter lasts only until the next
                // Update(Call).
                m_groupId = uciCall.getGroupId();
                m_isGroupCall = uciCall.isGroupCall();
                m_uciCallId = uciCall.getId();

                m_referenceCallForConsultation = uciCall.getReferenceOfConsultation();
                m_isConsultationCall = uciCall.isConsultationCall();

                m_conferenceRoomId = uciCall.getConferenceRoomId();
                m_isOrWasConferenceCall = m_isOrWasConferenceCall || !string.IsNullOrEmpty(m_conferenceRoomId);
                m_isConferenceAdmin = uciCall.isConferenceAdmin();

                // Peer names are handled like channel names. A null list keeps the previous set
                // and trace text, and the trace keeps repeated names while the set does not.
                java.util.List peerNames = uciCall.getPeerNames();
                if (peerNames != null)
                {
                    m_phoneNames.Clear();
                    m_phoneNamesForTrace = string.Empty;
                    for (int i = 0; i < peerNames.size(); i++)
                    {
                        String peerName = (String)peerNames.get(i);
                        if (!string.IsNullOrEmpty(peerName))
                        {
                            if (string.IsNullOrEmpty(m_phoneNamesForTrace))
                            {
                                m_phoneNamesForTrace = peerName;
                            }
                            else
                            {
                                m_phoneNamesForTrace = string.Format("{0}, {1}", m_phoneNamesForTrace, peerName);
                            }
                            m_phoneNames.Add(peerName);
                        }
                    }
                }

                m_isRecorded = uciCall.isRecorded().booleanValue();
                m_isRecorder = uciCall.isRecorder().booleanValue();
                m_isRecordOwner = uciCall.isRecordOwner().booleanValue();

                // The connected timestamp is set only once, on the first update whose visible
                // state is connected-like. A held-back connected report that is still shown as
                // another state does not count.
                if (!m_wasConnected)
                {
                    // possible connected states indicating that a call is connected
                    switch (m_callState)
                    {
                        case UccCallState.CallStateConnected:
                        case UccCallState.CallStateConferenceActive:
                        case UccCallState.CallStateLoginLogout:
                        case UccCallState.CallStateVoicemailMain:
                        case UccCallState.CallStateConsult:
                        case UccCallState.CallStateConferenceConsult:
                        case UccCallState.CallStateConferenceInactive:
                            {
                                m_wasConnected = true;
                                m_connectedTimestamp = updateTimestamp;
                                // UCI reports the elapsed duration in milliseconds, and
                                // subtracting it backdates the start. Example: processed at
                                // 10:00:30 with duration 30000 gives 10:00:00. A duration of 0 or
                                // less keeps the processing time.
                                long duration = uciCall.getDuration();
                                if (duration > 0)
                                {
                                    TimeSpan durationValue = TimeSpan.FromMilliseconds(duration);
                                    m_connectedTimestamp -= durationValue;
                                }
                                break;
                            }
                    }
                }

                // Sticky: once the visible state has been CCBS, the call stays marked as a CCBS
                // call.
                if (m_callState == UccCallState.CallStateCCBS)
                {
                    m_isCcbsCall = true;
                }

                // A change in either the peer number or the UCI peer name reports peerChanged; the
                // resolved name plays no part.
                if (prevPeerNumber != m_peerNumber)
                {
                    peerChanged = true;
                }
                if (prevPeerName != m_peerName)
                {
                    peerChanged = true;
                }

                WriteToLog();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Caught exception", e);
            }
        }

        /// <summary>
        /// Links this call to the phone instance's SIP call. For a non-empty id on a call that is
        /// not yet trusted and not auto-answered, the held-back UCI state becomes visible and trust
        /// is switched on. An auto-answered call keeps waiting for other confirmation, and an empty
        /// id only clears the link.
        /// </summary>
        internal void SetLocalSipCallId(string sipId, bool autoAnswer)
        {
            m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "UCI Call: {0}, local SIP Call: {1}", m_uciCallId, sipId);

            m_localSipCallId = sipId;

            // If the phone instance makes a call, it reports CallStateConnected too early
            if (!string.IsNullOrEmpty(sipId) && !m_trustConnectedState && !autoAnswer)
            {
                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Call state {0} -> trust state", m_callState);
                m_callState = m_untrustedCallState;
                m_trustConnectedState = true;
            }
            WriteToLog();
        }

        /// <summary>
        /// Copies SIP-side status into this call. CanAcceptSwitchPhone is true only while the SIP
        /// call carries a switch-phone UCI id and is in the early invite state with a ringing
        /// status; any other combination clears it.
        /// </summary>
        internal void Update(UccSipCallInfo sipCallInfo)
        {
            m_pjSuaCallState = sipCallInfo.PjSuaCallState;
            m_pjSuaCallReason = sipCallInfo.PjSuaCallReason;

            m_asteriskCause = sipCallInfo.AsteriskHangupCauseCode;
            m_callReason = sipCallInfo.PjSuaCallReason;

            // A blank header value keeps the last known asserted identity rather than erasing it.
            if (!string.IsNullOrWhiteSpace(sipCallInfo.AssertedIdentityHeaderValue))
            {
                m_assertedIdentity = sipCallInfo.AssertedIdentityHeaderValue;
            }

            // if the tx level of the local media port is 0 then the call is muted
            m_isSipCallMuted = (sipCallInfo.TxLevel == 0.0f);

            // check if the SIP call is ringing due to switch phone process
            if (!string.IsNullOrEmpty(sipCallInfo.UciCallIdSwitchPhone) && m_pjSuaCallState == CallStates.UCC_PJSIP_INV_STATE_EARLY && m_pjSuaCallReason == (int)UccSipStatusCode.UCC_PJSIP_SC_RINGING)
            {
                m_canAcceptSwitchPhoneCall = true;
            }
            else
            {
                m_canAcceptSwitchPhoneCall = false;
            }

            m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Update UCI call {0} with properties from SIP call {1}. Call reason: {2}, asterisk cause: {3}. Can accept switch phone: {4}",
                UciCallId, sipCallInfo.SipCallId, m_asteriskCause, m_callReason, m_canAcceptSwitchPhoneCall);

            // Received video counts only when the stack reports receiving and has also seen video
            // RTP.
            UpdateVideoMediaState(
                sipCallInfo.PeerVideoWindowHandle,
                sipCallInfo.PeerVideoWidth, sipCallInfo.PeerVideoHeight,
                sipCallInfo.ReceivingVideo && sipCallInfo.ReceivedVideoRtp,
                sipCallInfo.VideoCaptureDevice,
                sipCallInfo.TransmittingVideo);

            WriteToLog();
        }

        /// <summary>
        /// Stores the video media state. A width or height of 0 keeps the previous value, so the
        /// last known size survives updates that report none. The window handle, capture device and
        /// both flags are always overwritten.
        /// </summary>
        internal void UpdateVideoMediaState(int hWndPeer, int width, int height, bool receivingVideo, int captureDevice, bool transmittingVideo)
        {
            m_hWndPeerVideo = hWndPeer;
            if (width != 0)
            {
                m_videoWidth = width;
            }
            if (height != 0)
            {
                m_videoHeight = height;
            }
            m_receivingVideo = receivingVideo;
            m_videoCaptureDevice = captureDevice;
            m_transmittingVideo = transmittingVideo;
            if (m_receivingVideo || m_transmittingVideo)
            {
                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Peer video window handle: {0}, w: {4}, h: {5}, receiving: {1}, capture device: {2}, transmitting: {3}", 
                    m_hWndPeerVideo, m_receivingVideo, m_videoCaptureDevice, m_transmittingVideo, m_videoWidth, m_videoHeight);
            }
            else
            {
                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Peer video window handle: {0}, w: {4}, h: {5}, receiving: {1}, capture device: {2}, transmitting: {3}",
                    m_hWndPeerVideo, m_receivingVideo, m_videoCaptureDevice, m_transmittingVideo, m_videoWidth, m_videoHeight);
            }
        }

        /// <summary>
        /// Builds a multi-line snapshot of the call for the support log, and is skipped entirely
        /// unless Info logging is enabled. Optional lines appear only when relevant: forwarding
        /// when the type is not NONE, consultation and conference lines when set, and related SIP
        /// calls when any exist.
        /// </summary>
        private void WriteToLog()
        {
            if (!m_logger.IsInfoEnabled) return;

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(); builder.AppendLine();
            builder.AppendLine($"UCI Call ID: {m_uciCallId}");
            // The untrusted state is printed only when trust is off and it differs from the
            // visible state.
            if (m_trustConnectedState)
            {
                builder.AppendLine($"Call state: {m_callState}");
            }
            else if (m_callState == m_untrustedCallState)
            {
                builder.AppendLine($"Call state: {m_callState}");
            }
            else
            {
                builder.AppendLine($"Call state: {m_callState}, untrusted call state: {m_untrustedCallState}");
            }
            builder.AppendLine($"Asterisk cause: {m_asteriskCause}, SIP Call Reason: {m_callReason}");
            builder.AppendLine($"IsCaller: {m_isCaller}, Caller number: {m_callerNumber} name: {m_callerName}, Called number: {m_calledNumber} name: {m_calledName}");
            if (m_forwardType != UccForwardType.NONE)
            {
                builder.AppendLine($"Forward type: {m_forwardType}, Forwarded by {m_forwarderNumber} / {m_forwarderName}");
            }
            builder.AppendLine($"Avatar: {m_avatarHash}");
            builder.AppendLine($"JabberId: {m_peerJabberId}");
            builder.AppendLine($"Is recorded: {m_isRecorded}, is recorder: {m_isRecorder}, is record owner: {m_isRecordOwner}");
            if (m_isConsultationCall || !string.IsNullOrEmpty(m_referenceCallForConsultation))
            {
                builder.AppendLine($"Is consultation call: {m_isConsultationCall}, Reference: {m_referenceCallForConsultation}");
            }
            if (!string.IsNullOrEmpty(m_conferenceRoomId))
            {
                builder.AppendLine($"Conference room: {m_conferenceRoomId}");
            }
            builder.AppendLine($"Doorline URL: {m_doorlineCamUrl}, Doorline DTMF code: {m_doorlineDtmfCode}");
            builder.AppendLine($"Phone names: {m_phoneNamesForTrace}");
            builder.AppendLine($"Channels: {m_channelNamesForTrace}");
            builder.AppendLine($"Has local channel: {m_hasLocalChannel}");
            builder.AppendLine($"Local SIP call: {m_localSipCallId}");
            if ((m_sipCallIds != null) && (m_sipCallIds.Count > 0))
            {
                builder.AppendLine("Related SIP Calls:");
                foreach (String s in m_sipCallIds)
                {
                    builder.AppendLine($"  {s}");
                }
            }
            if (m_isSipCallMuted)
            {
                builder.AppendLine($"SIP call is muted");
            }

            string msg = builder.ToString();
            // Identical text yields the same hash, so a repeated snapshot produces only a short
            // "no change" line. A change in any printed field writes the full snapshot again.
            var hash = msg.GetHashCode();
            if (hash == m_lastLogMessageHash)
            {
                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "no change");
                return;
            }
            m_lastLogMessageHash = hash;
            UccUtils.WriteSupportLogWithUciCallId(UciCallId, msg);
        }

        /// <summary>
        /// Resets the call to its empty state: empty strings instead of null, CallStateNone for
        /// both states, new empty sets and no trust. The video capture device starts at -1, while
        /// the other numeric fields start at 0.
        /// </summary>
        private void Init()
        {
            m_trustConnectedState = false;
            m_conferenceCalls = new List<UccConferenceCallInternal>();
            m_avatarHash = string.Empty;
            m_calledName = string.Empty;
            m_calledNumber = string.Empty;
            m_isCaller = false;
            m_callerName = string.Empty;
            m_callerNumber = string.Empty;
            m_forwarderName = string.Empty;
            m_forwarderNumber = string.Empty;
            m_forwardType = UccForwardType.NONE;
            m_peerNumber = string.Empty;
            m_peerNumberWithoutPublicAccessPrefix = string.Empty;
            m_peerNumberWithoutOwnCountryCode = string.Empty;
            m_peerNumberCanonical = string.Empty;
            m_connectedTimestamp = new DateTime();
            m_wasConnected = false;
            m_isCcbsCall = false;
            m_isBusyAndCcbsPossible = false;
            m_ccbsCallState = UccCcbsCallState.CCBS_INACTIVE;
            m_callReason = 0;
            m_asteriskCause = 0;
            m_pjSuaCallState = 0;
            m_pjSuaCallReason = 0;
            m_doorlineCamUrl = string.Empty;
            m_doorlineDtmfCode = string.Empty;
            m_doorlineImageProviderId = 0;
            m_groupId = string.Empty;
            m_isGroupCall = false;
            m_uciCallId = string.Empty;
            m_conferenceRoomId = string.Empty;
            m_isOrWasConferenceCall = false;
            m_isConferenceAdmin = false;
            m_peerJabberId = string.Empty;
            m_isRecorded = false;
            m_isRecorder = false;
            m_isRecordOwner = false;
            m_callState = UccCallState.CallStateNone;
            m_untrustedCallState = UccCallState.CallStateNone;
            m_sipCallIds = new HashSet<string>();
            m_channelNames = new HashSet<string>();
            m_channelNamesForTrace = string.Empty;
            m_phoneNames = new HashSet<string>();
            m_hasLocalChannel = false;
            m_isSipCallMuted = false;
            m_canAcceptSwitchPhoneCall = false;
            m_hWndPeerVideo = 0;
            m_videoWidth = 0;
            m_videoHeight = 0;
            m_receivingVideo = false;
            m_videoCaptureDevice = -1;
            m_transmittingVideo = false;
            HangupCalled = false;
            m_referenceCallForConsultation = string.Empty;
            m_isConsultationCall = false;
        }

        #region Getter

        /// <summary>
        /// Maps the visible state, not the untrusted one, to a text looked up by key through
        /// UccUtils.GetString. CallStateNone and any state without a case give an empty string.
        /// </summary>
        internal string FriendlyCallState
        {
            get
            {
                switch (m_callState)
                {
                    case UccCallState.CallStateIncoming:
                        return UccUtils.GetString("FriendlyCallStateIncoming");

                    case UccCallState.CallStateRinging:
                        return UccUtils.GetString("FriendlyCallStateRinging");

                    case UccCallState.CallStateOutgoing:
                        return UccUtils.GetString("FriendlyCallStateOutgoing");

                    case UccCallState.CallStateRingback:
                        return UccUtils.GetString("FriendlyCallStateRingback");

                    case UccCallState.CallStateConnected:
                        return UccUtils.GetString("FriendlyCallStateConnected");

                    case UccCallState.CallStateLoginLogout:
                        return UccUtils.GetString("FriendlyCallStateLoginLogout");

                    case UccCallState.CallStateVoicemailMain:
                        return UccUtils.GetString("FriendlyCallStateVoicemailMain");

                    case UccCallState.CallStateVoicemailLinked:
                        return UccUtils.GetString("FriendlyCallStateVoicemailLinked");

                    case UccCallState.CallStateConferenceActive:
                        return UccUtils.GetString("FriendlyCallStateConferenceActive");

                    case UccCallState.CallStateConferenceInactive:
                        return UccUtils.GetString("FriendlyCallStateConferenceInactive");

                    case UccCallState.CallStateParked:
                        return UccUtils.GetString("FriendlyCallStateParked");

                    case UccCallState.CallStateConferenceConsult:
                        return UccUtils.GetString("FriendlyCallStateConferenceConsult");

                    case UccCallState.CallStateConsult:
                        return UccUtils.GetString("FriendlyCallStateConsult");

                    case UccCallState.CallStateCCBS:
                        return UccUtils.GetString("FriendlyCallStateCCBS");

                    case UccCallState.CallStateHangup:
                        return UccUtils.GetString("FriendlyCallStateHangup");

                    case UccCallState.CallStateNone:
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Wraps this call in a new UccCall object on every call.
        /// </summary>
        internal UccCall GetCallEventParams()
        {
            return new UccCall(this);
        }


        #endregion Getter

        /// <summary>
        /// Accepts a name lookup result only when it was made for the current canonical peer
        /// number, and ignores a result for an earlier peer. PeerName shows the resolved name only
        /// when UCI supplied none.
        /// </summary>
        internal void SetResolvedPeerName(string resolvedPeerNumber, string resolvedPeerName, string resolvedPeerImagePath)
        {
            if (m_peerNumberCanonical != resolvedPeerNumber)
            {
                return;
            }

            m_resolvedPeerName = resolvedPeerName;
            m_resolvedPeerImagePath = resolvedPeerImagePath;
        }

        /// <summary>
        /// Switches trust on unconditionally and, if the visible state lagged, replaces it with the
        /// last UCI state. It writes no log snapshot.
        /// </summary>
        internal void TrustState()
        {
            m_trustConnectedState = true;
            if (m_callState != m_untrustedCallState)
            {
                m_logger.LogWithUciCallId(LogLevel.Info, UciCallId, "Old call state {0} -> trust state {1}", m_callState, m_untrustedCallState);
                m_callState = m_untrustedCallState;
            }
        }

        #region Getter and Setter

        /// <summary>
        /// True once SetLocalSipCallId has stored a non-empty SIP call id.
        /// </summary>
        internal bool HasLocalSipPhoneCall
        {
            get { return !String.IsNullOrEmpty(m_localSipCallId); }
        }

        internal string LocalSipCallId
        {
            get { return m_localSipCallId; }
        }

        internal string AvatarHash
        {
            get { return m_avatarHash; }
        }

        internal bool IsCaller
        {
            get { return m_isCaller; }
        }

        internal string OwnNumber
        {
            get { return m_ownNumber; }
        }

        internal string OwnNumberWithoutPublicAccessPrefix
        {
            get { return m_ownNumberWithoutPublicAccessPrefix; }
        }

        internal string OwnNumberWithoutOwnCountryCode
        {
            get { return m_ownNumberWithoutOwnCountryCode; }
        }

        internal string OwnNumberCanonical
        {
            get { return m_ownNumberCanonical; }
        }

        internal string OwnNumberTapi
        {
            get { return m_ownNumberTapi; }
        }

        internal string OwnName
        {
            get { return m_ownName; }
        }

        internal string PeerNumber
        {
            get { return m_peerNumber; }
        }

        internal string PeerNumberWithoutPublicAccessPrefix
        {
            get { return m_peerNumberWithoutPublicAccessPrefix; }
        }

        internal string PeerNumberWithoutOwnCountryCode
        {
            get { return m_peerNumberWithoutOwnCountryCode; }
        }

        internal string PeerNumberCanonical
        {
            get { return m_peerNumberCanonical; }
        }

        internal string PeerNumberTapi
        {
            get { return m_peerNumberTapi; }
        }

        internal bool HasPeerName
        {
            get { return m_hasPeerName; }
        }

        /// <summary>
        /// Returns the UCI name first and falls back to the resolved name, which stays empty until
        /// SetResolvedPeerName accepts a result.
        /// </summary>
        internal string PeerName
        {
            get
            {
                return m_hasPeerName ? m_peerName : m_resolvedPeerName;
            }
        }

        internal string AssertedIdentity
        {
            get { return m_assertedIdentity; }
        }

        internal string ResolvedPeerImagePath
        {
            get { return m_resolvedPeerImagePath; }
        }

        internal UccForwardType ForwardType
        {
            get { return m_forwardType; }
        }

        internal string ForwarderNumber
        {
            get { return m_forwarderNumber; }
        }

        internal string ForwarderNumberTapi
        {
            get { return m_forwarderNumberTapi; }
        }

        internal string ForwarderNumberWithoutPublicAccessPrefix
        {
            get { return m_forwarderNumberWithoutPublicAccessPrefix; }
        }

        internal string ForwarderNumberWithoutOwnCountryCode
        {
            get { return m_forwarderNumberWithoutOwnCountryCode; }
        }

        internal string ForwarderNumberCanonical
        {
            get { return m_forwarderNumberCanonical; }
        }

        internal string ForwarderName
        {
            get { return m_forwarderName; }
        }

        /// <summary>
        /// Holds the default DateTime until the call first reached a connected-like state; see
        /// WasConnected.
        /// </summary>
        internal DateTime ConnectedTimestamp
        {
            get { return m_connectedTimestamp; }
        }

        internal string DoorlineCamUrl
        {
            get { return m_doorlineCamUrl; }
        }

        internal string DoorlineDtmfCode
        {
            get { return m_doorlineDtmfCode; }
        }

        internal int DoorlineImageProviderId
        {
            get { return m_doorlineImageProviderId; }
        }

        /**
         * Set if this is a call in a group.
         * Has to be fetched from the UserStatus instead of the Call.
         */
        internal string GroupId
        {
            get { return m_groupId; }
        }

        /**
         * Set if this is a call in a group.
         * Has to be fetched from the UserStatus instead of the Call.
         */
        internal bool IsGroupCall
        {
            get { return m_isGroupCall; }
        }

        /// <summary>
        /// The setter's value is replaced by the id in the next UCI snapshot.
        /// </summary>
        internal string UciCallId
        {
            get { return m_uciCallId; }
            set { m_uciCallId = value; }
        }


        /**
         * If the call is part of a conference the id of the conference room, otherwise an empty string
         */
        internal string ConferenceRoomId
        {
            get { return m_conferenceRoomId; }
        }

        internal bool IsConferenceAdmin
        {
            get { return m_isConferenceAdmin; }
        }

        internal bool IsOrWasConferenceCall
        {
            get { return m_isOrWasConferenceCall; }
        }

        /// <summary>
        /// The setter's value is replaced by the next Update(Call), unless the call is busy and
        /// CCBS is possible.
        /// </summary>
        internal string PeerJabberId
        {
            get { return m_peerJabberId; }
            set { this.m_peerJabberId = value; }
        }

        internal bool IsRecorded
        {
            get { return m_isRecorded; }
        }

        internal bool IsRecorder
        {
            get { return m_isRecorder; }
        }

        internal bool IsRecordOwner
        {
            get { return m_isRecordOwner; }
        }

        internal UccCallState CallState
        {
            get { return m_callState; }
        }

        internal UccCallState UntrustedCallState
        {
            get { return m_untrustedCallState; }
        }

        internal bool IsConnectedStateTrusted
        {
            get { return m_trustConnectedState; }
        }

        /// <summary>
        /// True exactly when CallState lags a connected state reported by UCI; TrustState or a
        /// later linked snapshot ends it.
        /// </summary>
        internal bool NeedsReEvaluationOfConnectedState
        {
            get { return !m_trustConnectedState && (m_untrustedCallState == UccCallState.CallStateConnected); }
        }

        /// <summary>
        /// Returns the live set rather than a copy; Update(Call) clears and refills it in place.
        /// </summary>
        internal HashSet<string> SipCallIds
        {
            get { return m_sipCallIds; }
        }

        /// <summary>
        /// Live set; after a snapshot without a channel list, it still holds the names from an
        /// earlier snapshot.
        /// </summary>
        internal HashSet<string> ChannelNames
        {
            get { return m_channelNames; }
        }

        internal string ChannelNamesForTrace
        {
            get { return m_channelNamesForTrace; }
        }

        internal HashSet<string> PhoneNames
        {
            get { return m_phoneNames; }
        }

        internal string PhoneNamesForTrace
        {
            get { return m_phoneNamesForTrace; }
        }

        internal bool HangupCalled { get; set; }

        internal bool WasConnected
        {
            get { return m_wasConnected; }
        }

        internal bool IsCcbsCall
        {
            get { return m_isCcbsCall; }
        }

        internal bool IsBusyAndCcbsPossible
        {
            get { return m_isBusyAndCcbsPossible; }
        }

        internal UccCcbsCallState CcbsCallState
        {
            get { return m_ccbsCallState; }
        }

        internal int CallReason
        {
            get { return m_callReason; }
        }

        internal int AsteriskCause
        {
            get { return m_asteriskCause; }
        }

        internal int PjSuaCallState
        {
            get { return m_pjSuaCallState; }
        }

        internal int PjSuaCallReason
        {
            get { return m_pjSuaCallReason; }
        }

        internal string ReferenceCallForConsultation
        {
            get { return m_referenceCallForConsultation; }
        }

        internal bool IsConsultationCall
        {
            get { return m_isConsultationCall; }
        }

        internal bool HasLocalChannel
        {
            get { return m_hasLocalChannel; }
        }

        internal bool IsSipCallMuted
        {
            get { return m_isSipCallMuted; }
            // A value set here lasts until the next Update(SipCallInfo) recomputes it from the
            // transmit level.
            set { m_isSipCallMuted = value; }
        }

        internal bool CanAcceptSwitchPhone
        {
            get { return m_canAcceptSwitchPhoneCall; }
        }

        internal bool IsReceivingVideo
        {
            get { return m_receivingVideo; }
        }

        internal bool IsTransmittingVideo
        {
            get { return m_transmittingVideo; }
        }

        internal int HWndPeerVideo
        {
            get { return m_hWndPeerVideo; }
        }

        internal int PeerVideoWidth
        {
            get { return m_videoWidth; }
        }

        internal int PeerVideoHeight
        {
            get { return m_videoHeight; }
        }

        internal int VideoCaptureDevice
        {
            get { return m_videoCaptureDevice; }
            // A value set here is replaced by the next UpdateVideoMediaState.
            set { m_videoCaptureDevice = value; }
        }

        /// <summary>
        /// Set once in the constructor, where it also selects the logger.
        /// </summary>
        internal bool IsHeadlessClient { get; }
        #endregion Getter
    }
}
