// Part of the Smack stand-in (org.jivesoftware.smackx.provider, which 002 imports): the default provider of pubsub
// event elements (XEP-0060 section 7.1.2).
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;

namespace org.jivesoftware.smackx.provider
{
    internal sealed class EventElementProvider : PacketExtensionProvider
    {
        public PacketExtension parseExtension(XmlPullParser parser)
        {
            var element = parser.CurrentElement;
            parser.SkipElement();
            return new pubsub.EventElement(element);
        }
    }
}
