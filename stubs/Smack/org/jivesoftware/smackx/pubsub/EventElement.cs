// Stand-in for Smack's org.jivesoftware.smackx.pubsub.EventElement: a received pubsub event (XEP-0060), kept as XML.
using System.Xml.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.pubsub
{
    public class EventElement : XmlExtension
    {
        internal EventElement(XElement element) : base(element)
        {
        }
    }
}
