using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.forward;

namespace UccAPI
{
    /// <summary>
    /// A message carbon (XEP-0280): the sent or received wrapper around one forwarded message that
    /// the server copies to the user's other resources.
    /// </summary>
    internal class CarbonExtension : PacketExtension
    {
        internal const string ExtensionNameSpace = "urn:xmpp:carbons:2";

        public enum Direction
        {
            Received,
            Sent
        }

        private readonly Direction m_direction;
        private readonly Forwarded m_forwarded;

        internal CarbonExtension(Direction direction, Forwarded forwarded)
        {
            m_direction = direction;
            m_forwarded = forwarded;
        }

        public Direction GetDirection()
        {
            return m_direction;
        }

        public Forwarded GetForwarded()
        {
            return m_forwarded;
        }

        /// <summary>
        /// The carbon of the message, or null. A carbon counts only when it comes from the
        /// receiver's own bare JabberID (or from its server without a sender), as XEP-0280 section 11
        /// demands; anyone else could forge messages this way.
        /// </summary>
        internal static CarbonExtension GetFrom(Message message)
        {
            var carbon = (message?.getExtension("received", ExtensionNameSpace) ?? message?.getExtension("sent", ExtensionNameSpace)) as CarbonExtension;
            if (carbon == null)
            {
                return null;
            }
            var from = message.getFrom();
            if (!string.IsNullOrEmpty(from) && UccUtils.RemoveResourceFromJabberId(from) != UccUtils.RemoveResourceFromJabberId(message.getTo()))
            {
                return null;
            }
            return carbon;
        }

        #region PacketExtension Members

        public string getElementName()
        {
            return m_direction == Direction.Sent ? "sent" : "received";
        }

        public string getNamespace()
        {
            return ExtensionNameSpace;
        }

        public string toXML()
        {
            return $"<{getElementName()} xmlns='{ExtensionNameSpace}'>{m_forwarded?.toXML()}</{getElementName()}>";
        }

        #endregion
    }
}
