using System;

namespace UccAPI
{
    /// <summary>
    /// What an event reports. Two names for one value are the spellings different callers use.
    /// </summary>
    public enum UccEventType
    {
        ServerConnectionStateChanged,
        TlsStateChanged,
        OwnPresenceReceived,
        PrimaryPhoneChanged,
        LanguageChanged,

        PhoneNewCall,
        /// <summary>Any state change of a call, ringing included.</summary>
        PhoneRingingStateChanged,
        PhoneCallRemoved,
        PhoneCallIdChanged,
        PhoneCallVideoWindowMouseButton,

        ConferenceNew,
        ConferenceRemoved,
        ConferenceCallNew,
        ConferenceCallStateChanged,
        ConferenceCallRemoved,

        FaxNew,
        FaxStateChanged,
        FaxRemoved,
        FaxListChanged,

        CallListChanged,
        MonitorListChanged,
        RedialListChanged,
        GetSharedCalllistResultReceived,
        VoicemailListChanged,
        VoicemailStateChanged,
        MessageWaitingIndicationInfoChanged,

        RedirectionsChanged,
        IFmcPhonesChanged,

        FunctionKeyState,
        UserWithFunctionKeyChanged,

        ChatSessionStateChanged,
        UccChatSessionEvent = ChatSessionStateChanged,
        ChatMessageReceived,
        UccChatMessageEvent = ChatMessageReceived,
        FileTransferRequested,
        FileTransferCompleted,
        UccContactDisplayNameChangedEvent,
        UccContactPictureChangedEvent,
        UccContactPresenceStateChangedEvent,

        GenericErrorOccured
    }

    /// <summary>
    /// The group an event belongs to; the client routes events to its panels by it.
    /// </summary>
    public enum UccEventTypeFilter
    {
        System,
        Call,
        Conference,
        Fax,
        Voicemail,
        Buddy,
        Chat,
        FunctionKeys,
        Error
    }

    /// <summary>
    /// The filter values under the name some callers use.
    /// </summary>
    public static class UccEventFilter
    {
        public const UccEventTypeFilter System = UccEventTypeFilter.System;
        public const UccEventTypeFilter Call = UccEventTypeFilter.Call;
        public const UccEventTypeFilter Conference = UccEventTypeFilter.Conference;
        public const UccEventTypeFilter Fax = UccEventTypeFilter.Fax;
        public const UccEventTypeFilter Voicemail = UccEventTypeFilter.Voicemail;
        public const UccEventTypeFilter Buddy = UccEventTypeFilter.Buddy;
        public const UccEventTypeFilter Chat = UccEventTypeFilter.Chat;
        public const UccEventTypeFilter FunctionKeys = UccEventTypeFilter.FunctionKeys;
        public const UccEventTypeFilter Error = UccEventTypeFilter.Error;
    }

    public delegate void UccEventHandler(UccEventBase uccEvent);

    /// <summary>
    /// Base of every event the server connection hands to the client through its EventQueue.
    /// </summary>
    public abstract class UccEventBase
    {
        protected UccEventBase(UccEventType eventType, UccEventTypeFilter eventFilter)
        {
            EventType = eventType;
            EventFilter = eventFilter;
            Timestamp = DateTime.Now;
        }

        public UccEventType EventType { get; }

        public UccEventTypeFilter EventFilter { get; }

        /// <summary>Local time the event was created.</summary>
        public DateTime Timestamp { get; }

        public override string ToString()
        {
            return $"{EventType} ({EventFilter})";
        }
    }
}
