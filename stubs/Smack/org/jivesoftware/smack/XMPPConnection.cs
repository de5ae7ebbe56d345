// Stand-in for Smack's org.jivesoftware.smack.XMPPConnection: the TCP connection made from a configuration.
namespace org.jivesoftware.smack
{
    public class XMPPConnection : Connection
    {
        public XMPPConnection(ConnectionConfiguration config) : base(config)
        {
        }
    }
}
