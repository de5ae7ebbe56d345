// Stand-in for Smack's org.jivesoftware.smackx.forward.Forwarded: a forwarded stanza (XEP-0297).
using System.Xml.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.forward
{
    public class Forwarded : PacketExtension
    {
        private readonly XElement m_element;
        private readonly Packet m_packet;

        internal Forwarded(XElement element, Packet packet)
        {
            m_element = element;
            m_packet = packet;
        }

        public Packet getForwardedPacket() => m_packet;

        public string getElementName() => m_element.Name.LocalName;

        public string getNamespace() => m_element.Name.NamespaceName;

        public string toXML() => m_element.ToString(SaveOptions.DisableFormatting);
    }
}
