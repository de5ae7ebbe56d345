// Stand-in for Smack's small multi-user chat types (org.jivesoftware.smackx.muc, XEP-0045): HostedRoom (a room a
// service lists), RoomInfo (what disco#info says about a room), Occupant (one occupant's presence) and
// DiscussionHistory (how much history to get when joining).
using System;
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.disco.provider;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.muc
{
    public class HostedRoom
    {
        private readonly string m_jid;
        private readonly string m_name;

        /// <summary>A room without a name in the listing is named after its JID's node.</summary>
        internal HostedRoom(string jid, string name)
        {
            m_jid = jid;
            m_name = string.IsNullOrEmpty(name) && jid != null ? jid.Split('@')[0] : name;
        }

        public string getJid() => m_jid;

        public string getName() => m_name;
    }

    public class RoomInfo
    {
        private readonly string m_room;
        private readonly XElement m_info;

        internal RoomInfo(string room, XElement info)
        {
            m_room = room;
            m_info = info;
        }

        public string getRoom() => m_room;

        public bool isPersistent() => Disco.HasFeature(m_info, "muc_persistent");
    }

    public class Occupant
    {
        private readonly string m_jid;
        private readonly string m_nick;

        internal Occupant(Presence presence)
        {
            m_jid = (string)MultiUserChat.Item(presence)?.Attribute("jid");
            m_nick = Jid.Resource(presence.getFrom());
        }

        /// <summary>The occupant's real JID, when the room reveals it to this user.</summary>
        public string getJid() => m_jid;

        public string getNick() => m_nick;
    }

    public class DiscussionHistory
    {
        private int m_maxStanzas = -1;
        private java.util.Date m_since;

        public void setMaxStanzas(int maxStanzas) => m_maxStanzas = maxStanzas;

        public void setSince(java.util.Date since) => m_since = since;

        internal XElement ToElement() =>
            new XElement(XName.Get("history", Namespaces.Muc),
                         m_maxStanzas < 0 ? null : new XAttribute("maxstanzas", m_maxStanzas),
                         m_since == null ? null : new XAttribute("since", DateTimeOffset.FromUnixTimeMilliseconds(m_since.getTime()).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")));
    }
}
