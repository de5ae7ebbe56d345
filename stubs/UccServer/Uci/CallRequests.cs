// Stand-in for the UC server's call, CCBS and conference requests of the UCI interface: each goes to the Pbx for the
// logged-in user (runs under state.Sync).
using System;
using System.Linq;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;

namespace UccServer
{
    public partial class UciSession
    {
        // ---- UciCallRequests ----

        public string placeCallWithPhone(string number, string phoneId, string requestedCallId)
        {
            return Pbx.PlaceCall(User, phoneId, number, requestedCallId);
        }

        public string placeCallWithNumber(string number, string originatingNumber, string requestedCallId)
        {
            return Pbx.PlaceCall(User, null, number, requestedCallId, originatingNumber);
        }

        public string placeConsultationCallWithPhone(string number, string phoneId, string requestedCallId, string referenceCallId)
        {
            return Pbx.PlaceConsultationCall(User, number, phoneId, requestedCallId, referenceCallId);
        }

        void UciCallRequests.hangupCall(string callId) { Pbx.End(Pbx.Own(User, callId)); }

        public void hold(string callId) { Pbx.Hold(User, callId); }

        public void resume(string callId, string phoneId) { Pbx.Resume(User, callId, phoneId); }

        public void parkAndOrbit(string callId, string orbitNumber, string phoneId) { Pbx.ParkAndOrbit(User, callId, orbitNumber, phoneId); }

        public void playDtmf(string callId, string digits) { Pbx.PlayDtmf(User, callId, digits); }

        public void monitor(string callId) { Pbx.Monitor(User, callId); }

        public void callVoicemailBox(string phoneId)
        {
            Mailbox box = User.Mailboxes.FirstOrDefault() ?? throw new InvalidOperationException("no mailbox");
            Pbx.PlaceCall(User, phoneId, box.Number, null);
        }

        public void grabVoicemailBoxCallerWithPhone(string callId, string phoneId) { Pbx.GrabVoicemailCaller(User, callId, phoneId); }

        public void transferToVoicemailBox(string callId, string mailboxId) { Pbx.TransferToVoicemailBox(User, callId, mailboxId); }

        public void transfer(string activeCallId, string heldCallId) { Pbx.Transfer(User, activeCallId, heldCallId); }

        public void forward(string callId, string destination) { Pbx.Forward(User, callId, destination); }

        public void transferConsultationCall(string callId) { Pbx.TransferConsultation(User, callId); }

        public void transferToConferenceConsultationCall(string callId)
        {
            Leg c = Pbx.Own(User, callId);
            Pbx.Conference(User, new System.Collections.Generic.List<string> { c.Reference, callId }, null);
        }

        public void switchPhone(string callId) { Pbx.SwitchPhone(User, callId); }

        public void conference(java.util.List callIds, string phoneId) { Pbx.Conference(User, Strings(callIds), phoneId); }

        public java.util.List getCallIds() { return JList(Pbx.LegsOf(User).Select(l => l.Id)); }

        public Call getCallState(string callId) { return Pbx.ToCall(Pbx.Own(User, callId)); }

        public void getCurrentMessageWaitingState()
        {
            foreach (Mailbox box in User.Mailboxes)
                Pbx.PushMessageWaiting(User, box);
        }

        public byte[] getImageOfHash(string avatarHash)
        {
            User u = m_state.Users.FirstOrDefault(x => avatarHash != null && Pbx.AvatarHash(x) == avatarHash);
            return u == null ? null : Convert.FromBase64String(u.Avatar);
        }

        // ---- UciCcbsCallRequests ----

        public bool ccbs(string callId) { return Pbx.RequestCcbs(User, callId); }

        public void removeAvailableCcbs(string callId) { Pbx.RemoveCcbs(User, callId); }

        // ---- UciConferenceCallRequests ----

        public java.util.List getAllConferences() { return JList(Pbx.RoomsOf(User).Select(r => r.Id)); }

        public java.util.List getAllConferenceCallsInRoom(string roomId)
        {
            Room room = Pbx.RoomsOf(User).FirstOrDefault(r => r.Id == roomId) ?? throw new InvalidOperationException("unknown conference room " + roomId);
            return JList(room.Members.Select(Pbx.ToConferenceCall));
        }

        public void transferToConference(string roomId, string callId) { Pbx.TransferToRoom(User, Pbx.Room(roomId), callId); }

        public void joinToConference(string roomId, string phoneId) { Pbx.JoinNewLeg(User, Pbx.Room(roomId), phoneId); }

        public void muteToConference(string callId, bool mute)
        {
            Leg m = Pbx.Member(User, callId);
            m.Muted = mute;
            Pbx.UpdateMember(m);
        }

        public void listenToConference(string callId, bool listen)
        {
            Leg m = Pbx.Member(User, callId);
            m.Listening = listen;
            Pbx.UpdateMember(m);
        }

        public void wantToTalkToConference(string callId)
        {
            Leg m = Pbx.Member(User, callId);
            m.WantsToTalk = true;
            Pbx.UpdateMember(m);
        }

        public void callNumberToConference(string roomId, string number)
        {
            Room room = Pbx.Room(roomId);
            Pbx.DialOut(number, room.Id, "Conference", room.Id);
        }

        void UciConferenceCallRequests.hangupCall(string callId) { Pbx.End(Pbx.Member(User, callId)); }

        public void leaveConference(string roomId)
        {
            foreach (Leg m in Pbx.Room(roomId).Members.Where(m => m.Owner == User).ToList())
                Pbx.End(m);
        }

        public void quitConference(string roomId)
        {
            Room room = Pbx.Room(roomId);
            if (room.Admin != User)
                throw new InvalidOperationException("only the conference admin can quit room " + roomId);
            foreach (Leg m in room.Members.ToList())
                Pbx.End(m);
        }

        public void allHearInRoom(string roomId) { SetSpeakers(roomId, m => m.Admin); }

        public void allCanSpeakInRoom(string roomId) { SetSpeakers(roomId, m => true); }

        public void onlyOneCanSpeakInRoom(string callId)
        {
            Leg speaker = Pbx.Member(User, callId);
            SetSpeakers(speaker.RoomId, m => m.Admin || m == speaker);
        }

        private void SetSpeakers(string roomId, Func<Leg, bool> maySpeak)
        {
            Room room = Pbx.Room(roomId);
            if (room.Admin != User)
                throw new InvalidOperationException("only the conference admin can change room " + roomId);
            foreach (Leg m in room.Members)
            {
                m.Muted = !maySpeak(m);
                m.Listening = true;
                Pbx.UpdateMember(m);
            }
        }

        public void startManagedConferenceById(string roomId, string phoneId)
        {
            Room room = Pbx.FindRoom(roomId) ?? Pbx.NewRoom(User, roomId);
            Pbx.JoinNewLeg(User, room, phoneId);
        }
    }
}
