// Stand-in for Smack's org.jivesoftware.smackx.forward.Forwarded: a forwarded stanza (XEP-0297).
using System.Xml.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.forward
{
    /// <summary>
    /// Keeps no delay information, unlike Smack's Forwarded, which can also carry a delay element
    /// (XEP-0203).
    /// </summary>
    public class Forwarded : XmlExtension
    {
        private readonly Packet m_packet;

        internal Forwarded(XElement element, Packet packet) : base(element)
        {
            m_packet = packet;
        }

        public Packet getForwardedPacket() => m_packet;
    }
}
