using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UccAPI
{
    /// <summary>
    /// One conversation of the chat history: a chat with one peer, or a group chat in one room.
    /// </summary>
    [DataContract(Name = "UccChatHistorySession")]
    public class UccChatHistorySession
    {
        public UccChatHistorySession(long sessionKey, string jabberId, DateTime timestamp, bool isGroupChat, List<UccChatHistoryBuddy> participants)
        {
            SessionKey = sessionKey;
            JabberId = jabberId;
            Timestamp = timestamp;
            IsGroupChat = isGroupChat;
            Participants = participants;
        }

        [DataMember]
        public long SessionKey { get; set; }

        /// <summary>Bare JabberID of the peer or of the room.</summary>
        [DataMember]
        public string JabberId { get; set; }

        /// <summary>Local time the conversation began.</summary>
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public bool IsGroupChat { get; set; }

        /// <summary>Everyone who wrote in the conversation, the own user included.</summary>
        [DataMember]
        public List<UccChatHistoryBuddy> Participants { get; set; }
    }
}
