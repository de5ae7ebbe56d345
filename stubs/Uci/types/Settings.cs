// Stand-in for the UCI library's settings types (de.cyteren.integration.uci.java.v30.types): phones, soft phone
// registration, mailboxes and message waiting, groups, FMC phones, redirections and faxes in progress.
using de.cyteren.integration.uci.java.v30.values;

namespace de.cyteren.integration.uci.java.v30.types
{
    public class SoftPhoneSetting
    {
        private string password, codecs;
        private SoftPhoneNatType natType;

        public SoftPhoneSetting(string password, string codecs, SoftPhoneNatType natType) { this.password = password; this.codecs = codecs; this.natType = natType; }
        public string getPassword() { return password; }
        public string getCodecs() { return codecs; }
        public SoftPhoneNatType getNatType() { return natType; }
    }

    public class SoftPhoneConfig
    {
        private string realm, sipUserId, sipPassword;
        private int sipPort;

        public SoftPhoneConfig(string realm, string sipUserId, string sipPassword, int sipPort) { this.realm = realm; this.sipUserId = sipUserId; this.sipPassword = sipPassword; this.sipPort = sipPort; }
        public string getRealm() { return realm; }
        public string getSipUserId() { return sipUserId; }
        public string getSipPassword() { return sipPassword; }
        public int getSipPort() { return sipPort; }
    }

    public class SoftPhoneRegistrationInfo
    {
        private string sipUserId;

        public SoftPhoneRegistrationInfo(string sipUserId) { this.sipUserId = sipUserId; }
        public string getSipUserId() { return sipUserId; }
    }

    public class Mailbox
    {
        private string id, name;

        public Mailbox(string id, string name) { this.id = id; this.name = name; }
        public string getId() { return id; }
        public string getName() { return name; }
    }

    public class MessageWaitingIndicationInfo
    {
        private string messageWatingIndication, newMessagesCount, voiceMailBoxId, voiceMailBoxName;

        public MessageWaitingIndicationInfo(bool waiting, int newMessages, string mailboxId, string mailboxName)
        {
            messageWatingIndication = waiting ? "true" : "false"; newMessagesCount = newMessages.ToString();
            voiceMailBoxId = mailboxId; voiceMailBoxName = mailboxName;
        }
        public string getMessageWatingIndication() { return messageWatingIndication; }
        public string getNewMessagesCount() { return newMessagesCount; }
        public string getVoiceMailBoxId() { return voiceMailBoxId; }
        public string getVoiceMailBoxName() { return voiceMailBoxName; }
    }

    public class GroupSetting
    {
        private string groupId, name, number;

        public GroupSetting(string groupId, string name, string number) { this.groupId = groupId; this.name = name; this.number = number; }
        public string getGroupId() { return groupId; }
        public string getName() { return name; }
        public string getNumber() { return number; }
    }

    public class FmcScheduleEntry
    {
        private bool monday, tuesday, wednesday, thursday, friday, saturday, sunday;
        private string timeBegin, timeEnd;

        public bool getMonday() { return monday; }
        public void setMonday(bool v) { monday = v; }
        public bool getTuesday() { return tuesday; }
        public void setTuesday(bool v) { tuesday = v; }
        public bool getWednesday() { return wednesday; }
        public void setWednesday(bool v) { wednesday = v; }
        public bool getThursday() { return thursday; }
        public void setThursday(bool v) { thursday = v; }
        public bool getFriday() { return friday; }
        public void setFriday(bool v) { friday = v; }
        public bool getSaturday() { return saturday; }
        public void setSaturday(bool v) { saturday = v; }
        public bool getSunday() { return sunday; }
        public void setSunday(bool v) { sunday = v; }
        public string getTimeBegin() { return timeBegin; }
        public void setTimeBegin(string v) { timeBegin = v; }
        public string getTimeEnd() { return timeEnd; }
        public void setTimeEnd(string v) { timeEnd = v; }
    }

    public class FmcPhone
    {
        private string fmcId, telephoneId, number;
        private bool active, confirm;
        private int delay;
        private global::java.util.List schedules = new global::java.util.ArrayList();

        public string getFmcId() { return fmcId; }
        public void setFmcId(string v) { fmcId = v; }
        public string getTelephoneId() { return telephoneId; }
        public void setTelephoneId(string v) { telephoneId = v; }
        public bool getActive() { return active; }
        public void setActive(bool v) { active = v; }
        public string getNumber() { return number; }
        public void setNumber(string v) { number = v; }
        public int getDelay() { return delay; }
        public void setDelay(int v) { delay = v; }
        public bool getConfirm() { return confirm; }
        public void setConfirm(bool v) { confirm = v; }
        public global::java.util.List getSchedules() { return schedules; }
        public void setSchedules(global::java.util.List v) { schedules = v; }
    }

    public class RedirectSetting
    {
        private RedirectSettingType type;
        private string calledNumber, groupId, destination;
        private RedirectSettingDestinationType destinationType = RedirectSettingDestinationType.PHONENUMBER;
        private int timeout;
        private bool enabled;

        public RedirectSettingType getType() { return type; }
        public void setType(RedirectSettingType v) { type = v; }
        public string getCalledNumber() { return calledNumber; }
        public void setCalledNumber(string v) { calledNumber = v; }
        public string getGroupId() { return groupId; }
        public void setGroupId(string v) { groupId = v; }
        public RedirectSettingDestinationType getDestinationType() { return destinationType; }
        public void setDestinationType(RedirectSettingDestinationType v) { destinationType = v; }
        public string getDestination() { return destination; }
        public void setDestination(string v) { destination = v; }
        public int getTimeout() { return timeout; }
        public void setTimeout(int v) { timeout = v; }
        public bool isEnabled() { return enabled; }
        public void setEnabled(bool v) { enabled = v; }
    }

    /// <summary>A fax being sent: state and page progress.</summary>
    public class Fax
    {
        private string id, calledNumber;
        private FaxState state;
        private int sentPages, totalPages;

        public Fax(string id, string calledNumber, FaxState state, int sentPages, int totalPages)
        {
            this.id = id; this.calledNumber = calledNumber; this.state = state; this.sentPages = sentPages; this.totalPages = totalPages;
        }
        public string getId() { return id; }
        public string getCalledNumber() { return calledNumber; }
        public FaxState getState() { return state; }
        public int getSentPages() { return sentPages; }
        public int getTotalPages() { return totalPages; }
    }
}
