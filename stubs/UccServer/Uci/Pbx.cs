// Stand-in for the UC server's telephony: call legs between the users of data.json, outside numbers, voicemail boxes,
// conference rooms, park orbits and CCBS. Every method runs under lock (state.Sync); changes are pushed to the owners'
// UCI sessions as they happen, and the line state of the owner's number (stubs/Uci/LineStates.cs) to every user's sessions.
//
// A call is two legs, one per side; each leg has its own id and state as its owner sees it:
//   caller OUTGOING -> RINGBACK (callee alerting, RINGING) -> both CONNECTED on answer (a consultation call: CONSULT)
//   hold: PARKED on the holding side; hangup: HANGUP on both sides, and each side with an owner gets a call list entry.
//   transfer: the held party's leg moves into the bridge of the active call and takes a new id (callChangesIdEvent).
// A leg without owner is the far end of an outside number (rings until hung up), a voicemail box or a room dial-out.
// Desk phones do not exist here: the user's phone answering is the UCI "device answer" message (see Wire.cs); a registered
// soft phone is called through state.Sip (Sip/SipRegistrar.cs), which Push keeps informed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using Box = UccServer.Mailbox;

namespace UccServer
{
    internal class Leg
    {
        public string Id;
        public User Owner;
        public string Number = "", Name = "";
        public string PeerNumber = "", PeerName = "";
        public string PhoneId;
        public int Channel;
        public Leg Peer;                       // the other side once connected (for a ringing callee: its caller)
        public List<Leg> Offered;              // caller while ringing: the callee legs alerting
        public CallState State = CallState.NONE;
        public bool Caller;
        public DateTime Start = DateTime.UtcNow;
        public DateTime? ConnectedAt;
        public string GroupId;
        public ForwardType Forward = ForwardType.NONE;
        public string ForwarderNumber = "", ForwarderName = "";
        public int Hops;
        public bool Consultation;
        public string Reference;
        public string RoomId;                  // member of this conference room
        public string JoinRoom;                // dial-out of a room: whoever answers joins it
        public bool Admin, Muted, Listening = true, WantsToTalk;
        public bool Recorder, Recorded;
        public DateTime RecordStart;
        public Box Box;                        // this leg is a voicemail box answering
        public User BoxOwner;
        public string SipCallId;               // the soft phone's SIP call realising this leg (Sip/SipRegistrar.cs)
    }

    internal class Room
    {
        public string Id;
        public User Admin;
        public readonly List<Leg> Members = new List<Leg>();
    }

    internal class Ccbs
    {
        public User Caller, Callee;
        public CcbsCallState State;
    }

    public class Pbx
    {
        private static readonly CallState[] Talking = { CallState.CONNECTED, CallState.CONSULT, CallState.CONFERENCE_ACTIVE, CallState.VOICEMAIL_MAIN };

        private readonly ServerState m_state;
        private readonly UciServer m_uci;
        private readonly Dictionary<string, Leg> m_legs = new Dictionary<string, Leg>();
        private readonly HashSet<Timer> m_noAnswerTimers = new HashSet<Timer>();
        private readonly Dictionary<string, Room> m_rooms = new Dictionary<string, Room>();
        private readonly Dictionary<string, Leg> m_orbits = new Dictionary<string, Leg>();
        private readonly Dictionary<string, Ccbs> m_ccbs = new Dictionary<string, Ccbs>();
        private int m_channel;

        internal Pbx(ServerState state, UciServer uci)
        {
            m_state = state;
            m_uci = uci;
        }

        // ---- lookups ----

        internal Leg Own(User u, string id)
        {
            Leg leg;
            if (id == null || !m_legs.TryGetValue(id, out leg) || leg.Owner != u)
                throw new InvalidOperationException("unknown call " + id);
            return leg;
        }

        internal IEnumerable<Leg> LegsOf(User u) { return m_legs.Values.Where(l => l.Owner == u).ToList(); }

        internal static bool IsTalking(Leg l) { return Talking.Contains(l.State); }

        private bool IsBusy(User u) { return m_legs.Values.Any(l => l.Owner == u && IsTalking(l)); }

        private Leg NewLeg(User owner, string id, bool caller)
        {
            Leg leg = new Leg { Id = string.IsNullOrEmpty(id) || m_legs.ContainsKey(id) ? m_state.NewId() : id, Owner = owner, Caller = caller };
            if (owner != null)
            {
                leg.Number = owner.Number;
                leg.Name = owner.Name;
                leg.PhoneId = owner.PrimaryPhoneId;
            }
            leg.Channel = ++m_channel;
            m_legs[leg.Id] = leg;
            return leg;
        }

        internal (Box box, User owner) FindBox(Func<Box, bool> match)
        {
            foreach (User u in m_state.Users)
                foreach (Box b in u.Mailboxes)
                    if (match(b))
                        return (b, u);
            return (null, null);
        }

        // ---- pushing ----

        private void Push(Leg l)
        {
            m_state.Sip?.Follow(l);
            if (l.Owner != null)
            {
                m_uci.Events<UciCallEvents>(l.Owner).receiveCallState(ToCall(l));
                PushLineState(l.Owner);
            }
        }

        /// <summary>Every user learns the line state of u's number: talking, else ringing, else dialling, else idle.</summary>
        private void PushLineState(User u)
        {
            List<CallState> states = m_legs.Values.Where(x => x.Owner == u).Select(x => x.State).ToList();
            CallState state = states.Any(Talking.Contains) ? CallState.CONNECTED
                : states.Contains(CallState.INCOMING) || states.Contains(CallState.RINGING) ? CallState.RINGING
                : states.Contains(CallState.OUTGOING) || states.Contains(CallState.RINGBACK) ? CallState.OUTGOING : CallState.NONE;
            foreach (User other in m_state.Users)
                m_uci.Events<UciLineStateEvents>(other).receiveLineState(new LineState(u.Number, state));
        }

        internal Call ToCall(Leg l)
        {
            Call c = new Call();
            c.setId(l.Id);
            c.setState(l.State);
            c.setCaller(new java.lang.Boolean(l.Caller));
            bool ownIsCaller = l.Caller != (l.State == CallState.PARKED);    // a held call reports caller and called switched
            c.setCallerNumber(ownIsCaller ? l.Number : l.PeerNumber);
            c.setCallerName(ownIsCaller ? l.Name : l.PeerName);
            c.setCalledNumber(ownIsCaller ? l.PeerNumber : l.Number);
            c.setCalledName(ownIsCaller ? l.PeerName : l.Name);
            c.setForwardType(l.Forward);
            c.setForwarderCallerIdNumber(l.ForwarderNumber);
            c.setForwarderCallerIdName(l.ForwarderName);
            User peer = l.Peer?.Owner ?? l.Peer?.BoxOwner;
            if (peer != null)
            {
                c.setJabberId(peer.Jid);
                c.setAvatarHash(AvatarHash(peer));
            }
            c.setGroupId(l.GroupId);
            c.setGroupCall(l.GroupId != null);
            c.setConsultationCall(l.Consultation);
            c.setReferenceOfConsultation(l.Reference);
            c.setConferenceRoomId(l.RoomId);
            c.setConferenceAdmin(l.Admin);
            c.setRecorder(new java.lang.Boolean(l.Recorder));
            c.setRecordOwner(new java.lang.Boolean(l.Recorder));
            c.setRecorded(new java.lang.Boolean(l.Recorded || l.Recorder));
            c.setDuration(l.ConnectedAt.HasValue ? (long)(DateTime.UtcNow - l.ConnectedAt.Value).TotalMilliseconds : 0);
            if (l.PhoneId != null && l.State != CallState.HANGUP)
            {
                c.getChannelNames().add(l.PhoneId + "-" + l.Channel.ToString("x8"));
                c.getPeerNames().add(l.PhoneId);      // the SIP peer (phone) the leg runs on
            }
            if (l.SipCallId != null)
                c.getSipCallIds().add(l.SipCallId);
            return c;
        }

        internal static string AvatarHash(User u)
        {
            if (string.IsNullOrEmpty(u.Avatar))
                return null;
            using (SHA1 sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Convert.FromBase64String(u.Avatar))).Replace("-", "").ToLowerInvariant();
        }

        internal static ConferenceCall ToConferenceCall(Leg m)
        {
            return new ConferenceCall(m.Id, m.RoomId, m.State, m.Number, m.Name, m.Muted, m.Listening, m.WantsToTalk, m.Admin);
        }

        private void PushRoom(Room room, Leg member)
        {
            ConferenceCall cc = ToConferenceCall(member);
            foreach (User u in room.Members.Select(m => m.Owner).Concat(new[] { room.Admin, member.Owner }).Where(u => u != null).Distinct())
                m_uci.Events<UciConferenceCallEvents>(u).receiveConferenceCallState(cc);
        }

        // ---- placing and answering ----

        /// <summary>ownNumber: call through another device of the user (no phone of the server, that number shown);
        /// referenceId: a consultation call of that call.</summary>
        internal string PlaceCall(User u, string phoneId, string number, string requestedId, string ownNumber = null, string referenceId = null)
        {
            Leg a = NewLeg(u, requestedId, true);
            if (!string.IsNullOrEmpty(phoneId))
                a.PhoneId = phoneId;
            if (!string.IsNullOrEmpty(ownNumber))
            {
                a.PhoneId = null;
                a.Number = ownNumber;
            }
            a.Consultation = referenceId != null;
            a.Reference = referenceId;
            a.State = CallState.OUTGOING;
            a.PeerNumber = number;
            Push(a);
            if (m_state.Sip == null || !m_state.Sip.Originate(a, () => Dial(a, number)))
                Dial(a, number);
            return a.Id;
        }

        /// <summary>Leg a (its state OUTGOING or connected) now calls number.</summary>
        internal void Dial(Leg a, string number)
        {
            a.PeerNumber = number ?? "";
            a.PeerName = "";
            if (string.IsNullOrEmpty(number))
                throw new InvalidOperationException("no number");
            Leg parked;
            if (m_orbits.TryGetValue(number, out parked))
            {
                m_orbits.Remove(number);
                parked.Forward = ForwardType.PICKUP;
                Connect(a, parked);
                return;
            }
            var box = FindBox(b => b.Number == number);
            if (box.box != null)
            {
                ConnectToBox(a, box.box, box.owner);
                return;
            }
            User callee = m_state.FindByNumber(number);
            Group group = m_state.Groups.FirstOrDefault(g => g.Number == number);
            a.Offered = new List<Leg>();
            a.State = CallState.RINGBACK;
            if (callee != null && a.Hops++ < 5)
            {
                a.PeerName = callee.Name;
                Offer(a, callee, null, number);
            }
            else if (group != null)
            {
                a.PeerName = group.Name;
                foreach (User member in m_state.Users.Where(u => group.Members.Contains(u.Login) && u != a.Owner))
                    Offer(a, member, group.Id, number);
            }
            else
            {
                Leg far = NewLeg(null, null, false);
                far.Number = number;
                far.Peer = a;
                far.State = CallState.RINGING;
                a.Offered.Add(far);
            }
            if (a.State == CallState.RINGBACK)
            {
                if (a.Offered.Count == 0)
                    End(a);
                else
                    Push(a);
            }
        }

        private void Offer(Leg a, User callee, string groupId, string calledNumber)
        {
            Redirect always = FindRedirect(callee, "ALWAYS", groupId);
            if (always != null)
            {
                Redirect(a, always, ForwardType.CFU, callee);
                return;
            }
            if (IsBusy(callee))
            {
                Redirect busy = FindRedirect(callee, "BUSY", groupId);
                if (busy != null)
                    Redirect(a, busy, ForwardType.CFB, callee);
                else if (groupId == null)
                    Busy(a, callee);
                return;
            }
            Leg b = NewLeg(callee, null, false);
            b.GroupId = groupId;
            b.Peer = a;
            b.PeerNumber = a.Number;
            b.PeerName = a.Name;
            b.Forward = a.Forward;
            b.ForwarderNumber = a.ForwarderNumber;
            b.ForwarderName = a.ForwarderName;
            b.State = CallState.RINGING;
            a.Offered.Add(b);
            Push(b);
            Redirect noAnswer = FindRedirect(callee, "TIMEOUT", groupId);
            if (noAnswer != null)
            {
                // The timer is kept referenced until it fires, so the collector cannot take it.
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    lock (m_state.Sync)
                    {
                        m_noAnswerTimers.Remove(timer);
                        if (m_legs.ContainsKey(b.Id) && b.State == CallState.RINGING && a.Offered != null && a.Offered.Remove(b))
                        {
                            End(b);
                            Redirect(a, noAnswer, ForwardType.CFNR, callee);
                        }
                    }
                    timer.Dispose();
                }, null, Timeout.Infinite, Timeout.Infinite);
                m_noAnswerTimers.Add(timer);
                timer.Change(Math.Max(1, noAnswer.Timeout) * 1000, Timeout.Infinite);
            }
        }

        internal Redirect FindRedirect(User u, string type, string groupId)
        {
            return u.Redirects.FirstOrDefault(r => r.Enabled && r.Type == type && r.GroupId == groupId);
        }

        private void Redirect(Leg a, Redirect r, ForwardType type, User forwarder)
        {
            a.Forward = type;
            a.ForwarderNumber = forwarder.Number;
            a.ForwarderName = forwarder.Name;
            if (r.DestinationType == "VOICEMAIL")
            {
                var box = FindBox(b => b.Id == r.Destination);
                if (box.box == null && forwarder.Mailboxes.Count > 0)
                    box = (forwarder.Mailboxes[0], forwarder);
                if (box.box != null)
                {
                    ConnectToBox(a, box.box, box.owner);
                    return;
                }
            }
            Dial(a, r.Destination);
        }

        private void Busy(Leg a, User callee)
        {
            a.PeerName = callee.Name;
            if (a.Owner != null)
            {
                m_ccbs[a.Id] = new Ccbs { Caller = a.Owner, Callee = callee, State = CcbsCallState.CCBS_POSSIBLE };
                m_uci.Events<UciCcbsCallEvents>(a.Owner).receiveCcbsCallState(new CcbsCall(a.Id, CcbsCallState.CCBS_POSSIBLE, 0));
            }
            AddCallListItem(callee, new CallListItem { Start = DateTime.UtcNow, Number = a.Number, Name = a.Name }, false);
            End(a);
            if (a.Owner != null)
            {
                m_ccbs[a.Id].State = CcbsCallState.CCBS_AVAILABLE;
                m_uci.Events<UciCcbsCallEvents>(a.Owner).receiveCcbsCallState(new CcbsCall(a.Id, CcbsCallState.CCBS_AVAILABLE, 0));
            }
        }

        private void ConnectToBox(Leg c, Box box, User owner)
        {
            bool own = c.Owner == owner;
            Leg v = NewLeg(own ? null : owner, null, false);
            v.PhoneId = null;
            v.Box = box;
            v.BoxOwner = owner;
            v.Number = box.Number;
            v.Name = "Voicemail " + box.Name;
            v.PeerNumber = c.Number;
            v.PeerName = c.Name;
            v.State = CallState.VOICEMAIL_LINKED;
            v.ConnectedAt = DateTime.UtcNow;
            c.Offered = null;
            c.Peer = v;
            v.Peer = c;
            c.PeerNumber = box.Number;
            c.PeerName = v.Name;
            c.State = own ? CallState.VOICEMAIL_MAIN : CallState.CONNECTED;
            c.ConnectedAt = c.ConnectedAt ?? DateTime.UtcNow;
            Push(c);
            Push(v);
        }

        private void Connect(Leg a, Leg b)
        {
            a.Offered = null;
            a.Peer = b;
            b.Peer = a;
            a.PeerNumber = b.Number;
            a.PeerName = b.Name;
            b.PeerNumber = a.Number;
            b.PeerName = a.Name;
            foreach (Leg l in new[] { a, b })
            {
                l.State = l.Consultation ? CallState.CONSULT : CallState.CONNECTED;
                l.ConnectedAt = l.ConnectedAt ?? DateTime.UtcNow;
                Push(l);
            }
        }

        /// <summary>The user's phone goes off hook for a ringing call (device message "answer").</summary>
        internal void Answer(User u, string callId)
        {
            Leg b = Own(u, callId);
            Leg a = b.Peer;
            if (b.State != CallState.RINGING || a == null || a.Offered == null || !a.Offered.Contains(b))
                throw new InvalidOperationException("call " + callId + " is not ringing");
            foreach (Leg other in a.Offered.Where(o => o != b).ToList())
            {
                other.Peer = null;
                End(other);
            }
            if (a.JoinRoom != null)
            {
                m_legs.Remove(a.Id);
                b.Peer = null;
                JoinRoom(b, Room(a.JoinRoom));
                return;
            }
            Connect(a, b);
        }

        // ---- ending ----

        internal void End(Leg l)
        {
            if (!m_legs.Remove(l.Id))
                return;
            CallState was = l.State;
            l.State = CallState.HANGUP;
            Push(l);
            foreach (string orbit in m_orbits.Where(o => o.Value == l).Select(o => o.Key).ToList())
                m_orbits.Remove(orbit);
            if (l.Owner != null && l.Box == null)
                AddCallListItem(l.Owner, new CallListItem
                {
                    Start = l.Start,
                    Duration = l.ConnectedAt.HasValue ? (int)(DateTime.UtcNow - l.ConnectedAt.Value).TotalSeconds : 0,
                    Outgoing = l.Caller,
                    Connected = l.ConnectedAt.HasValue,
                    Number = l.PeerNumber,
                    Name = l.PeerName,
                    GroupId = l.GroupId,
                }, l.Recorder);
            if (l.Recorder)
                AddRecording(l);
            if (l.Box != null && was == CallState.VOICEMAIL_LINKED && l.Peer != null && l.Peer.Owner != l.BoxOwner)
                AddVoicemail(l);
            if (l.RoomId != null)
            {
                Room room = m_rooms[l.RoomId];
                room.Members.Remove(l);
                PushRoom(room, l);
                if (room.Members.Count == 0)
                    m_rooms.Remove(room.Id);
            }
            if (l.Offered != null)
            {
                foreach (Leg o in l.Offered.ToList())
                {
                    o.Peer = null;
                    End(o);
                }
                l.Offered = null;
            }
            Leg p = l.Peer;
            l.Peer = null;
            if (p != null && p.Peer == l)
            {
                End(p);
            }
            else if (p != null && p.Offered != null && p.Offered.Remove(l) && p.Offered.Count == 0)
            {
                End(p);
            }
            if (l.Owner != null && !IsBusy(l.Owner))
                CallBackCcbs(l.Owner);
        }

        // ---- call handling requests ----

        internal void Hold(User u, string callId)
        {
            Leg l = Own(u, callId);
            if (l.State != CallState.CONNECTED && l.State != CallState.CONSULT)
                throw new InvalidOperationException("call " + callId + " is not connected");
            l.State = CallState.PARKED;
            Push(l);
        }

        internal void Resume(User u, string callId, string phoneId)
        {
            Leg l = Own(u, callId);
            if (l.State != CallState.PARKED)
                throw new InvalidOperationException("call " + callId + " is not on hold");
            if (!string.IsNullOrEmpty(phoneId))
                l.PhoneId = phoneId;
            l.State = l.Consultation ? CallState.CONSULT : CallState.CONNECTED;
            Push(l);
        }

        internal void Transfer(User u, string activeId, string heldId)
        {
            Leg a = Own(u, activeId), h = Own(u, heldId);
            Leg x = a.Peer, y = h.Peer;
            if (x == null || y == null)
                throw new InvalidOperationException("transfer needs two calls with a peer");
            a.Peer = h.Peer = null;
            x.Peer = y;
            y.Peer = x;
            x.PeerNumber = y.Number; x.PeerName = y.Name;
            y.PeerNumber = x.Number; y.PeerName = x.Name;
            foreach (Leg l in new[] { x, y })
            {
                l.Forward = ForwardType.TRANSFER;
                l.ForwarderNumber = u.Number;
                l.ForwarderName = u.Name;
                l.Consultation = false;
            }
            if (y.State == CallState.RINGING || x.State == CallState.RINGING)
            {
                Leg ringing = y.State == CallState.RINGING ? y : x, other = ringing == y ? x : y;
                other.Peer = null;
                other.Offered = new List<Leg> { ringing };
                other.State = CallState.RINGBACK;
            }
            else
            {
                foreach (Leg l in new[] { x, y })
                {
                    l.State = CallState.CONNECTED;
                    l.ConnectedAt = l.ConnectedAt ?? DateTime.UtcNow;
                }
            }
            string oldId = y.Id;
            m_legs.Remove(oldId);
            y.Id = m_state.NewId();
            m_legs[y.Id] = y;
            if (y.Owner != null)
                m_uci.Events<UciCallEvents>(y.Owner).callChangesIdEvent(new CallIdChanges(oldId, y.Id));
            Push(x);
            Push(y);
            End(a);
            End(h);
        }

        internal void Forward(User u, string callId, string destination)
        {
            Leg l = Own(u, callId);
            Leg a = l.Peer;
            if (a == null)
                throw new InvalidOperationException("call " + callId + " has no peer");
            if (l.State == CallState.RINGING)
            {
                a.Offered?.Remove(l);
                a.Forward = ForwardType.CFI;
            }
            else
            {
                a.Peer = null;
                a.Forward = ForwardType.BLINDTRANSFER;
            }
            l.Peer = null;
            a.ForwarderNumber = u.Number;
            a.ForwarderName = u.Name;
            End(l);
            bool stillRinging = a.Offered != null && a.Offered.Count > 0;
            if (!stillRinging && m_legs.ContainsKey(a.Id))
                Dial(a, destination);
        }

        internal void TransferToVoicemailBox(User u, string callId, string mailboxId)
        {
            Leg l = Own(u, callId);
            Leg x = l.Peer;
            var box = FindBox(b => b.Id == mailboxId);
            if (x == null || box.box == null)
                throw new InvalidOperationException("no peer or no mailbox " + mailboxId);
            l.Peer = null;
            x.Peer = null;
            x.Offered?.Remove(l);
            x.Forward = ForwardType.TRANSFER;
            x.ForwarderNumber = u.Number;
            x.ForwarderName = u.Name;
            End(l);
            ConnectToBox(x, box.box, box.owner);
        }

        internal string PlaceConsultationCall(User u, string number, string phoneId, string requestedId, string referenceId)
        {
            Leg r = Own(u, referenceId);
            if (r.State == CallState.CONNECTED)
                Hold(u, referenceId);
            return PlaceCall(u, phoneId, number, requestedId, referenceId: referenceId);
        }

        internal void TransferConsultation(User u, string callId)
        {
            Leg c = Own(u, callId);
            Transfer(u, callId, c.Reference);
        }

        internal void ParkAndOrbit(User u, string callId, string orbit, string phoneId)
        {
            Leg l = Own(u, callId);
            Leg x = l.Peer;
            if (x == null || m_orbits.ContainsKey(orbit))
                throw new InvalidOperationException("no peer or orbit " + orbit + " in use");
            l.Peer = null;
            x.Peer = null;
            End(l);
            m_orbits[orbit] = x;
            x.PeerNumber = orbit;
            x.PeerName = "Park " + orbit;
            Push(x);
        }

        internal void PlayDtmf(User u, string callId, string digits)
        {
            // The digits are checked for the DTMF set and the call for a talking state, but no
            // tones are sent to the peer leg or pushed to anyone in this stub, whereas a real
            // telephony server plays the digits into the call.
            Leg l = Own(u, callId);
            if (!IsTalking(l) || string.IsNullOrEmpty(digits) || digits.Any(d => "0123456789*#ABCD".IndexOf(d) < 0))
                throw new InvalidOperationException("cannot send '" + digits + "' into call " + callId);
        }

        internal void Monitor(User u, string callId)
        {
            Leg l = Own(u, callId);
            if (!IsTalking(l) || l.Recorder)
                throw new InvalidOperationException("call " + callId + " cannot be recorded");
            l.Recorder = true;
            l.RecordStart = DateTime.UtcNow;
            Push(l);
            if (l.Peer != null)
            {
                l.Peer.Recorded = true;
                Push(l.Peer);
            }
        }

        internal void GrabVoicemailCaller(User u, string callId, string phoneId)
        {
            Leg v = Own(u, callId);
            if (v.Box == null || v.State != CallState.VOICEMAIL_LINKED)
                throw new InvalidOperationException("call " + callId + " is not on the voicemail box");
            v.Box = null;
            v.PhoneId = string.IsNullOrEmpty(phoneId) ? u.PrimaryPhoneId : phoneId;
            v.Number = u.Number;
            v.Name = u.Name;
            v.Peer.Forward = ForwardType.PICKUP;
            v.ConnectedAt = null;
            Connect(v.Peer, v);
        }

        internal void SwitchPhone(User u, string callId)
        {
            Leg l = Own(u, callId);
            List<string> phones = u.Phones.Select(p => p.Id).ToList();
            if (phones.Count < 2)
                throw new InvalidOperationException("no other phone");
            l.PhoneId = phones[(phones.IndexOf(l.PhoneId) + 1) % phones.Count];
            l.Channel = ++m_channel;
            m_state.Sip?.SwitchPhone(l);
            Push(l);
        }

        /// <summary>A leg without owner (a mailbox or a conference room) calls number.</summary>
        internal void DialOut(string number, string fromNumber, string fromName, string joinRoom)
        {
            Leg a = NewLeg(null, null, true);
            a.Number = fromNumber;
            a.Name = fromName;
            a.JoinRoom = joinRoom;
            Dial(a, number);
        }

        // ---- CCBS ----

        internal bool RequestCcbs(User u, string callId)
        {
            Ccbs c;
            if (!m_ccbs.TryGetValue(callId, out c) || c.Caller != u)
                return false;
            if (c.State == CcbsCallState.CCBS_ACTIVE)
            {
                RemoveCcbs(u, callId);
                return true;
            }
            c.State = CcbsCallState.CCBS_ACTIVE;
            m_uci.Events<UciCcbsCallEvents>(u).receiveCcbsCallState(new CcbsCall(callId, c.State, 0));
            Call call = new Call();
            call.setId(callId);
            call.setState(CallState.CCBS);
            call.setCaller(new java.lang.Boolean(true));
            call.setCallerNumber(u.Number);
            call.setCallerName(u.Name);
            call.setCalledNumber(c.Callee.Number);
            call.setCalledName(c.Callee.Name);
            m_uci.Events<UciCallEvents>(u).receiveCallState(call);
            m_uci.Events<UciCcbsCallEvents>(u).receiveCcbsAccountState(CcbsAccountState.ACTIVE);
            if (!IsBusy(c.Callee))
                CallBackCcbs(c.Callee);
            return true;
        }

        internal void RemoveCcbs(User u, string callId)
        {
            Ccbs c;
            if (!m_ccbs.TryGetValue(callId, out c) || c.Caller != u)
                throw new InvalidOperationException("no CCBS for call " + callId);
            m_ccbs.Remove(callId);
            m_uci.Events<UciCcbsCallEvents>(u).receiveCcbsCallState(new CcbsCall(callId, CcbsCallState.CCBS_INACTIVE, 0));
            Call call = new Call();
            call.setId(callId);
            call.setState(CallState.HANGUP);
            m_uci.Events<UciCallEvents>(u).receiveCallState(call);
            if (!m_ccbs.Values.Any(o => o.Caller == u && o.State == CcbsCallState.CCBS_ACTIVE))
                m_uci.Events<UciCcbsCallEvents>(u).receiveCcbsAccountState(CcbsAccountState.INACTIVE);
        }

        private void CallBackCcbs(User freed)
        {
            foreach (var entry in m_ccbs.Where(e => e.Value.Callee == freed && e.Value.State == CcbsCallState.CCBS_ACTIVE).ToList())
            {
                RemoveCcbs(entry.Value.Caller, entry.Key);
                PlaceCall(entry.Value.Caller, null, freed.Number, null);
            }
        }

        // ---- conferences ----

        internal Room Room(string roomId)
        {
            return FindRoom(roomId) ?? throw new InvalidOperationException("unknown conference room " + roomId);
        }

        internal Room FindRoom(string roomId)
        {
            Room room;
            return roomId != null && m_rooms.TryGetValue(roomId, out room) ? room : null;
        }

        internal Room NewRoom(User admin, string id)
        {
            Room room = new Room { Id = id ?? m_state.NewId(), Admin = admin };
            m_rooms[room.Id] = room;
            return room;
        }

        internal IEnumerable<Room> RoomsOf(User u)
        {
            return m_rooms.Values.Where(r => r.Admin == u || r.Members.Any(m => m.Owner == u)).ToList();
        }

        internal Leg Member(User u, string callId)
        {
            Leg m;
            if (callId == null || !m_legs.TryGetValue(callId, out m) || m.RoomId == null)
                throw new InvalidOperationException("unknown conference call " + callId);
            Room room = m_rooms[m.RoomId];
            if (room.Admin != u && m.Owner != u)
                throw new InvalidOperationException("not allowed for conference call " + callId);
            return m;
        }

        internal void JoinRoom(Leg l, Room room)
        {
            l.Peer = null;
            l.Offered = null;
            l.RoomId = room.Id;
            l.Admin = l.Owner != null && l.Owner == room.Admin;
            l.PeerNumber = room.Id;
            l.PeerName = "Conference";
            l.State = CallState.CONFERENCE_ACTIVE;
            l.ConnectedAt = l.ConnectedAt ?? DateTime.UtcNow;
            room.Members.Add(l);
            Push(l);
            PushRoom(room, l);
            if (l.Owner != null)
                foreach (Leg m in room.Members.Where(m => m != l))
                    m_uci.Events<UciConferenceCallEvents>(l.Owner).receiveConferenceCallState(ToConferenceCall(m));
        }

        internal void Conference(User u, List<string> callIds, string phoneId)
        {
            List<Leg> legs = callIds.Select(id => Own(u, id)).ToList();
            if (legs.Count == 0)
                throw new InvalidOperationException("no calls");
            Room room = NewRoom(u, null);
            foreach (Leg l in legs)
            {
                Leg p = l.Peer;
                l.Peer = null;
                if (p != null)
                {
                    p.Peer = null;
                    JoinRoom(p, room);
                }
            }
            if (!string.IsNullOrEmpty(phoneId))
                legs[0].PhoneId = phoneId;
            JoinRoom(legs[0], room);
            foreach (Leg l in legs.Skip(1))
                End(l);
        }

        internal void JoinNewLeg(User u, Room room, string phoneId)
        {
            Leg n = NewLeg(u, null, true);
            if (!string.IsNullOrEmpty(phoneId))
                n.PhoneId = phoneId;
            JoinRoom(n, room);
        }

        internal void TransferToRoom(User u, Room room, string callId)
        {
            Leg l = Own(u, callId);
            Leg p = l.Peer;
            if (p == null)
                throw new InvalidOperationException("call " + callId + " has no peer");
            l.Peer = null;
            p.Peer = null;
            JoinRoom(p, room);
            End(l);
        }

        internal void UpdateMember(Leg m)
        {
            PushRoom(m_rooms[m.RoomId], m);
        }

        // ---- lists written by calls ----

        private void AddCallListItem(User u, CallListItem item, bool monitored)
        {
            item.Id = m_state.NewId();
            u.CallList.Add(item);
            m_uci.Events<UciCallListEvents>(u).newCallListEntry(UciSession.ToEntry(u, item));
            m_uci.Events<UciCdrDataEvents>(u).callCdrEvent(new CdrDataInfo(long.Parse(item.Id), ToMillis(item.Start),
                item.Connected ? "ANSWERED" : "MISSED", item.Id, item.Number, item.Outgoing ? u.Number : item.Number,
                item.Outgoing ? item.Number : u.Number, false, monitored));
        }

        private void AddRecording(Leg l)
        {
            int seconds = (int)(DateTime.UtcNow - l.RecordStart).TotalSeconds;
            ListItem item = new ListItem
            {
                Id = m_state.NewId(), Time = l.RecordStart, Number = l.PeerNumber, Name = l.PeerName, Duration = seconds,
                Outgoing = l.Caller, File = WriteWav(seconds),
            };
            l.Owner.Monitors.Add(item);
            m_uci.Events<UciMonitorListEvents>(l.Owner).newMonitorListEntry(UciSession.ToMonitorEntry(l.Owner, item));
        }

        private void AddVoicemail(Leg v)
        {
            int seconds = (int)(DateTime.UtcNow - v.ConnectedAt.Value).TotalSeconds;
            ListItem item = new ListItem
            {
                Id = m_state.NewId(), Time = v.ConnectedAt.Value, Number = v.Peer.Number, Name = v.Peer.Name, Duration = seconds,
                Folder = "INBOX", MailboxId = v.Box.Id, GroupId = v.Peer.GroupId, File = WriteWav(seconds),
            };
            v.BoxOwner.Voicemails.Add(item);
            m_uci.Events<UciVoicemailListEvents>(v.BoxOwner).newVoicemailListEntry(UciSession.ToVoicemailEntry(v.BoxOwner, item));
            PushMessageWaiting(v.BoxOwner, v.Box);
        }

        internal void PushMessageWaiting(User u, Box box)
        {
            int count = u.Voicemails.Count(v => v.MailboxId == box.Id && v.Folder == "INBOX");
            m_uci.Events<UciVoicemailListEvents>(u).newMessageWaitingIndicationEvent(new MessageWaitingIndicationInfo(count > 0, count, box.Id, box.Name));
        }

        /// <summary>A recording of that many seconds of silence (8 kHz, 8 bit, mono WAV) under FilesDir.</summary>
        internal string WriteWav(int seconds)
        {
            int samples = 8000 * Math.Max(1, Math.Min(seconds, 60));
            string path = Path.Combine(m_state.FilesDir, m_state.NewId() + ".wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + samples); w.Write("WAVEfmt ".ToCharArray());
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
                w.Write("data".ToCharArray()); w.Write(samples);
                w.Write(Enumerable.Repeat((byte)128, samples).ToArray());
            }
            return path;
        }

        internal static long ToMillis(DateTime utc) { return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds; }
    }
}
