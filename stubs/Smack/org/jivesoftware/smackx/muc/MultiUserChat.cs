// Stand-in for Smack's org.jivesoftware.smackx.muc.MultiUserChat: one multi-user chat room (XEP-0045): create and
// configure it, join and leave it, change its subject, invite, destroy it, keep its occupants from their presence,
// and tell the listeners about messages, subject changes, declined invitations and occupants' status changes.
// Statics: invitation listeners, the rooms a service hosts and a room's information, through service discovery.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.disco.provider;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.muc
{
    public class MultiUserChat
    {
        private readonly Connection m_connection;
        private readonly string m_room;
        private readonly Dictionary<string, Presence> m_occupants = new Dictionary<string, Presence>(StringComparer.OrdinalIgnoreCase);
        private readonly List<InvitationRejectionListener> m_rejectionListeners = new List<InvitationRejectionListener>();
        private readonly List<PacketListener> m_messageListeners = new List<PacketListener>();
        private readonly List<ParticipantStatusListener> m_participantListeners = new List<ParticipantStatusListener>();
        private readonly List<SubjectUpdatedListener> m_subjectListeners = new List<SubjectUpdatedListener>();
        private volatile string m_nickname;
        private volatile string m_subject;
        private volatile bool m_joined;

        public MultiUserChat(Connection connection, string room)
        {
            m_connection = connection;
            m_room = room.ToLowerInvariant();
        }

        public string getRoom() => m_room;

        public string getSubject() => m_subject;

        private string OwnJid => m_room + "/" + m_nickname;

        /// <summary>The packet's MUC user 'x' element, or null.</summary>
        private static XElement UserX(Packet packet) => (packet.getExtension("x", Namespaces.MucUser) as XmlExtension)?.Element;

        internal static XElement Item(Packet packet) => UserX(packet)?.Element(XName.Get("item", Namespaces.MucUser));

        private static bool HasStatus(Packet packet, string code) =>
            UserX(packet)?.Elements(XName.Get("status", Namespaces.MucUser)).Any(s => (string)s.Attribute("code") == code) == true;

        /// <summary>Sends the presence that enters the room and waits for the room to reflect it.</summary>
        private Presence Enter(string nickname, string password, DiscussionHistory history, int timeout)
        {
            if (string.IsNullOrEmpty(nickname)) throw new ArgumentException("Nickname must not be null or blank.");
            var x = new XElement(XName.Get("x", Namespaces.Muc));
            if (!string.IsNullOrEmpty(password)) x.Add(new XElement(XName.Get("password", Namespaces.Muc), password));
            if (history != null) x.Add(history.ToElement());
            var presence = new Presence(Presence.Type.available);
            presence.setTo(m_room + "/" + nickname);
            presence.addExtension(new XmlExtension(x));
            m_nickname = nickname;
            m_connection.RemoveHandler(this);
            m_connection.AddHandler(this, p => Jid.Bare(p.getFrom()) == m_room, OnPacket);
            var reply = (Presence)m_connection.SendAndWait(presence, p => p is Presence && Jid.Bare(p.getFrom()) == m_room
                && (Jid.Resource(p.getFrom()) == nickname || HasStatus(p, "110")), timeout);
            if (reply == null || reply.PresenceType == Presence.Type.error)
            {
                Reset();
                throw new java.lang.Exception(reply == null ? "No response from the server." : "Entering the room failed: " + reply.getError());
            }
            m_nickname = Jid.Resource(reply.getFrom());
            m_joined = true;
            return reply;
        }

        private void Reset()
        {
            m_joined = false;
            m_connection.RemoveHandler(this);
            lock (m_occupants) m_occupants.Clear();
        }

        /// <summary>Creates the room and becomes its owner; the room stays locked until its configuration is sent.</summary>
        public void create(string nickname)
        {
            if (m_joined) throw new java.lang.Exception("Creation failed - User already joined the room.");
            if (HasStatus(Enter(nickname, null, null, SmackConfiguration.PacketReplyTimeout), "201")) return;
            leave();
            throw new java.lang.Exception("Creation failed - Missing acknowledge of room creation.");
        }

        public void join(string nickname, string password, DiscussionHistory history, long timeout)
        {
            if (m_joined) leave();
            Enter(nickname, password, history, (int)timeout);
        }

        public void join(string nickname, string password) => join(nickname, password, null, SmackConfiguration.PacketReplyTimeout);

        public void leave()
        {
            if (!m_joined) return;
            var presence = new Presence(Presence.Type.unavailable);
            presence.setTo(OwnJid);
            Reset();
            m_connection.sendPacket(presence);
        }

        public void changeSubject(string subject)
        {
            var message = new Message(m_room, Message.Type.groupchat) { Subject = subject };
            var reply = (Message)m_connection.SendAndWait(message, p => p is Message m && Jid.Bare(m.getFrom()) == m_room
                && (m.MessageType == Message.Type.error || m.Subject != null && m.Subject == (subject ?? string.Empty)), SmackConfiguration.PacketReplyTimeout);
            if (reply == null) throw new java.lang.Exception("No response from the server.");
            if (reply.MessageType == Message.Type.error) throw new java.lang.Exception("Changing the subject failed: " + reply.getError());
        }

        /// <summary>Sends the owner's room configuration (a muc#roomconfig form: FORM_TYPE is added when missing).</summary>
        public void sendConfigurationForm(Form form)
        {
            var x = form.ToElement();
            if (!form.HasField("FORM_TYPE"))
            {
                x.AddFirst(new XElement(XName.Get("field", Form.Ns), new XAttribute("var", "FORM_TYPE"), new XAttribute("type", "hidden"),
                                        new XElement(XName.Get("value", Form.Ns), "http://jabber.org/protocol/muc#roomconfig")));
            }
            m_connection.Request(new UnparsedIQ(new XElement(XName.Get("query", Namespaces.MucOwner), x), IQ.Type.SET, m_room));
        }

        public void destroy(string reason, string alternateJID)
        {
            var destroy = new XElement(XName.Get("destroy", Namespaces.MucOwner),
                                       string.IsNullOrEmpty(alternateJID) ? null : new XAttribute("jid", alternateJID),
                                       reason == null ? null : new XElement(XName.Get("reason", Namespaces.MucOwner), reason));
            m_connection.Request(new UnparsedIQ(new XElement(XName.Get("query", Namespaces.MucOwner), destroy), IQ.Type.SET, m_room));
            Reset();
        }

        public void invite(string user, string reason)
        {
            var invite = new XElement(XName.Get("invite", Namespaces.MucUser), new XAttribute("to", user),
                                      reason == null ? null : new XElement(XName.Get("reason", Namespaces.MucUser), reason));
            var message = new Message(m_room);
            message.addExtension(new XmlExtension(new XElement(XName.Get("x", Namespaces.MucUser), invite)));
            m_connection.sendPacket(message);
        }

        public void sendMessage(Message message) => m_connection.sendPacket(message);

        /// <summary>The occupants' room JIDs (room@service/nick).</summary>
        public java.util.Iterator getOccupants()
        {
            var occupants = new java.util.ArrayList();
            lock (m_occupants) foreach (var occupant in m_occupants.Keys) occupants.add(occupant);
            return occupants.iterator();
        }

        public Occupant getOccupant(string user)
        {
            lock (m_occupants) return m_occupants.TryGetValue(user, out var presence) ? new Occupant(presence) : null;
        }

        public void addInvitationRejectionListener(InvitationRejectionListener listener) => ListenerList.Add(m_rejectionListeners, listener);

        public void removeInvitationRejectionListener(InvitationRejectionListener listener) => ListenerList.Remove(m_rejectionListeners, listener);

        public void addMessageListener(PacketListener listener) => ListenerList.Add(m_messageListeners, listener);

        public void removeMessageListener(PacketListener listener) => ListenerList.Remove(m_messageListeners, listener);

        public void addParticipantStatusListener(ParticipantStatusListener listener) => ListenerList.Add(m_participantListeners, listener);

        public void removeParticipantStatusListener(ParticipantStatusListener listener) => ListenerList.Remove(m_participantListeners, listener);

        public void addSubjectUpdatedListener(SubjectUpdatedListener listener) => ListenerList.Add(m_subjectListeners, listener);

        public void removeSubjectUpdatedListener(SubjectUpdatedListener listener) => ListenerList.Remove(m_subjectListeners, listener);

        private void OnPacket(Packet packet)
        {
            if (packet is Presence presence) OnPresence(presence);
            else if (packet is Message message) OnMessage(message);
        }

        private void OnPresence(Presence presence)
        {
            var from = presence.getFrom();
            if (Jid.Resource(from) == null || presence.PresenceType == Presence.Type.error) return;
            var available = presence.PresenceType == Presence.Type.available;
            Presence old;
            lock (m_occupants)
            {
                m_occupants.TryGetValue(from, out old);
                if (available) m_occupants[from] = presence;
                else m_occupants.Remove(from);
            }
            // On the user's own kick or ban, this stub only resets its state, unlike Smack, which
            // also tells its user status listeners.
            if (string.Equals(from, OwnJid, StringComparison.OrdinalIgnoreCase))
            {
                // Kicked, banned or the room was destroyed.
                if (!available) Reset();
                return;
            }
            var item = Item(presence);
            var actor = item?.Element(XName.Get("actor", Namespaces.MucUser));
            var actorName = (string)actor?.Attribute("jid") ?? (string)actor?.Attribute("nick");
            var reason = (string)item?.Element(XName.Get("reason", Namespaces.MucUser));
            foreach (var listener in ListenerList.Snapshot(m_participantListeners))
            {
                if (available && old == null) listener.joined(from);
                else if (available) AnnounceChanges(listener, Item(old), item, from);
                else if (HasStatus(presence, "307")) listener.kicked(from, actorName, reason);
                else if (HasStatus(presence, "301")) listener.banned(from, actorName, reason);
                else if (HasStatus(presence, "303")) listener.nicknameChanged(from, (string)item?.Attribute("nick"));
                else listener.left(from);
            }
        }

        private static void AnnounceChanges(ParticipantStatusListener listener, XElement oldItem, XElement newItem, string who)
        {
            string oldRole = (string)oldItem?.Attribute("role"), newRole = (string)newItem?.Attribute("role");
            string oldAffiliation = (string)oldItem?.Attribute("affiliation"), newAffiliation = (string)newItem?.Attribute("affiliation");
            if (oldRole != newRole)
            {
                if (newRole == "moderator") listener.moderatorGranted(who);
                else if (oldRole == "moderator") listener.moderatorRevoked(who);
                if (oldRole == "visitor") listener.voiceGranted(who);
                else if (newRole == "visitor") listener.voiceRevoked(who);
            }
            if (oldAffiliation == newAffiliation) return;
            if (oldAffiliation == "owner") listener.ownershipRevoked(who);
            else if (oldAffiliation == "admin") listener.adminRevoked(who);
            else if (oldAffiliation == "member") listener.membershipRevoked(who);
            if (newAffiliation == "owner") listener.ownershipGranted(who);
            else if (newAffiliation == "admin") listener.adminGranted(who);
            else if (newAffiliation == "member") listener.membershipGranted(who);
        }

        private void OnMessage(Message message)
        {
            var decline = UserX(message)?.Element(XName.Get("decline", Namespaces.MucUser));
            if (decline != null)
            {
                foreach (var listener in ListenerList.Snapshot(m_rejectionListeners))
                    listener.invitationDeclined((string)decline.Attribute("from"), (string)decline.Element(XName.Get("reason", Namespaces.MucUser)));
            }
            if (message.MessageType != Message.Type.groupchat) return;
            if (message.Subject != null && message.getBody() == null)
            {
                m_subject = message.Subject;
                foreach (var listener in ListenerList.Snapshot(m_subjectListeners)) listener.subjectUpdated(message.Subject, message.getFrom());
            }
            foreach (var listener in ListenerList.Snapshot(m_messageListeners)) listener.processPacket(message);
        }

        public static void addInvitationListener(Connection connection, InvitationListener listener)
        {
            var listeners = connection.InvitationListeners;
            lock (listeners)
            {
                if (listeners.Count == 0) connection.AddHandler(listeners, p => p is Message m && m.MessageType != Message.Type.error, p => OnInvitation(connection, (Message)p));
                if (!listeners.Contains(listener)) listeners.Add(listener);
            }
        }

        public static void removeInvitationListener(Connection connection, InvitationListener listener)
        {
            var listeners = connection.InvitationListeners;
            lock (listeners)
            {
                listeners.Remove(listener);
                if (listeners.Count == 0) connection.RemoveHandler(listeners);
            }
        }

        private static void OnInvitation(Connection connection, Message message)
        {
            var x = UserX(message);
            var invite = x?.Element(XName.Get("invite", Namespaces.MucUser));
            if (invite == null) return;
            var password = (string)x.Element(XName.Get("password", Namespaces.MucUser));
            foreach (var listener in ListenerList.Snapshot(connection.InvitationListeners))
            {
                listener.invitationReceived(connection, message.getFrom(), (string)invite.Attribute("from"),
                                            (string)invite.Element(XName.Get("reason", Namespaces.MucUser)), password, message);
            }
        }

        /// <summary>The rooms the service lists (disco#items).</summary>
        public static java.util.Collection getHostedRooms(Connection connection, string serviceName)
        {
            var rooms = new java.util.ArrayList();
            foreach (var item in Disco.Query(connection, serviceName, Namespaces.DiscoItems).Elements(XName.Get("item", Namespaces.DiscoItems)))
                rooms.add(new HostedRoom((string)item.Attribute("jid"), (string)item.Attribute("name")));
            return rooms;
        }

        /// <summary>What the room says about itself (disco#info).</summary>
        public static RoomInfo getRoomInfo(Connection connection, string room) => new RoomInfo(room, Disco.Query(connection, room, Namespaces.DiscoInfo));
    }
}
