// Part of the Smack stand-in: turns a received stanza into a Message, Presence or IQ, handing extension and IQ
// child elements to the providers registered with the ProviderManager.
using System;
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;

namespace org.jivesoftware.smack
{
    internal static class PacketParser
    {
        internal static Packet Parse(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "message": return ParseMessage(element);
                case "presence": return ParsePresence(element);
                case "iq": return ParseIQ(element);
            }
            return null;
        }

        private static T ParseEnum<T>(string value, T fallback) where T : struct =>
            value != null && Enum.TryParse(value, true, out T result) ? result : fallback;

        private static void ParseCommon(Packet packet, XElement element)
        {
            packet.setPacketID((string)element.Attribute("id"));
            packet.setFrom((string)element.Attribute("from"));
            packet.setTo((string)element.Attribute("to"));
            var error = element.Element(element.Name.Namespace + "error");
            if (error == null) return;
            var condition = error.Elements().FirstOrDefault(e => e.Name.NamespaceName == XMPPError.StanzasNs && e.Name.LocalName != "text");
            var text = (string)error.Element(XName.Get("text", XMPPError.StanzasNs));
            int.TryParse((string)error.Attribute("code"), out var code);
            packet.setError(new XMPPError((string)error.Attribute("type"), condition?.Name.LocalName, text, code));
        }

        internal static Message ParseMessage(XElement element)
        {
            var message = new Message { MessageType = ParseEnum((string)element.Attribute("type"), Message.Type.normal) };
            ParseCommon(message, element);
            foreach (var child in element.Elements())
            {
                // Children in the stanza's own namespace other than body, subject and thread are
                // dropped here, while Smack's parser passes any such element to the extension
                // providers.
                if (child.Name.Namespace != element.Name.Namespace) message.addExtension(ParseExtension(child));
                else if (child.Name.LocalName == "body") message.setBody(child.Value);
                else if (child.Name.LocalName == "subject") message.Subject = child.Value;
                else if (child.Name.LocalName == "thread") message.setThread(child.Value);
            }
            return message;
        }

        private static Presence ParsePresence(XElement element)
        {
            var presence = new Presence(ParseEnum((string)element.Attribute("type"), Presence.Type.available));
            ParseCommon(presence, element);
            foreach (var child in element.Elements())
            {
                if (child.Name.Namespace != element.Name.Namespace) presence.addExtension(ParseExtension(child));
                else if (child.Name.LocalName == "show") presence.setMode(ParseEnum(child.Value, Presence.Mode.available));
                else if (child.Name.LocalName == "status") presence.setStatus(child.Value);
                else if (child.Name.LocalName == "priority" && int.TryParse(child.Value, out var priority)) presence.setPriority(priority);
            }
            return presence;
        }

        private static IQ ParseIQ(XElement element)
        {
            var child = element.Elements().FirstOrDefault(e => e.Name != element.Name.Namespace + "error");
            var provider = child == null ? null : ProviderManager.getInstance().GetIQProvider(child.Name.LocalName, child.Name.NamespaceName);
            // Without a provider the child is kept as an UnparsedIQ and nothing is sent back,
            // while Smack answers an unclaimed get or set with feature-not-implemented and drops
            // it.
            var iq = provider != null ? provider.parseIQ(new XmlPullParser(child)) : new UnparsedIQ(child);
            ParseCommon(iq, element);
            iq.setType(ParseEnum((string)element.Attribute("type"), IQ.Type.GET));
            return iq;
        }

        internal static PacketExtension ParseExtension(XElement element)
        {
            var provider = ProviderManager.getInstance().GetExtensionProvider(element.Name.LocalName, element.Name.NamespaceName);
            return provider?.parseExtension(new XmlPullParser(element)) ?? new XmlExtension(element);
        }
    }
}
