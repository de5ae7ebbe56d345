// Part of the Smack stand-in (org.jivesoftware.smackx.packet, which 002 imports): the namespaces of the XEPs the
// stand-in speaks itself.
namespace org.jivesoftware.smackx.packet
{
    internal static class Namespaces
    {
        internal const string DiscoInfo = "http://jabber.org/protocol/disco#info";
        internal const string DiscoItems = "http://jabber.org/protocol/disco#items";
        internal const string Muc = "http://jabber.org/protocol/muc";
        internal const string MucUser = "http://jabber.org/protocol/muc#user";
        internal const string MucOwner = "http://jabber.org/protocol/muc#owner";
        internal const string Receipts = "urn:xmpp:receipts";
        internal const string Forward = "urn:xmpp:forward:0";
        internal const string PubSubEvent = "http://jabber.org/protocol/pubsub#event";
        internal const string SI = "http://jabber.org/protocol/si";
        internal const string FileTransferProfile = "http://jabber.org/protocol/si/profile/file-transfer";
        internal const string FeatureNeg = "http://jabber.org/protocol/feature-neg";
        internal const string IBB = "http://jabber.org/protocol/ibb";
    }
}
