using System;
using System.Runtime.Serialization;

namespace UccAPI
{
    /// <summary>
    /// One chat message of a session, sent or received. Messages sort by time.
    /// </summary>
    [DataContract(Name = "UccChatMessage")]
    public class UccChatMessage : IComparable
    {
        public UccChatMessage(string jabberIdPeer, string packetId, string sessionId, string messageText, bool outbound,
                              DateTime timestamp, string displayName, bool showPopUp)
        {
            JabberIdPeer = jabberIdPeer;
            PacketId = packetId;
            SessionId = sessionId;
            MessageText = messageText;
            Outbound = outbound;
            Timestamp = timestamp;
            DisplayName = displayName;
            ShowPopUp = showPopUp;
        }

        /// <summary>Bare JabberID of the sender of a received message, of the session's peer for a sent one.</summary>
        [DataMember]
        public string JabberIdPeer { get; set; }

        /// <summary>XMPP id of the message stanza; empty for messages read from the history.</summary>
        [DataMember]
        public string PacketId { get; set; }

        [DataMember]
        public string SessionId { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public bool Outbound { get; set; }

        /// <summary>Local time.</summary>
        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool ShowPopUp { get; set; }

        /// <summary>
        /// Tells one message from another independent of its source: direction, time to the second
        /// and text. A message shown live and read back from the history has the same key.
        /// </summary>
        public string ChatMessageKey => $"{(Outbound ? "o" : "i")}|{Timestamp.ToUniversalTime():yyyyMMddHHmmss}|{MessageText}";

        public int CompareTo(object obj)
        {
            return obj is UccChatMessage other ? Timestamp.CompareTo(other.Timestamp) : 1;
        }
    }
}
