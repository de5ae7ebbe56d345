// Stand-in for Smack's org.jivesoftware.smackx.ChatState and ChatStateListener: chat state notifications (XEP-0085).
namespace org.jivesoftware.smackx
{
    public enum ChatState { active, composing, paused, inactive, gone }

    public interface ChatStateListener : smack.MessageListener
    {
        void stateChanged(smack.Chat chat, ChatState state);
    }
}
