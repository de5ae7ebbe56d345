// Stand-in for the UCI library's value enums (de.cyteren.integration.uci.java.v30.values): Java enums, one instance
// per constant (compare with ==), ordinal() in declaration order. Where the client casts ordinal() onto its own enum,
// the order is that enum's order: CallListEntryDirection -> UccCdrCallDirection, CallListEntryResult ->
// UccCdrCallResult, FaxListEntryFolder -> UccFaxFolder, RedirectSettingType -> the redirect type; CallState,
// CcbsCallState and ForwardType carry the order and names of UccCallState, UccCcbsCallState and UccForwardType.
namespace de.cyteren.integration.uci.java.v30.values
{
    /// <summary>
    /// Every class in this file declares only a private constructor and its constants. A Java enum
    /// also has the static values() and valueOf(String) methods, and these stub classes do not
    /// declare them, so code that lists or looks up constants by name needs something other than
    /// these stubs.
    /// </summary>
    public sealed class CallState : global::java.lang.Enum
    {
        private CallState(string name, int ordinal) : base(name, ordinal) { }
        public static readonly CallState NONE = new CallState("NONE", 0);
        public static readonly CallState INCOMING = new CallState("INCOMING", 1);
        public static readonly CallState RINGING = new CallState("RINGING", 2);
        public static readonly CallState OUTGOING = new CallState("OUTGOING", 3);
        public static readonly CallState RINGBACK = new CallState("RINGBACK", 4);
        public static readonly CallState CONNECTED = new CallState("CONNECTED", 5);
        public static readonly CallState LOGIN_LOGOUT = new CallState("LOGIN_LOGOUT", 6);
        public static readonly CallState VOICEMAIL_MAIN = new CallState("VOICEMAIL_MAIN", 7);
        public static readonly CallState VOICEMAIL_LINKED = new CallState("VOICEMAIL_LINKED", 8);
        public static readonly CallState CONFERENCE_ACTIVE = new CallState("CONFERENCE_ACTIVE", 9);
        public static readonly CallState CONFERENCE_INACTIVE = new CallState("CONFERENCE_INACTIVE", 10);
        public static readonly CallState PARKED = new CallState("PARKED", 11);
        public static readonly CallState CONFERENCE_CONSULT = new CallState("CONFERENCE_CONSULT", 12);
        public static readonly CallState CONSULT = new CallState("CONSULT", 13);
        public static readonly CallState CCBS = new CallState("CCBS", 14);
        public static readonly CallState HANGUP = new CallState("HANGUP", 15);
        public static readonly CallState MUSIC_ON_HOLD_TEST = new CallState("MUSIC_ON_HOLD_TEST", 16);
    }

    public sealed class CcbsCallState : global::java.lang.Enum
    {
        private CcbsCallState(string name, int ordinal) : base(name, ordinal) { }
        public static readonly CcbsCallState CCBS_INACTIVE = new CcbsCallState("CCBS_INACTIVE", 0);
        public static readonly CcbsCallState CCBS_POSSIBLE = new CcbsCallState("CCBS_POSSIBLE", 1);
        public static readonly CcbsCallState CCBS_AVAILABLE = new CcbsCallState("CCBS_AVAILABLE", 2);
        public static readonly CcbsCallState CCBS_ACTIVE = new CcbsCallState("CCBS_ACTIVE", 3);
    }

    public sealed class CcbsAccountState : global::java.lang.Enum
    {
        private CcbsAccountState(string name, int ordinal) : base(name, ordinal) { }
        public static readonly CcbsAccountState INACTIVE = new CcbsAccountState("INACTIVE", 0);
        public static readonly CcbsAccountState ACTIVE = new CcbsAccountState("ACTIVE", 1);
    }

    public sealed class ForwardType : global::java.lang.Enum
    {
        private ForwardType(string name, int ordinal) : base(name, ordinal) { }
        public static readonly ForwardType NONE = new ForwardType("NONE", 0);
        public static readonly ForwardType CFU = new ForwardType("CFU", 1);
        public static readonly ForwardType CFB = new ForwardType("CFB", 2);
        public static readonly ForwardType CFNR = new ForwardType("CFNR", 3);
        public static readonly ForwardType CFI = new ForwardType("CFI", 4);
        public static readonly ForwardType PICKUP = new ForwardType("PICKUP", 5);
        public static readonly ForwardType TRANSFER = new ForwardType("TRANSFER", 6);
        public static readonly ForwardType BLINDTRANSFER = new ForwardType("BLINDTRANSFER", 7);
        public static readonly ForwardType BL_BACK = new ForwardType("BL_BACK", 8);
    }

    public sealed class OrderDirection : global::java.lang.Enum
    {
        private OrderDirection(string name, int ordinal) : base(name, ordinal) { }
        public static readonly OrderDirection ASCENDING = new OrderDirection("ASCENDING", 0);
        public static readonly OrderDirection DESCENDING = new OrderDirection("DESCENDING", 1);
    }

    public sealed class CallListEntryDirection : global::java.lang.Enum
    {
        private CallListEntryDirection(string name, int ordinal) : base(name, ordinal) { }
        public static readonly CallListEntryDirection INBOUND = new CallListEntryDirection("INBOUND", 0);
        public static readonly CallListEntryDirection OUTBOUND = new CallListEntryDirection("OUTBOUND", 1);
        public static readonly CallListEntryDirection BOTH = new CallListEntryDirection("BOTH", 2);
    }

    public sealed class CallListEntryResult : global::java.lang.Enum
    {
        private CallListEntryResult(string name, int ordinal) : base(name, ordinal) { }
        public static readonly CallListEntryResult ANSWERED = new CallListEntryResult("ANSWERED", 0);
        public static readonly CallListEntryResult MISSED = new CallListEntryResult("MISSED", 1);
        public static readonly CallListEntryResult BOTH = new CallListEntryResult("BOTH", 2);
    }

    public sealed class CallListEntryProperties : global::java.lang.Enum
    {
        private CallListEntryProperties(string name, int ordinal) : base(name, ordinal) { }
        public static readonly CallListEntryProperties id = new CallListEntryProperties("id", 0);
        public static readonly CallListEntryProperties startTime = new CallListEntryProperties("startTime", 1);
        public static readonly CallListEntryProperties duration = new CallListEntryProperties("duration", 2);
        public static readonly CallListEntryProperties direction = new CallListEntryProperties("direction", 3);
        public static readonly CallListEntryProperties result = new CallListEntryProperties("result", 4);
        public static readonly CallListEntryProperties callerNumber = new CallListEntryProperties("callerNumber", 5);
        public static readonly CallListEntryProperties calledNumber = new CallListEntryProperties("calledNumber", 6);
        public static readonly CallListEntryProperties callDescription = new CallListEntryProperties("callDescription", 7);
        public static readonly CallListEntryProperties groupId = new CallListEntryProperties("groupId", 8);
        public static readonly CallListEntryProperties voicemailId = new CallListEntryProperties("voicemailId", 9);
    }

    public sealed class VoicemailListEntryFolder : global::java.lang.Enum
    {
        private VoicemailListEntryFolder(string name, int ordinal) : base(name, ordinal) { }
        public static readonly VoicemailListEntryFolder INBOX = new VoicemailListEntryFolder("INBOX", 0);
        public static readonly VoicemailListEntryFolder Old = new VoicemailListEntryFolder("Old", 1);
        public static readonly VoicemailListEntryFolder Private = new VoicemailListEntryFolder("Private", 2);
    }

    public sealed class VoicemailListEntryProperties : global::java.lang.Enum
    {
        private VoicemailListEntryProperties(string name, int ordinal) : base(name, ordinal) { }
        public static readonly VoicemailListEntryProperties id = new VoicemailListEntryProperties("id", 0);
        public static readonly VoicemailListEntryProperties startTime = new VoicemailListEntryProperties("startTime", 1);
        public static readonly VoicemailListEntryProperties duration = new VoicemailListEntryProperties("duration", 2);
        public static readonly VoicemailListEntryProperties folder = new VoicemailListEntryProperties("folder", 3);
        public static readonly VoicemailListEntryProperties callerNumber = new VoicemailListEntryProperties("callerNumber", 4);
        public static readonly VoicemailListEntryProperties calledNumber = new VoicemailListEntryProperties("calledNumber", 5);
        public static readonly VoicemailListEntryProperties callDescription = new VoicemailListEntryProperties("callDescription", 6);
        public static readonly VoicemailListEntryProperties groupId = new VoicemailListEntryProperties("groupId", 7);
        public static readonly VoicemailListEntryProperties mailboxId = new VoicemailListEntryProperties("mailboxId", 8);
        public static readonly VoicemailListEntryProperties mailboxName = new VoicemailListEntryProperties("mailboxName", 9);
    }

    public sealed class FaxListEntryFolder : global::java.lang.Enum
    {
        private FaxListEntryFolder(string name, int ordinal) : base(name, ordinal) { }
        public static readonly FaxListEntryFolder NEW = new FaxListEntryFolder("NEW", 0);
        public static readonly FaxListEntryFolder OLD = new FaxListEntryFolder("OLD", 1);
        public static readonly FaxListEntryFolder PRIVATE = new FaxListEntryFolder("PRIVATE", 2);
        public static readonly FaxListEntryFolder SENT = new FaxListEntryFolder("SENT", 3);
    }

    public sealed class FaxListEntryProperties : global::java.lang.Enum
    {
        private FaxListEntryProperties(string name, int ordinal) : base(name, ordinal) { }
        public static readonly FaxListEntryProperties id = new FaxListEntryProperties("id", 0);
        public static readonly FaxListEntryProperties receptionTime = new FaxListEntryProperties("receptionTime", 1);
        public static readonly FaxListEntryProperties folder = new FaxListEntryProperties("folder", 2);
        public static readonly FaxListEntryProperties callerNumber = new FaxListEntryProperties("callerNumber", 3);
        public static readonly FaxListEntryProperties calledNumber = new FaxListEntryProperties("calledNumber", 4);
        public static readonly FaxListEntryProperties callDescription = new FaxListEntryProperties("callDescription", 5);
        public static readonly FaxListEntryProperties groupId = new FaxListEntryProperties("groupId", 6);
        public static readonly FaxListEntryProperties partial = new FaxListEntryProperties("partial", 7);
    }

    public sealed class MonitorListEntryProperties : global::java.lang.Enum
    {
        private MonitorListEntryProperties(string name, int ordinal) : base(name, ordinal) { }
        public static readonly MonitorListEntryProperties id = new MonitorListEntryProperties("id", 0);
        public static readonly MonitorListEntryProperties monitortimestart = new MonitorListEntryProperties("monitortimestart", 1);
        public static readonly MonitorListEntryProperties monitortimeend = new MonitorListEntryProperties("monitortimeend", 2);
        public static readonly MonitorListEntryProperties duration = new MonitorListEntryProperties("duration", 3);
        public static readonly MonitorListEntryProperties callercallerid = new MonitorListEntryProperties("callercallerid", 4);
        public static readonly MonitorListEntryProperties calledcallerid = new MonitorListEntryProperties("calledcallerid", 5);
        public static readonly MonitorListEntryProperties callbacknumber = new MonitorListEntryProperties("callbacknumber", 6);
        public static readonly MonitorListEntryProperties file = new MonitorListEntryProperties("file", 7);
    }

    public sealed class SoftPhoneNatType : global::java.lang.Enum
    {
        private SoftPhoneNatType(string name, int ordinal) : base(name, ordinal) { }
        public static readonly SoftPhoneNatType DEFAULT = new SoftPhoneNatType("DEFAULT", 0);
        public static readonly SoftPhoneNatType NO = new SoftPhoneNatType("NO", 1);
        public static readonly SoftPhoneNatType YES = new SoftPhoneNatType("YES", 2);
    }

    public sealed class RedirectSettingType : global::java.lang.Enum
    {
        private RedirectSettingType(string name, int ordinal) : base(name, ordinal) { }
        public static readonly RedirectSettingType ALWAYS = new RedirectSettingType("ALWAYS", 0);
        public static readonly RedirectSettingType BUSY = new RedirectSettingType("BUSY", 1);
        public static readonly RedirectSettingType TIMEOUT = new RedirectSettingType("TIMEOUT", 2);
    }

    public sealed class RedirectSettingDestinationType : global::java.lang.Enum
    {
        private RedirectSettingDestinationType(string name, int ordinal) : base(name, ordinal) { }
        public static readonly RedirectSettingDestinationType PHONENUMBER = new RedirectSettingDestinationType("PHONENUMBER", 0);
        public static readonly RedirectSettingDestinationType VOICEMAIL = new RedirectSettingDestinationType("VOICEMAIL", 1);
    }

    public sealed class RedirectSettingProperties : global::java.lang.Enum
    {
        private RedirectSettingProperties(string name, int ordinal) : base(name, ordinal) { }
        public static readonly RedirectSettingProperties type = new RedirectSettingProperties("type", 0);
        public static readonly RedirectSettingProperties calledNumber = new RedirectSettingProperties("calledNumber", 1);
        public static readonly RedirectSettingProperties groupId = new RedirectSettingProperties("groupId", 2);
        public static readonly RedirectSettingProperties destination = new RedirectSettingProperties("destination", 3);
        public static readonly RedirectSettingProperties timeout = new RedirectSettingProperties("timeout", 4);
    }

    /// <summary>Progress of a fax being sent (order of UccFaxState: FaxWating, FaxProceeding, FaxSending, FaxSent, FaxFailed, FaxNoFaxDevice).</summary>
    public sealed class FaxState : global::java.lang.Enum
    {
        private FaxState(string name, int ordinal) : base(name, ordinal) { }
        public static readonly FaxState WAITING = new FaxState("WAITING", 0);
        public static readonly FaxState PROCEEDING = new FaxState("PROCEEDING", 1);
        public static readonly FaxState SENDING = new FaxState("SENDING", 2);
        public static readonly FaxState SENT = new FaxState("SENT", 3);
        public static readonly FaxState FAILED = new FaxState("FAILED", 4);
        public static readonly FaxState NO_FAX_DEVICE = new FaxState("NO_FAX_DEVICE", 5);
    }
}
