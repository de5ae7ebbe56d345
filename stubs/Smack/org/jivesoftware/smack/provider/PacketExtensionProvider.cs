// Stand-in for Smack's org.jivesoftware.smack.provider.PacketExtensionProvider: parses one extension element,
// called with the parser on its start tag.
namespace org.jivesoftware.smack.provider
{
    public interface PacketExtensionProvider
    {
        packet.PacketExtension parseExtension(org.xmlpull.v1.XmlPullParser parser);
    }
}
