// Stand-in for Smack's listener interfaces in org.jivesoftware.smack: ConnectionListener, PacketListener,
// MessageListener and ChatManagerListener.
namespace org.jivesoftware.smack
{
    public interface ConnectionListener
    {
        void connectionClosed();

        void connectionClosedOnError(java.lang.Exception e);

        void reconnectingIn(int seconds);

        void reconnectionSuccessful();

        void reconnectionFailed(java.lang.Exception e);
    }

    public interface PacketListener
    {
        void processPacket(packet.Packet packet);
    }

    public interface MessageListener
    {
        void processMessage(Chat chat, packet.Message message);
    }

    public interface ChatManagerListener
    {
        void chatCreated(Chat chat, bool createdLocally);
    }
}
