namespace UccAPI
{
    /// <summary>
    /// State of a call. The CallState* values keep the order of the server's call states, whose
    /// ordinal is taken over as is. The short names are the ones the client's drag and drop uses.
    /// </summary>
    public enum UccCallState
    {
        CallStateNone,
        CallStateIncoming,
        CallStateRinging,
        CallStateOutgoing,
        CallStateRingback,
        CallStateConnected,
        CallStateLoginLogout,
        CallStateVoicemailMain,
        CallStateVoicemailLinked,
        CallStateConferenceActive,
        CallStateConferenceInactive,
        CallStateParked,
        CallStateConferenceConsult,
        CallStateConsult,
        CallStateCCBS,
        CallStateHangup,
        CallStateMusicOnHoldTest,

        Connected = CallStateConnected,
        Paused = CallStateParked,
        Consultation = CallStateConsult
    }

    /// <summary>Call completion on busy; same order as the server's values.</summary>
    public enum UccCcbsCallState
    {
        CCBS_INACTIVE,
        CCBS_POSSIBLE,
        CCBS_AVAILABLE,
        CCBS_ACTIVE
    }

    /// <summary>How a call reached this phone; same order as the server's values.</summary>
    public enum UccForwardType
    {
        NONE,
        CFU,
        CFB,
        CFNR,
        CFI,
        PICKUP,
        TRANSFER,
        BLINDTRANSFER,
        BL_BACK
    }

    /// <summary>Same order as the server's call list directions.</summary>
    public enum UccCdrCallDirection
    {
        CdrInbound,
        CdrOutbound,
        CdrDirectionBoth
    }

    /// <summary>Same order as the server's call list results.</summary>
    public enum UccCdrCallResult
    {
        CdrAnswered,
        CdrMissed,
        CdrResultBoth
    }

    public enum UccCdrTimespanFilter
    {
        CdrToday,
        CdrLast7Days,
        CdrOlderEntries
    }

    public enum UccCallListEntryProperties
    {
        CdrId,
        CdrStartTime,
        CdrDuration,
        CdrDirection,
        CdrResult,
        CdrCallerNumber,
        CdrCalledNumber,
        CdrCallDescription,
        CdrGroupId,
        CdrVoicemailId
    }

    public enum UccOrderDirection
    {
        OrderAscending,
        OrderDescending
    }

    /// <summary>Same order as the server's fax folders.</summary>
    public enum UccFaxFolder
    {
        FaxNew,
        FaxOld,
        FaxPrivate,
        FaxSent
    }

    public enum UccFaxListEntryProperties
    {
        id,
        receptionTime,
        folder,
        callerNumber,
        calledNumber,
        callDescription,
        groupId,
        partial
    }

    /// <summary>State of a fax being sent. FaxWating is the name the callers use.</summary>
    public enum UccFaxState
    {
        FaxWating,
        FaxProceeding,
        FaxSending,
        FaxSent,
        FaxFailed,
        FaxNoFaxDevice
    }

    public enum UccMonitorListEntryProperties
    {
        Id,
        Monitortimestart,
        Monitortimeend,
        Duration,
        Callercallerid,
        Calledcallerid,
        Callbacknumber,
        File
    }

    /// <summary>Same order as the server's voicemail folders.</summary>
    public enum UccVoicemailFolder
    {
        VoicemailInbox,
        VoicemailOld,
        VoicemailPrivate
    }

    public enum UccVoicemailListEntryProperties
    {
        VoicemailId,
        StartTime,
        Duration,
        VoicemailFolder,
        CallerNumber,
        CalledNumber,
        CallDescription,
        GroupId,
        MailboxId,
        MailboxName
    }

    public enum UccRecordingFileType
    {
        None,
        UccRecordingFileVoicemail,
        UccRecordingFileMonitor,
        UccRecordingFileFax
    }

    public enum UccWavePlaybackState
    {
        PlaybackStopped,
        Playing,
        Paused
    }

    public enum UccBusyLightMode
    {
        UccBusylightOff,
        UccBusyLightAvailable,
        UccBusylightBusy,
        UccBusyLightRinging,
        UccBusyLightDoNotDisturb,
        UccBusyLightQueuePause
    }

    public enum UccNatMode
    {
        UccNatDefault,
        UccNatOff,
        UccNatOn
    }

    public enum UccPhoneNumberFormat
    {
        Unknown,
        PhoneNumberCanonical,
        PhoneNumberInternational,
        PhoneNumberNational
    }

    public enum UccVideoQuality
    {
        UccVideoLowest,
        UccVideoLow,
        UccVideoMedium,
        UccVideoHigh,
        UccVideoHighest,
        Auto
    }

    /// <summary>Own telephony state as the presence shows it.</summary>
    public enum UccTelephonyUserState
    {
        Unknown,
        Available,
        Ringing,
        Active,
        OffHook,
        QueuePause,
        Unavailable
    }

    /// <summary>Same order as the server's redirect types.</summary>
    public enum UccRedirectSettingType
    {
        UCCRedirectSettingAlways,
        UCCRedirectSettingBusy,
        UCCRedirectSettingNoAnswer
    }

    /// <summary>Same order as the server's redirect destination types.</summary>
    public enum UccRedirectSettingDestinationType
    {
        UCCRedirectDestinationNumber,
        UCCRedirectDestinationMailbox
    }

    /// <summary>The destination types under the names some callers use.</summary>
    public static class UccRedirectDestinationType
    {
        public const UccRedirectSettingDestinationType PhoneNumber = UccRedirectSettingDestinationType.UCCRedirectDestinationNumber;
        public const UccRedirectSettingDestinationType VoiceMail = UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox;
    }

    public enum UccRedirectSettingsProperties
    {
        Type,
        CalledNumber,
        GroupId,
        Destination,
        Timeout
    }

    /// <summary>
    /// State of the connection to the UC server. The ConnectionState* names are the ones the TAPI
    /// link and the phone client use.
    /// </summary>
    public enum UccServerConnectionState
    {
        Disconnected,
        LoggedOut,
        Connecting,
        Online,
        ConnectionFailed,

        ConnectionStateLoggedIn = Online,
        ConnectionStateUciConnectionFailed = ConnectionFailed
    }

    public enum UccSipConnectionState
    {
        Disconnected,
        Connecting,
        LoggedIn,
        ConnectionFailed,

        SipConnectionStateLoggedIn = LoggedIn,
        SipConnectionStateFailed = ConnectionFailed
    }
}
