/*
 * Parses a message-carbons wrapper element, either received or sent, into a CarbonExtension that
 * pairs the direction with the forwarded message inside it. The parser must be positioned on the
 * wrapper's start tag. Any other element name throws before anything more is read. A wrapper
 * without a forwarded child also throws.
 */
using System;

using org.jivesoftware.smack.provider;
using org.jivesoftware.smackx.forward;
using org.jivesoftware.smackx.forward.provider;
using org.xmlpull.v1;

namespace UccAPI
{
    internal class CarbonExtensionProvider : PacketExtensionProvider
    {
        private static ForwardedProvider m_forwardedProvider = new ForwardedProvider();

        #region PacketExtensionProvider Members

        public org.jivesoftware.smack.packet.PacketExtension parseExtension(XmlPullParser xpp)
        {
            string elementName = xpp.getName();
            CarbonExtension.Direction messageDirection;
            switch (elementName)
            {
                case "received":
                    messageDirection = CarbonExtension.Direction.Received;
                    break;
                case "sent":
                    messageDirection = CarbonExtension.Direction.Sent;
                    break;
                default:
                    {
                        throw new java.lang.Exception("invalid element name, expected 'sent' or 'received'");
                    }
            }

            Forwarded forwardedMessage = null;
            bool done = false;
            // Reads until the end tag whose name matches the wrapper, handing each forwarded start
            // tag to the shared forwarded provider; if several appear, the last one parsed is
            // kept.
            while (!done)
            {
                int eventType = xpp.next();
                if (eventType == XmlPullParser.START_TAG && xpp.getName() == "forwarded")
                {
                    forwardedMessage = m_forwardedProvider.parseExtension(xpp) as Forwarded;
                }
                else if (eventType == XmlPullParser.END_TAG && elementName == xpp.getName())
                {
                    done = true;
                }
            }

            if (forwardedMessage == null)
            {
                throw new java.lang.Exception("sent/received must contain exactly one <forwarded> tag");
            }

            return new CarbonExtension(messageDirection, forwardedMessage);
        }
        #endregion
    }
}
