// Stand-in for Smack's org.jivesoftware.smackx.ChatStateManager: sends this side's chat state (XEP-0085) when it
// changes, and makes chats tell their ChatStateListeners the states received.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx
{
    public class ChatStateManager
    {
        internal const string Ns = "http://jabber.org/protocol/chatstates";

        private readonly Dictionary<Chat, ChatState> m_states = new Dictionary<Chat, ChatState>();

        private ChatStateManager()
        {
        }

        /// <summary>
        /// Only creates one manager per connection, while Smack's also announces the chat states
        /// feature through service discovery.
        /// </summary>
        public static ChatStateManager getInstance(Connection connection)
        {
            lock (connection) return connection.ChatStateManager ?? (connection.ChatStateManager = new ChatStateManager());
        }

        public void setCurrentState(ChatState newState, Chat chat)
        {
            if (chat == null) throw new System.ArgumentException("Arguments cannot be null.");
            lock (m_states)
            {
                if (m_states.TryGetValue(chat, out var state) && state == newState) return;
                m_states[chat] = newState;
            }
            var message = new Message();
            message.addExtension(new XmlExtension(new XElement(XName.Get(newState.ToString(), Ns))));
            chat.sendMessage(message);
        }

        internal static ChatState? StateOf(Message message)
        {
            var name = message.getExtension(Ns)?.getElementName();
            return name != null && System.Enum.TryParse(name, out ChatState state) ? state : (ChatState?)null;
        }
    }
}
