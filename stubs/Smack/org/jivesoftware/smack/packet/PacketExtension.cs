// Stand-in for Smack's org.jivesoftware.smack.packet.PacketExtension: an extension element of a stanza.
namespace org.jivesoftware.smack.packet
{
    public interface PacketExtension
    {
        string getElementName();

        string getNamespace();

        string toXML();
    }
}
