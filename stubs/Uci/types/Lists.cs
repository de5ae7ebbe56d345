// Stand-in for the UCI library's list types (de.cyteren.integration.uci.java.v30.types): call list (CDR), voicemail,
// fax and monitor (recording) entries, the pages the list requests return and the "moved" notices.
using de.cyteren.integration.uci.java.v30.values;

namespace de.cyteren.integration.uci.java.v30.types
{
    /// <summary>A page of list entries (getEntries) out of getTotalCount matching entries.</summary>
    public class CallList
    {
        private global::java.util.List entries;
        private int totalCount;

        public CallList(global::java.util.List entries, int totalCount) { this.entries = entries; this.totalCount = totalCount; }
        public global::java.util.List getEntries() { return entries; }
        public int getTotalCount() { return totalCount; }
    }

    public class VoicemailList : CallList
    {
        public VoicemailList(global::java.util.List entries, int totalCount) : base(entries, totalCount) { }
    }

    public class FaxList : CallList
    {
        public FaxList(global::java.util.List entries, int totalCount) : base(entries, totalCount) { }
    }

    public class MonitorList : CallList
    {
        public MonitorList(global::java.util.List entries, int totalCount) : base(entries, totalCount) { }
    }

    public class CallListEntry
    {
        private string id, callerNumber, calledNumber, callDescription, groupId, voicemailId;
        private global::java.util.Date startTime;
        private int duration;
        private CallListEntryDirection direction;
        private CallListEntryResult result;
        private bool groupCall;

        public CallListEntry(string id, global::java.util.Date startTime, int duration, CallListEntryDirection direction, CallListEntryResult result,
            string callerNumber, string calledNumber, string callDescription, string groupId, string voicemailId)
        {
            this.id = id; this.startTime = startTime; this.duration = duration; this.direction = direction; this.result = result;
            this.callerNumber = callerNumber; this.calledNumber = calledNumber; this.callDescription = callDescription;
            this.groupId = groupId; this.voicemailId = voicemailId; groupCall = !string.IsNullOrEmpty(groupId);
        }
        public string getId() { return id; }
        public global::java.util.Date getStartTime() { return startTime; }
        public int getDuration() { return duration; }
        public CallListEntryDirection getDirection() { return direction; }
        public CallListEntryResult getResult() { return result; }
        public string getCallerNumber() { return callerNumber; }
        public string getCalledNumber() { return calledNumber; }
        public string getCallDescription() { return callDescription; }
        public string getGroupId() { return groupId; }
        public bool isGroupCall() { return groupCall; }
        public string getVoicemailId() { return voicemailId; }
    }

    /// <summary>A call detail record pushed when a call ends (times in milliseconds since 1970).</summary>
    public class CdrDataInfo
    {
        private global::java.lang.Long id, startTime;
        private string cdrCallResult, callLegUUID, callbackNumber, callerCallerId, calledCallerId;
        private global::java.lang.Boolean faxAvailable, monitorAvailable;

        public CdrDataInfo(long id, long startTime, string cdrCallResult, string callLegUUID, string callbackNumber,
            string callerCallerId, string calledCallerId, bool faxAvailable, bool monitorAvailable)
        {
            this.id = new global::java.lang.Long(id); this.startTime = new global::java.lang.Long(startTime);
            this.cdrCallResult = cdrCallResult; this.callLegUUID = callLegUUID; this.callbackNumber = callbackNumber;
            this.callerCallerId = callerCallerId; this.calledCallerId = calledCallerId;
            this.faxAvailable = new global::java.lang.Boolean(faxAvailable); this.monitorAvailable = new global::java.lang.Boolean(monitorAvailable);
        }
        public global::java.lang.Long getId() { return id; }
        public global::java.lang.Long getStartTime() { return startTime; }
        public string getCdrCallResult() { return cdrCallResult; }
        public string getCallLegUUID() { return callLegUUID; }
        public string getCallbackNumber() { return callbackNumber; }
        public string getCallerCallerId() { return callerCallerId; }
        public string getCalledCallerId() { return calledCallerId; }
        public global::java.lang.Boolean isFaxAvailable() { return faxAvailable; }
        public global::java.lang.Boolean isMonitorAvailable() { return monitorAvailable; }
    }

    public class VoicemailListEntry
    {
        private string id, callerNumber, calledNumber, callDescription, groupId, mailboxId, mailboxName;
        private global::java.util.Date startTime;
        private int duration;
        private VoicemailListEntryFolder folder;

        public VoicemailListEntry(string id, global::java.util.Date startTime, int duration, VoicemailListEntryFolder folder, string callerNumber,
            string calledNumber, string callDescription, string groupId, string mailboxId, string mailboxName)
        {
            this.id = id; this.startTime = startTime; this.duration = duration; this.folder = folder; this.callerNumber = callerNumber;
            this.calledNumber = calledNumber; this.callDescription = callDescription; this.groupId = groupId;
            this.mailboxId = mailboxId; this.mailboxName = mailboxName;
        }
        public string getId() { return id; }
        public global::java.util.Date getStartTime() { return startTime; }
        public int getDuration() { return duration; }
        public VoicemailListEntryFolder getFolder() { return folder; }
        public string getCallerNumber() { return callerNumber; }
        public string getCalledNumber() { return calledNumber; }
        public string getCallDescription() { return callDescription; }
        public string getGroupId() { return groupId; }
        public string getMailboxId() { return mailboxId; }
        public string getMailboxName() { return mailboxName; }
    }

    public class VoicemailListEntryMovedData
    {
        private string oldVoicemailId;
        private VoicemailListEntry voicemailListEntry;

        public VoicemailListEntryMovedData(string oldVoicemailId, VoicemailListEntry entry) { this.oldVoicemailId = oldVoicemailId; voicemailListEntry = entry; }
        public string getOldVoicemailId() { return oldVoicemailId; }
        public VoicemailListEntry getVoicemailListEntry() { return voicemailListEntry; }
    }

    public class FaxListEntry
    {
        private string id, callerNumber, calledNumber, callDescription, groupId;
        private global::java.util.Date receptionTime;
        private FaxListEntryFolder folder;
        private int pages;
        private bool partial;

        public FaxListEntry(string id, global::java.util.Date receptionTime, FaxListEntryFolder folder, string callerNumber, string calledNumber,
            string callDescription, string groupId, int pages, bool partial)
        {
            this.id = id; this.receptionTime = receptionTime; this.folder = folder; this.callerNumber = callerNumber;
            this.calledNumber = calledNumber; this.callDescription = callDescription; this.groupId = groupId;
            this.pages = pages; this.partial = partial;
        }
        public string getId() { return id; }
        public global::java.util.Date getReceptionTime() { return receptionTime; }
        public FaxListEntryFolder getFolder() { return folder; }
        public string getCallerNumber() { return callerNumber; }
        public string getCalledNumber() { return calledNumber; }
        public string getCallDescription() { return callDescription; }
        public string getGroupId() { return groupId; }
        public int getPages() { return pages; }
        public bool isPartial() { return partial; }
    }

    public class FaxListEntryMovedData
    {
        private string oldFaxId;
        private FaxListEntry faxListEntry;

        public FaxListEntryMovedData(string oldFaxId, FaxListEntry entry) { this.oldFaxId = oldFaxId; faxListEntry = entry; }
        public string getOldFaxId() { return oldFaxId; }
        public FaxListEntry getFaxListEntry() { return faxListEntry; }
    }

    public class MonitorListEntry
    {
        private string id, callercallerid, calledcallerid, callbacknumber, file;
        private global::java.util.Date monitortimestart, monitortimeend;
        private int duration;

        public MonitorListEntry(string id, global::java.util.Date start, global::java.util.Date end, int duration, string callercallerid,
            string calledcallerid, string callbacknumber, string file)
        {
            this.id = id; monitortimestart = start; monitortimeend = end; this.duration = duration; this.callercallerid = callercallerid;
            this.calledcallerid = calledcallerid; this.callbacknumber = callbacknumber; this.file = file;
        }
        public string getId() { return id; }
        public global::java.util.Date getMonitortimestart() { return monitortimestart; }
        public global::java.util.Date getMonitortimeend() { return monitortimeend; }
        public int getDuration() { return duration; }
        public string getCallercallerid() { return callercallerid; }
        public string getCalledcallerid() { return calledcallerid; }
        public string getCallbacknumber() { return callbacknumber; }
        public string getFile() { return file; }
    }
}
