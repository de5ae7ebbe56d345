// Stand-in for the UCI library's event interfaces (de.cyteren.integration.uci.java.v30.messages.events): the server
// pushes them to the objects subscribed with UciProxy.subscribeEventsAsync.
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace de.cyteren.integration.uci.java.v30.messages.events
{
    public interface UciCallEvents
    {
        void receiveCallState(Call call);
        void callChangesIdEvent(CallIdChanges cic);
    }

    public interface UciCcbsCallEvents
    {
        void receiveCcbsCallState(CcbsCall cc);
        void receiveCcbsAccountState(CcbsAccountState cas);
    }

    public interface UciConferenceCallEvents
    {
        void receiveConferenceCallState(ConferenceCall conferenceCall);
    }

    public interface UciCallListEvents
    {
        void newCallListEntry(CallListEntry cle);
        void deletedCallListEntries(global::java.util.List ids);
    }

    public interface UciCdrDataEvents
    {
        void callCdrEvent(CdrDataInfo cdi);
    }

    public interface UciGroupEvents
    {
        void groupSettingsChanged(global::java.util.List groupSettings);
    }

    public interface UciFaxListEvents
    {
        void newFaxListEntry(FaxListEntry faxListEntry);
        void deletedFaxListEntries(global::java.util.List ids);
        void movedFaxListEntries(global::java.util.List movedData);
    }

    public interface UciFaxEvents
    {
        void receiveFaxState(Fax fax);
    }

    public interface UciPhoneEvents
    {
        void newSoftPhoneRegisteredEvent(SoftPhoneRegistrationInfo spri);
        void phonesChangedEvent(global::java.util.List idList);
        void primaryPhoneChangedEvent(string phoneId);
    }

    public interface UciMonitorListEvents
    {
        void newMonitorListEntry(MonitorListEntry mle);
        void deletedMonitorListEntries(global::java.util.List ids);
    }

    public interface UciVoicemailListEvents
    {
        void newVoicemailListEntry(VoicemailListEntry vle);
        void deletedVoicemailListEntries(global::java.util.List ids);
        void movedVoicemailListEntries(global::java.util.List movedData);
        void newMessageWaitingIndicationEvent(MessageWaitingIndicationInfo mwii);
    }

    public interface UciFmcPhoneEvents
    {
        void fmcPhonesChangedEvent(global::java.util.List fmcPhones);
    }

    public interface UciRedirectEvents
    {
        void redirectSettingsChanged(global::java.util.List redirectSettings);
    }
}
