// Stand-in for Smack's org.jivesoftware.smackx.forward.provider.ForwardedProvider: parses a forwarded element
// (XEP-0297) and the stanza inside it; leaves the parser on the forwarded end tag.
using System.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;

namespace org.jivesoftware.smackx.forward.provider
{
    public class ForwardedProvider : PacketExtensionProvider
    {
        public PacketExtension parseExtension(XmlPullParser parser)
        {
            var element = parser.CurrentElement;
            parser.SkipElement();
            var stanza = element.Elements().FirstOrDefault(e => e.Name.LocalName == "message" || e.Name.LocalName == "presence" || e.Name.LocalName == "iq");
            return new Forwarded(element, stanza == null ? null : PacketParser.Parse(stanza));
        }
    }
}
