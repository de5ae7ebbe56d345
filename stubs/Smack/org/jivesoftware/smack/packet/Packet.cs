// Stand-in for Smack's org.jivesoftware.smack.packet.Packet: the common part of message, presence and IQ
// stanzas (RFC 6120 section 8): id, addresses, error and extension elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;

namespace org.jivesoftware.smack.packet
{
    public abstract class Packet
    {
        private static readonly string s_idPrefix = Guid.NewGuid().ToString("N").Substring(0, 5);
        private static long s_idCounter;

        private string m_packetID = NextID();
        private string m_from;
        private string m_to;
        private XMPPError m_error;
        private readonly List<PacketExtension> m_extensions = new List<PacketExtension>();

        internal static string NextID() => s_idPrefix + "-" + Interlocked.Increment(ref s_idCounter);

        internal static string Escape(string text) => SecurityElement.Escape(text);

        public string getPacketID() => m_packetID;

        public void setPacketID(string packetID) => m_packetID = packetID;

        public string getFrom() => m_from;

        public void setFrom(string from) => m_from = from;

        public string getTo() => m_to;

        public void setTo(string to) => m_to = to;

        public XMPPError getError() => m_error;

        internal void setError(XMPPError error) => m_error = error;

        /// <summary>The first extension with this namespace.</summary>
        public PacketExtension getExtension(string ns) => getExtension(null, ns);

        public PacketExtension getExtension(string elementName, string ns)
        {
            lock (m_extensions)
            {
                return m_extensions.FirstOrDefault(e => (elementName == null || e.getElementName() == elementName) && e.getNamespace() == ns);
            }
        }

        /// <summary>
        /// Returns a modifiable copy taken under the lock, where Smack returns an unmodifiable one,
        /// so changes to it never reach the packet.
        /// </summary>
        public java.util.Collection getExtensions()
        {
            var extensions = new java.util.ArrayList();
            lock (m_extensions)
            {
                foreach (var extension in m_extensions) extensions.add(extension);
            }
            return extensions;
        }

        public void addExtension(PacketExtension extension)
        {
            lock (m_extensions)
            {
                m_extensions.Add(extension);
            }
        }

        public abstract string toXML();

        /// <summary>The id, to and from attributes.</summary>
        internal string AttributesXml()
        {
            var sb = new StringBuilder();
            if (m_packetID != null) sb.Append(" id='").Append(Escape(m_packetID)).Append('\'');
            if (m_to != null) sb.Append(" to='").Append(Escape(m_to)).Append('\'');
            if (m_from != null) sb.Append(" from='").Append(Escape(m_from)).Append('\'');
            return sb.ToString();
        }

        /// <summary>The extension elements followed by the error element.</summary>
        internal string ChildrenXml()
        {
            var sb = new StringBuilder();
            lock (m_extensions)
            {
                foreach (var extension in m_extensions) sb.Append(extension.toXML());
            }
            if (m_error != null) sb.Append(m_error.ToXml());
            return sb.ToString();
        }
    }
}
