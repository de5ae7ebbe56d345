/*
 * Event objects that carry telephony changes for calls, conferences, faxes, the call, monitor,
 * redial and voicemail lists, recording playback, message waiting, forwarding rules, FMC phones,
 * phone selection and TLS state. Each class passes a fixed event type and filter to the
 * UccEventBase constructor, so the class alone decides how the event is tagged and filtered. The
 * payload is set once in the constructor and exposed through get-only properties. The list-change
 * events have one constructor per kind of change and leave the properties of the other kinds null
 * or false, so a handler must check which property is set before reading it.
 */
using System;
using System.Collections.Generic;

namespace UccAPI
{
    public class UccNewCallEvent : UccEventBase
    {
        /// <summary>
        /// The event only holds a reference to the call object and takes no copy of its state.
        /// </summary>
        public UccNewCallEvent(UccCall call) : base(UccEventType.PhoneNewCall, UccEventTypeFilter.Call)
        {
            Call = call;
        }

        public UccCall Call { get; }
    }

    public class UccCallStateChangedEvent : UccEventBase
    {
        /// <summary>
        /// This is raised under PhoneRingingStateChanged for every call state change, so handlers
        /// must select it by that type, not by a connected-state type.
        /// </summary>
        public UccCallStateChangedEvent(UccCall call) : base(UccEventType.PhoneRingingStateChanged, UccEventTypeFilter.Call)
        {
            Call = call;
        }

        public UccCall Call { get; }
    }

    public class UccCallRemovedEvent : UccEventBase
    {
        public UccCallRemovedEvent(string callId) : base(UccEventType.PhoneCallRemoved, UccEventTypeFilter.Call)
        {
            CallId = callId;
        }

        public string CallId { get; }
    }

    public class UccCallIdChangedEvent : UccEventBase
    {
        /// <summary>
        /// Both ids are carried so that a handler that stored the call under OldCallId can find it
        /// again under NewCallId.
        /// </summary>
        public UccCallIdChangedEvent(string oldCallId, string newCallId) : base(UccEventType.PhoneCallIdChanged, UccEventTypeFilter.Call)
        {
            OldCallId = oldCallId;
            NewCallId = newCallId;
        }

        public string OldCallId { get; }
        public string NewCallId { get; }
    }

    public class UccCallVideoWindowMouseButtonEvent : UccEventBase
    {
        /// <summary>
        /// The two coordinate pairs are stored as given and never converted: X and Y, then RemoteX
        /// and RemoteY.
        /// </summary>
        public UccCallVideoWindowMouseButtonEvent(UccCall call, int buttonIndex, bool buttonDown, int x, int y, int remoteX, int remoteY)
            : base(UccEventType.PhoneCallVideoWindowMouseButton, UccEventTypeFilter.Call)
        {
            Call = call;
            ButtonIndex = buttonIndex;
            ButtonDown = buttonDown;
            X = x;
            Y = y;
            RemoteX = remoteX;
            RemoteY = remoteY;
        }

        public UccCall Call { get; }
        public int ButtonIndex { get; }
        public bool ButtonDown { get; }
        public int X { get; }
        public int Y { get; }
        public int RemoteX { get; }
        public int RemoteY { get; }
    }

    public class UccNewConferenceEvent : UccEventBase
    {
        public UccNewConferenceEvent(UccConferenceCall conferenceCall) : base(UccEventType.ConferenceNew, UccEventTypeFilter.Conference)
        {
            ConferenceCall = conferenceCall;
        }

        public UccConferenceCall ConferenceCall { get; }
        /// <summary>
        /// This is read from the conference call on every access, so it reflects that object's
        /// current RoomId, and it is null when ConferenceCall is null.
        /// </summary>
        public string RoomId => ConferenceCall?.RoomId;
    }

    public class UccConferenceRemovedEvent : UccEventBase
    {
        public UccConferenceRemovedEvent(string roomId) : base(UccEventType.ConferenceRemoved, UccEventTypeFilter.Conference)
        {
            RoomId = roomId;
        }

        public string RoomId { get; }
    }

    public class UccNewConferenceCallEvent : UccEventBase
    {
        public UccNewConferenceCallEvent(UccConferenceCall conferenceCall) : base(UccEventType.ConferenceCallNew, UccEventTypeFilter.Conference)
        {
            ConferenceCall = conferenceCall;
        }

        public UccConferenceCall ConferenceCall { get; }
    }

    public class UccConferenceCallStateChangedEvent : UccEventBase
    {
        public UccConferenceCallStateChangedEvent(UccConferenceCall conferenceCall) : base(UccEventType.ConferenceCallStateChanged, UccEventTypeFilter.Conference)
        {
            ConferenceCall = conferenceCall;
        }

        public UccConferenceCall ConferenceCall { get; }
    }

    public class UccConferenceCallRemovedEvent : UccEventBase
    {
        /// <summary>
        /// RoomId travels with the removed call's id so a handler can find the conference the call
        /// was in after the call object is gone.
        /// </summary>
        public UccConferenceCallRemovedEvent(string conferenceCallId, string roomId) : base(UccEventType.ConferenceCallRemoved, UccEventTypeFilter.Conference)
        {
            ConferenceCallId = conferenceCallId;
            RoomId = roomId;
        }

        public string ConferenceCallId { get; }
        public string RoomId { get; }
    }

    public class UccNewFaxEvent : UccEventBase
    {
        public UccNewFaxEvent(UccFax fax) : base(UccEventType.FaxNew, UccEventTypeFilter.Fax)
        {
            Fax = fax;
        }

        public UccFax Fax { get; }
    }

    public class UccFaxStateChangedEvent : UccEventBase
    {
        public UccFaxStateChangedEvent(UccFax fax) : base(UccEventType.FaxStateChanged, UccEventTypeFilter.Fax)
        {
            Fax = fax;
        }

        public UccFax Fax { get; }
    }

    public class UccFaxRemovedEvent : UccEventBase
    {
        public UccFaxRemovedEvent(string faxId) : base(UccEventType.FaxRemoved, UccEventTypeFilter.Fax)
        {
            FaxId = faxId;
        }

        public string FaxId { get; }
    }

    /// <summary>
    /// One change of the fax list: a new entry, deleted ids, moved entries, or (no data) a hint
    /// to reload the list.
    /// </summary>
    public class UccFaxListChangedEvent : UccEventBase
    {
        /// <summary>
        /// This uses the System filter, not Fax, so a subscriber that filters on Fax alone does not
        /// receive fax list changes. Used directly with no other data, it is the reload hint.
        /// </summary>
        public UccFaxListChangedEvent(bool hasNewFax) : base(UccEventType.FaxListChanged, UccEventTypeFilter.System)
        {
            HasNewFax = hasNewFax;
        }

        /// <summary>
        /// HasNewFax is true only here, or when the bool constructor gets true; the deletion and
        /// move constructors set it to false.
        /// </summary>
        public UccFaxListChangedEvent(UccFaxListEntry newEntry) : this(true)
        {
            NewEntry = newEntry;
        }

        /// <summary>
        /// A bare null argument matches several list and entry overloads and will not compile; it
        /// needs a cast to pick one.
        /// </summary>
        public UccFaxListChangedEvent(List<string> deletedFaxIds) : this(false)
        {
            DeletedFaxIds = deletedFaxIds;
        }

        public UccFaxListChangedEvent(List<UccFaxListEntry> movedEntries) : this(false)
        {
            MovedEntries = movedEntries;
        }

        public bool HasNewFax { get; }
        /// <summary>
        /// At most one of NewEntry, DeletedFaxIds and MovedEntries is set by any one constructor;
        /// the other two stay null.
        /// </summary>
        public UccFaxListEntry NewEntry { get; }
        public List<string> DeletedFaxIds { get; }
        public List<UccFaxListEntry> MovedEntries { get; }
    }

    public class UccCdrListChangedEvent : UccEventBase
    {
        /// <summary>
        /// With no argument, both NewEntry and DeletedCdrIds are null, which a handler must treat
        /// as "reload the whole list".
        /// </summary>
        public UccCdrListChangedEvent() : base(UccEventType.CallListChanged, UccEventTypeFilter.System)
        {
        }

        public UccCdrListChangedEvent(UccCallListEntry newEntry) : this()
        {
            NewEntry = newEntry;
        }

        public UccCdrListChangedEvent(List<string> deletedCdrIds) : this()
        {
            DeletedCdrIds = deletedCdrIds;
        }

        /// <summary>
        /// A handler tells the change apart by which of the two properties is non-null.
        /// </summary>
        public UccCallListEntry NewEntry { get; }
        public List<string> DeletedCdrIds { get; }
    }

    public class UccMonitorListChangedEvent : UccEventBase
    {
        /// <summary>
        /// Same pattern as the call list event: no data means reload, otherwise exactly one of the
        /// two properties is set.
        /// </summary>
        public UccMonitorListChangedEvent() : base(UccEventType.MonitorListChanged, UccEventTypeFilter.System)
        {
        }

        public UccMonitorListChangedEvent(UccMonitorListEntry newEntry) : this()
        {
            NewEntry = newEntry;
        }

        public UccMonitorListChangedEvent(List<string> deletedMonitorIds) : this()
        {
            DeletedMonitorIds = deletedMonitorIds;
        }

        public UccMonitorListEntry NewEntry { get; }
        public List<string> DeletedMonitorIds { get; }
    }

    public class UccRedialListChangedEvent : UccEventBase
    {
        /// <summary>
        /// The list is stored by reference, and RequestId is passed through unchanged so the
        /// receiver can match the list to the request it made.
        /// </summary>
        public UccRedialListChangedEvent(List<UccCallListEntry> entries, string requestId) : base(UccEventType.RedialListChanged, UccEventTypeFilter.System)
        {
            Entries = entries;
            RequestId = requestId;
        }

        public List<UccCallListEntry> Entries { get; }
        public string RequestId { get; }
    }

    public class UccVoicemailListChangedEvent : UccEventBase
    {
        /// <summary>
        /// With no argument, all four data properties stay null, meaning the voicemail list should
        /// be reloaded.
        /// </summary>
        public UccVoicemailListChangedEvent() : base(UccEventType.VoicemailListChanged, UccEventTypeFilter.Voicemail)
        {
        }

        public UccVoicemailListChangedEvent(UccVoicemailListEntry newEntry) : this()
        {
            NewEntry = newEntry;
        }

        public UccVoicemailListChangedEvent(List<string> deletedVoicemailIds) : this()
        {
            DeletedVoicemailIds = deletedVoicemailIds;
        }

        /// <summary>oldVoicemailIds[i] is the id movedEntries[i] had before the move.</summary>
        public UccVoicemailListChangedEvent(List<string> oldVoicemailIds, List<UccVoicemailListEntry> movedEntries) : this()
        {
            // Both lists are stored as given with no length check, so the sender must keep them
            // the same length and in matching order.
            OldVoicemailIds = oldVoicemailIds;
            MovedEntries = movedEntries;
        }

        public UccVoicemailListEntry NewEntry { get; }
        public List<string> DeletedVoicemailIds { get; }
        public List<string> OldVoicemailIds { get; }
        public List<UccVoicemailListEntry> MovedEntries { get; }
    }

    public class UccWavePlaybackStateEvent : UccEventBase
    {
        /// <summary>
        /// This event is tagged VoicemailStateChanged under the Voicemail filter whatever FileType
        /// says, so playback of monitor or fax recordings arrives under the same type. FileType and
        /// EntryId tell which recording is meant.
        /// </summary>
        public UccWavePlaybackStateEvent(UccWavePlaybackState playbackState, TimeSpan totalTime, TimeSpan currentTime,
            UccRecordingFileType fileType, string entryId) : base(UccEventType.VoicemailStateChanged, UccEventTypeFilter.Voicemail)
        {
            PlaybackState = playbackState;
            TotalTime = totalTime;
            CurrentTime = currentTime;
            FileType = fileType;
            EntryId = entryId;
        }

        public UccWavePlaybackState PlaybackState { get; }
        public TimeSpan TotalTime { get; }
        /// <summary>
        /// CurrentTime is the playback position within TotalTime; for example 00:12 of 00:45 means
        /// about a quarter of the recording has been played.
        /// </summary>
        public TimeSpan CurrentTime { get; }
        public UccRecordingFileType FileType { get; }
        public string EntryId { get; }
    }

    public class UccMessageWaitingIndicationInfoEvent : UccEventBase
    {
        /// <summary>
        /// All four values are stored exactly as given, including a count of zero.
        /// </summary>
        public UccMessageWaitingIndicationInfoEvent(string messageWaitingIndication, int newMessagesCount,
            string voiceMailboxId, string voiceMailboxName) : base(UccEventType.MessageWaitingIndicationInfoChanged, UccEventTypeFilter.System)
        {
            MessageWaitingIndication = messageWaitingIndication;
            NewMessagesCount = newMessagesCount;
            VoiceMailboxId = voiceMailboxId;
            VoiceMailboxName = voiceMailboxName;
        }

        public string MessageWaitingIndication { get; }
        public int NewMessagesCount { get; }
        public string VoiceMailboxId { get; }
        public string VoiceMailboxName { get; }
    }

    public class UccRedirectionsChangedEvent : UccEventBase
    {
        /// <param name="isUpdate">False: the full list after a reload; true: settings just changed.</param>
        public UccRedirectionsChangedEvent(List<UccRedirectSetting> redirections, bool isUpdate) : base(UccEventType.RedirectionsChanged, UccEventTypeFilter.System)
        {
            // A null list becomes an empty one, so handlers can iterate Redirections without a
            // null check. A non-null list is kept by reference, not copied, so later changes to it
            // by the sender show up here.
            Redirections = redirections ?? new List<UccRedirectSetting>();
            IsUpdate = isUpdate;
        }

        public List<UccRedirectSetting> Redirections { get; }
        public bool IsUpdate { get; }
    }

    public class UccFmcPhonesChangedEvent : UccEventBase
    {
        /// <param name="isUpdate">False: the full list after a reload; true: phones just changed.</param>
        public UccFmcPhonesChangedEvent(List<UccFmcPhone> fmcPhones, bool isUpdate) : base(UccEventType.IFmcPhonesChanged, UccEventTypeFilter.System)
        {
            // As with redirections, null becomes an empty list and a given list is kept by
            // reference.
            FmcPhones = fmcPhones ?? new List<UccFmcPhone>();
            IsUpdate = isUpdate;
        }

        public List<UccFmcPhone> FmcPhones { get; }
        public bool IsUpdate { get; }
    }

    public class UccPhoneSelectionChangedEvent : UccEventBase
    {
        /// <summary>
        /// PhoneIds is never null, but PrimaryPhoneId may be null or absent from PhoneIds, since
        /// neither is checked.
        /// </summary>
        public UccPhoneSelectionChangedEvent(string primaryPhoneId, List<string> phoneIds) : base(UccEventType.PrimaryPhoneChanged, UccEventTypeFilter.System)
        {
            PrimaryPhoneId = primaryPhoneId;
            PhoneIds = phoneIds ?? new List<string>();
        }

        public string PrimaryPhoneId { get; }
        public List<string> PhoneIds { get; }
    }

    public class UccTlsStateChangedEvent : UccEventBase
    {
        /// <summary>
        /// TlsState is kept as the raw unsigned value with no mapping to an enum; the two strings
        /// are passed through unchanged.
        /// </summary>
        public UccTlsStateChangedEvent(string certificateInfo, string hostInfo, uint tlsState) : base(UccEventType.TlsStateChanged, UccEventTypeFilter.System)
        {
            CertificateInfo = certificateInfo;
            HostInfo = hostInfo;
            TlsState = tlsState;
        }

        public string CertificateInfo { get; }
        public string HostInfo { get; }
        public uint TlsState { get; }
    }
}
