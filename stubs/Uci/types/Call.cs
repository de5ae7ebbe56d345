// Stand-in for the UCI library's call types (de.cyteren.integration.uci.java.v30.types): a call as one user sees it,
// its id change, CCBS and conference participant views.
using de.cyteren.integration.uci.java.v30.values;

namespace de.cyteren.integration.uci.java.v30.types
{
    public class Call
    {
        private string id;
        private CallState state;
        private global::java.lang.Boolean caller = new global::java.lang.Boolean(false);
        private string callerNumber = "", callerName = "", calledNumber = "", calledName = "";
        private string forwarderCallerIdNumber = "", forwarderCallerIdName = "";
        private ForwardType forwardType = ForwardType.NONE;
        private string avatarHash, jabberId, groupId, referenceOfConsultation, conferenceRoomId;
        private bool groupCall, consultationCall, conferenceAdmin;
        private string doorlineCamUrl, doorlineDtmfCode;
        private global::java.lang.Integer doorlineImageProviderId;
        private global::java.lang.Boolean recorded = new global::java.lang.Boolean(false);
        private global::java.lang.Boolean recorder = new global::java.lang.Boolean(false);
        private global::java.lang.Boolean recordOwner = new global::java.lang.Boolean(false);
        private long duration;
        private global::java.util.List sipCallIds = new global::java.util.ArrayList();
        private global::java.util.List channelNames = new global::java.util.ArrayList();
        private global::java.util.List peerNames = new global::java.util.ArrayList();

        public string getId() { return id; }
        public void setId(string v) { id = v; }
        public CallState getState() { return state; }
        public void setState(CallState v) { state = v; }
        public global::java.lang.Boolean isCaller() { return caller; }
        public void setCaller(global::java.lang.Boolean v) { caller = v; }
        public string getCallerNumber() { return callerNumber; }
        public void setCallerNumber(string v) { callerNumber = v; }
        public string getCallerName() { return callerName; }
        public void setCallerName(string v) { callerName = v; }
        public string getCalledNumber() { return calledNumber; }
        public void setCalledNumber(string v) { calledNumber = v; }
        public string getCalledName() { return calledName; }
        public void setCalledName(string v) { calledName = v; }
        public string getForwarderCallerIdNumber() { return forwarderCallerIdNumber; }
        public void setForwarderCallerIdNumber(string v) { forwarderCallerIdNumber = v; }
        public string getForwarderCallerIdName() { return forwarderCallerIdName; }
        public void setForwarderCallerIdName(string v) { forwarderCallerIdName = v; }
        public ForwardType getForwardType() { return forwardType; }
        public void setForwardType(ForwardType v) { forwardType = v; }
        public string getAvatarHash() { return avatarHash; }
        public void setAvatarHash(string v) { avatarHash = v; }
        public string getJabberId() { return jabberId; }
        public void setJabberId(string v) { jabberId = v; }
        public string getGroupId() { return groupId; }
        public void setGroupId(string v) { groupId = v; }
        public bool isGroupCall() { return groupCall; }
        public void setGroupCall(bool v) { groupCall = v; }
        public string getReferenceOfConsultation() { return referenceOfConsultation; }
        public void setReferenceOfConsultation(string v) { referenceOfConsultation = v; }
        public bool isConsultationCall() { return consultationCall; }
        public void setConsultationCall(bool v) { consultationCall = v; }
        public string getConferenceRoomId() { return conferenceRoomId; }
        public void setConferenceRoomId(string v) { conferenceRoomId = v; }
        public bool isConferenceAdmin() { return conferenceAdmin; }
        public void setConferenceAdmin(bool v) { conferenceAdmin = v; }
        public string getDoorlineCamUrl() { return doorlineCamUrl; }
        public string getDoorlineDtmfCode() { return doorlineDtmfCode; }
        public global::java.lang.Integer getDoorlineImageProviderId() { return doorlineImageProviderId; }
        public global::java.lang.Boolean isRecorded() { return recorded; }
        public void setRecorded(global::java.lang.Boolean v) { recorded = v; }
        public global::java.lang.Boolean isRecorder() { return recorder; }
        public void setRecorder(global::java.lang.Boolean v) { recorder = v; }
        public global::java.lang.Boolean isRecordOwner() { return recordOwner; }
        public void setRecordOwner(global::java.lang.Boolean v) { recordOwner = v; }
        public long getDuration() { return duration; }
        public void setDuration(long v) { duration = v; }
        public global::java.util.List getSipCallIds() { return sipCallIds; }
        public void setSipCallIds(global::java.util.List v) { sipCallIds = v; }
        public global::java.util.List getChannelNames() { return channelNames; }
        public void setChannelNames(global::java.util.List v) { channelNames = v; }
        public global::java.util.List getPeerNames() { return peerNames; }
        public void setPeerNames(global::java.util.List v) { peerNames = v; }

        public override string ToString() { return id + " " + state; }
    }

    public class CallIdChanges
    {
        private string oldId, newId;

        public CallIdChanges(string oldId, string newId) { this.oldId = oldId; this.newId = newId; }
        public string getOldId() { return oldId; }
        public string getNewId() { return newId; }
    }

    public class CcbsCall
    {
        private string id;
        private CcbsCallState ccbsCallState;
        private long duration;

        public CcbsCall(string id, CcbsCallState state, long duration) { this.id = id; ccbsCallState = state; this.duration = duration; }
        public string getId() { return id; }
        public CcbsCallState getCcbsCallState() { return ccbsCallState; }
        public long getDuration() { return duration; }
    }

    /// <summary>One participant of a conference room.</summary>
    public class ConferenceCall
    {
        private string id, roomId, number, name;
        private CallState state;
        private bool muted, listening, wantsToTalk, admin;

        public ConferenceCall(string id, string roomId, CallState state, string number, string name, bool muted, bool listening, bool wantsToTalk, bool admin)
        {
            this.id = id; this.roomId = roomId; this.state = state; this.number = number; this.name = name;
            this.muted = muted; this.listening = listening; this.wantsToTalk = wantsToTalk; this.admin = admin;
        }
        public string getId() { return id; }
        public string getRoomId() { return roomId; }
        public CallState getState() { return state; }
        public string getNumber() { return number; }
        public string getName() { return name; }
        public bool isMuted() { return muted; }
        public bool isListening() { return listening; }
        public bool isWantsToTalk() { return wantsToTalk; }
        public bool isAdmin() { return admin; }
    }
}
