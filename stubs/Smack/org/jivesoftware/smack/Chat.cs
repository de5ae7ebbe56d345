// Stand-in for Smack's org.jivesoftware.smack.Chat: a one-to-one conversation (RFC 6121 section 5.1) with one
// participant and one thread id.
using System.Collections.Generic;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smack
{
    public class Chat
    {
        private readonly ChatManager m_manager;
        private readonly string m_participant;
        private readonly List<MessageListener> m_listeners = new List<MessageListener>();

        internal readonly string ThreadID;

        internal Chat(ChatManager manager, string participant, string threadID)
        {
            m_manager = manager;
            m_participant = participant;
            ThreadID = threadID;
        }

        public string getParticipant() => m_participant;

        /// <summary>Sends the message to the participant as a chat message of this chat's thread.</summary>
        public void sendMessage(Message message)
        {
            message.setTo(m_participant);
            message.MessageType = Message.Type.chat;
            message.setThread(ThreadID);
            m_manager.Connection.sendPacket(message);
        }

        public void addMessageListener(MessageListener listener)
        {
            if (listener != null) ListenerList.Add(m_listeners, listener);
        }

        public void removeMessageListener(MessageListener listener) => ListenerList.Remove(m_listeners, listener);

        /// <summary>Hands a received message to the listeners; chat-state listeners also get the state it carries.</summary>
        internal void Deliver(Message message)
        {
            var listeners = ListenerList.Snapshot(m_listeners);
            var state = m_manager.Connection.ChatStateManager != null ? smackx.ChatStateManager.StateOf(message) : null;
            foreach (var listener in listeners)
            {
                listener.processMessage(this, message);
                if (state != null && listener is smackx.ChatStateListener stateListener) stateListener.stateChanged(this, state.Value);
            }
        }
    }
}
