// Stand-in for Smack's org.jivesoftware.smack.ChatManager: creates chats and routes received one-to-one messages
// to them, by thread id first and then by JID as the match mode says; an unknown sender's message with a body opens
// a new chat.
using System.Collections.Generic;
using System.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smack
{
    public class ChatManager
    {
        public enum MatchMode { NONE, SUPPLIED_JID, BARE_JID }

        /// <summary>
        /// Chats are held here by strong reference and nothing in this stub removes them, so every
        /// chat stays for the manager's lifetime. Smack's ChatManager keeps its chat maps with weak
        /// values, so chats that nothing else references can be collected there.
        /// </summary>
        private readonly List<Chat> m_chats = new List<Chat>();
        private readonly List<ChatManagerListener> m_listeners = new List<ChatManagerListener>();
        private MatchMode m_matchMode = MatchMode.BARE_JID;

        internal readonly Connection Connection;

        internal ChatManager(Connection connection)
        {
            Connection = connection;
            connection.AddHandler(this, p => p is Message m && m.MessageType != Message.Type.groupchat && m.MessageType != Message.Type.headline, p => OnMessage((Message)p));
        }

        public void setMatchMode(MatchMode matchMode) => m_matchMode = matchMode;

        public void addChatListener(ChatManagerListener listener) => ListenerList.Add(m_listeners, listener);

        public void removeChatListener(ChatManagerListener listener) => ListenerList.Remove(m_listeners, listener);

        public Chat createChat(string userJID, MessageListener listener) => CreateChat(userJID, Packet.NextID(), listener, true);

        private Chat CreateChat(string userJID, string threadID, MessageListener listener, bool createdLocally)
        {
            var chat = new Chat(this, userJID, threadID);
            chat.addMessageListener(listener);
            lock (m_chats) m_chats.Add(chat);
            foreach (var chatListener in ListenerList.Snapshot(m_listeners)) chatListener.chatCreated(chat, createdLocally);
            return chat;
        }

        private Chat FindChat(Message message)
        {
            var from = message.getFrom();
            lock (m_chats)
            {
                var chat = string.IsNullOrEmpty(message.Thread) ? null : m_chats.FirstOrDefault(c => c.ThreadID == message.Thread);
                if (chat != null || m_matchMode == MatchMode.NONE) return chat;
                chat = m_chats.FirstOrDefault(c => string.Equals(c.getParticipant(), from, System.StringComparison.OrdinalIgnoreCase));
                if (chat != null || m_matchMode != MatchMode.BARE_JID) return chat;
                return m_chats.FirstOrDefault(c => Jid.Bare(c.getParticipant()) == Jid.Bare(from));
            }
        }

        private void OnMessage(Message message)
        {
            if (message.getFrom() == null) return;
            var chat = FindChat(message);
            if (chat == null)
            {
                if (message.getBody() == null || message.MessageType == Message.Type.error) return;
                chat = CreateChat(message.getFrom(), string.IsNullOrEmpty(message.Thread) ? Packet.NextID() : message.Thread, null, false);
            }
            chat.Deliver(message);
        }
    }
}
