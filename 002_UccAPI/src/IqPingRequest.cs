using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;

namespace UccAPI
{
    /// <summary>
    /// XMPP ping (XEP-0199): a get with the ping element, answered by an empty result with the
    /// same id.
    /// </summary>
    internal class IqPingRequest : IQ
    {
        internal const string ElementName = "ping";
        internal const string ExtensionNameSpace = "urn:xmpp:ping";

        public override string getChildElementXML()
        {
            return getType() == Type.RESULT ? string.Empty : $"<{ElementName} xmlns='{ExtensionNameSpace}'/>";
        }
    }

    /// <summary>
    /// Makes a received ping element an IqPingRequest; the element has no content to read.
    /// </summary>
    internal class PingIQProvider : IQProvider
    {
        public IQ parseIQ(XmlPullParser parser)
        {
            while (IqArchive.Next(parser, IqPingRequest.ElementName, out _))
            {
            }
            return new IqPingRequest();
        }
    }
}
