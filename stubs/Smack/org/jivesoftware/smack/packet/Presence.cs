// Stand-in for Smack's org.jivesoftware.smack.packet.Presence: a presence stanza (RFC 6121 section 4).
using System.Text;

namespace org.jivesoftware.smack.packet
{
    public class Presence : Packet
    {
        public enum Type { available, unavailable, subscribe, subscribed, unsubscribe, unsubscribed, error }

        public enum Mode { chat, available, away, xa, dnd }

        private string m_status;
        private int m_priority = int.MinValue;
        private Mode m_mode = Mode.available;

        internal Type PresenceType;

        public Presence(Type type)
        {
            PresenceType = type;
        }

        public Type getType() => PresenceType;

        public void setStatus(string status) => m_status = status;

        public string getStatus() => m_status;

        public void setPriority(int priority)
        {
            if (priority < -128 || priority > 128) throw new System.ArgumentException("Priority value " + priority + " is not valid. Valid range is -128 through 128.");
            m_priority = priority;
        }

        public void setMode(Mode mode) => m_mode = mode;

        public Mode getMode() => m_mode;

        public override string toXML()
        {
            var sb = new StringBuilder("<presence").Append(AttributesXml());
            if (PresenceType != Type.available) sb.Append(" type='").Append(PresenceType).Append('\'');
            sb.Append('>');
            if (m_status != null) sb.Append("<status>").Append(Escape(m_status)).Append("</status>");
            if (m_priority != int.MinValue) sb.Append("<priority>").Append(m_priority).Append("</priority>");
            if (m_mode != Mode.available) sb.Append("<show>").Append(m_mode).Append("</show>");
            return sb.Append(ChildrenXml()).Append("</presence>").ToString();
        }
    }
}
