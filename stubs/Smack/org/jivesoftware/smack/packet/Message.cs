// Stand-in for Smack's org.jivesoftware.smack.packet.Message: a message stanza (RFC 6121 section 5).
using System.Text;

namespace org.jivesoftware.smack.packet
{
    public class Message : Packet
    {
        public enum Type { normal, chat, groupchat, headline, error }

        private string m_body;
        private string m_subject;
        private string m_thread;

        /// <summary>
        /// Smack exposes the message type through getType and setType, but this stub has only this
        /// internal field, set by a constructor or the parser.
        /// </summary>
        internal Type MessageType = Type.normal;

        public Message()
        {
        }

        public Message(string to)
        {
            setTo(to);
        }

        public Message(string to, Type type)
        {
            setTo(to);
            MessageType = type;
        }

        public string getBody() => m_body;

        public void setBody(string body) => m_body = body;

        internal string Subject { get => m_subject; set => m_subject = value; }

        internal string Thread => m_thread;

        public void setThread(string thread) => m_thread = thread;

        public override string toXML()
        {
            var sb = new StringBuilder("<message").Append(AttributesXml());
            if (MessageType != Type.normal) sb.Append(" type='").Append(MessageType).Append('\'');
            sb.Append('>');
            if (m_subject != null) sb.Append("<subject>").Append(Escape(m_subject)).Append("</subject>");
            if (m_body != null) sb.Append("<body>").Append(Escape(m_body)).Append("</body>");
            if (m_thread != null) sb.Append("<thread>").Append(Escape(m_thread)).Append("</thread>");
            return sb.Append(ChildrenXml()).Append("</message>").ToString();
        }
    }
}
