/*
 * Keeps the client's view of UCI calls and conference rooms in step with incoming UCI events, and
 * forwards user conference actions to the UCI request objects. Call state events go through
 * HandleReceiveCallState, which creates, updates or removes UccCallInternal entries. These entries
 * are held in both m_activeUciCalls and m_uciCallIdDictionary, and each change is reported to the
 * TAPI server EventQueue and, when present, the Windows telephony link. ID change events re-key
 * those entries and the SIP call mappings, and conference call events maintain m_conferenceRooms
 * together with m_conferenceRoomDictionary, all read and written under m_activeCallsLock. Outgoing
 * requests are wrapped in lambdas passed to EnqueueSequentialAction, and the Do methods they run
 * return silently when their request object is null.
 */
using System;
using System.Collections.Generic;
using NLog;
using UccNlog;
using de.cyteren.integration.uci.java.v30.messages.events;
using UccSipPhone;

namespace UccAPI
{
    public partial class UccPhoneClient
    {
        /// <summary>
        /// Runs the whole create, update or remove decision for one UCI call under
        /// m_activeCallsLock, keyed by uciCall.getId(). A known id is updated and then either
        /// dropped on hangup or reported as changed, while an unknown id creates a new
        /// UccCallInternal unless the call is already in HANGUP. Exceptions raised inside the try
        /// are logged with the call id and not passed to the caller.
        /// </summary>
        public void HandleReceiveCallState(de.cyteren.integration.uci.java.v30.types.Call uciCall)
        {
            string uciCallId = uciCall.getId();
            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, $"UCI call state: {uciCallId}, {uciCall.getState()}");

            try
            {
                lock (m_activeCallsLock)
                {
                    UccCallInternal foundCall = null;
                    // TryGetValue leaves foundCall null for an unknown id, which selects the
                    // new-call branch further down.
                    m_uciCallIdDictionary.TryGetValue(uciCallId, out foundCall);

                    if (foundCall != null)
                    {
                        bool anythingChanged = false;
                        // Update reports through anythingChanged whether this event altered the
                        // stored call; that flag only gates the redial list update below, while
                        // the events further down are sent even when nothing changed.
                        foundCall.Update(uciCall, out anythingChanged);

                        // Called after Update, so the check works on the state just taken over
                        // from this event.
                        ValidateLocalSipPhoneCall(foundCall);

                        // Only outgoing calls (IsCaller) whose data changed and that carry a peer
                        // name refresh the redial entry, so repeated events with the same data do
                        // not rewrite it.
                        if (foundCall.IsCaller && anythingChanged && !string.IsNullOrEmpty(foundCall.PeerName))
                        {
                            UpdateRedialListEntry(UccPhoneNumberSource.IsUciCallerId, foundCall.PeerNumber, foundCall.PeerName);
                        }

                        // On hangup the call is either kept for CCBS or removed from every local
                        // collection.
                        if (foundCall.CallState == UccCallState.CallStateHangup)
                        {
                            // Keeping the call applies only to a busy call where CCBS is possible
                            // and that is not a consultation call; a consultation call in the same
                            // situation is removed like any other hangup.
                            if (foundCall.IsBusyAndCcbsPossible && !foundCall.IsConsultationCall)
                            {
                                // keep displayed, but generate a call state event to allow to process CCBS
                                UccUtils.WriteSupportLogWithUciCallId(uciCallId, "Keep hangup call - CCBS is possible");
                                // In this branch the call stays in m_activeUciCalls and
                                // m_uciCallIdDictionary and nothing is put on the TAPI server
                                // EventQueue; only the Windows telephony link is told of the state
                                // and of the removal.
                                UccCall call = foundCall.GetCallEventParams();
                                m_serverConnection.m_uccTapiLink?.SendCallStateEvent(call);
                                // event: keep calls as "dialing"
                                m_serverConnection.m_uccTapiLink?.SendCallRemovedEvent(uciCallId);
                            }
                            else
                            {
                                // HANG UP 
                                RemoveVideoIfRequired(uciCallId, isFromHangup: true);

                                // Remote control and the video call peer registration are dropped
                                // by PeerJabberId before the call itself leaves the collections.
                                m_serverConnection.RemoteControlAdapter.DisableRemoteControlByPeer(foundCall.PeerJabberId);
                                m_serverConnection.RemoteControlAdapter.RemoveVideoCallPeer(foundCall.PeerJabberId);

                                // Only a call backed by a local SIP call that is currently muted
                                // gets unmuted, and this happens while the call is still
                                // registered.
                                if (foundCall.HasLocalSipPhoneCall && foundCall.IsSipCallMuted)
                                {
                                    // calls in state hangup cannot be unmuted via FON
                                    SetTxMute(uciCallId, false);
                                }

                                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Remove hangup call: {foundCall.UciCallId}");
                                // m_activeUciCalls and m_uciCallIdDictionary hold the same calls,
                                // so both are cleared here; the new-call branch and
                                // HandleCallChangesIdEvent keep them paired the same way.
                                m_activeUciCalls.Remove(foundCall);
                                m_uciCallIdDictionary.Remove(foundCall.UciCallId);

                                // clean: sip call info to uci call id
                                UccSipCallInfo foundSipCallInfo = null;
                                // Besides removing the map entry, UciCallId on the SIP info is
                                // cleared, so that SIP call object no longer points at the removed
                                // UCI call.
                                if (m_uciCallId2SipCallInfoDictionary.TryGetValue(foundCall.UciCallId, out foundSipCallInfo))
                                {
                                    m_uciCallId2SipCallInfoDictionary.Remove(foundCall.UciCallId);
                                    foundSipCallInfo.UciCallId = string.Empty;
                                }

                                // The params are taken after Update and so carry the hangup state;
                                // the same UccCall object goes to both sinks, and for each sink
                                // the state change is sent before the removal of the same id.
                                UccCall call = foundCall.GetCallEventParams();

                                // call event into TAPI server: call state changed
                                m_serverConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(call));

                                // call event into TAPI server: call removed
                                m_serverConnection.EventQueue.Enqueue(new UccCallRemovedEvent(foundCall.UciCallId));
                                
                                // call event into Windows Telephony Server: call state changed
                                m_serverConnection.m_uccTapiLink?.SendCallStateEvent(call);
                                
                                // call event into Windows Telephony Server: call removed (if possible, normally nothing happens, if all calls are removed for that uciCallId the call is freed for TAPI)
                                m_serverConnection.m_uccTapiLink?.SendCallRemovedEvent(uciCallId);
                            }
                        }
                        else
                        {
                            // For a known call that is not hung up, a muted local SIP call is
                            // unmuted only when the call belongs to a conference room; other muted
                            // calls keep their mute state.
                            if (foundCall.HasLocalSipPhoneCall && foundCall.IsSipCallMuted)
                            {
                                // handle case of SIP call to conference participant: if call state changed (esp. for participants), make sure mic is unmuted again
                                if (!string.IsNullOrEmpty(foundCall.ConferenceRoomId))
                                {
                                    SetTxMute(uciCallId, false);
                                }
                            }
                            
                            // Called on every non-hangup state event for the call, so the same
                            // peer can be added many times over the life of one call.
                            m_serverConnection.RemoteControlAdapter.AddVideoCallPeer(foundCall.PeerJabberId);

                            UccCall call = foundCall.GetCallEventParams();

                            // call event into TAPI server
                            ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(call));

                            // call event into Windows Telephony Server
                            m_serverConnection.m_uccTapiLink?.SendCallStateEvent(call);
                            
                            // The lookup starts only when no peer name is known and a canonical
                            // number exists; ResolvePeerNameAsync gets the call id and the number,
                            // not the call object.
                            if (!foundCall.HasPeerName && !string.IsNullOrEmpty(foundCall.PeerNumberCanonical))
                            {
                                ResolvePeerNameAsync(uciCallId, foundCall.PeerNumberCanonical);
                            }
                        }
                    }
                    else
                    {
                        // An unknown call already in HANGUP is dropped; the return leaves the
                        // method from inside the try, so DetermineRequiredBusyLightState is
                        // skipped as well.
                        if (uciCall.getState() == de.cyteren.integration.uci.java.v30.values.CallState.HANGUP)
                        {
                            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, "Ignore, call is already in state HANGUP, avoid re-creation of removed call in UI");
                            return;
                        }

                        UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"New UCI call: {uciCallId}");
                        // The new call is built from the UCI data and client settings alone; SIP
                        // details are attached in the next step.
                        foundCall = new UccCallInternal(uciCall, m_phoneNumberConverter, SipDeviceNameWithPrefix, m_tapiCallerIdFormat, IsHeadlessClient, m_logger.Name);

                        UccSipCallInfo foundSipCallInfo = null;
                        // A SIP call may already be registered under this UCI id before the UCI
                        // call itself is known; if so its SIP call id and AutoAnswer flag are
                        // attached and the call takes over the SIP data. Only when no such mapping
                        // exists is ValidateLocalSipPhoneCall used instead.
                        if (m_uciCallId2SipCallInfoDictionary.TryGetValue(foundCall.UciCallId, out foundSipCallInfo))
                        {
                            m_logger.LogWithUciCallId(LogLevel.Trace, uciCallId, $"Update UCI call {foundCall.UciCallId} with SIP call parameters {foundSipCallInfo.SipCallId}");

                            foundCall.SetLocalSipCallId(foundSipCallInfo.SipCallId, foundSipCallInfo.AutoAnswer);
                            foundCall.Update(foundSipCallInfo);
                        }
                        else
                        {
                            ValidateLocalSipPhoneCall(foundCall);
                        }

                        // Same conference rule as for updates: a muted local SIP call is unmuted
                        // only when ConferenceRoomId is set.
                        if (foundCall.HasLocalSipPhoneCall && foundCall.IsSipCallMuted)
                        {
                            // handle case of SIP call to conference participant: if call is wear and muted -> unmute
                            if (!string.IsNullOrEmpty(foundCall.ConferenceRoomId))
                            {
                                SetTxMute(uciCallId, false);
                            }
                        }

                        // The call is registered in both collections under the lock; the
                        // dictionary indexer overwrites rather than throws if the id is already
                        // present.
                        m_activeUciCalls.Add(foundCall);
                        m_uciCallIdDictionary[uciCallId] = foundCall;

                        // New calls reach the TAPI server queue as UccNewCallEvent, while the
                        // telephony link gets the same SendCallStateEvent it gets for updates.
                        UccCall call = foundCall.GetCallEventParams();

                        // call event into TAPI server
                        ServerConnection.EventQueue.Enqueue(new UccNewCallEvent(call));

                        // call event into Windows Telephony Server
                        m_serverConnection.m_uccTapiLink?.SendCallStateEvent(call);
                        
                        if (!foundCall.HasPeerName && !string.IsNullOrEmpty(foundCall.PeerNumberCanonical))
                        {
                            ResolvePeerNameAsync(uciCallId, foundCall.PeerNumberCanonical);
                        }
                    }
                }

                // Runs after the lock is released and only when the handler got this far without
                // an exception or an early return, so the busy light is computed from the updated
                // call list.
                DetermineRequiredBusyLightState();
            }
            catch (Exception e)
            {
                m_logger.LogExceptionWithUciCallId(LogLevel.Error, uciCallId, nameof(UciCallEvents.receiveCallState), e);
            }
        }
        
        /// <summary>
        /// Entry point for the UCI id change event: it only queues HandleCallChangesIdEvent through
        /// EnqueueSequentialEvent and logs a failure to enqueue, while exceptions in the handler
        /// itself are caught there.
        /// </summary>
        public void callChangesIdEvent(de.cyteren.integration.uci.java.v30.types.CallIdChanges cic)
        {
            try
            {
                EnqueueSequentialEvent(() => { HandleCallChangesIdEvent(cic); }, nameof(UciCallEvents.callChangesIdEvent));
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Moves every local reference from the old UCI call id to the new one under
        /// m_activeCallsLock. The old-to-new pair is recorded and the SIP mappings are moved first,
        /// even when no UCI call with the old id is known, and only then is the UccCallInternal
        /// re-keyed. A null cic is ignored.
        /// </summary>
        public void HandleCallChangesIdEvent(de.cyteren.integration.uci.java.v30.types.CallIdChanges cic)
        {
            if (cic == null)
                return;

            try
            {
                // we need this people stuff i.e. "all calls with oldId need to know they have a new id", to avoid changes for all calls in client API

                string oldCallId = cic.getOldId();
                string newCallId = cic.getNewId();

                UccUtils.WriteSupportLogWithUciCallId(oldCallId, $"UCI Call ID changed: {oldCallId} -> {newCallId}");

                lock (m_activeCallsLock)
                {
                    // Recorded before any check, so the pair exists even when the old call turns
                    // out to be gone; a later change of the same old id overwrites the entry.
                    m_changedUciCallIds[oldCallId] = newCallId;

                    // update mapping of "SipCallInfo" and "UciCallId", if it exists
                    UccSipCallInfo foundSipCallInfo = null;
                    // The SIP info is re-keyed as well as renamed, so a later lookup by the new id
                    // in HandleReceiveCallState still finds it.
                    if (m_uciCallId2SipCallInfoDictionary.TryGetValue(oldCallId, out foundSipCallInfo))
                    {
                        foundSipCallInfo.UciCallId = newCallId;
                        m_uciCallId2SipCallInfoDictionary.Remove(oldCallId);
                        m_uciCallId2SipCallInfoDictionary[newCallId] = foundSipCallInfo;
                    }

                    // Each active SIP call is checked against both fields, and one SIP call can
                    // match on UciCallId and UciCallIdSwitchPhone at once.
                    foreach (UccSipCallInfo activeSipCall in m_activeSipCalls)
                    {
                        if (activeSipCall.UciCallId == oldCallId)
                        {
                            activeSipCall.UciCallId = newCallId;
                        }
                        if (activeSipCall.UciCallIdSwitchPhone == oldCallId)
                        {
                            activeSipCall.UciCallIdSwitchPhone = newCallId;
                        }
                    }

                    UccCallInternal newCallExisting = null;
                    UccCallInternal oldCall = null;
                    // A missing or null entry for the old id ends the handler here; the id changed
                    // events are then not sent, though the SIP mappings above have already moved.
                    if (!m_uciCallIdDictionary.TryGetValue(oldCallId, out oldCall) || oldCall == null)
                    {
                        m_logger.LogWithUciCallId(LogLevel.Warn, oldCallId, $"Call with 'old' ID {oldCallId} is unknown / gone, ignore.");
                        return;
                    }

                    // If another call already uses the new id, it is removed and its removal
                    // announced before the re-keyed call takes the id. Example: with A mapped to
                    // call1 and B to call2, a change from A to B leaves only B mapped to call1,
                    // call2 is gone from m_activeUciCalls, and UccCallRemovedEvent(B) is queued
                    // ahead of UccCallIdChangedEvent(A, B).
                    if (m_uciCallIdDictionary.TryGetValue(newCallId, out newCallExisting))
                    {
                        // remove "new" call", because ID has become occupied
                        m_logger.LogWithUciCallId(LogLevel.Info, newCallId, $"UCI Call {newCallId} is replaced by call {oldCallId} -> remove obsolete call", oldCallId, newCallId);
                        m_serverConnection.EventQueue.Enqueue(new UccCallRemovedEvent(newCallId));
                        m_serverConnection.m_uccTapiLink?.SendCallRemovedEvent(newCallId);

                        m_activeUciCalls.Remove(newCallExisting);
                        m_uciCallIdDictionary.Remove(newCallId);
                    }

                    // change UCI call and UCI call ID
                    oldCall.UciCallId = newCallId;
                    // The call object stays the same one in m_activeUciCalls; only its UciCallId
                    // and its dictionary key change.
                    m_uciCallIdDictionary[newCallId] = oldCall;
                    m_uciCallIdDictionary.Remove(oldCallId);
                    
                    // The current video call is tracked by id, so that id has to follow the change
                    // too.
                    if (oldCallId == m_currentVideoCallUciCallId)
                    {
                        m_logger.LogWithUciCallId(LogLevel.Info, oldCallId, "Changed UCI Call ID of video call");
                        m_currentVideoCallUciCallId = newCallId;
                    }

                    // notify the server who is only forwarding events received from clients to the clients
                    m_serverConnection.EventQueue.Enqueue(new UccCallIdChangedEvent(oldCallId, newCallId));
                    // Both the TAPI server queue and the telephony link get the old and new id as
                    // a pair.
                    m_serverConnection.m_uccTapiLink?.SendCallIdChangedEvent(oldCallId, newCallId);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(UciCallEvents.callChangesIdEvent), e);
            }
        }

        #region UciCcbsCallEvents (CCBS)

        /// <summary>
        /// Queues HandleCcbsCallState in the same way as the id change entry point; a failure to
        /// enqueue is logged here.
        /// </summary>
        public void receiveCcbsCallState(de.cyteren.integration.uci.java.v30.types.CcbsCall cc)
        {
            try
            {
                EnqueueSequentialEvent(() => { HandleCcbsCallState(cc); }, nameof(UciCcbsCallEvents.receiveCcbsCallState));
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Applies a CCBS state update to the matching UCI call and reports it as a call state
        /// change on the TAPI server queue only; unknown ids are ignored and the telephony link is
        /// not told. A busy hangup kept for CCBS by HandleReceiveCallState stays in
        /// m_uciCallIdDictionary, so it can still be found here.
        /// </summary>
        public void HandleCcbsCallState(de.cyteren.integration.uci.java.v30.types.CcbsCall cc)
        {
            string uciCallId = cc.getId();
            UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"ID: {uciCallId}, state: {cc.getCcbsCallState()}, duration: {cc.getDuration()}");
            try
            {
                lock (m_activeCallsLock)
                {
                    UccCallInternal foundCall = null;
                    m_uciCallIdDictionary.TryGetValue(uciCallId, out foundCall);
                    if (foundCall != null)
                    {
                        foundCall.Update(cc);
                        ServerConnection.EventQueue.Enqueue(new UccCallStateChangedEvent(foundCall.GetCallEventParams()));
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Only traces the account state; nothing is stored or forwarded.
        /// </summary>
        public void receiveCcbsAccountState(de.cyteren.integration.uci.java.v30.values.CcbsAccountState cas)
        {
            m_logger.Trace("CCBS Account state: {0}", cas.toString());
        }
        #endregion

        /// <summary>
        /// Rebuilds the conference room list from the UCI server: room ids and their calls are
        /// queried outside the lock, and only the finished list is swapped in under
        /// m_activeCallsLock. Nothing changes when m_conferenceCallRequests or the returned room
        /// list is null, or when any query throws.
        /// </summary>
        private void GetRunningConferences()
        {
            m_logger.Trace($"");
            
            if (m_conferenceCallRequests == null)
                return;

            List<UccConferenceRoomInternal> rooms = new List<UccConferenceRoomInternal>();
            
            try
            {
                java.util.List conferenceRooms = m_conferenceCallRequests.getAllConferences();

                if (conferenceRooms == null)
                    return;

                for (int i = 0; i < conferenceRooms.size(); i++)
                {
                    // Elements that are not strings become null through the as cast and are
                    // skipped.
                    var roomId = conferenceRooms.get(i) as string;
                    if(roomId == null)
                        continue;

                    UccConferenceRoomInternal confRoom = new UccConferenceRoomInternal(roomId);
                    
                    java.util.List conferenceCalls = m_conferenceCallRequests.getAllConferenceCallsInRoom(roomId);
                    if (conferenceCalls != null)
                    {
                        for (int j = 0; j < conferenceCalls.size(); j++)
                        {
                            // This is a hard cast: an element of another type throws, the whole
                            // refresh ends in the catch below, and the stored rooms stay as they
                            // were.
                            de.cyteren.integration.uci.java.v30.types.ConferenceCall uciConferenceCall = (de.cyteren.integration.uci.java.v30.types.ConferenceCall)conferenceCalls.get(j);
                            if (uciConferenceCall != null)
                            {
                                UccConferenceCallInternal confCall = new UccConferenceCallInternal(uciConferenceCall);
                                confRoom.AddConferenceCall(confCall);
                            }
                        }
                        // new conference room

                        if (confRoom.HasCalls)
                        {
                            // Only rooms with at least one call are kept; a room whose call list
                            // is null or whose calls were all null is dropped.
                            rooms.Add(confRoom);
                        }
                    }
                }
                
                // take over into active calls
                
                lock (m_activeCallsLock)
                {
                    // m_conferenceRooms is replaced outright, but m_conferenceRoomDictionary is
                    // only added to or overwritten, so entries for rooms missing from the new list
                    // remain in the dictionary.
                    m_conferenceRooms = rooms;
                    foreach (UccConferenceRoomInternal conferenceRoom in rooms)
                    {
                        m_conferenceRoomDictionary[conferenceRoom.RoomId] = conferenceRoom;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.getAllConferenceCallsInRoom), e);
            }
        }

        /// <summary>
        /// Drops conference rooms none of whose calls match a known UCI call id. A room with calls
        /// X and Y stays if either X or Y is in m_uciCallIdDictionary, and a room with no calls at
        /// all is always removed.
        /// </summary>
        private void RemoveTrashConferences()
        {
            try
            {
                lock (m_activeCallsLock)
                {
                    List<UccConferenceRoomInternal> unknownConferenceRooms = new List<UccConferenceRoomInternal>();

                    // Rooms are collected first and removed in a second loop, because removing
                    // from m_conferenceRooms while enumerating it would throw.
                    foreach (var conferenceRoom in m_conferenceRooms)
                    {
                        bool knownCall = false;

                        foreach (var confCall in conferenceRoom.ConferenceCalls)
                        {
                            UccCallInternal uccCall = null;
                            if (m_uciCallIdDictionary.TryGetValue(confCall.UciCallId, out uccCall))
                            {
                                knownCall = true;
                                break;
                            }
                        }

                        if (!knownCall)
                        {
                            unknownConferenceRooms.Add(conferenceRoom);
                        }
                    }

                    foreach (UccConferenceRoomInternal conferenceRoom in unknownConferenceRooms)
                    {
                        m_logger.Trace("Found conference room where we do not have a related UCI call: {0}", conferenceRoom.RoomId);
                        // Both the list and the dictionary lose the room, keeping them in step.
                        m_conferenceRooms.Remove(conferenceRoom);
                        m_conferenceRoomDictionary.Remove(conferenceRoom.RoomId);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        
        
        /// <summary>
        /// Merges one conference call event into the room structures under m_activeCallsLock,
        /// covering a known call in a known room, a new call in a known room, and a call for an
        /// unknown room. A hangup removes the call and, if it was the last one, the room; a hangup
        /// for anything not yet known is ignored so removed entries are not created again. Events
        /// go to the TAPI server queue only.
        /// </summary>
        public void receiveConferenceCallState(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
        {
            try
            {
                string conferenceCallId = conferenceCall.getId();
                string roomId = conferenceCall.getRoomId();
                
                m_logger.Trace("room: {0}, call {1}", roomId, conferenceCallId);
                
                lock (m_activeCallsLock)
                {
                    UccConferenceRoomInternal foundRegisterRoom = null;
                    if (m_conferenceRoomDictionary.TryGetValue(roomId, out foundRegisterRoom))
                    {
                        UccConferenceCallInternal foundRegisterCall;
                        // The call is looked up in the room's DictionaryConfCalls, so a call id is
                        // matched only within its own room.
                        if (foundRegisterRoom.DictionaryConfCalls.TryGetValue(conferenceCallId, out foundRegisterCall))
                        {
                            // update existing call
                            foundRegisterCall.Update(conferenceCall);
                            // Update runs first, so the hangup check sees the state from this
                            // event.
                            if (foundRegisterCall.CallState == UccCallState.CallStateHangup)
                            {
                                // remove call from conference
                                UccUtils.WriteSupportLogWithUciCallId(conferenceCallId, $"ConferenceCall in state Hangup -> remove {conferenceCallId}, {roomId}");
                                
                                foundRegisterRoom.RemoveConferenceCall(conferenceCallId);

                                // UccConferenceCallRemovedEvent is always queued before any
                                // UccConferenceRemovedEvent for the same room.
                                m_serverConnection.EventQueue.Enqueue(new UccConferenceCallRemovedEvent(conferenceCallId, roomId));

                                // When the last call leaves, the room is announced as removed and
                                // dropped from both m_conferenceRooms and
                                // m_conferenceRoomDictionary.
                                if (!foundRegisterRoom.HasCalls)
                                {
                                    m_serverConnection.EventQueue.Enqueue(new UccConferenceRemovedEvent(roomId));

                                    // room is empty ->remove room
                                    if (m_conferenceRooms.Contains(foundRegisterRoom))
                                    {
                                        m_conferenceRooms.Remove(foundRegisterRoom);
                                    }
                                    m_conferenceRoomDictionary.Remove(roomId);
                                }
                            }
                            else
                            {
                                // Every non-hangup update of a known call is reported, wrapped in
                                // a new UccConferenceCall.
                                m_serverConnection.EventQueue.Enqueue(new UccConferenceCallStateChangedEvent(new UccConferenceCall(foundRegisterCall)));
                            }
                        }
                        else
                        {
                            // new call for existing room state
                            foundRegisterCall = new UccConferenceCallInternal(conferenceCall);
                            
                            // A new call that is already hung up is not stored; the return leaves
                            // the lock and the method.
                            if (foundRegisterCall.CallState == UccCallState.CallStateHangup)
                            {
                                m_logger.Trace("Unknown conference call in state hangup -> ignore");
                                return;
                            }

                            UccUtils.WriteSupportLogWithUciCallId(conferenceCallId, $"New ConferenceCall {conferenceCallId}, {roomId}");
                            
                            // add call to room
                            foundRegisterRoom.AddConferenceCall(foundRegisterCall);

                            m_serverConnection.EventQueue.Enqueue(new UccNewConferenceCallEvent(new UccConferenceCall(foundRegisterCall)));
                        }
                    }
                    else
                    {
                        // new conference
                        UccConferenceCallInternal newRegisteredCall = new UccConferenceCallInternal(conferenceCall);
                        
                        if (newRegisteredCall.CallState == UccCallState.CallStateHangup)
                        {
                            m_logger.Trace("Call for unknown conference call in state hangup -> ignore");
                            return;
                        }

                        UccUtils.WriteSupportLogWithUciCallId(conferenceCallId, $"New confenrence room {conferenceCallId}, {roomId}");
                        
                        // A room is created only once a live call arrives for it, so this path
                        // never adds an empty room.
                        foundRegisterRoom = new UccConferenceRoomInternal(roomId);
                        m_conferenceRooms.Add(foundRegisterRoom);
                        foundRegisterRoom.AddConferenceCall(newRegisteredCall);
                        m_conferenceRoomDictionary[roomId] = foundRegisterRoom;

                        // One UccConferenceCall instance is used for both events; the new room
                        // event is queued first, then the new call event.
                        UccConferenceCall confCall = new UccConferenceCall(newRegisteredCall);
                        
                        m_serverConnection.EventQueue.Enqueue(new UccNewConferenceEvent(confCall));
                        m_serverConnection.EventQueue.Enqueue(new UccNewConferenceCallEvent(confCall));
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(UciConferenceCallEvents.receiveConferenceCallState), e);
            }
        }

        /// <summary>
        /// Public entry for merging calls; the work runs later in DoConference through
        /// EnqueueSequentialAction.
        /// </summary>
        public void Conference(List<string> uciCallIds, string phoneId)
        {
            EnqueueSequentialAction(() => { DoConference(uciCallIds, phoneId); }, nameof(Conference));
        }
        
        /// <summary>
        /// Asks the general UCI call requests (m_callRequests, not the conference requests) to
        /// conference the given calls on phoneId. Returns without any request when m_callRequests
        /// is null or the id list is null or empty.
        /// </summary>
        private void DoConference(List<string> uciCallIds, string phoneId)
        {
            m_logger.Info($"()");

            if (m_callRequests == null)
                return;

            if (uciCallIds == null)
                return;

            if (uciCallIds.Count == 0)
                return;

            // The ids are copied in list order into a java.util.LinkedList, the list type the UCI
            // conference call takes.
            java.util.List ciud = new java.util.LinkedList();

            string callIds = string.Empty;

            foreach (var uciCallId in uciCallIds)
            {
                // Video is removed for each call before it is added to the request.
                RemoveVideoIfRequired(uciCallId);
                
                ciud.add(uciCallId);
                // callIds only feeds the support log: for the ids c1 and c2 it becomes "c1, c2".
                if (string.IsNullOrEmpty(callIds))
                {
                    callIds = uciCallId;
                }
                else
                {
                    callIds += ", " + uciCallId;
                }
            }

            try
            {
                UccUtils.WriteSupportLog($"conference({callIds}, {phoneId})");
                m_callRequests.conference(ciud, phoneId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("StartConference", e);
            }
        }


        /// <summary>
        /// Queues DoTransferToConference; the room id comes first and the call id second, the same
        /// order passed on to transferToConference.
        /// </summary>
        internal void TransferToConference(string uciRoomId, string uciCallId)
        {
            EnqueueSequentialAction(() => { DoTransferToConference(uciRoomId, uciCallId); }, nameof(TransferToConference));
        }

        /// <summary>
        /// Moves an existing call into a room; video for that call is removed first, inside the
        /// try, so a failure there is logged like a failed request.
        /// </summary>
        private void DoTransferToConference(string uciRoomId, string uciCallId)
        {
            m_logger.Trace("({0}, {1})", uciRoomId, uciCallId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                RemoveVideoIfRequired(uciCallId);
                
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"TransferToConference({uciRoomId}, {uciCallId})");
                m_conferenceCallRequests.transferToConference(uciRoomId, uciCallId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.transferToConference), e);
            }
        }

        /// <summary>
        /// Queues DoJoinToConference for the given room and phone.
        /// </summary>
        internal void JoinToConference(string uciRoomId, string phoneId)
        {
            EnqueueSequentialAction(() => { DoJoinToConference(uciRoomId, phoneId); }, nameof(JoinToConference));
        }
        
        private void DoJoinToConference(string uciRoomId, string phoneId)
        {
            m_logger.Trace("({0}, {1})", uciRoomId, phoneId);

            if (m_conferenceCallRequests == null)
                return;

            // The join is sent only when HoldOrDisconnectPrimaryCall returns true; otherwise the
            // method returns without a log entry here.
            if (!HoldOrDisconnectPrimaryCall(string.Empty))
                return;

            try
            {
                UccUtils.WriteSupportLog($"JoinToConference({uciRoomId}, {phoneId})");
                m_conferenceCallRequests.joinToConference(uciRoomId, phoneId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.joinToConference), e);
            }
        }

        /// <summary>
        /// Queues DoMuteToConference; mute is passed through unchanged, so true and false both
        /// reach the server.
        /// </summary>
        internal void MuteToConference(string uciCallId, bool mute)
        {
            EnqueueSequentialAction(() => { DoMuteToConference(uciCallId, mute); }, nameof(MuteToConference));
        }
        
        /// <summary>
        /// Like the other Do methods below, it writes the request to the support log, forwards it
        /// and logs any exception from the UCI side. Nothing here updates m_conferenceRooms, which
        /// in this file changes only in receiveConferenceCallState, GetRunningConferences and
        /// RemoveTrashConferences.
        /// </summary>
        private void DoMuteToConference(string uciCallId, bool mute)
        {
            m_logger.Trace("({0}, {1})", uciCallId, mute);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"MuteToConference({uciCallId}, {mute})");
                m_conferenceCallRequests.muteToConference(uciCallId, mute);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.muteToConference), e);
            }
        }

        /// <summary>
        /// Queues DoListenToConference; listen is forwarded as given for the named call.
        /// </summary>
        internal void ListenToConference(string uciCallId, bool listen)
        {
            EnqueueSequentialAction(() => { DoListenToConference(uciCallId, listen); }, nameof(ListenToConference));
        }

        /// <summary>
        /// Takes a call id, not a room id, and passes it with the flag straight to
        /// listenToConference.
        /// </summary>
        private void DoListenToConference(string uciCallId, bool listen)
        {
            m_logger.Trace("({0}, {1})", uciCallId, listen);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"ListenToConference({uciCallId}, {listen})");
                m_conferenceCallRequests.listenToConference(uciCallId, listen);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.listenToConference), e);
            }
        }
        


        /// <summary>
        /// Queues DoWantToTalkToConference for one call id.
        /// </summary>
        internal void WantToTalkToConference(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoWantToTalkToConference(uciCallId); }, nameof(WantToTalkToConference));
        }
        

        /// <summary>
        /// Forwards only the call id; no room id is needed for this request.
        /// </summary>
        private void DoWantToTalkToConference(string uciCallId)
        {
            m_logger.Trace("({0})", uciCallId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"WantToTalkToConference({uciCallId})");
                m_conferenceCallRequests.wantToTalkToConference(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.wantToTalkToConference), e);
            }
        }


        #region UciConferenceCallRequests

        /// <summary>
        /// Queues DoCallNumberToConference for a room and a number.
        /// </summary>
        internal void CallNumberToConference(string uciRoomId, string number)
        {
            EnqueueSequentialAction(() => { DoCallNumberToConference(uciRoomId, number); }, nameof(CallNumberToConference));
        }

        /// <summary>
        /// The number is passed exactly as given, with no conversion through
        /// m_phoneNumberConverter.
        /// </summary>
        private void DoCallNumberToConference(string uciRoomId, string number)
        {
            m_logger.Trace("({0}, {1})", uciRoomId, number);

            if (m_conferenceCallRequests == null)
                return;
            try
            {
                UccUtils.WriteSupportLog($"CallNumberToConference({uciRoomId}, {number})");
                m_conferenceCallRequests.callNumberToConference(uciRoomId, number);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.callNumberToConference), e);
            }
        }



        /// <summary>
        /// Queues DoHangupConferenceCall for one conference call id.
        /// </summary>
        internal void HangupConferenceCall(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoHangupConferenceCall(uciCallId); }, nameof(HangupConferenceCall));
        }

        
        /// <summary>
        /// Uses hangupCall on the conference requests object, not on m_callRequests; the local call
        /// is removed only when its hangup state event arrives in receiveConferenceCallState.
        /// </summary>
        private void DoHangupConferenceCall(string uciCallId)
        {
            m_logger.Trace("({0})", uciCallId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"Hangup ConferenceCall({uciCallId})");
                m_conferenceCallRequests.hangupCall(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.hangupCall), e);
            }
        }



        /// <summary>
        /// Queues DoLeaveConference for a room id.
        /// </summary>
        internal void LeaveConference(string uciRoomId)
        {
            EnqueueSequentialAction(() => { DoLeaveConference(uciRoomId); }, nameof(LeaveConference));
        }

        
        /// <summary>
        /// Sends leaveConference for the room and leaves the local room structures untouched.
        /// </summary>
        private void DoLeaveConference(string uciRoomId)
        {
            m_logger.Trace("({0})", uciRoomId);

            if (m_conferenceCallRequests == null)
                return;
            try
            {
                UccUtils.WriteSupportLog($"LeaveConference({uciRoomId})");
                m_conferenceCallRequests.leaveConference(uciRoomId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.leaveConference), e);
            }
        }



        /// <summary>
        /// Queues DoQuitConference for a room id.
        /// </summary>
        internal void QuitConference(string uciRoomId)
        {
            EnqueueSequentialAction(() => { DoQuitConference(uciRoomId); }, nameof(QuitConference));
        }
        

        /// <summary>
        /// Sends quitConference for the room; like the leave request, it takes only a room id and
        /// changes no local state.
        /// </summary>
        private void DoQuitConference(string uciRoomId)
        {
            m_logger.Trace("({0})", uciRoomId);

            if (m_conferenceCallRequests == null)
                return;
            try
            {
                UccUtils.WriteSupportLog($"QuitConference({uciRoomId})");
                m_conferenceCallRequests.quitConference(uciRoomId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.quitConference), e);
            }
        }





        /// <summary>
        /// Returns a snapshot of room ids taken under the lock, so callers can enumerate it without
        /// holding m_activeCallsLock; it is empty when no rooms are known. Unlike
        /// GetAllConferenceCallsInRoom it does not check m_conferenceCallRequests.
        /// </summary>
        internal List<string> GetAllConferences()
        {
            List<string> conferenceIds = new List<string>();
            
            m_logger.Trace($"");
            
            try
            {
                lock (m_activeCallsLock)
                {
                    foreach (var room in m_conferenceRooms)
                    {
                        conferenceIds.Add(room.RoomId);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.getAllConferenceCallsInRoom), e);
            }

            return conferenceIds;
        }

        /// <summary>
        /// Reads only local rooms, yet returns an empty list when m_conferenceCallRequests is null.
        /// The break limits it to the first room with a matching id; null calls are skipped and
        /// each call is wrapped in a new UccConferenceCall.
        /// </summary>
        internal List<UccConferenceCall> GetAllConferenceCallsInRoom(string uciRoomId)
        {
            List<UccConferenceCall> confCalls = new List<UccConferenceCall>();
            
            m_logger.Trace("({0})", uciRoomId);

            if (m_conferenceCallRequests == null)
                return confCalls;

            try
            {
                lock (m_activeCallsLock)
                {
                    foreach (var room in m_conferenceRooms)
                    {
                        // find room, we do 'ignore' other rooms intentionally
                        if (room.RoomId != uciRoomId)
                            continue;

                        foreach (var confCall in room.ConferenceCalls)
                        {
                            if (confCall != null)
                            {
                                confCalls.Add(new UccConferenceCall(confCall));
                            }
                        }
                        
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.getAllConferenceCallsInRoom), e);
            }

            return confCalls;
        }



        /// <summary>
        /// Queues DoAllHearInRoom for a room id.
        /// </summary>
        internal void AllHearInRoom(string uciRoomId)
        {
            EnqueueSequentialAction(() => { DoAllHearInRoom(uciRoomId); }, nameof(AllHearInRoom));
        }

        /// <summary>
        /// Forwards the room id to allHearInRoom; per-call states change locally only through later
        /// conference call events.
        /// </summary>
        private void DoAllHearInRoom(string uciRoomId)
        {
            m_logger.Trace("({0})", uciRoomId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLog($"AllHearInRoom({uciRoomId})");
                m_conferenceCallRequests.allHearInRoom(uciRoomId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.allHearInRoom), e);
            }
        }



        /// <summary>
        /// Queues DoAllCanSpeakInRoom for a room id.
        /// </summary>
        internal void AllCanSpeakInRoom(string uciRoomId)
        {
            EnqueueSequentialAction(() => { DoAllCanSpeakInRoom(uciRoomId); }, nameof(AllCanSpeakInRoom));
        }

        
        private void DoAllCanSpeakInRoom(string uciRoomId)
        {
            m_logger.Trace("({0})", uciRoomId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLog($"AllCanSpeakInRoom({uciRoomId})");
                m_conferenceCallRequests.allCanSpeakInRoom(uciRoomId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.allCanSpeakInRoom), e);
            }
        }



        /// <summary>
        /// Takes a call id, not a room id; that call is the one named to onlyOneCanSpeakInRoom.
        /// </summary>
        internal void OnlyOneCanSpeakInRoom(string uciCallId)
        {
            EnqueueSequentialAction(() => { DoOnlyOneCanSpeakInRoom(uciCallId); }, nameof(OnlyOneCanSpeakInRoom));
        }
        
        private void DoOnlyOneCanSpeakInRoom(string uciCallId)
        {
            m_logger.Trace("({0})", uciCallId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLogWithUciCallId(uciCallId, $"OnlyOneCanSpeakInRoom({uciCallId})");
                m_conferenceCallRequests.onlyOneCanSpeakInRoom(uciCallId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.onlyOneCanSpeakInRoom), e);
            }
        }



        /// <summary>
        /// Queues DoStartManagedConferenceById with a room id and a phone id, both forwarded
        /// unchanged to startManagedConferenceById.
        /// </summary>
        internal void StartManagedConferenceById(string uciRoomId, string phoneId)
        {
            EnqueueSequentialAction(() => { DoStartManagedConferenceById(uciRoomId, phoneId); }, nameof(StartManagedConferenceById));
        }

        
        private void DoStartManagedConferenceById(string uciRoomId, string phoneId)
        {
            m_logger.Trace("({0}, {1})", uciRoomId, phoneId);

            if (m_conferenceCallRequests == null)
                return;

            try
            {
                UccUtils.WriteSupportLog($"StartManagedConferenceById({uciRoomId}, {phoneId})");
                m_conferenceCallRequests.startManagedConferenceById(uciRoomId, phoneId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException(nameof(m_conferenceCallRequests.startManagedConferenceById), e);
            }
        }
        #endregion
    }
}
