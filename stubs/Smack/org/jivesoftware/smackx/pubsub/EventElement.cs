// Stand-in for Smack's org.jivesoftware.smackx.pubsub.EventElement: a received pubsub event (XEP-0060), kept as XML.
using System.Xml.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.pubsub
{
    public class EventElement : PacketExtension
    {
        private readonly XElement m_element;

        internal EventElement(XElement element)
        {
            m_element = element;
        }

        public string getElementName() => m_element.Name.LocalName;

        public string getNamespace() => m_element.Name.NamespaceName;

        public string toXML() => m_element.ToString(SaveOptions.DisableFormatting);
    }
}
