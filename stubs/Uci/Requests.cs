// Stand-in for the UCI library's request interfaces (de.cyteren.integration.uci.java.v30.messages.requests): each
// call is sent to the server by UciProxy and answered from the server's state. Ids are strings; lists are Java lists.
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace de.cyteren.integration.uci.java.v30.messages.requests
{
    public interface UciCallRequests
    {
        string placeCallWithPhone(string number, string phoneId, string requestedCallId);
        string placeCallWithNumber(string number, string originatingNumber, string requestedCallId);
        string placeConsultationCallWithPhone(string number, string phoneId, string requestedCallId, string referenceCallId);
        void hangupCall(string callId);
        void hold(string callId);
        void resume(string callId, string phoneId);
        void parkAndOrbit(string callId, string orbitNumber, string phoneId);
        void playDtmf(string callId, string digits);
        void monitor(string callId);
        void callVoicemailBox(string phoneId);
        void grabVoicemailBoxCallerWithPhone(string callId, string phoneId);
        void transferToVoicemailBox(string callId, string mailboxId);
        void transfer(string activeCallId, string heldCallId);
        void forward(string callId, string destination);
        void transferConsultationCall(string callId);
        void transferToConferenceConsultationCall(string callId);
        void switchPhone(string callId);
        void conference(global::java.util.List callIds, string phoneId);
        global::java.util.List getCallIds();
        Call getCallState(string callId);
        void getCurrentMessageWaitingState();
        byte[] getImageOfHash(string avatarHash);
    }

    public interface UciCcbsCallRequests
    {
        bool ccbs(string callId);
        void removeAvailableCcbs(string callId);
    }

    public interface UciConferenceCallRequests
    {
        global::java.util.List getAllConferences();
        global::java.util.List getAllConferenceCallsInRoom(string roomId);
        void transferToConference(string roomId, string callId);
        void joinToConference(string roomId, string phoneId);
        void muteToConference(string callId, bool mute);
        void listenToConference(string callId, bool listen);
        void wantToTalkToConference(string callId);
        void callNumberToConference(string roomId, string number);
        void hangupCall(string callId);
        void leaveConference(string roomId);
        void quitConference(string roomId);
        void allHearInRoom(string roomId);
        void allCanSpeakInRoom(string roomId);
        void onlyOneCanSpeakInRoom(string callId);
        void startManagedConferenceById(string roomId, string phoneId);
    }

    public interface UciVoicemailListRequests
    {
        VoicemailList getVoicemailList(global::java.util.Date endDate, global::java.util.Date startDate, string mailboxId, VoicemailListEntryFolder folder,
            VoicemailListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count);
        void deleteVoicemailListEntry(string voicemailId);
        void deleteVoicemailListEntries(global::java.util.List voicemailIds);
        void moveVoicemailListEntry(string voicemailId, VoicemailListEntryFolder folder);
        void moveVoicemailListEntries(global::java.util.List voicemailIds, VoicemailListEntryFolder folder);
        void callVoicemailWithPhone(string voicemailId, string phoneId);
        void callVoicemailWithNumber(string voicemailId, string number);
        void callMailboxWithPhone(string mailboxId, string phoneId);
        void callMailboxWithNumber(string mailboxId, string number);
        string getVoicemailFileUrl(string voicemailId);
        global::java.io.File getVoicemailFile(string voicemailId);
        global::java.util.List getMailboxes();
    }

    public interface UciFaxListRequests
    {
        FaxList getFaxList(global::java.util.Date endDate, global::java.util.Date startDate, FaxListEntryFolder folder, string groupId,
            FaxListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count);
        void deleteFaxListEntry(string faxId);
        void deleteFaxListEntries(global::java.util.List faxIds);
        void moveFaxListEntry(string faxId, FaxListEntryFolder folder);
        void moveFaxListEntries(global::java.util.List faxIds, FaxListEntryFolder folder);
        string getFaxFileUrl(string faxId);
        global::java.io.File getFaxFile(string faxId);
    }

    public interface UciFaxRequests
    {
        string sendFax(string number, string faxId, global::java.io.File textFile, global::java.io.File pdfFile);
        void sendFaxAsync(string number, string faxId, global::java.io.File textFile, global::java.io.File pdfFile);
        global::java.util.List getFaxIds();
        Fax getFaxState(string faxId);
    }

    public interface UciMonitorListRequests
    {
        MonitorList getMonitorList(global::java.util.Date startDate, global::java.util.Date endDate, MonitorListEntryProperties orderBy,
            OrderDirection orderDirection, int startOffset, int count);
        void deleteMonitorListEntry(string entryId);
        void deleteMonitorListEntries(global::java.util.List entryIds);
        string getMonitorFileUrl(string entryId);
        global::java.io.File getMonitorFile(string entryId);
    }

    public interface UciCallListRequests
    {
        CallList getCallList(global::java.util.Date endDate, global::java.util.Date startDate, CallListEntryDirection direction, CallListEntryResult result,
            string groupId, CallListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count);
        string placeCallbackCallWithPhone(string callListEntryId, string phoneId, string requestedCallId);
        void deleteCallListEntry(string entryId);
        void deleteCallListEntries(global::java.util.List entryIds);
    }

    public interface UciPhoneRequests
    {
        global::java.util.List getAvailableServerAddresses();
        SoftPhoneConfig registerSipPhone(SoftPhoneSetting setting);
        void setPrimaryPhoneId(string phoneId);
        string getPrimaryPhoneId();
        global::java.util.List getPhoneIds();
    }

    /// <summary>Offered only to users with the soft phone licence; it has no requests of its own (the soft phone's requests
    /// are in UciPhoneRequests, which every user gets for the phone list and the primary phone).</summary>
    public interface UciSoftPhoneLicenseRequests
    {
    }

    public interface UciGroupRequests
    {
        global::java.util.List getGroupSettings();
    }

    public interface UciFmcPhoneRequests
    {
        global::java.util.List getFmcPhones();
        void saveFmcPhone(FmcPhone fmcPhone);
        void deleteFmcPhone(FmcPhone fmcPhone);
    }

    public interface UciRedirectRequests
    {
        global::java.util.List getRedirectSettings(RedirectSettingType type, string groupId, RedirectSettingProperties orderBy, OrderDirection orderDirection);
        void setRedirectSettings(global::java.util.List redirectSettings);
        void setRedirectSetting(RedirectSetting redirectSetting);
    }
}
