namespace UccAPI
{
    /// <summary>
    /// The connection to the UC server changed: the overall state, the SIP soft phone's state and
    /// which of the three servers (UCI, SIP, chat) are connected. ErrorCode and ErrorMessage
    /// explain a failed state (401: wrong credentials).
    /// </summary>
    public class UccServerConnectionStateEvent : UccEventBase
    {
        public UccServerConnectionStateEvent(UccServerConnectionState connectionState, UccSipConnectionState sipConnectionState,
            string errorMessage, int errorCode, bool uciConnected, bool sipConnected, bool chatConnected)
            : base(UccEventType.ServerConnectionStateChanged, UccEventTypeFilter.System)
        {
            ConnectionState = connectionState;
            SipConnectionState = sipConnectionState;
            ErrorMessage = errorMessage ?? string.Empty;
            ErrorCode = errorCode;
            UciConnected = uciConnected;
            SipConnected = sipConnected;
            ChatConnected = chatConnected;
        }

        public UccServerConnectionState ConnectionState { get; }
        public UccSipConnectionState SipConnectionState { get; }
        public string ErrorMessage { get; }
        public int ErrorCode { get; }
        public bool UciConnected { get; }
        public bool SipConnected { get; }
        public bool ChatConnected { get; }

        public override string ToString()
        {
            return $"{ConnectionState}, SIP {SipConnectionState}, UCI {UciConnected}, SIP {SipConnected}, chat {ChatConnected}, error {ErrorCode} {ErrorMessage}";
        }
    }

    /// <summary>
    /// The user's own state as others see it: telephony state, avatar, name, do not disturb and
    /// an active "always" forwarding.
    /// </summary>
    public class UccOwnPresenceEvent : UccEventBase
    {
        public UccOwnPresenceEvent(UccTelephonyUserState ownTelephonyState, string ownAvatarHash, string ownName, bool doNotDisturb, bool redirectAlways)
            : base(UccEventType.OwnPresenceReceived, UccEventTypeFilter.System)
        {
            OwnTelephonyState = ownTelephonyState;
            OwnAvatarHash = ownAvatarHash ?? string.Empty;
            OwnName = ownName ?? string.Empty;
            DoNotDisturb = doNotDisturb;
            RedirectAlways = redirectAlways;
        }

        public UccTelephonyUserState OwnTelephonyState { get; }
        public string OwnAvatarHash { get; }
        public string OwnName { get; }
        public bool DoNotDisturb { get; }
        public bool RedirectAlways { get; }
    }

    /// <summary>The UI or date language was changed through SetLocalization.</summary>
    public class UccLanguageChangedEvent : UccEventBase
    {
        public UccLanguageChangedEvent(string languageCodeUi, string languageCodeTimeAndDate)
            : base(UccEventType.LanguageChanged, UccEventTypeFilter.System)
        {
            LanguageCodeUi = languageCodeUi;
            LanguageCodeTimeAndDate = languageCodeTimeAndDate;
        }

        public string LanguageCodeUi { get; }
        public string LanguageCodeTimeAndDate { get; }
    }
}
