using System;
using System.Runtime.Serialization;

namespace UccAPI
{
    /// <summary>
    /// One message of the chat history. BuddyKey names its writer: the own user for an outbound
    /// message.
    /// </summary>
    [DataContract(Name = "UccChatHistoryMessage")]
    public class UccChatHistoryMessage
    {
        public UccChatHistoryMessage(long messageKey, long sessionKey, long buddyKey, bool outbound, DateTime timestamp, string messageText)
        {
            MessageKey = messageKey;
            SessionKey = sessionKey;
            BuddyKey = buddyKey;
            Outbound = outbound;
            Timestamp = timestamp;
            MessageText = messageText;
        }

        [DataMember]
        public long MessageKey { get; set; }

        [DataMember]
        public long SessionKey { get; set; }

        [DataMember]
        public long BuddyKey { get; set; }

        [DataMember]
        public bool Outbound { get; set; }

        /// <summary>Local time.</summary>
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public string MessageText { get; set; }
    }
}
