// Stand-in for Smack's org.jivesoftware.smack.filter.PacketFilter: decides which received packets a listener gets.
namespace org.jivesoftware.smack.filter
{
    public interface PacketFilter
    {
        bool accept(packet.Packet packet);
    }
}
