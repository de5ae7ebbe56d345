/*
 * Connects the local SIP stack to the UCI server's call model. SIP callbacks (incoming call, call
 * state, audio state) and the UCI call-state callback are queued on the sequential event queue.
 * The Handle methods then merge SIP call records into m_activeSipCalls and two dictionaries keyed
 * by SIP and UCI call ID, all under m_activeCallsLock. When a SIP record is tied to a known UCI
 * call, that call is updated, a UccCallStateChangedEvent is queued for the server connection and
 * sent to the TAPI link if one exists, and audio and ringing state are recalculated.
 * HoldOrDisconnectPrimaryCall polls the same shared lists until no other local call is active,
 * holding, hanging up or leaving conferences and finally hanging up raw SIP calls. Peer names are
 * resolved on a background task, and the busylight follows the overall telephony user state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using UccNlog;
using UccSipPhone;
using de.cyteren.integration.uci.java.v30;
using de.cyteren.integration.uci.java.v30.messages;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using java = global::java;
using NLog;

// ReSharper disable once CheckNamespace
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
        /// Moves an active call to the local SIP device
        /// </summary>
        private void DoSwitchPhone(string uciCallId)
        {            
            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, $"SwitchPhone {uciCallId}");
            // Reading the field once into a local keeps the null check and the request on the same
            // reference even if the connection is cleared on another thread; without a UCI
            // connection the request is silently dropped.
            UciCallRequests uciCallRequests = m_callRequests;
            if (uciCallRequests == null)
                return;
            try
            {
                // Video is dealt with before the server is asked to move the call; an exception
                // from this step, the support log or switchPhone is logged as an error and not
                // rethrown, so the caller never sees a failure.
                RemoveVideoIfRequired(uciCallId, false);
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"SwitchPhone({uciCallId})");
                uciCallRequests.switchPhone(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(LogLevel.Error, uciCallId, "SwitchPhone", e);
            }
        }


        /// <summary>
        /// Retrieves a CCBS call.
        /// </summary>
        internal bool CCBS(string uciCallId)
        {
            // The work is deferred onto the sequential action queue, so the returned true only
            // means the request was queued; the bool that DoCCBS produces is discarded by the
            // lambda.
            base.EnqueueSequentialAction(() => { DoCCBS(uciCallId); }, nameof(CCBS), false);
            return true;
        }
        
        private bool DoCCBS(string uciCallId)  
        {
            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, $"{uciCallId}");
            // Snapshot of the CCBS request interface; false comes back when it is missing, when
            // the server call throws, or when the server itself answers false.
            UciCcbsCallRequests ccbsCallRequests = m_ccbsCallRequests;
            if (ccbsCallRequests == null)
                return false;
            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"ccbs({uciCallId})");
                return ccbsCallRequests.ccbs(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(LogLevel.Error, uciCallId, "", e);
            }
            return false;
        }

        internal void RemoveAvailableCcbs(string callId)
        {
            // Queued like CCBS so it runs in order with the other call actions; the caller gets no
            // result.
            base.EnqueueSequentialAction(() => { DoRemoveAvailableCcbs(callId); }, nameof(RemoveAvailableCcbs), false);
        }

        private void DoRemoveAvailableCcbs(string uciCallId)
        {
            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, $"{uciCallId}");
            // A missing CCBS interface makes this a no-op; server exceptions are logged under the
            // call ID and swallowed.
            UciCcbsCallRequests ccbsCallRequests = m_ccbsCallRequests;
            if (ccbsCallRequests == null)
                return;
            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"RemoveAvailableCcbs({uciCallId})");
                ccbsCallRequests.removeAvailableCcbs(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(LogLevel.Error, uciCallId, "", e);
            }
        }

        /// <summary>
        /// Check if this UCI call has to be handled by an integrated SIP device.
        /// </summary>
        internal bool IsUciCallRelatedToLocalSipDevice(UccCallInternal uccCall)
        {
            m_logger.LogWithUciCallId(LogLevel.Trace, uccCall.UciCallId, $"UCI Call: {uccCall.UciCallId}, phone names: {uccCall.PhoneNamesForTrace}, channel names: {uccCall.ChannelNamesForTrace}, own SIP device: {SipDeviceNameWithPrefix}");            
            // A call counts as local only when its phone name list holds this client's prefixed
            // SIP device name; channel names are traced but play no part in the decision.
            return uccCall.PhoneNames.Contains(SipDeviceNameWithPrefix);            
        }

        /// <summary>
        /// The currently connected call is parked. Other connected calls are held, if any.
        /// Method returns true as soon as no active calls remain,
        /// else this method checks repeatedly and returns if either the state is reached
        /// or the call got into an hangup-state / timeout exceeded.
        /// </summary>
        internal bool HoldOrDisconnectPrimaryCall(string uciCallIdToIgnore)
        {
            m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, "");

            // repeat means another local UCI call is still in a state that has to go away;
            // hasOnlyCallsToCancel means a raw SIP call is still calling, connecting or confirmed.
            // Either one keeps the poll loop running.
            var repeat = false;
            var hasOnlyCallsToCancel = false;
            int repeatCounter = 0;

            // These sets remember which calls were already asked to hold, hang up or leave, so
            // later passes wait for the state change instead of sending the request again.
            var hangupCalledUciCallIds = new HashSet<string>();
            var hangupCalledSipCallIds = new HashSet<string>();

            /*
             * While call gets established there may be new calls that require ensure
             * only one call is active at a time (client becomes assistent to third 
             * party call / break out has not been finished).
             */
            do
            {
                repeat = false;
                hasOnlyCallsToCancel = false;

                // Reset on each pass: at most one call of each kind is chosen per pass, and the
                // chosen actions run after the lock is released.
                string uciCallIdToCancel = string.Empty;
                string uciCallIdToHangup = string.Empty;                
                string uciConferenceCallIdToLeave = string.Empty;
                
                var sipCallInfosToHangup = new List<UccSipCallInfo>();

                lock (m_activeCallsLock)
                {
                    /*
                     * First handle all active UCI calls.
                     */
                    foreach (var uccCall in m_activeUciCalls)
                    {
                        // The call the caller is setting up is never touched.
                        if (uccCall.UciCallId == uciCallIdToIgnore)
                            continue;

                        switch (uccCall.CallState)
                        {
                            case UccCallState.CallStateConsult:
                            case UccCallState.CallStateConnected:
                                if (!IsUciCallRelatedToLocalSipDevice(uccCall))
                                {
                                    m_logger.LogWithUciCallId(LogLevel.Trace, uciCallIdToIgnore, $"Ignore UCI call {uccCall.UciCallId}, no local SIP call");
                                    continue;
                                }
                                repeat = true;
                                // repeat is set before the duplicate check, so a call already
                                // asked to hold keeps the loop waiting while it stays connected;
                                // the continue skips the break below, and scanning goes on to find
                                // a call not yet handled.
                                if (hangupCalledUciCallIds.Contains(uccCall.UciCallId))
                                    continue;
                                // Connected and consult calls are put on hold rather than hung up.
                                uciCallIdToCancel = uccCall.UciCallId;
                                hangupCalledUciCallIds.Add(uccCall.UciCallId);
                                m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"Found connected call {uciCallIdToCancel}");
                                break;
                            case UccCallState.CallStateConferenceActive:
                                if (!IsUciCallRelatedToLocalSipDevice(uccCall))
                                {
                                    m_logger.LogWithUciCallId(LogLevel.Trace, uciCallIdToIgnore, $"Ignore UCI call {uccCall.UciCallId}, no local SIP call");
                                    continue;
                                }
                                repeat = true;
                                if (hangupCalledUciCallIds.Contains(uccCall.UciCallId))
                                    continue;
                                // Only a conference admin leaves the room here; for any other
                                // participant the method gives up at once and returns false
                                // without touching the remaining calls.
                                if (uccCall.IsConferenceAdmin)
                                {
                                    uciConferenceCallIdToLeave = uccCall.ConferenceRoomId;
                                }
                                else
                                {
                                    return false;
                                }

                                hangupCalledUciCallIds.Add(uccCall.UciCallId);
                                m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"Found active conference call {uciConferenceCallIdToLeave}");
                                break;

                            // Calls still being set up, conference consultations, login/logout
                            // calls and voicemail main calls are hung up instead of held.
                            case UccCallState.CallStateRingback:
                            case UccCallState.CallStateOutgoing:
                            case UccCallState.CallStateConferenceConsult:
                            case UccCallState.CallStateLoginLogout:
                            case UccCallState.CallStateVoicemailMain:
                                if (!IsUciCallRelatedToLocalSipDevice(uccCall))
                                {
                                    m_logger.LogWithUciCallId(LogLevel.Trace, uciCallIdToIgnore, $"Ignore UCI call {uccCall.UciCallId}, no local SIP call");
                                    continue;
                                }
                                repeat = true;
                                if (hangupCalledUciCallIds.Contains(uccCall.UciCallId))
                                    continue;
                                uciCallIdToHangup = uccCall.UciCallId;
                                hangupCalledUciCallIds.Add(uccCall.UciCallId);
                                m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"Found outgoing / ringback call {uciCallIdToHangup}");
                                break;

                            case UccCallState.CallStateHangup:
                                // In hangup state, only busy calls that offer CCBS are acted on;
                                // other hung-up calls are ignored.
                                if (uccCall.IsBusyAndCcbsPossible)
                                {
                                    // When client has a trunk busy call on e.g. a FAX with CCBS option, check if it has to be reactivated.
                                    repeat = true;
                                    if (hangupCalledUciCallIds.Contains(uccCall.UciCallId))
                                        continue;
                                    uciCallIdToHangup = uccCall.UciCallId;
                                    hangupCalledUciCallIds.Add(uccCall.UciCallId);
                                    m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"Found busy call with CCBS option {uciCallIdToHangup}");
                                }
                                break;
                        }
                        // The scan stops after the first newly chosen call, so a pass issues at
                        // most one UCI action. Example: connected local calls A and B give hold(A)
                        // in pass one and hold(B) in pass two, while A keeps repeat true until it
                        // leaves the connected state.
                        if (repeat)
                            break;
                    }

                    /*
                     * Second, handle all calls we only know by their SIP Call ID.
                     */
                    foreach (var sipCallInfo in m_activeSipCalls)
                    {
                        m_logger.Trace("SIP Call {0}, ID: {1}, state: {2}, reason: {3}", sipCallInfo.PjSuaCallId, sipCallInfo.SipCallId, sipCallInfo.PjSuaCallState, sipCallInfo.PjSuaCallReason);

                        // SIP legs that belong to the ignored UCI call are skipped even while
                        // still active.
                        if (sipCallInfo.UciCallId == uciCallIdToIgnore)
                        {
                            m_logger.LogWithUciCallId(LogLevel.Trace, uciCallIdToIgnore, $"Ignore SIP call {sipCallInfo.SipCallId}, related to UCI call {uciCallIdToIgnore}");
                            continue;
                        }

                        // Only SIP calls in calling, connecting or confirmed state count; every
                        // other state falls into the default branch and is skipped.
                        switch (sipCallInfo.PjSuaCallState)
                        {
                            case (int)sip_inv_state.SIP_INV_STATE_CALLING:
                            case (int)sip_inv_state.SIP_INV_STATE_CONNECTING:
                            case (int)sip_inv_state.SIP_INV_STATE_CONFIRMED:
                                break;

                            default:
                                continue;
                        }

                        // Any such call keeps the loop running even when no UCI call is left, and
                        // becomes a candidate for the forced hangup further down.
                        hasOnlyCallsToCancel = true;

                        sipCallInfosToHangup.Add(sipCallInfo);
                    }
                }

                // The chosen actions run after m_activeCallsLock is released, so the Do methods
                // are not called while the shared lists are locked.
                if (!string.IsNullOrEmpty(uciCallIdToCancel))
                {
                    m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"-> put call on hold {uciCallIdToCancel}");
                    DoHold(uciCallIdToCancel);
                }
                if (!string.IsNullOrEmpty(uciCallIdToHangup))
                {
                    m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"-> hang up call {uciCallIdToHangup}");
                    DoHangupCall(uciCallIdToHangup);
                }
                if (!string.IsNullOrEmpty(uciConferenceCallIdToLeave))
                {
                    m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"-> leave conference {uciConferenceCallIdToLeave}");
                    DoLeaveConference(uciConferenceCallIdToLeave);
                }

                /*
                 * Then force hangup of remaining calls after repeat counter got > 20.                 
                 */
                if (repeat || hasOnlyCallsToCancel)
                {
                    // Example: at 100 ms per pass, pass 41 ends the loop after roughly four
                    // seconds plus the time the actions take, leaving repeat as it was computed in
                    // that pass.
                    ++repeatCounter;
                    if (repeatCounter > 40)
                    {
                        m_logger.LogWithUciCallId(LogLevel.Warn, uciCallIdToIgnore,
                            "HoldOrDisconnectPrimaryCall: After timeout there are still calls in state connected or ringback.");
                        break;
                    }

                    // Only from pass 21 on are raw SIP calls hung up directly on the SIP client,
                    // which gives the server about two seconds to clear them first.
                    if (repeatCounter > 20)
                    {
                        foreach (var hangupSipCallInfo in sipCallInfosToHangup)
                        {
                            // Each SIP call ID is hung up at most once; the candidate list is
                            // rebuilt on every pass, so calls that disconnected in the meantime
                            // drop out of it.
                            if (!hangupCalledSipCallIds.Contains(hangupSipCallInfo.SipCallId))
                            {
                                hangupCalledSipCallIds.Add(hangupSipCallInfo.SipCallId);

                                UccUtils.WriteSupportLog($"Hangup SIP Call {hangupSipCallInfo.SipCallId}, pjsua call id {hangupSipCallInfo.PjSuaCallId}, pjsua account id {hangupSipCallInfo.PjSuaAccId}");
                                m_sipClient.HangupCall(hangupSipCallInfo.PjSuaAccId, hangupSipCallInfo.PjSuaCallId);
                            }
                        }
                    }
                    // The sleep blocks the calling thread and gives the server and the SIP stack
                    // time to report new states before the next scan.
                    Thread.Sleep(100);
                }

            } while (repeat || hasOnlyCallsToCancel);

            m_logger.LogWithUciCallId(LogLevel.Info, uciCallIdToIgnore, $"HoldOrDisconnectPrimaryCall result: {!repeat}");

            // The result reflects UCI calls only: true when none of the watched states remain,
            // false after a timeout with such calls left; a timeout caused only by SIP calls still
            // yields true.
            return !repeat;
        }

        /// <summary>
        /// The registration result is passed to m_jabraDeviceServiceWrapper as the soft phone ready
        /// flag when that wrapper exists; the other details are only logged.
        /// </summary>
        private void OnSipRegistrationStateChanged(int accountId, bool registered, int statusCode, string statusMessage)
        {
            m_logger.Info("SIP registration changed for account {0}. Registered: {1}. Status code: {2}. Message: {3}",
                accountId, registered, statusCode, statusMessage);

            try
            {
                // Only exceptions thrown synchronously by the call are caught here; the returned
                // task is not awaited.
                m_jabraDeviceServiceWrapper?.SetSoftPhoneReadyAsync(registered);
            }
            catch (Exception)
            {
                //Intentionnaly, because we cannot control the jabraDevice status
            }
        }

        private void OnIncomingSipCall(UccSipCallInfo incomingSipCallInfo)
        {
            try
            {
                // The SIP callback is not handled on the calling thread: the work is queued so it
                // runs in order with the other call events, and only a failure to enqueue is
                // logged here.
                EnqueueSequentialEvent(() => { HandleOnIncomingSipCall(incomingSipCallInfo); }, nameof(OnIncomingSipCall), false);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        private void HandleOnIncomingSipCall(UccSipCallInfo incomingSipCallInfo)
        {
            if (incomingSipCallInfo == null)
                return;

            m_logger.Trace($"SIP Call ID: {incomingSipCallInfo.SipCallId}, UCI Call ID: {incomingSipCallInfo.UciCallId}, PjSuaCallId: {incomingSipCallInfo.PjSuaCallId}, Auto answer: {incomingSipCallInfo.AutoAnswer}");

            // Without a UCI request interface the call cannot be related to a UCI call, so the SIP
            // leg is hung up right away and nothing is stored.
            if (m_callRequests == null)
            {
                m_logger.Error("Incoming SIP call while not connected to UCI -> reject SIP Call");
                m_sipClient.HangupCall(incomingSipCallInfo.PjSuaAccId, incomingSipCallInfo.PjSuaCallId);
                return;
            }

            var isIncomingCall2Go = false;
            // A non-empty UciCallIdSwitchPhone marks the call as Call2Go for the UCI call named by
            // that ID; the UCI call to update is then looked up by that ID instead of UciCallId.
            if (!string.IsNullOrEmpty(incomingSipCallInfo.UciCallIdSwitchPhone))
            {
                isIncomingCall2Go = true;
                m_logger.LogWithUciCallId(LogLevel.Info, incomingSipCallInfo.UciCallIdSwitchPhone, "SIP Call is incoming Call2Go for UCI Call {0}", incomingSipCallInfo.UciCallIdSwitchPhone);
            }

            // The transmit level is set to 1.0 for this call before any bookkeeping.
            m_sipClient.SetTxLevel(incomingSipCallInfo.PjSuaCallId, 1.0f);

            lock (m_activeCallsLock)
            {

                // When client created a consultation call or completes a call transfer,
                // the current call receives another call ID. Thus, server does not find
                // the call.
                if (m_changedUciCallIds.ContainsKey(incomingSipCallInfo.UciCallId))
                {
                    // Example: the SIP call names UCI ID X, but the map says X became Y; the X
                    // entry in the UCI-to-SIP dictionary is dropped and the record is rewritten to
                    // Y before it is stored.
                    var oldUciCallId = incomingSipCallInfo.UciCallId;
                    var newUciCallId = m_changedUciCallIds[oldUciCallId];
                    
                    m_logger.LogWithUciCallId(LogLevel.Warn, newUciCallId, $"Incoming SIP Call {incomingSipCallInfo.SipCallId} refers to UCI Call ID {oldUciCallId}, that already has changed to {newUciCallId}.");
                    
                    // Remove second dictionary entry referring to UCI call 
                    m_uciCallId2SipCallInfoDictionary.Remove(oldUciCallId);
                    incomingSipCallInfo.UciCallId = newUciCallId;
                }

                UccSipCallInfo sipCallInfoInDictionary = null;
                // The SIP call may already be known, for example from HandleOnSipCallStateChanged,
                // which stores unknown live calls. The stored record then stays the single shared
                // instance, and only the UCI-related fields are copied in, so the reference in
                // m_activeSipCalls remains valid.
                if (m_sipCallId2SipCallInfoDictionary.TryGetValue(incomingSipCallInfo.SipCallId, out sipCallInfoInDictionary))
                {
                    m_logger.LogWithUciCallId(LogLevel.Info, incomingSipCallInfo.UciCallId, "Update SIP call with UCI call ID");
                    sipCallInfoInDictionary.UciCallId = incomingSipCallInfo.UciCallId;
                    sipCallInfoInDictionary.UciCallIdSwitchPhone = incomingSipCallInfo.UciCallIdSwitchPhone;
                    sipCallInfoInDictionary.AlertInfoHeaderValue = incomingSipCallInfo.AlertInfoHeaderValue;
                    // An empty asserted identity does not wipe a value the stored record already
                    // has.
                    if (!string.IsNullOrEmpty(incomingSipCallInfo.AssertedIdentityHeaderValue))
                    {
                        sipCallInfoInDictionary.AssertedIdentityHeaderValue = incomingSipCallInfo.AssertedIdentityHeaderValue;
                    }

                    //This is done to avoid exec of 2 HandleOnIncomingSipCall with the same parameters. It may happen on very particular case
                    sipCallInfoInDictionary.ReceivedIncomingSipCallEvent = true;
                }
                else
                {
                    m_logger.Trace($"Store new SIP call: {incomingSipCallInfo}");
                    // Otherwise the incoming record itself becomes the shared instance in both the
                    // SIP-ID dictionary and the active list.
                    sipCallInfoInDictionary = incomingSipCallInfo;
                    sipCallInfoInDictionary.ReceivedIncomingSipCallEvent = true;
                    m_sipCallId2SipCallInfoDictionary[sipCallInfoInDictionary.SipCallId] = sipCallInfoInDictionary;
                    m_activeSipCalls.Add(sipCallInfoInDictionary);
                }

                // Without a UCI call ID the SIP call is only stored; no UCI call is updated and no
                // event is sent.
                if (!string.IsNullOrEmpty(sipCallInfoInDictionary.UciCallId))
                {
                    m_uciCallId2SipCallInfoDictionary[sipCallInfoInDictionary.UciCallId] = sipCallInfoInDictionary;
                    if (isIncomingCall2Go)
                    {
                        // For Call2Go, both UCI IDs map to the same SIP record.
                        m_uciCallId2SipCallInfoDictionary[sipCallInfoInDictionary.UciCallIdSwitchPhone] = sipCallInfoInDictionary; 
                    }
                    var uciCallIdToUpdateInUccCall = isIncomingCall2Go
                        ? sipCallInfoInDictionary.UciCallIdSwitchPhone
                        : sipCallInfoInDictionary.UciCallId;
                    UccCallInternal changedUccCall = null;
                    // If the UCI call is not known yet, no event is raised here;
                    // ValidateLocalSipPhoneCall can link the two later.
                    if (m_uciCallIdDictionary.TryGetValue(uciCallIdToUpdateInUccCall, out changedUccCall))
                    {
                        changedUccCall.SetLocalSipCallId(incomingSipCallInfo.SipCallId, incomingSipCallInfo.AutoAnswer);
                        changedUccCall.Update(sipCallInfoInDictionary);

                        UccCall callEventParams = changedUccCall.GetCallEventParams();
                        // The event carries the snapshot from GetCallEventParams; it goes to the
                        // server connection's queue and, when a TAPI link exists, to TAPI as well.
                        ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(callEventParams));

                        var tapiLink = m_serverConnection.m_uccTapiLink;
                        tapiLink?.SendCallStateEvent(callEventParams);
                    }
                }

            }

            // Runs after the lock is released; the second argument is true only when the call was
            // not auto-answered.
            DetermineRequiredAudioAndRingingState(false, !incomingSipCallInfo.AutoAnswer);
        }

        private void OnSipCallStateChanged(UccSipCallInfo changedSipCallInfo)
        {
            try
            {
                // Queued on the same queue as incoming-call events, so a state change is handled
                // after an earlier incoming event for the same call.
                EnqueueSequentialEvent(() => { HandleOnSipCallStateChanged(changedSipCallInfo); }, nameof(OnSipCallStateChanged), false);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        private void HandleOnSipCallStateChanged(UccSipCallInfo changedSipCallInfo)
        {
            if (changedSipCallInfo == null)
                return;

            m_logger.Trace($"SIP Call ID: {changedSipCallInfo.SipCallId}, PjSuaCallId: {changedSipCallInfo.PjSuaCallId}, PjSuaCallState: {changedSipCallInfo.PjSuaCallState}, PjSuaCallReason: {changedSipCallInfo.PjSuaCallReason}");
            
            if (changedSipCallInfo.AsteriskHangupCauseCode != 0)
            {
                m_logger.Info("Asterisk Hangup Code: {0}", changedSipCallInfo.AsteriskHangupCauseCode);
            }

            UccCallInternal changedUccCall = null;
            lock (m_activeCallsLock)
            {
                // A connected call may have been disconnected, led to on hold state and needs
                // to be updated. Or another user collected the call and transferred it.
                UccSipCallInfo sipCallInfoInDictionary = null;
                // A known call is updated in place on the stored record; changedSipCallInfo itself
                // is not kept.
                if (m_sipCallId2SipCallInfoDictionary.TryGetValue(changedSipCallInfo.SipCallId, out sipCallInfoInDictionary))
                {
                    m_logger.Trace("Update SIP Call {0}", sipCallInfoInDictionary.SipCallId);
                    sipCallInfoInDictionary.Update(changedSipCallInfo);

                    if (sipCallInfoInDictionary.Disconnected)
                    {
                        m_logger.Info("SIP call is disconnected -> remove {0}", sipCallInfoInDictionary.SipCallId);
                        // Matching entries are collected first and removed afterwards, since the
                        // list cannot change while it is enumerated; every entry with this SIP
                        // call ID is removed, not only the stored instance.
                        var sipCallInfosToDelete = new List<UccSipCallInfo>();
                        foreach (var sipCallInfo in m_activeSipCalls)
                        {
                            if (sipCallInfo.SipCallId == sipCallInfoInDictionary.SipCallId)
                            {
                                sipCallInfosToDelete.Add(sipCallInfo);
                            }
                        }

                        foreach (var sipCallInfo in sipCallInfosToDelete)
                        {
                            m_activeSipCalls.Remove(sipCallInfo);
                        }

                        // Both dictionary entries are dropped, so any later event for this SIP
                        // call ID is treated as an unknown call.
                        m_sipCallId2SipCallInfoDictionary.Remove(sipCallInfoInDictionary.SipCallId);
                        if (!string.IsNullOrEmpty(sipCallInfoInDictionary.UciCallId))
                        {
                            m_uciCallId2SipCallInfoDictionary.Remove(sipCallInfoInDictionary.UciCallId);

                            UccCallInternal uccCall = null;
                            if (m_uciCallIdDictionary.TryGetValue(sipCallInfoInDictionary.UciCallId, out uccCall))
                            {
                                // The UCI call loses its local SIP leg, but it is still updated
                                // from the final SIP state and gets an event.
                                uccCall.SetLocalSipCallId(String.Empty, false);
                                uccCall.Update(sipCallInfoInDictionary);
                                changedUccCall = uccCall; //Assigned to send the stateChange event

                                // After succesfully collecting a call, it is connected to an FAX device for example.
                                // We still have a relation between SIP call and UCI call,
                                // but also sent disconnected to FAX and breakout.
                                if (uccCall.CallState == UccCallState.CallStateRinging
                                    || uccCall.CallState == UccCallState.CallStateConnected)
                                {
                                    // A ringing or connected UCI call only gets this extra log
                                    // line; it stays in the call dictionary.
                                    m_logger.LogWithUciCallId(LogLevel.Info, uccCall.UciCallId,
                                        $"UCI call {uccCall.UciCallId} is no longer related to SIP Call {sipCallInfoInDictionary.SipCallId}");
                                } 
                            }
                        }
                    }
                    else
                    {
                        // While the SIP call continues, a linked UCI call mirrors its state, and
                        // an event is sent after the lock is released.
                        if (!string.IsNullOrEmpty(sipCallInfoInDictionary.UciCallId))
                        {
                            UccCallInternal changedUccCall2 = null;
                            if (m_uciCallIdDictionary.TryGetValue(sipCallInfoInDictionary.UciCallId, out changedUccCall2))
                            {
                                changedUccCall2.Update(sipCallInfoInDictionary);
                                changedUccCall = changedUccCall2;
                            }
                        }
                    }
                }
                else
                {
                    // A disconnect for an unknown SIP call returns straight away, which also skips
                    // the audio and ringing recalculation at the end.
                    if (changedSipCallInfo.Disconnected)
                    {
                        m_logger.Warn("Ignore SIP call {0} since it is already disconnected", changedSipCallInfo.SipCallId);
                        return;
                    }

                    // Create a new dictionary entry.
                    m_logger.Trace($"Store new SIP call: {changedSipCallInfo.SipCallId}");
                    // The first sight of a live SIP call stores it without an event;
                    // HandleOnIncomingSipCall later merges into this record.
                    m_activeSipCalls.Add(changedSipCallInfo);
                    m_sipCallId2SipCallInfoDictionary[changedSipCallInfo.SipCallId] = changedSipCallInfo;

                    if (!string.IsNullOrEmpty(changedSipCallInfo.UciCallId))
                        m_uciCallId2SipCallInfoDictionary[changedSipCallInfo.UciCallId] = changedSipCallInfo;
                }
            }

            // Events are raised after m_activeCallsLock is released, using the call captured while
            // the lock was held.
            if (changedUccCall != null)
            {
                UccCall callEventParams = changedUccCall.GetCallEventParams();
                ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(callEventParams));

                // Inform TAPI about the new call
                var tapiLink = m_serverConnection.m_uccTapiLink;
                tapiLink?.SendCallStateEvent(callEventParams);
            }

            // Recalculated after each handled state change, whether or not a UCI call was
            // affected.
            DetermineRequiredAudioAndRingingState(false, false);
        }

        private void OnSipAudioStateChanged(int accountId, string sipCallId, int audioState, bool isUsingSrtp)
        {
            try
            {
                // Queued like the other SIP callbacks; the arguments are captured by the lambda.
                EnqueueSequentialEvent(() => { HandleOnSipAudioStateChanged(accountId, sipCallId, audioState, isUsingSrtp); }, nameof(OnSipAudioStateChanged), false);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        private void HandleOnSipAudioStateChanged(int accountId, string sipCallId, int audioState, bool isUsingSrtp)
        {
            m_logger.Info($"SIP Call ID: {sipCallId}, PjSuaAudioState: {audioState}, Using SRTP: {isUsingSrtp}");
            lock (m_activeCallsLock)
            {
                UccSipCallInfo sipCallInfo = null;
                // Audio state changes for unknown SIP call IDs are dropped; the lookup uses the
                // SIP call ID alone.
                if (m_sipCallId2SipCallInfoDictionary.TryGetValue(sipCallId, out sipCallInfo))
                {
                    sipCallInfo.PjSuaAudioState = audioState;
                    // SRTP use is sticky: once a report says true, later false reports leave it
                    // true.
                    if (!sipCallInfo.IsUsingSrtp)
                        sipCallInfo.IsUsingSrtp = isUsingSrtp; 
                }
            }
        }

        internal void DetermineRequiredBusyLightState()
        {
            // Nothing is done when the busylight feature is off.
            if (!m_busyLightWrapper.UseBusylight)
                return;

            // The light follows the overall telephony user state. DND is only shown while the user
            // is otherwise available.
            // Called after each call event and, on another thread, after the own state changed: reading the
            // state and setting the light under one lock leaves the light with the newest state.
            lock (m_busyLightWrapper)
            {
                // Example: OwnTelephonyUserState Available with IsTelephonyDnd set selects the
                // do-not-disturb mode; Unavailable, and any state not listed, switches the light
                // off.
                switch (m_serverConnection.OwnTelephonyUserState)
                {
                    case UccTelephonyUserState.Ringing:
                        m_logger.Trace("Over all: Ringing");
                        m_busyLightWrapper.BusyLightMode = UccBusyLightMode.UccBusyLightRinging;
                        break;
                    case UccTelephonyUserState.Active:
                        m_logger.Trace("Over all: In a call");
                        m_busyLightWrapper.BusyLightMode = UccBusyLightMode.UccBusylightBusy;
                        break;
                    case UccTelephonyUserState.QueuePause:
                        m_logger.Trace("Over all: In a call");
                        m_busyLightWrapper.BusyLightMode = UccBusyLightMode.UccBusyLightQueuePause;
                        break;
                    case UccTelephonyUserState.Available:
                        m_busyLightWrapper.BusyLightMode = m_serverConnection.IsTelephonyDnd
                                    ? UccBusyLightMode.UccBusyLightDoNotDisturb
                                    : UccBusyLightMode.UccBusyLightAvailable;
                        break;
                    case UccTelephonyUserState.Unavailable:
                    default:
                        m_busyLightWrapper.BusyLightMode = UccBusyLightMode.UccBusylightOff;
                        break;
                }
            }
        }

        private void ResolvePeerNameAsync(string uciCallId, string peerNumber)
        {
            // When no resolver is ready, no task is started and the call keeps showing only its
            // number.
            if (!m_serverConnection.ContactResolver.HasReadyResolvers())
                return;

            m_logger.LogWithUciCallId(LogLevel.Trace, uciCallId, $"{uciCallId}, {peerNumber}");

            /*
             * Started a seperate task for retrieving the name asynchronously.
             * Therefore call method does not block server communication if LDAP or HTTP connections are slow.
             */
            Task.Factory.StartNew(() =>
            {
                // Exceptions are caught inside the task, so a failing resolver only produces a log
                // entry.
                try
                {
                    ResolvePeerName(uciCallId, peerNumber);
                }
                catch (Exception e)
                {
                    m_logger.LogExceptionWithUciCallId(LogLevel.Error, uciCallId, nameof(ResolvePeerName), e);
                }
            });
        }

        private void ResolvePeerName(string uciCallId, string peerNumber)
        {
            string resolvedPeerName;
            UccResolvedContact uccResolvedContact = null;

            // A failed lookup leaves the call unchanged and sends no event.
            if (!m_serverConnection.ContactResolver.ResolveNumberToName(peerNumber, out resolvedPeerName, out uccResolvedContact))
            {
                return;
            }

            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, $"Resolve: {uciCallId}, {peerNumber} -> {resolvedPeerName}");
            try
            {
                // The lookup may finish long after it started, so the call is looked up again
                // under the lock, and the update is skipped if the call is gone or stored as null.
                lock (m_activeCallsLock)
                {
                    // Server may have removed the call before we got the resolved name.
                    UccCallInternal uccCall = null;
                    if (!m_uciCallIdDictionary.TryGetValue(uciCallId, out uccCall))
                        return;

                    if (uccCall == null)
                        return;

                    var avatar = string.Empty;
                    // The avatar is the contact's picture path when a contact object came back,
                    // otherwise empty.
                    if (uccResolvedContact != null)
                        avatar = uccResolvedContact.PicturePath;

                    UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Resolved peer name. Update in call: {uciCallId}, {peerNumber} -> {resolvedPeerName}, avatar {avatar}");
                    // The resolved name is stored together with the number it belongs to; the
                    // refreshed event is queued and sent to TAPI while the lock is still held.
                    uccCall.SetResolvedPeerName(peerNumber, resolvedPeerName, avatar);

                    var uccCallEvent = uccCall.GetCallEventParams();
                    ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(uccCallEvent));

                    var tapiLink = m_serverConnection.m_uccTapiLink;
                    tapiLink?.SendCallStateEvent(uccCallEvent);
                }
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(LogLevel.Error, uciCallId, "", e);
            }
        }

        /// <summary>
        /// Links a UCI call to the SIP call that carries it on this device. A stale link is cleared
        /// first; a match is then searched for by the call's own SIP call IDs and, for calls with a
        /// local channel, by the UCI call ID stored on a SIP record.
        /// </summary>
        private void ValidateLocalSipPhoneCall(UccCallInternal uccCall)
        {
            lock (m_activeCallsLock)
            {
                UccSipCallInfo uccSipCallInfo = null;
                // A link whose SIP call ID is no longer in the SIP dictionary, for example after
                // HandleOnSipCallStateChanged removed a disconnected call, is reset so the
                // searches below may assign a new one.
                if (uccCall.HasLocalSipPhoneCall && !m_sipCallId2SipCallInfoDictionary.TryGetValue(uccCall.LocalSipCallId, out uccSipCallInfo))
                {
                    m_logger.Trace($"Reset relation: UCI Call {uccCall.UciCallId} -> SIP Call {uccCall.LocalSipCallId}");
                    m_uciCallId2SipCallInfoDictionary.Remove(uccCall.LocalSipCallId);
                    uccCall.SetLocalSipCallId(string.Empty, false);
                }

                // A link that is still valid ends the method here.
                if (uccCall.HasLocalSipPhoneCall)
                    return;

                // Find matching SIP call ID.
                foreach (var uccSipCall in m_activeSipCalls)
                {
                    // The first active SIP call whose ID appears in the UCI call's SIP ID list
                    // wins, and the link is set both ways: on the UCI call and on the SIP record.
                    if (uccCall.SipCallIds.Contains(uccSipCall.SipCallId))
                    {
                        uccCall.SetLocalSipCallId(uccSipCall.SipCallId, uccSipCall.AutoAnswer);
                        uccCall.Update(uccSipCall);
                        m_uciCallId2SipCallInfoDictionary[uccCall.UciCallId] = uccSipCall;
                        uccSipCall.UciCallId = uccCall.UciCallId;
                        m_logger.Trace($"Assigned relation: UCI Call {uccCall.UciCallId} -> SIP Call {uccCall.LocalSipCallId}");
                        break;
                    }
                }

                if (uccCall.HasLocalSipPhoneCall)
                    return;

                // Outbound calls do not receive SIP Call ID. Try to get SIP Call ID via channel name.
                if (!uccCall.HasLocalChannel)
                    return;


                // Only calls with a local channel reach this second search, which links a SIP
                // record that already carries the same UCI call ID.
                foreach (var uccSipCall in m_activeSipCalls)
                {
                    if (uccSipCall.UciCallId != uccCall.UciCallId)
                        continue;

                    uccCall.SetLocalSipCallId(uccSipCall.SipCallId, uccSipCall.AutoAnswer);
                    uccCall.Update(uccSipCall);
                    m_uciCallId2SipCallInfoDictionary[uccCall.UciCallId] = uccSipCall;
                    uccSipCall.UciCallId = uccCall.UciCallId;
                    m_logger.Trace($"Assigned relation: UCI Call {uccCall.UciCallId} -> SIP Call {uccCall.LocalSipCallId}");
                    return;
                }
            }
        }
        /// <summary>
        /// UCI server callback for a changed call. Like the SIP callbacks, it only queues
        /// HandleReceiveCallState on the sequential event queue and logs any failure to enqueue.
        /// </summary>
        public void receiveCallState(Call uciCall)
        {
            try
            {
                EnqueueSequentialEvent(() => { HandleReceiveCallState(uciCall); }, nameof(receiveCallState), false);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }
    }
}
