/*
 * Handles dialing, the redial list and the server call list for the phone client, plus a few SIP
 * audio helpers. Placing calls, accepting calls and deleting entries go through entry points that
 * queue a Do method with EnqueueSequentialAction, so the work runs in order, one action at a time;
 * the only exception is the synchronous path of PlaceCallEx. The dialing Do methods clean the
 * number, check that the UCI request object is set and clear the primary call before they contact
 * the server. The redial list is m_redialList, newest first, paired with the m_redialNumbersMap
 * lookup set. Both change only under the lock on m_redialList, the list is capped at 30 entries,
 * and it is saved to and loaded from redialList.xml. UCI event callbacks and the background call
 * protocol query turn server data into events on ServerConnection.EventQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using java.util;
using Microsoft.Win32;
using NLog;
using UccNlog;
using UccSettingsUtils;
using UccSipPhone;

namespace UccAPI
{
    public partial class UccPhoneClient : UccSequentialActionProcessor,
        UciCallEvents, UciVoicemailListEvents,
        UciConferenceCallEvents, UciCallListEvents, UciCdrDataEvents, UciGroupEvents, UciFaxListEvents, 
        UciFaxEvents, UciPhoneEvents, UciCcbsCallEvents, UciMonitorListEvents
    {
        /// <summary>
        /// Applies a receive level to the SIP leg that belongs to a UCI call id. The lookup and the
        /// push to the engine both happen inside m_activeCallsLock, so the mapping cannot change
        /// between them. An unknown UCI id or a missing SIP client makes the call a no-op. Engine
        /// exceptions are logged, not thrown.
        /// </summary>
        internal void SetRxLevel(string uciCallId, float level)
        {
            m_logger.Info($"UCI call {uciCallId}. Level: {level}");

            if (m_sipClient == null)
            {
                return;
            }

            try
            {
                lock (m_activeCallsLock)
                {
                    if (!m_uciCallId2SipCallInfoDictionary.TryGetValue(uciCallId, out var sipCallInfo))
                    {
                        return;
                    }

                    // The level is stored on the call info before it is sent, so it stays recorded
                    // with the call even if the engine call below throws.
                    sipCallInfo.RxLevel = level;
                    // The engine is addressed by the pjsua call id kept in the info, not by the
                    // UCI id.
                    m_sipClient.SetRxLevel(sipCallInfo.PjSuaCallId, level);
                }

            }
            catch (Exception ex)
            {
                m_logger.ErrorException("SetRxLevel", ex);
            }
        }

        /// <summary>
        /// Plays a test tone on the given audio device index through the SIP client. It does
        /// nothing without a SIP client and logs engine failures instead of throwing them.
        /// </summary>
        public void SystestPlayTone(int audioDevice)
        {
            m_logger.Info("");

            if (m_sipClient == null)
            {
                return;
            }

            try
            {
                m_sipClient.SystestPlayTone(audioDevice);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Runs the SIP client's play and record test for the two device indexes and lets it fill
        /// testResult by ref. Returns false when there is no SIP client or the test throws;
        /// otherwise it returns the SIP client's own answer.
        /// </summary>
        public bool SystestAudioDeviceTest(int playDevice, int recordDevice, ref UccSipAudioTestResult testResult)
        {
            m_logger.Info("");
            if (m_sipClient == null)
            {
                return false;
            }

            try
            {
                return m_sipClient.SystestAudioDeviceTest(playDevice, recordDevice, ref testResult);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }

            return false;
        }

        /// <summary>
        /// Forwards the four Speex and WebRTC switches to the SIP user agent in one call. It is a
        /// no-op without a SIP client, and exceptions are logged.
        /// </summary>
        public void SetAec(bool enableSpeexAec, bool enableSpeexAgc, bool enableSpeexDenoise, bool enableWebRtcAec)
        {
            if (m_sipClient == null)
            {
                return;
            }

            try
            {
                m_sipClient.SipUserAgent.SetAec(enableSpeexAec, enableSpeexAgc, enableSpeexDenoise, enableWebRtcAec);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// The echo and noise settings with the automatic gain control; the SIP engine has no
        /// gain control of its own, so those two settings are only logged.
        /// </summary>
        public void SetAec(bool enableSpeexAec, bool enableSpeexAgc, bool enableSpeexDenoise, bool enableWebRtcAec, bool useAutomaticGainControl, bool logAutomaticGainControl)
        {
            m_logger.Info("Automatic gain control {0}, logging {1}", useAutomaticGainControl, logAutomaticGainControl);
            SetAec(enableSpeexAec, enableSpeexAgc, enableSpeexDenoise, enableWebRtcAec);
        }

        /// <summary>
        /// The converter cleans the number for its source first, so the redial list and its lookup
        /// set are keyed on the converted form rather than the raw input. The number then moves to
        /// the top of the list.
        /// </summary>
        private void AddRedialListEntry(UccPhoneNumberSource phoneNumberSource, string phoneNumber, string name)
        {
            var fixPhoneNumber = m_phoneNumberConverter
                .CleanAndFixDialstring(phoneNumber, phoneNumberSource);

            AddRedialListEntry(fixPhoneNumber, name, withEvent: true, updateOnly: false);
        }

        /// <summary>
        /// Uses the same cleaning as the add path, but only fills in a missing name on an entry
        /// that is already listed. It never adds or reorders entries.
        /// </summary>
        private void UpdateRedialListEntry(UccPhoneNumberSource phoneNumberSource, string phoneNumber, string name)
        {
            var fixPhoneNumber = m_phoneNumberConverter
                .CleanAndFixDialstring(phoneNumber, phoneNumberSource);

            AddRedialListEntry(fixPhoneNumber, name, withEvent: true, updateOnly: true);
        }

        /// <summary>
        /// Core redial list update, shared by dialing, loading and name updates. m_redialList is
        /// ordered newest first, and m_redialNumbersMap mirrors its numbers for membership checks.
        /// Both change only under the lock on m_redialList, which keeps them in step. A null or
        /// empty number is ignored.
        /// </summary>
        private void AddRedialListEntry(string phoneNumber, string name, bool withEvent, bool updateOnly)
        {
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return;
            }

            lock (m_redialList)
            {
                // Update mode. If the number is not in the set, nothing happens. Otherwise the
                // first entry with this number and no name gets the name. An entry that already
                // has a name is left alone, so a later name never overwrites an earlier one.
                if (updateOnly)
                {
                    if (!m_redialNumbersMap.Contains(phoneNumber))
                    {
                        return;
                    }

                    foreach (var uccRedialInfo in m_redialList)
                    {
                        if (!string.IsNullOrEmpty(uccRedialInfo.Name))
                        {
                            continue;
                        }
                        if (uccRedialInfo.PhoneNumber != phoneNumber)
                        {
                            continue;
                        }

                        uccRedialInfo.Name = name;
                        return;
                    }
                    return;
                }
                else if (m_redialNumbersMap.Contains(phoneNumber))
                {
                    // The number is already the newest entry, so nothing changes, not even its
                    // stored name.
                    if (m_redialList.Count > 0 && (m_redialList[0].PhoneNumber == phoneNumber))
                    {
                        return;
                    }

                    // remove if exits...
                    for (var i = 0; i < m_redialList.Count; i++)
                    {
                        if (m_redialList[i].PhoneNumber != phoneNumber)
                        {
                            continue;
                        }

                        m_redialList.RemoveAt(i);
                        m_redialNumbersMap.Remove(phoneNumber);
                        break;
                    }
                }

                // insert as first list entry..
                var info = new UccRedialInfo(phoneNumber, name);
                // A new or moved number goes to index 0 and into the set. The name passed now
                // replaces whatever name the old entry had.
                m_redialList.Insert(0, info);
                m_redialNumbersMap.Add(phoneNumber);

                // Keeps the list at 30 entries or fewer. Example: with 30 entries, a new number
                // makes 31; index 30, the oldest, is removed from the set and the list, leaving
                // 30. Each call inserts only one entry, so one removal is enough.
                if (m_redialList.Count > 30)  // MaxRedialList
                {
                    var last = m_redialList[30].PhoneNumber;
                    if (m_redialNumbersMap.Contains(last))
                    {
                        m_redialNumbersMap.Remove(last);    // remove last line from contains set
                    }
                    m_redialList.RemoveAt(30);

                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while dialing changes
        /// the live list. The copied list still holds the same entry objects.
        /// </summary>
        public List<UccRedialInfo> RedialList
        {
            get
            {
                lock (m_redialList)
                {
                    return new List<UccRedialInfo>(m_redialList);
                }
            }
        }

        /// <summary>
        /// Turns a call list filter into a UCI start and end date pair. The end is always one hour
        /// after the current local time. The start depends on the filter, and both dates go through
        /// ConvertUciTimestampWithAdjustment.
        /// </summary>
        private void GetStartAndEndDate(UccCdrTimespanFilter callFilter, out Date startDate, out Date endDate)
        {
            var localEndDateTime = DateTime.Now + new TimeSpan(1, 0, 0);
            var localStartDateTime = new DateTime(2000, 1, 1, 0, 0, 0);

            DateTime tempStartDate;
            DateTime tempEndDate;

            switch (callFilter)
            {
                case UccCdrTimespanFilter.CdrToday:
                    tempEndDate = localEndDateTime;
                    // Today means from today's local midnight, not that of the end time, which the
                    // one-hour shift moves to the next day late in the evening.
                    tempStartDate = DateTime.Today;
                    break;

                // Seven full days back from the shifted end. Called at 10:00, the window runs from
                // 11:00 seven days ago to 11:00 today.
                case UccCdrTimespanFilter.CdrLast7Days:
                    tempEndDate = localEndDateTime;
                    tempStartDate = tempEndDate - new TimeSpan(7, 0, 0, 0);
                    break;

                // The fixed start of midnight on 1 January 2000 covers the whole stored history,
                // so this choice returns newer entries as well.
                case UccCdrTimespanFilter.CdrOlderEntries:
                    tempEndDate = localEndDateTime;
                    tempStartDate = localStartDateTime;
                    break;

                // Any other filter value gets a 30 day window ending at the shifted end.
                default:
                    tempEndDate = localEndDateTime;
                    tempStartDate = tempEndDate - new TimeSpan(30, 0, 0, 0);
                    break;
            }

            endDate = UccUtils.ConvertUciTimestampWithAdjustment(tempEndDate);
            startDate = UccUtils.ConvertUciTimestampWithAdjustment(tempStartDate);
        }

        /// <summary>
        /// Local DateTime variant driven by a day count; the call protocol query uses it. 0 means
        /// everything since 1 January 2000. 1 means since local midnight today. Any other value
        /// counts whole days back from the shifted end. Example: days = 30 called at 10:00 gives
        /// till = 11:00 today and from = 11:00 thirty days earlier. A negative count would put from
        /// after till.
        /// </summary>
        private void GetStartAndEndDate(int days, out DateTime from, out DateTime till)
        {
            // Ending one hour after now keeps entries stamped up to an hour past the local clock
            // inside the window.
            var localEndDateTime = DateTime.Now + new TimeSpan(1, 0, 0);
            var localStartDateTime = new DateTime(2000, 1, 1, 0, 0, 0);

            if (days == 0)
            {
                till = localEndDateTime;
                from = localStartDateTime;
                return;
            }

            if (days == 1)
            {
                till = localEndDateTime;
                from = DateTime.Today;
                return;
            }

            till = localEndDateTime;
            from = till - new TimeSpan(days, 0, 0, 0);
        }

        /// <summary>
        /// Empties the list and its lookup set together under the same lock, so the set never
        /// reports numbers the list no longer holds.
        /// </summary>
        internal void ClearRedialList(bool withEvent)
        {
            lock (m_redialList)
            {
                m_redialList.Clear();
                m_redialNumbersMap.Clear();
            }
        }

        /// <summary>
        /// Starts the call protocol query on a separate task and returns at once. The result
        /// arrives later as a UccRedialListChangedEvent tagged with requestId. If the query throws,
        /// the exception is only logged and no event is sent.
        /// </summary>
        public void RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId)
        {
            m_logger.Trace($"{maxCount}, {showGroupCalls}, {suppressDuplicates}");

            Task.Factory.StartNew(() =>
            {
                try
                {
                    RequestCallProtocol(maxCount, showGroupCalls, suppressDuplicates, requestId);
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                }
            });
        }

        /// <summary>
        /// Builds a recent calls list for the last 30 days, newest first, by paging the server call
        /// list 30 entries at a time. Entries without a number are dropped. With
        /// suppressDuplicates, only the first and newest entry per number is kept. Paging stops at
        /// the first empty page or once maxCount entries are collected.
        /// </summary>
        private void RequestCallProtocol(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId)
        {
            var groupInformation = showGroupCalls ? string.Empty : "NON_GROUP";
            GetStartAndEndDate(30, out var from, out var till);

            // Holds the numbers already taken; it is filled and read only when suppressDuplicates
            // is set.
            var phoneNumbers = new HashSet<string>();

            var offset = 0;

            var result = new List<UccCallListEntry>();
            while (true)
            {
                var list = GetCallList(till, from, 
                    UccCdrCallDirection.CdrDirectionBoth, UccCdrCallResult.CdrResultBoth, 
                    groupInformation, 
                    UccCallListEntryProperties.CdrStartTime, UccOrderDirection.OrderDescending, 
                    offset, 30);
                // GetCallList returns an empty list on errors or when the request object is
                // missing, so a failing request also ends the loop instead of repeating.
                if (list.Count == 0)
                {
                    break;
                }

                foreach (var entry in list)
                {
                    if (string.IsNullOrEmpty(entry.PhoneNumber))
                    {
                        continue;
                    }

                    if (suppressDuplicates && phoneNumbers.Contains(entry.PhoneNumber))
                    {
                        continue;
                    }

                    if (suppressDuplicates)
                    {
                        phoneNumbers.Add(entry.PhoneNumber);
                    }
                    result.Add(entry);

                    // Example: with maxCount 5 and a page giving 7 usable entries, collection
                    // stops after the fifth, and the outer check then ends paging. The check runs
                    // after the add, so a maxCount of 0 or below still lets the first usable entry
                    // in.
                    if (result.Count >= maxCount)
                    {
                        break;
                    }
                }

                if (result.Count >= maxCount)
                {
                    break;
                }

                // The offset moves by the page size even when every entry on the page was filtered
                // out. Pages holding only duplicates or numberless entries are skipped, not
                // retried.
                offset += 30;
            }

            // The list is delivered as a redial list change event rather than returned, because
            // this runs on the background task.
            ServerConnection.EventQueue.Enqueue(new UccRedialListChangedEvent(result, requestId));
        }

        /// <summary>
        /// Synchronous wrapper over the UCI call list request. Each client enum is mapped to its
        /// UCI counterpart. Unrecognised values fall back to both directions, both results,
        /// ordering by start time and descending order. Returns an empty list when the request
        /// object is missing or the request throws. Null UCI entries are skipped, and every other
        /// entry is wrapped with the group name dictionary.
        /// </summary>
        public List<UccCallListEntry> GetCallList(
            DateTime endDate, DateTime startDate, 
            UccCdrCallDirection direction, UccCdrCallResult callResult, 
            string groupId, 
            UccCallListEntryProperties orderBy, UccOrderDirection orderDirection,
            int startOffset, int requestCount)
        {
            var cdrList = new List<UccCallListEntry>();
            try
            {
                if (m_callListRequests != null)
                {
                    // End comes before start both in this method's parameters and in the
                    // getCallList call below, so the two must not be swapped.
                    var endDateU = UccUtils.ConvertUciTimestampWithAdjustment(endDate);
                    var startDateU = UccUtils.ConvertUciTimestampWithAdjustment(startDate);

                    CallListEntryDirection callListEntryDirection;
                    switch (direction)
                    {
                        case UccCdrCallDirection.CdrInbound:
                            callListEntryDirection = CallListEntryDirection.INBOUND;
                            break;
                        case UccCdrCallDirection.CdrOutbound:
                            callListEntryDirection = CallListEntryDirection.OUTBOUND;
                            break;
                        default:
                            callListEntryDirection = CallListEntryDirection.BOTH;
                            break;
                    }

                    CallListEntryResult callListEntryResult;
                    switch (callResult)
                    {
                        case UccCdrCallResult.CdrAnswered:
                            callListEntryResult = CallListEntryResult.ANSWERED;
                            break;

                        case UccCdrCallResult.CdrMissed:
                            callListEntryResult = CallListEntryResult.MISSED;
                            break;

                        default:
                            callListEntryResult = CallListEntryResult.BOTH;
                            break;
                    }

                    CallListEntryProperties callListEntryProperties;
                    switch (orderBy)
                    {
                        case UccCallListEntryProperties.CdrCallDescription:
                            callListEntryProperties = CallListEntryProperties.callDescription;
                            break;

                        case UccCallListEntryProperties.CdrCalledNumber:
                            callListEntryProperties = CallListEntryProperties.calledNumber;
                            break;

                        case UccCallListEntryProperties.CdrCallerNumber:
                            callListEntryProperties = CallListEntryProperties.callerNumber;
                            break;

                        case UccCallListEntryProperties.CdrDirection:
                            callListEntryProperties = CallListEntryProperties.direction;
                            break;

                        case UccCallListEntryProperties.CdrDuration:
                            callListEntryProperties = CallListEntryProperties.duration;
                            break;

                        case UccCallListEntryProperties.CdrGroupId:
                            callListEntryProperties = CallListEntryProperties.groupId;
                            break;

                        case UccCallListEntryProperties.CdrId:
                            callListEntryProperties = CallListEntryProperties.id;
                            break;

                        case UccCallListEntryProperties.CdrResult:
                            callListEntryProperties = CallListEntryProperties.result;
                            break;

                        case UccCallListEntryProperties.CdrVoicemailId:
                            callListEntryProperties = CallListEntryProperties.voicemailId;
                            break;

                        default:
                            callListEntryProperties = CallListEntryProperties.startTime;
                            break;
                    }

                    OrderDirection callListOrderDirection;
                    switch (orderDirection)
                    {
                        case UccOrderDirection.OrderAscending:
                            callListOrderDirection = OrderDirection.ASCENDING;
                            break;

                        default:
                            callListOrderDirection = OrderDirection.DESCENDING;
                            break;

                    }


                    // startOffset and requestCount pass straight through. Callers page through the
                    // list by raising the offset by the page size, as RequestCallProtocol does.
                    var callList = m_callListRequests.getCallList(endDateU, startDateU, callListEntryDirection, callListEntryResult, groupId, callListEntryProperties, callListOrderDirection,
                        startOffset, requestCount);

                    if (callList != null)
                    {
                        var entries = callList.getEntries();
                        if (entries != null)
                        {
                            // Entries come back as a Java list, and each item is cast to
                            // CallListEntry. An item of another type would throw, be caught below,
                            // and the entries converted so far would be returned.
                            if (entries.size() > 0)
                            {
                                for (var i = 0; i < entries.size(); i++)
                                {
                                    var uciEntry = (CallListEntry)entries.get(i);
                                    if (uciEntry != null)
                                    {
                                        var entry = new UccCallListEntry(uciEntry, m_groupNameDictionary);
                                        cdrList.Add(entry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("GetCdrFromServer", ex);
            }

            return cdrList;
        }

        /// <summary>
        /// Queues a callback for a call list entry and returns a call id at once. When none is
        /// given, a new GUID is created here, so the caller has an id before the server has
        /// answered. The id produced by the queued action is not passed back.
        /// </summary>
        internal string PlaceCallbackCallWithPhone(string callListEntryId, string phoneId, string callId)
        {
            if (string.IsNullOrEmpty(callId))
            {
                callId = Guid.NewGuid().ToString();
            }

            EnqueueSequentialAction(() =>
            {
                    DoPlaceCallbackCallWithPhone(callListEntryId, phoneId, callId);
            }, nameof(PlaceCallbackCallWithPhone));

            return callId;
        }

        /// <summary>
        /// Runs on the sequential queue. It gives up with an empty result when not connected, when
        /// the entry id is empty, or when the primary call cannot be held or disconnected.
        /// Otherwise it sends placeCallbackCallWithPhone for the entry on the given phone.
        /// </summary>
        private string DoPlaceCallbackCallWithPhone(string callListEntryId, string phoneId, string callId)
        {
            UccUtils.WriteSupportLog($"Place callback from call list. Entry {callListEntryId} on phone {phoneId} with callId {callId}");

            // The field is copied to a local, so the null check and the later use see the same
            // object even if the field changes in between.
            var callListRequests = m_callListRequests;
            var newUciCallId = "";
            if (callListRequests == null)
            {
                return newUciCallId;
            }

            if (string.IsNullOrEmpty(callListEntryId))
            {
                return newUciCallId;
            }

            // The primary call must be cleared first. If that fails, no new call is started.
            if (!HoldOrDisconnectPrimaryCall(String.Empty))
            {
                return newUciCallId;
            }

            // Ensures a call id exists even when an empty one is passed in.
            if (string.IsNullOrEmpty(callId))
            {
                newUciCallId = Guid.NewGuid().ToString();
            }
            else
            {
                newUciCallId = callId;
            }

            try
            {
                m_logger.Info("placeCallbackCallWithPhone({0}, {1}, {2})", callListEntryId, phoneId, newUciCallId);
                var result = callListRequests.placeCallbackCallWithPhone(callListEntryId, phoneId, newUciCallId);
                m_logger.Info("result: {0}", result);

                // The server may assign its own id. The method returns the server's value, not the
                // requested one, and only logs the mismatch.
                if (!string.IsNullOrEmpty(newUciCallId) && !string.IsNullOrEmpty(result) && (newUciCallId != result))
                {
                    m_logger.Warn("New call id {0} is different from requested call id {1}", result, newUciCallId);
                }

                return result;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("PlaceCallWithPhone", ex);
            }

            return "";
        }

        /// <summary>
        /// Queues deletion of one call list entry. An empty id or a missing request object makes
        /// the queued action do nothing, and server errors are logged.
        /// </summary>
        public void DeleteCallListEntry(string cdrId)
        {
            EnqueueSequentialAction(() =>
            {
                DoDeleteCallListEntry(cdrId);
            }, nameof(DeleteCallListEntry));
        }

        private void DoDeleteCallListEntry(string cdrId)
        {
            if (string.IsNullOrEmpty(cdrId))
            {
                return;
            }

            var callListRequests = m_callListRequests;
            if (callListRequests == null)
            {
                return;
            }

            try
            {
                callListRequests.deleteCallListEntry(cdrId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("DeleteCdr", ex);
            }
        }

        /// <summary>
        /// Queues deletion of several entries in one server request.
        /// </summary>
        internal void DeleteCallListEntries(List<string> cdrIds)
        {
            EnqueueSequentialAction(() =>
            {
                DoDeleteCallListEntries(cdrIds);
            }, nameof(DeleteCallListEntries));
        }

        private void DoDeleteCallListEntries(List<string> cdrIds)
        {
            if (cdrIds == null)
            {
                return;
            }

            var callListRequests = m_callListRequests;
            if (callListRequests == null)
            {
                return;
            }

            // Null and empty ids are dropped while the Java list is built. If none remain, no
            // request is sent at all.
            var javaList = new LinkedList();
            foreach (var cdrId in cdrIds)
            {
                if (!string.IsNullOrEmpty(cdrId))
                {
                    javaList.add(cdrId);
                }
            }
            
            if (javaList.size() == 0)
            {
                return;
            }

            try
            {
                callListRequests.deleteCallListEntries(javaList);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("DeleteCdr", ex);
            }
        }

        /// <summary>
        /// UCI callback for a new call list entry. It wraps the entry with the group names and
        /// posts a list change event carrying that entry to the client event queue.
        /// </summary>
        public void newCallListEntry(CallListEntry cle)
        {
            var callListEntry = new UccCallListEntry(cle, m_groupNameDictionary);
            UccUtils.WriteSupportLog($"New call list entry: {callListEntry}");
            ServerConnection.EventQueue.Enqueue(new UccCdrListChangedEvent(callListEntry));
        }

        /// <summary>
        /// UCI callback that lists deleted entry ids. Each item is cast to string and empty ids are
        /// dropped. The change event is posted even when no id remains.
        /// </summary>
        public void deletedCallListEntries(List deletedCallListEntries)
        {
            if (deletedCallListEntries == null)
            {
                return;
            }

            var list = new List<string>();
            for (var i = 0; i < deletedCallListEntries.size(); i++)
            {
                var id = (string)deletedCallListEntries.get(i);
                if (!string.IsNullOrEmpty(id))
                {
                    list.Add(id);
                }
            }
            ServerConnection.EventQueue.Enqueue(new UccCdrListChangedEvent(list));
        }

        /// <summary>
        /// UCI callback for a call record. Fax records are ignored here. For the rest, the details
        /// are logged only when m_logCdr is set, then a change event without payload is posted. A
        /// monitor list event follows when the record reports a monitor entry. Any exception, such
        /// as one from a missing start time, is logged and prevents the events from being posted.
        /// </summary>
        public void callCdrEvent(CdrDataInfo cdi)
        {
            try
            {
                if (cdi.isFaxAvailable().booleanValue())
                {
                    return;
                }

                var id = cdi.getId().ToString();
                var cdrCallResult = cdi.getCdrCallResult();
                cdi.getCallLegUUID();
                var callback = cdi.getCallbackNumber();
                var caller = cdi.getCallerCallerId();
                var called = cdi.getCalledCallerId();
                // The Java start time is read as a long, wrapped in a Date and converted with the
                // same adjustment used for the call list queries.
                var startTime = UccUtils.ConvertUciTimestampWithAdjustment(new Date(cdi.getStartTime().longValue()));

                if (m_logCdr)
                {
                    m_logger.Trace("New CDR with ID {0}, result {1}, startTime {2}, callback number: {3}, caller: {4}, called: {5}",
                        id, cdrCallResult, startTime, callback, caller, called);
                }

                ServerConnection.EventQueue.Enqueue(new UccCdrListChangedEvent());

                if (cdi.isMonitorAvailable().booleanValue())
                {
                    ServerConnection.EventQueue.Enqueue(new UccMonitorListChangedEvent());
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Writes the redial list to redialList.xml in the client settings directory, newest first.
        /// Entries are copied under the lock and the file is written after the lock is released, so
        /// file I/O does not hold up redial list updates. Errors are only logged.
        /// </summary>
        public void SaveRedialList()
        {
            try
            {
                var settingsDirectory = UccSettingsLoader.GetSettingsDirectory("UccClient");

                var fileName = Path.Combine(settingsDirectory, "redialList.xml");

                var redialListStore = new RedialListStore();
                redialListStore.RedialListEntries = new List<RedialListStoreEntry>();

                lock (m_redialList)
                {
                    foreach (var entry in m_redialList)
                    {
                        redialListStore.RedialListEntries.Add(new RedialListStoreEntry(entry));
                    }
                }


                // create XML serializer instance
                var serializer = new XmlSerializer(typeof(RedialListStore));
                // false means an existing file is replaced rather than appended to; the text is
                // written as UTF-8.
                using (TextWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    serializer.Serialize(writer, redialListStore);
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Save redial list", ex);
            }
            return;
        }

        /// <summary>
        /// Replaces the in-memory redial list with the contents of redialList.xml. The list is
        /// cleared only after the file has been read, so a missing file, a failed read or a file
        /// without entries leaves the current list untouched.
        /// </summary>
        public void LoadRedialList()
        {
            try
            {
                var settingsDirectory = UccSettingsLoader.GetSettingsDirectory("UccClient");

                var fileName = Path.Combine(settingsDirectory, "redialList.xml");
                
                if (m_logCdr)
                {
                    m_logger.Info("Load redial list file {0}", fileName);
                }

                if (!File.Exists(fileName))
                {
                    if (m_logCdr)
                    {
                        m_logger.Info("No redial list file {0}", fileName);
                    }
                    return;
                }

                RedialListStore redialListStore = null;
                // deserializein
                XmlSerializer serializer = new XmlSerializer(typeof(RedialListStore));
                // DTD processing is prohibited and no resolver is set, so parsing cannot pull in
                // external entities or documents.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (TextReader reader = new StreamReader(fileName, Encoding.UTF8))
                using (var xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    redialListStore = (RedialListStore)serializer.Deserialize(xmlReader);
                }

                if (redialListStore == null)
                {
                    return;
                }

                if (redialListStore.RedialListEntries == null)
                {
                    return;
                }

                lock (m_redialList)
                {
                    m_redialList.Clear();
                    m_redialNumbersMap.Clear();
                    // Entries are added one by one through the normal add path, which inserts each
                    // at the top; the file holds the newest first, so it is read from its end to
                    // keep the saved order. Duplicates collapse and the 30 entry cap applies. Lock
                    // re-entry is allowed because the same thread already holds it.
                    redialListStore.RedialListEntries.Reverse();
                    foreach (var entry in redialListStore.RedialListEntries)
                    {
                        AddRedialListEntry(entry.PhoneNumber, entry.Name, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Load redial list", ex);
            }
        }

        /// <summary>
        /// Asks the server for the ids of its current calls and feeds each call's state through
        /// HandleReceiveCallState. Ids that are not strings are skipped. Nothing happens when the
        /// call request object is missing.
        /// </summary>
        private void GetRunningCalls()
        {
            m_logger.Trace("");

            if (m_callRequests == null)
            {
                return;
            }

            try
            {
                var callIds = m_callRequests.getCallIds();
                if (callIds == null)
                {
                    return;
                }

                for (var i = 0; i < callIds.size(); i++)
                {
                    if (!(callIds.get(i) is string uciCallId))
                    {
                        continue;
                    }

                    Call callState = null;
                    // A failing state query is logged and only that call is skipped, so one bad
                    // call does not stop the rest from being added.
                    try
                    {
                        callState = m_callRequests.getCallState(uciCallId);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("getCallState", ex);
                    }

                    if (callState == null)
                    {
                        continue;
                    }

                    // Each state is handled under m_activeCallsLock, the same lock GetActiveCalls
                    // and GetCallIds take when they read the active calls.
                    lock (m_activeCallsLock)
                    {
                        m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, "Add existing call {0}", callState);
                        HandleReceiveCallState(callState);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("GetRunningCalls", ex);
            }
        }

        /// <summary>
        /// Returns UccCall snapshots of every active call. They are built under the lock, so
        /// together they reflect a single moment.
        /// </summary>
        internal List<UccCall> GetActiveCalls()
        {
            var result = new List<UccCall>();
            lock (m_activeCallsLock)
            {
                foreach (var internalCall in m_activeUciCalls)
                {
                    result.Add(new UccCall(internalCall));
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up one call by UCI id and returns a UccCall built from it, or default(UccCall)
        /// when the id is unknown.
        /// </summary>
        internal UccCall GetCallState(string uciCallId)
        {
            if (!m_uciCallIdDictionary.TryGetValue(uciCallId, out var uccCallInternal))
            {
                return default(UccCall);
            }
            return new UccCall(uccCallInternal);
        }

        /// <summary>
        /// Returns the UCI ids of the active calls in the collection's order, copied under the
        /// lock.
        /// </summary>
        internal List<string> GetCallIds()
        {
            var result = new List<string>();
            lock (m_activeCallsLock)
            {
                foreach (var internalCall in m_activeUciCalls)
                {
                    result.Add(internalCall.UciCallId);
                }
            }
            return result;
        }

        /// <summary>
        /// Places a call to a number from a given source. With async, the work is queued and the
        /// requested id is returned unchanged; no id is generated here, so that is empty when the
        /// caller passed none. Without async, the call is placed on the calling thread and the
        /// server's id is returned, or an empty string on failure.
        /// </summary>
        internal string PlaceCallEx(string phoneNumber, string phoneId, UccPhoneNumberSource phoneNumberSource, bool async = false, string requestedUciCallId = "")
        {
            if (async)
            {
                EnqueueSequentialAction(() =>
                {
                    DoPlaceCallEx(phoneNumber, phoneId, phoneNumberSource, requestedUciCallId);
                }, nameof(PlaceCallEx));
            }
            else
            {
                return DoPlaceCallEx(phoneNumber, phoneId, phoneNumberSource, requestedUciCallId);
            }

            return requestedUciCallId;
        }

        /// <summary>
        /// Cleans the number for its source and checks the connection, the cleaned number and the
        /// primary call. It then records the number in the redial list and asks the server to place
        /// the call on the phone. The redial entry is added before the request, so it stays even if
        /// the request throws.
        /// </summary>
        private string DoPlaceCallEx(string phoneNumber, string phoneId, UccPhoneNumberSource phoneNumberSource, string requestedUciCallId)
        {
            m_logger.Trace("phone number: {0}, phone: {1}, source: {2}", phoneNumber, phoneId, phoneNumberSource);

            var fixPhoneNumber = m_phoneNumberConverter.CleanAndFixDialstring(phoneNumber, phoneNumberSource);

            var newUciCallId = string.Empty;
            var callRequests = m_callRequests;
            if (callRequests == null)
            {
                return newUciCallId;
            }

            if (string.IsNullOrEmpty(fixPhoneNumber))
            {
                return newUciCallId;
            }

            if (!HoldOrDisconnectPrimaryCall(String.Empty))
            {
                return newUciCallId;
            }

            AddRedialListEntry(fixPhoneNumber, string.Empty, true, false);

            try
            {
                // "Default" is used only in the support log; the possibly empty phoneId itself is
                // passed to the server.
                var id = (string.IsNullOrEmpty(phoneId) ? "Default" : phoneId);
                UccUtils.WriteSupportLog($"PlaceCallWithPhone({phoneNumber} converted to -> {fixPhoneNumber} using phone {id})");
                newUciCallId = callRequests.placeCallWithPhone(fixPhoneNumber, phoneId, requestedUciCallId);
                // When a specific id was requested and the server returned a different one, a
                // warning is logged. The server's id is returned either way.
                if (!string.IsNullOrEmpty(requestedUciCallId) && (newUciCallId != requestedUciCallId))
                {
                    m_logger.Warn($"Requested call id: {requestedUciCallId}, result: {newUciCallId}");
                }
                else
                {
                    m_logger.Trace($"Requested call id: {requestedUciCallId}, result: {newUciCallId}");
                }

            }
            catch (Exception ex)
            {
                m_logger.ErrorException("PlaceCallWithPhone", ex);
            }

            return newUciCallId;
        }

        /// <summary>
        /// Queues a consultation call for an existing UCI call and returns an empty string at once.
        /// The new call's id is never handed back to the caller.
        /// </summary>
        internal string PlaceConsultationCallEx(string destination, string uciCallId, UccPhoneNumberSource phoneNumberSource)
        {
            EnqueueSequentialAction(() =>
            {
                DoPlaceConsultationCallEx(destination, uciCallId, phoneNumberSource);
            }, nameof(PlaceConsultationCallEx));
            return "";
        }

        /// <summary>
        /// Cleans the destination and passes it to DoPlaceConsultationCallWithPhone with empty
        /// phone and call ids. Unlike the plain dialing paths, this method neither clears the
        /// primary call itself nor writes a redial entry.
        /// </summary>
        private string DoPlaceConsultationCallEx(string destination, string uciCallId, UccPhoneNumberSource phoneNumberSource)
        {
            m_logger.LogWithUciCallId(LogLevel.Info, uciCallId, "Phone number: {0}, uci call id: {1}, source: {2}",
                destination, uciCallId, phoneNumberSource);

            var fixPhoneNumber = m_phoneNumberConverter.CleanAndFixDialstring(destination, phoneNumberSource);

            var newUciCallId = string.Empty;
            if (m_callRequests==null)
            {
                return newUciCallId;
            }

            if (string.IsNullOrEmpty(fixPhoneNumber))
            {
                return newUciCallId;
            }

            UccUtils.WriteSupportLog($"DoPlaceConsultationCallWithPhone({destination} converted to -> {fixPhoneNumber} for UCI call {uciCallId})");
            return DoPlaceConsultationCallWithPhone(fixPhoneNumber, String.Empty, String.Empty, uciCallId);
        }


        /// <summary>
        /// Queues a call on a given phone and returns the call id straight away. A GUID is
        /// generated when none is given, so the caller can track the call before it exists.
        /// </summary>
        internal string PlaceCallWithPhone(string calledAddress, string phoneId, string callId)
        {
            if (string.IsNullOrEmpty(callId))
            {
                callId = System.Guid.NewGuid().ToString();
            }

            EnqueueSequentialAction(() =>
            {
                DoPlaceCallWithPhone(calledAddress, phoneId, callId);
            }, nameof(PlaceCallWithPhone));

            return callId;    
        }

        /// <summary>
        /// Runs the same checks as DoPlaceCallEx, treating the number as coming from an unknown
        /// source. Unlike DoPlaceCallEx, it adds no redial list entry. Returns the server's id or
        /// an empty string.
        /// </summary>
        private string DoPlaceCallWithPhone(string calledAddress, string phoneId, string callId)
        {
            m_logger.Info("{0}, phone {1}", calledAddress, phoneId);

            var fixPhoneNumber = m_phoneNumberConverter.CleanAndFixDialstring(calledAddress, UccPhoneNumberSource.IsFromUnknownSource);

            var newUciCallId = string.Empty;
            var callRequests = m_callRequests;
            if (callRequests==null)
            {
                return newUciCallId;
            }

            if (string.IsNullOrEmpty(fixPhoneNumber))
            {
                return newUciCallId;
            }

            if (!HoldOrDisconnectPrimaryCall(string.Empty))
            {
                return newUciCallId;
            }

            try
            {
                var id = (string.IsNullOrEmpty(phoneId) ? "Default" : phoneId);
                UccUtils.WriteSupportLog($"PlaceCallWithPhone({calledAddress} converted to -> {fixPhoneNumber} phone using phone  {id})");
                newUciCallId = callRequests.placeCallWithPhone(fixPhoneNumber, phoneId, callId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("PlaceCallWithPhone", ex);
            }

            return newUciCallId;
        }

        /// <summary>
        /// Queues a call from a chosen own number and returns the UCI id at once, generating a GUID
        /// when none was given.
        /// </summary>
        internal string PlaceCallWithNumber(string calledAddress, string originatingNumber, string uciCallId)
        {
            if (string.IsNullOrEmpty(uciCallId))
            {
                uciCallId = System.Guid.NewGuid().ToString();
            }

            EnqueueSequentialAction(() =>
            {
                DoPlaceCallWithNumber(calledAddress, originatingNumber, uciCallId);
            }, nameof(PlaceCallWithNumber));

            return uciCallId;
        }

        /// <summary>
        /// Runs the usual checks and also requires a non-empty originating number. That check comes
        /// before the primary call is held or disconnected, so a missing own number leaves the
        /// current call alone.
        /// </summary>
        private string DoPlaceCallWithNumber(string calledAddress, string originatingNumber, string uciCallId)
        {
            m_logger.Info("{0}, own number {1}", calledAddress, originatingNumber);

            var fixNumber = m_phoneNumberConverter.CleanAndFixDialstring(calledAddress, UccPhoneNumberSource.IsFromUnknownSource);
            
            var newUciCallId = string.Empty;
            var callRequests = m_callRequests;
            if (callRequests == null)
            {
                return newUciCallId;
            }

            if (string.IsNullOrEmpty(fixNumber))
            {
                return newUciCallId;
            }

            if (string.IsNullOrEmpty(originatingNumber))
            {
                return newUciCallId;
            }

            if (!HoldOrDisconnectPrimaryCall(string.Empty))
            {
                return newUciCallId;
            }

            try
            {
                UccUtils.WriteSupportLog($"PlaceCallWithNumber({calledAddress} -> converted to {fixNumber} using own number {originatingNumber})");
                newUciCallId = callRequests.placeCallWithNumber(fixNumber, originatingNumber, uciCallId);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("placeCallWithNumber", ex);
            }

            return newUciCallId;
        }

        /// <summary>
        /// Queues acceptance of the SIP call that has been ringing longest.
        /// </summary>
        internal void AcceptLongestRingingSipCall()
        {
            EnqueueSequentialAction(() =>
            {
                DoAcceptLongestRingingSipCall();
            }, nameof(DoAcceptLongestRingingSipCall));
        }

        /// <summary>
        /// Accepts the longest ringing SIP call. An m_longestRingingCallId of -1 means no call is
        /// ringing. The SIP call id must also be set and present in the SIP call map.
        /// </summary>
        private void DoAcceptLongestRingingSipCall()
        {
            m_logger.Info("");

            lock (m_activeCallsLock)
            {
                if (m_longestRingingCallId == -1)
                {
                    return;
                }

                if (string.IsNullOrEmpty(m_longestRingingSipCallId))
                {
                    return;
                }

                if (!m_sipCallId2SipCallInfoDictionary.TryGetValue(m_longestRingingSipCallId, out var inSipInfo))
                {
                    return;
                }

                if (inSipInfo.Accepted)
                {
                    m_logger.Trace($"Call {m_longestRingingSipCallId} has already been accepted.");
                    return;
                }

                // The flag is set before AcceptCall, so a second queued accept for the same call
                // returns early at the check above instead of answering twice.
                inSipInfo.Accepted = true;

                UccUtils.WriteSupportLog(string.Format("Accept oldest SIP Call {0}, pjsua call id {1}, pjsua account id {2}",
                    m_longestRingingSipCallId, m_longestRingingCallId, m_longestRingingAccountId));

                // The accept is sent with the pjsua account and call ids, not with the SIP call id
                // used for the lookup.
                m_sipClient.AcceptCall(m_longestRingingAccountId, m_longestRingingCallId);
            }
        }

        /// <summary>
        /// Hangs up the longest ringing SIP call through the SIP client. Only the pjsua id sentinel
        /// is checked here; the Accepted flag and the SIP call map are not consulted.
        /// </summary>
        private void DoRejectLongestRingingSipCall()
        {
            m_logger.Info("");

            lock (m_activeCallsLock)
            {
                if (m_longestRingingCallId == -1)
                {
                    return;
                }

                UccUtils.WriteSupportLog(string.Format(
                    "Reject oldest SIP Call {0}, pjsua call id {1}, pjsua account id {2}",
                    m_longestRingingSipCallId, m_longestRingingCallId, m_longestRingingAccountId));

                m_sipClient.HangupCall(m_longestRingingAccountId, m_longestRingingCallId);
            }
        }

        /// <summary>
        /// Queues acceptance of a UCI call; DoAcceptCall does the work on the sequential queue.
        /// </summary>
        internal void AcceptCall(string uciCallId)
        {
            EnqueueSequentialAction(() =>
            {
                DoAcceptCall(uciCallId);
            }, nameof(AcceptCall));
        }
    }
}
