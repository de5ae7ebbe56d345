/*
 * Sends call-control commands for one phone client, such as accept, hang up, hold, resume,
 * transfer, forward, DTMF, voicemail and consultation calls, either to a UCI call-request
 * interface or straight to a local SIP client. Most public or internal entry points pass a lambda
 * to EnqueueSequentialAction and return at once, and the matching private Do* method does the
 * work. The Do* methods look up state shared with the rest of the class: UCI calls by id, SIP call
 * info, and the active SIP and UCI call lists, all read under m_activeCallsLock. When the server
 * interface is missing or a request fails, several paths call FakeReceivedHangup, which feeds a
 * synthetic HANGUP through the normal call-state handling so the client still sees the call end.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UccNlog;
using UccSipPhone;

namespace UccAPI
{
    public partial class UccPhoneClient : UccSequentialActionProcessor,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciCallEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciVoicemailListEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciConferenceCallEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciCallListEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciCdrDataEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciGroupEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciFaxListEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciFaxEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciPhoneEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciCcbsCallEvents,
                                          de.cyteren.integration.uci.java.v30.messages.events.UciMonitorListEvents
    {
        /// <summary>
        /// Accepts a ringing call on the local SIP phone. It maps the UCI id to a UCI call, then
        /// the call's LocalSipCallId to a SIP call info, and rejects a call that is already
        /// accepted. It then lets HoldOrDisconnectPrimaryCall clear other calls and finally asks
        /// the SIP client to accept using the pjsua account and call ids.
        /// </summary>
        private void DoAcceptCall(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}");

            // With no SIP client there is nothing to accept, and m_isAcceptingSecondaryCall is
            // left unchanged.
            if (m_sipClient == null) return;
            // The flag is raised before the try block, so the finally block clears it on every
            // later path, including each early return and each exception.
            m_isAcceptingSecondaryCall = true;

            try
            {
                // Check if a primary sip phone is selected and the setting for this behavior is set
                if (m_connectionSettings.SelectSoftPhoneOnAcceptingCall && m_connectionSettings.UseSoftPhone && m_primaryPhone != SipDeviceNameWithPrefix)
                    SetPrimaryPhoneId(SipDeviceNameWithPrefix);

                // The SIP call info is found under the lock, but the accept is sent after the lock
                // is released, so the variable is declared outside the lock.
                UccSipPhone.UccSipCallInfo sipCallInfo = null;

                lock (m_activeCallsLock)
                {
                    // Find local SIP call related to given UCI call id
                    // Note: The UCI call disiplays a call that is not realized by the primary SIP phone device. The SIP ID in case can be 0
                    // and just used to identify the call. Acutal UCI action are done via UCI ID.

                    UccCallInternal uccCall = null;
                    // An unknown UCI id ends the method while it still holds the lock; the finally
                    // block still resets the flag.
                    if (!m_uciCallIdDictionary.TryGetValue(uciCallId, out uccCall))
                    {
                        m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, " Unknown UCI call ID -> AcceptCall not possible");
                        return;
                    }

                    // This case is only logged, and the lookup by LocalSipCallId still goes ahead.
                    if (!uccCall.HasLocalSipPhoneCall)
                    {
                        m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, "UCI call is not ringing on local SIP device -> AcceptCall not possible");
                    }

                    m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"Related SIP call {uccCall.LocalSipCallId}");
                    // TryGetValue leaves sipCallInfo null when no entry matches, and the null
                    // check below then ends the accept.
                    m_sipCallId2SipCallInfoDictionary.TryGetValue(uccCall.LocalSipCallId, out sipCallInfo);
                }

                if (sipCallInfo == null)
                {
                    m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, $"SIP call not found -> cannot accept call");
                    return;
                }

                // Stops a second accept of the same pjsua call, for example when two accept
                // requests for one UCI id are queued one after the other.
                if (sipCallInfo.Accepted)
                {
                    m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, $"The call with UCI Call Id {uciCallId}, SIP Call ID {sipCallInfo.SipCallId}, PjSuaCallId {sipCallInfo.PjSuaCallId} has already been accepted.");
                    return;
                }

                // Check for other calls connected in the call that might need to be disconnected or held
                if (HoldOrDisconnectPrimaryCall(uciCallId) == false)
                {
                    // The other calls could not be held or ended, so the new call is not accepted
                    // and stays ringing.
                    m_logger.LogWithUciCallId(NLog.LogLevel.Error, uciCallId, "HoldOrDisconnectPrimaryCall not successful -> AcceptCall not possible");
                    return;
                }

                try
                {
                    UccUtils.WriteSupportLog($"Accept SIP call {sipCallInfo.SipCallId}, PjSuaCallId {sipCallInfo.PjSuaCallId}");
                    // Accepted is set only after AcceptCall returns without an exception. A failed
                    // attempt therefore leaves it false, and a later request can try again.
                    m_sipClient.AcceptCall(sipCallInfo.PjSuaAccId, sipCallInfo.PjSuaCallId);
                    sipCallInfo.Accepted = true;
                }
                catch (Exception e)
                {
                    // The failure is only logged, and sipCallInfo.Accepted keeps its previous
                    // value.
                    m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "AcceptCall", e);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Cleared on every path after the flag was set, so it is true only while this
                // method runs.
                m_isAcceptingSecondaryCall = false;
            }
        }

        /// <summary>
        /// Queues the hook-on action, which ends whichever call is currently connected.
        /// </summary>
        internal void HangupPrimaryCall()
        {
           EnqueueSequentialAction(()=> { DoHangupPrimaryCall(); }, "DoHangupPrimaryCall", true);
        }

       /// <summary>
       /// First tries to end a confirmed SIP call directly. If there is none, it collects UCI calls
       /// in connected, conference, consult or outgoing-like states and hangs up only when exactly
       /// one call matches.
       /// </summary>
       private void DoHangupPrimaryCall()
        {
            m_logger.Info("");

            lock (m_activeCallsLock)
            {
                // Note: CTI Client "Agent" transfer a local SIP call to an external target, this call
                // is not reflected as a UCI call (this is a design issue of the UCI interface), for
                // that reason we search and hang up SIP calls, too if no UCI call is found.
                if(DoHangupConnectedSipCall())
                    return;

                // Search and collect the first call to hangup ...
                List<string> connectedCalls = new List<string>();
                // Held, ringing and hung-up calls fall through the switch, so they never count
                // toward the ambiguity check below.
                foreach (UccCallInternal uccCall in m_activeUciCalls)
                {
                    switch (uccCall.CallState)
                    {
                        // Connected calls and consultation calls are treated the same way here.
                        case UccCallState.CallStateConnected:
                        case UccCallState.CallStateConsult:
                            {
                                connectedCalls.Add(uccCall.UciCallId);
                                m_logger.Info("Found connected call {0}", uccCall.UciCallId);
                                break;
                            }
                        case UccCallState.CallStateConferenceActive:
                            {
                                connectedCalls.Add(uccCall.UciCallId);
                                m_logger.Info("Found active conference call {0}", uccCall.UciCallId);
                                break;
                            }
                        // Outgoing-like states count too, so hook-on also cancels a call that is
                        // still being set up.
                        case UccCallState.CallStateOutgoing:
                        case UccCallState.CallStateRingback:
                        case UccCallState.CallStateLoginLogout:
                        case UccCallState.CallStateVoicemailMain: // UCI call state is OUTGOING but phone call is connected, so we handle a call in state VOICEMAIL_MAIN as OUTGOING, the call is cancelled properly when user has pressed "1"
                        case UccCallState.CallStateConferenceConsult:
                            {
                                connectedCalls.Add(uccCall.UciCallId);
                                m_logger.Info("Found outgoing / ringback call {0}", uccCall.UciCallId);
                                break;
                            }
                    }
                }

                // Example: one connected call plus one held call gives a count of 1, and that call
                // is hung up. One connected call plus one ringback call gives a count of 2, and
                // nothing is hung up.
                if (connectedCalls.Count == 0)
                {
                    m_logger.Info("No connected call.");
                }
                else if (connectedCalls.Count == 1)
                {
                    m_logger.LogWithUciCallId(NLog.LogLevel.Info, connectedCalls[0], "-> hang up call {0}", connectedCalls[0]);
                    // DoHangupCall is called directly instead of being queued. It takes
                    // m_activeCallsLock again, which is allowed because C# locks can be re-entered
                    // by the thread that already holds them.
                    DoHangupCall(connectedCalls[0]);
                }
                else
                {
                    m_logger.Info("Ambiguous: {0} connected calls.", connectedCalls.Count);
                }
            }
       }

       /// <summary>
       /// Scans the active SIP calls for ones in the pjsip CONFIRMED invite state and hangs up the
       /// last one found. It returns true when a hangup was sent and false when no confirmed call
       /// exists, so the caller knows whether to go on to the UCI calls.
       /// </summary>
       private bool DoHangupConnectedSipCall()
       {
            lock (m_activeCallsLock)
            {
                // A value of -1 means no confirmed call has been found yet; only a match replaces
                // it.
                var callId = -1;
                var accId = -1;
                var sipCallId = string.Empty;
                var activeCalls = 0;
                foreach (var sipCall in m_activeSipCalls)
                {
                    switch (sipCall.PjSuaCallState)
                    {
                        case (int)pjsip_inv_state_.PJSIP_INV_STATE_CONFIRMED:
                        {
                            m_logger.Info("SIP Call {0}, ID: {1}, state: {2}, reason: {3}", sipCall.PjSuaCallId, sipCall.SipCallId, sipCall.PjSuaCallState, sipCall.PjSuaCallReason);
                            activeCalls++;
                            // Each match overwrites the saved ids, so with two confirmed calls the
                            // one later in m_activeSipCalls is the one hung up.
                            accId = sipCall.PjSuaAccId;
                            callId = sipCall.PjSuaCallId;
                            sipCallId = sipCall.SipCallId;
                            break;
                        }
                        default:
                        {
                            m_logger.Trace("SIP Call {0}, ID: {1}, state: {2}, reason: {3}", sipCall.PjSuaCallId, sipCall.SipCallId, sipCall.PjSuaCallState, sipCall.PjSuaCallReason);
                            break;
                        }
                    }
                }
                // Several confirmed calls are logged as a warning, but the hangup below still goes
                // ahead.
                if (activeCalls > 1)
                {
                    m_logger.Warn("Unexpected: More than one connected SIP call ({0}) - ambiguous hookon", activeCalls);
                }
                if (callId != -1)
                {
                    UccUtils.WriteSupportLog($"Hangup SIP Call {sipCallId}, pjsua call id {callId}, pjsua account id {accId}");
                    // The hangup goes straight to the SIP client and does not use the UCI server
                    // interface at all.
                    m_sipClient.HangupCall(accId, callId);
                    return true;
                }
            }
            // No confirmed SIP call was found, so the caller goes on to search the UCI calls.
            return false;
       }

        /// <summary>
        /// Queues a hangup for one UCI call id.
        /// </summary>
        internal void HangupCall(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoHangupCall(uciCallId); }, "HangupCall", true );
        }
        /// <summary>
        /// Chooses one of four outcomes for the call. A repeated hangup or a call the server cannot
        /// handle ends with a synthetic hangup and the local SIP leg ended. A CCBS call is cleared
        /// on the server. Otherwise a normal hangupCall request is sent.
        /// </summary>
        private void DoHangupCall(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}");

            // An empty id is only logged, and nothing else happens.
            if (string.IsNullOrEmpty(uciCallId)) return;

            // Copying m_callRequests into a local means the null check and the later call use the
            // same reference even if the field changes in the meantime.
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests requests = m_callRequests;
            // These keep their sentinel values unless the call has a local SIP leg with an entry
            // in the UCI-to-SIP map. Only then does isSipCall become true and the SIP hangup below
            // take place.
            int pjSuaCallId = -1;
            int pjSuaAccId = -1;
            bool isSipCall = false;
            try
            {
                UccCallInternal call = null;

                lock (m_activeCallsLock)
                {
                    // Beachte den Sonderfall, wo dieser Anruf nicht im SIP-Phone aktiv ist, sondern im CTI-Client (s. 15841 oder auch in hook on).
                    // Diese Info ist wichtig, da wir in dem Fall nicht nur ein 'Fake'-Hangup als Rückantwort auslösen, sondern auch den SIP-Call beenden müssen.
                    if (m_uciCallIdDictionary.TryGetValue(uciCallId, out call))
                    {
                        UccSipPhone.UccSipCallInfo sipCallInfo;
                        // Both conditions are required; a call flagged as having a local SIP call
                        // but with no map entry is not hung up on the SIP side.
                        if (call.HasLocalSipPhoneCall && m_uciCallId2SipCallInfoDictionary.TryGetValue(uciCallId, out sipCallInfo))
                        {
                            pjSuaCallId = sipCallInfo.PjSuaCallId;
                            pjSuaAccId = sipCallInfo.PjSuaAccId;
                            isSipCall = true;
                        }
                        // HangupCalled means a hangupCall request was already sent for this call.
                        // A repeat produces only a local synthetic hangup and, if there is one, a
                        // SIP-side hangup, with no second server request.
                        if (call.HangupCalled)
                        {
                            m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, "Hangup has already been called for this call."); 
                            FakeReceivedHangup(uciCallId);
                            if (isSipCall)
                            {
                                m_sipClient.HangupCall(pjSuaAccId, pjSuaCallId);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // For an unknown id, call stays null, so the method later takes the
                        // synthetic-hangup branch.
                        m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, "HangupCall for unknown call id");
                    }
                }


                // Hang up passes true as the second argument; hold, transfer and forward pass
                // false.
                RemoveVideoIfRequired(uciCallId, true);

                
                // The two CCBS branches come before the normal request, so a CCBS call in either
                // state is cleared through the CCBS interface, and no hangupCall request or
                // HangupCalled flag is set.
                if ((call != null) && (call.CcbsCallState == UccCcbsCallState.CCBS_AVAILABLE)) 
                {
                    // C40 State; CCBS rRequest was possible but the user has choosen "Hang Up" instead of "Back to Undo CCBS" in the busy condition  
                    // -> in this case we have to do something special: Stop CCBS service on the server.
                    m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"removeAvailableCcbs({uciCallId}) -> remove availble ccbs (busy condition, user could request CCBBS)");
                    // The null-conditional call means a missing CCBS interface skips this request
                    // without an exception.
                    m_ccbsCallRequests?.removeAvailableCcbs(call.UciCallId);
                }
                else if ((call != null) && (call.CcbsCallState == UccCcbsCallState.CCBS_ACTIVE))
                {
                    // CCBS scheduled Call is visible in the 'idle' phone (CTI Client)
                    // -> called party does not connect or does not answer
                    m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"ccbs({uciCallId}) -> remove active ccbs (CCBS call is waiting for next re-try)");
                    // Clears a CCBS call that is waiting for its next retry.
                    m_ccbsCallRequests.ccbs(uciCallId);
                }
                // If we want to hangup an unknown call or the current call state is CallHangup or the server is unreachable we do not send the hangup call
                // (e.g. if network connection was disrupted).
                else if ((requests == null) || (call == null) || (call?.CallState == UccCallState.CallStateHangup) || (call?.HangupCalled == true))
                {
                    // Taken when there is no server interface, the call is unknown, or the call is
                    // already in the Hangup state. Example: after the connection drops,
                    // m_callRequests is null, so the client gets a synthetic hangup and any local
                    // SIP leg is ended.
                    m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, $"FakeReceivedHangup({uciCallId})");
                    FakeReceivedHangup(uciCallId);
                    if (isSipCall)
                        m_sipClient.HangupCall(pjSuaAccId, pjSuaCallId);
                }
                else
                {
                    // Normal path: the request goes to the server, and the call is then marked so
                    // that a second hangup takes the branch at the HangupCalled check above.
                    m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"hangupCall({uciCallId})");
                    requests?.hangupCall(uciCallId); // Catches NullpointerException if we are not connected to the SCE anymore
                    call.HangupCalled = true;
                }
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "HangupCall", e);
                // Even when the request throws, the call is reported as ended to the client.
                FakeReceivedHangup(uciCallId); // so that client does not notice that HangupCall failed
            }
        }

        /// <summary>
        /// Queues a hold request for a UCI call.
        /// </summary>
        internal void Hold(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoHold(uciCallId); }, "Hold", false);
        }
        /// <summary>
        /// Removes video from the call, then asks the server to hold it; failures are only logged.
        /// </summary>
        void DoHold(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}");
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            // With no server interface the hold is dropped silently. This method has no empty-id
            // check, so the id is passed on as given.
            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE

            try
            {
                // Video is removed before the hold request is sent.
                RemoveVideoIfRequired(uciCallId, false);

                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Hold({uciCallId})");
                callRequests.hold(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "Hold", e);
            }
        }

        /// <summary>
        /// Queues a resume of a held call on the given phone.
        /// </summary>
        internal void Resume(string uciCallId, string phoneId)
        {
            EnqueueSequentialAction(() => { DoResume(uciCallId, phoneId); }, "Resume", false);
        }
        /// <summary>
        /// Clears the current primary call first, then asks the server to resume the held call on
        /// phoneId.
        /// </summary>
        void DoResume(string uciCallId, string phoneId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"Resume {uciCallId}, phone {phoneId}");
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;

            // If the current call cannot be held or ended, the resume is abandoned, so there are
            // never two active calls.
            if (HoldOrDisconnectPrimaryCall(uciCallId) == false) return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Resume({uciCallId}, {phoneId})");
                callRequests.resume(uciCallId, phoneId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "Resume", e);
                // A failed resume is shown to the client as a hung-up call.
                FakeReceivedHangup(uciCallId); // so that client does not notice that resume failed
            }
        }

        /// <summary>
        /// Queues parking the call under a park-and-orbit number.
        /// </summary>
        public void ParkAndOrbit(string uciCallId, string parkAndOrbitNumber, string phoneId)
        {
            EnqueueSequentialAction(() => { DoParkAndOrbit(uciCallId, parkAndOrbitNumber, phoneId); }, "ParkAndOrbit", false);
        }
        /// <summary>
        /// Needs the server interface, a call id and a park number; if any is missing, the request
        /// is dropped without logging a reason.
        /// </summary>
        void DoParkAndOrbit(string uciCallId, string parkAndOrbitNumber, string phoneId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"ParkAndOrbit {uciCallId} with number {parkAndOrbitNumber} on phone {phoneId}");
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;
            if (string.IsNullOrEmpty(parkAndOrbitNumber)) return;

            try
            {
                RemoveVideoIfRequired(uciCallId, false);

                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"ParkAndOrbit({uciCallId}, {parkAndOrbitNumber}, {phoneId})");
                // phoneId is passed through unchecked and may be null or empty.
                callRequests.parkAndOrbit(uciCallId, parkAndOrbitNumber, phoneId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "ParkAndOrbit", e);
            }
        }

        /// <summary>
        /// Queues sending DTMF digits to whichever call is active, without the caller naming one.
        /// </summary>
        internal void PlayDtmfIntoActiveCall(string dtmfDigits)
        {
            EnqueueSequentialAction(() => { DoPlayDtmfIntoActiveCall(dtmfDigits); }, "PlayDtmfIntoActiveCall", false);
        }
        /// <summary>
        /// Picks the target call: first a local SIP call that is connecting or confirmed, otherwise
        /// the first UCI call in a state that accepts digits.
        /// </summary>
        void DoPlayDtmfIntoActiveCall(string dtmfDigits)
        {
            m_logger.Info("{0}", dtmfDigits);
            if (string.IsNullOrEmpty(dtmfDigits)) return;

            try
            {
                // Both scans run under one lock, so the call lists cannot change between the SIP
                // search and the UCI fallback.
                lock (m_activeCallsLock)
                {
                    // Search SIP calls first (if a call is transfered by a 3rd party client or the local CTI client does not have
                    // a UCI call assigned to that SIP call managed in CTI client we still can send DTMFs to that call via SIP).
                    foreach (var sipCall in m_activeSipCalls)
                    {
                        m_logger.Trace("SIP Call {0}, ID: {1}, state: {2}, reason: {3}", sipCall.PjSuaCallId, sipCall.SipCallId, sipCall.PjSuaCallState, sipCall.PjSuaCallReason);
                        // The first SIP call in CONNECTING or CONFIRMED state gets the digits, and
                        // the method returns, so the UCI path is not used when such a SIP call
                        // exists.
                        switch (sipCall.PjSuaCallState)
                        {
                            // The call is already connected, dialog tones, we can send a DTMF :-)
                            case (int)pjsip_inv_state_.PJSIP_INV_STATE_CONNECTING:
                            case (int)pjsip_inv_state_.PJSIP_INV_STATE_CONFIRMED:
                            {
                                UccUtils.WriteSupportLog($"PlayDtmf via SIP stack: ({dtmfDigits})");
                                // Digits are played through the SIP stack using only the pjsua
                                // call id.
                                m_sipClient.PlayDtmf(sipCall.PjSuaCallId, dtmfDigits);
                                return;
                            }
                        }
                    }
                
                    // Reached only when no SIP call is connecting or confirmed; the first UCI call
                    // in a matching state is used.
                    foreach (var uccCall in m_activeUciCalls)
                    {
                        switch (uccCall.CallState)
                        {
                            case UccCallState.CallStateOutgoing:            // Call connected, can play DTMF
                            case UccCallState.CallStateConnected:           // Call connected, can play DTMF
                            case UccCallState.CallStateConferenceActive:    // Call connected, can play DTMF
                            case UccCallState.CallStateLoginLogout:         // state: played always after connection of to the target, especial in a 'bad/slow' network situation.
                            case UccCallState.CallStateVoicemailMain:       // state: played always after connection of to the target, especial in a 'bad/slow' network situation.
                            {
                                // The digits go through PlayDtmf, which queues a second action,
                                // instead of calling DoPlayDtmf here.
                                PlayDtmf(uccCall.UciCallId, dtmfDigits);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException($"PlayDtmf", e);
            }
        }
        /// <summary>
        /// Queues sending DTMF to a specific UCI call through the server.
        /// </summary>
        internal void PlayDtmf(string uciCallId, string dtmfDigits)
        {
            EnqueueSequentialAction(() => { DoPlayDtmf(uciCallId, dtmfDigits); }, "PlayDtmf", false);
        }

        /// <summary>
        /// Sends the digits through the UCI server request. Missing server interface, id or digits
        /// drop the request without sending anything.
        /// </summary>
        private void DoPlayDtmf(string uciCallId, string dtmfDigits)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}, DTMF: {dtmfDigits}");
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;
            if (string.IsNullOrEmpty(dtmfDigits)) return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"PlayDtmf({uciCallId}, {dtmfDigits})");
                callRequests.playDtmf(uciCallId, dtmfDigits);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "playDtmf", e);
            }
        }

        /// <summary>
        /// Queues a request to monitor the given call.
        /// </summary>
        public void Monitor(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoMonitor(uciCallId); }, "Monitor", false);
        }
        /// <summary>
        /// Sends the monitor request to the server; failures are only logged.
        /// </summary>
        private void DoMonitor(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}");
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            if (callRequests == null)  return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Monitor({uciCallId})");
                callRequests.monitor(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "Monitor", e);
            }
        }

        /// <summary>
        /// Queues a call to the voicemail box from the given phone.
        /// </summary>
        internal void CallVoicemailBox(string phoneId)
        {
            EnqueueSequentialAction(() => { DoCallVoicemailBox(phoneId); }, "CallVoicemailBox", false);
        }
        /// <summary>
        /// Frees the line with HoldOrDisconnectPrimaryCall, then asks the server to dial the
        /// voicemail box on phoneId.
        /// </summary>
        private void DoCallVoicemailBox(string phoneId)
        {
            m_logger.Info("CallVoicemailBox on phone {0}", phoneId);
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            if (callRequests == null)  return; // Catches NullpointerException if we are not connected to the SCE   

            // There is no call id yet for the new voicemail call, so an empty id is passed.
            if (HoldOrDisconnectPrimaryCall(string.Empty) == false) return;

            try
            {
                UccUtils.WriteSupportLog($"CallVoicemailBox({phoneId})");
                callRequests.callVoicemailBox(phoneId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("callVoicemailBox", e);
            }
        }

        /// <summary>
        /// Queues taking over a caller who is currently in the voicemail box.
        /// </summary>
        internal void GrabVoicemailBoxCaller(string uciCallId, string phoneId)
        {
            EnqueueSequentialAction(() => { DoGrabVoicemailBoxCaller(uciCallId, phoneId); }, "GrabVoicemailBoxCaller", false);
        }
        /// <summary>
        /// Clears the current call, then asks the server to move the voicemail caller to phoneId.
        /// On failure the call is reported as hung up.
        /// </summary>
        private void DoGrabVoicemailBoxCaller(string uciCallId, string phoneId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"GrabVoicemailBoxCaller {uciCallId} on phone {phoneId}");
            de.cyteren.integration.uci.java.v30.messages.requests.UciCallRequests callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;

            if (HoldOrDisconnectPrimaryCall(uciCallId) == false) return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"GrabVoicemailBoxCallerWithPhone({uciCallId}, {phoneId})");
                callRequests.grabVoicemailBoxCallerWithPhone(uciCallId, phoneId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "GrabVoicemailBoxCaller", e);
                // The client sees the call end instead of being left with a grab that failed.
                FakeReceivedHangup(uciCallId);
            }
        }

        // -----------------------------------------------
        // Note: This is used by the call center agents ("Dienstlogin") only.
        internal void Play2ndCallNotification(int accountId, int callId)
        {
            // This runs directly on the caller's thread and is not queued, unlike the other
            // commands in this file.
            m_logger.Info("Play2ndCallNotification {0}, {1}", accountId, callId);
            // With no SIP client, the notification is skipped.
            if (m_sipClient == null) return;
            
            try
            {
                UccUtils.WriteSupportLog($"Play2ndCallNotification {accountId}, {callId}");
                m_sipClient.Play2ndCallNotification(accountId, callId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("AccPlay2ndCallNotificationeptCall", ex);
            }
        }

        /// <summary>
        /// Simulates a HANGUP from the server for one call id. It builds a UCI call object in
        /// HANGUP state, runs it through HandleReceiveCallState like a real event, then queues a
        /// UccCallRemovedEvent and, if present, tells the TAPI link that the call was removed.
        /// </summary>
        public void FakeReceivedHangup(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"FakeReceivedHangup {uciCallId}");

            // An empty id produces no events.
            if (string.IsNullOrEmpty(uciCallId)) return;

            try
            {
                // Note: HANGUP might never be received (e.g. the other participant immediately hangs up),
                // so we call the TapiService's onCallRemove right here to be sure the call gets correctly removed.

                var call = new de.cyteren.integration.uci.java.v30.types.Call();
                call.setId(uciCallId);
                call.setState(de.cyteren.integration.uci.java.v30.values.CallState.HANGUP);
                // The same handler used for real server events updates the local call state, so
                // the local bookkeeping matches a real hangup.
                HandleReceiveCallState(call);
                // The removal is raised in two places: the shared event queue and, when one
                // exists, the TAPI link.
                ServerConnection.EventQueue.Enqueue(new UccCallRemovedEvent(uciCallId));
                m_serverConnection.m_uccTapiLink?.SendCallRemovedEvent(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "FakeReceivedHangup", e);
            }
        }

        /// <summary>
        /// Queues transferring a call to a voicemail box.
        /// </summary>
        internal void TransferToVoicemailBox(string uciCallId, string mailboxId)
        {
            EnqueueSequentialAction(() => { DoTransferToVoicemailBox(uciCallId, mailboxId); }, "TransferToVoicemailBox", false);
        }
        /// <summary>
        /// Removes video, then asks the server to transfer the call to mailboxId. Neither id is
        /// checked for empty values.
        /// </summary>
        private void DoTransferToVoicemailBox(string uciCallId, string mailboxId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}, mailboxId {mailboxId}");
            var callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE

            try
            {
                RemoveVideoIfRequired(uciCallId, false);

                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"TransferToVoicemailBox({uciCallId}, {mailboxId})");
                callRequests.transferToVoicemailBox(uciCallId, mailboxId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "TransferToVoicemailBox", e);
            }
        }

        // # 237413 
        internal void Transfer(string uciCallIdActive, string uciCallIdOnHold)
        {
            // Queues joining an active call with a held call.
            EnqueueSequentialAction(() => { DoTransfer(uciCallIdActive, uciCallIdOnHold); }, "Transfer", false);
        }
        /// <summary>
        /// Sends a transfer of the active call to the held call. Only the active call has video
        /// removed, and empty ids are not checked.
        /// </summary>
        private void DoTransfer(string uciCallIdActive, string uciCallIdOnHold)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallIdActive, $"Transfer active call: {uciCallIdActive}, call on hold: {uciCallIdOnHold}");
            var callRequests = m_callRequests;
            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            try
            {
                RemoveVideoIfRequired(uciCallIdActive, false);
                UccUtils.WriteSupportLogWithUciCallId(uciCallIdActive, $"Transfer({uciCallIdActive}, {uciCallIdOnHold})");
                callRequests.transfer(uciCallIdActive, uciCallIdOnHold);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallIdActive, "Transfer", e);
            }
        }

        // # 181616 
        // Note: Sends the number also to UccAPI for conversion ...
        internal void ForwardEx(string uciCallId, string destination, UccPhoneNumberSource phoneNumberSource)
        {
            // Queues a forward, passing the number source so the dial-string conversion can take
            // its origin into account.
            EnqueueSequentialAction(() => { DoForward(uciCallId, destination, phoneNumberSource); }, "Forward", false);
        }

        // # 181616 
        internal void Forward(string uciCallId, string destination)
        {
            // Same as ForwardEx, but the number source is given as unknown.
            EnqueueSequentialAction(() => { DoForward(uciCallId, destination, UccPhoneNumberSource.IsFromUnknownSource); }, "Forward", false);
        }
        /// <summary>
        /// Converts the destination to a dial string with m_phoneNumberConverter, removes video,
        /// and asks the server to forward the call.
        /// </summary>
        private void DoForward(string uciCallId, string destination, UccPhoneNumberSource phoneNumberSource)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"{uciCallId}, destination {destination}");
            var callRequests = m_callRequests;
            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE

            // The converted string, not the raw destination, is what the server receives; the
            // support log records both.
            var destinationDialstr = m_phoneNumberConverter.CleanAndFixDialstring(destination, phoneNumberSource);

            try
            {

                RemoveVideoIfRequired(uciCallId, false);

                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Forward({uciCallId}, {destination} -> converted to {destinationDialstr})");
                callRequests.forward(uciCallId, destinationDialstr);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "Forward", e);
            }
        }

        /// <summary>
        /// Queues the consultation call and returns string.Empty at once, so the caller never
        /// receives the new UCI call id that DoPlaceConsultationCallWithPhone gets.
        /// </summary>
        internal string PlaceConsultationCallWithPhone(string destination, string phoneId, string requestedCallId, string uciCallId)
        {
            EnqueueSequentialAction(() => { DoPlaceConsultationCallWithPhone(destination, phoneId, requestedCallId, uciCallId); }, "PlaceConsultationCallWithPhone", false);
            return string.Empty;
        }


        //
        // Places a call to the given destination and creates a call with the newly created UCI call ID
        private string DoPlaceConsultationCallWithPhone(string destination, string phoneId, string requestedCallId, string uciCallId)
        {
            // Checks that the base call is known, removes video from it, and asks the server to
            // place a consultation call to the converted destination.
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"Consult to destination {destination}, phone {phoneId}, uci call {uciCallId}");
            // The dial string is converted before any checks; if the conversion result is empty,
            // no call is placed.
            var destinationDialstr = m_phoneNumberConverter.CleanAndFixDialstring(destination, UccPhoneNumberSource.IsFromUnknownSource);

            var newUciCallId = string.Empty;

            var callRequests = m_callRequests;
            if (callRequests == null) return string.Empty; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(destinationDialstr)) return newUciCallId;

            lock (m_activeCallsLock)
            {
                UccCallInternal call = null;
                // This only checks that the call exists; the call object is not used after the
                // lock is released.
                if (!m_uciCallIdDictionary.TryGetValue(uciCallId, out call))
                {
                    m_logger.LogWithUciCallId(NLog.LogLevel.Warn, uciCallId, $"Did not find call with id {uciCallId}");
                    return newUciCallId;
                }
            }

            try
            {
                RemoveVideoIfRequired(uciCallId, false);

                // "Default" appears only in the log; the server request gets phoneId exactly as
                // passed, empty or not.
                var phoneIdValue = string.IsNullOrEmpty(phoneId) ? "Default" : phoneId;
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"PlaceConsultationCallWithPhone({destination} converted to -> {destinationDialstr} using phone: {phoneIdValue} for UCI call: {uciCallId})");
                // The server's reply becomes the new UCI call id of the consultation call.
                newUciCallId = callRequests.placeConsultationCallWithPhone(destinationDialstr, phoneId, requestedCallId, uciCallId);   
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "placeConsultationCallWithPhone", e);
            }

            // Returns an empty string when a check failed or the request threw.
            return newUciCallId;
        }

        // # 198212
        public void TransferConsultationCall(string uciCallId)
        {
            // Queues completing a consultation transfer.
            EnqueueSequentialAction(() => { DoTransferConsultationCall(uciCallId); }, "TransferConsultationCall", false);
        }
        /// <summary>
        /// Removes video, then asks the server to connect the consulted party with the held call.
        /// </summary>
        private void DoTransferConsultationCall(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"Transfer consultation call {uciCallId}");
            var callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;

            try
            {
                RemoveVideoIfRequired(uciCallId, false);

                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"TransferConsultationCall({uciCallId})");
                callRequests.transferConsultationCall(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "transferConsultationCall", e);
            }
        }

        /// <summary>
        /// Queues turning a consultation call into a conference.
        /// </summary>
        internal void TransferToConferenceConsultationCall(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoTransferToConferenceConsultationCall(uciCallId); }, "TransferToConferenceConsultationCall", false);
        }
        /// <summary>
        /// Needs the server interface and a call id; removes video before the conference request.
        /// </summary>
        private void DoTransferToConferenceConsultationCall(string uciCallId)
        {
            m_logger.LogWithUciCallId(NLog.LogLevel.Info, uciCallId, $"Transfer consultation call to conference {uciCallId}");
            var callRequests = m_callRequests;

            if (callRequests == null) return; // Catches NullpointerException if we are not connected to the SCE
            if (string.IsNullOrEmpty(uciCallId)) return;

            try
            {
                RemoveVideoIfRequired(uciCallId, false);

                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"TransferToConferenceConsultationCall({uciCallId})");
                callRequests.transferToConferenceConsultationCall(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(NLog.LogLevel.Error, uciCallId, "transferToConferenceConsultationCall", e);
            }
        }

        /// <summary>
        /// Queues DoSwitchPhone for the given call in the same way as the other commands.
        /// </summary>
        public void SwitchPhone(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoSwitchPhone(uciCallId); }, "SwitchPhone", false);
        }
    }
}
