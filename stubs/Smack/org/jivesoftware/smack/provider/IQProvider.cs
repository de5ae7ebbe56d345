// Stand-in for Smack's org.jivesoftware.smack.provider.IQProvider: parses the child element of an IQ, called with
// the parser on its start tag; the stand-in then sets id, addresses, type and error.
namespace org.jivesoftware.smack.provider
{
    public interface IQProvider
    {
        packet.IQ parseIQ(org.xmlpull.v1.XmlPullParser parser);
    }
}
