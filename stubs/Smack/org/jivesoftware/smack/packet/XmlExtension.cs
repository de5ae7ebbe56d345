// Part of the Smack stand-in: an extension element that no provider claims, or one the stand-in adds itself
// (chat states, receipts, message events), kept as XML; also the base of the stand-in's extensions kept as XML.
using System.Xml.Linq;

namespace org.jivesoftware.smack.packet
{
    public class XmlExtension : PacketExtension
    {
        internal readonly XElement Element;

        internal XmlExtension(XElement element)
        {
            Element = element;
        }

        public string getElementName() => Element.Name.LocalName;

        public string getNamespace() => Element.Name.NamespaceName;

        public string toXML() => Element.ToString(SaveOptions.DisableFormatting);
    }
}
