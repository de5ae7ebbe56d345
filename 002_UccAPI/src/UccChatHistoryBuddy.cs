/*
 * Serializable record of a chat-history participant that displays as its Name, falling back to the
 * JabberId, and sorts buddies with key -1 ahead of all others, then by display text.
 */
using System;
using System.Runtime.Serialization;

namespace UccAPI
{
    [DataContract(Name = "UccChatHistoryBuddy")]
    public class UccChatHistoryBuddy : IComparable
    {
        public UccChatHistoryBuddy(
            long buddyKey,
            string jabberId,
            string name,
            bool isSelf)
        {
            this.BuddyKey = buddyKey;
            this.JabberId = jabberId;
            this.Name = name;
            this.IsSelf = isSelf;
        }

        [DataMember]
        public long BuddyKey { get; set; }

        [DataMember]
        public string JabberId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool IsSelf { get; set; }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.Name))
                return this.JabberId;

            return this.Name;
        }

        #region IComparable

        /// <summary>
        /// Compares the buddy to another buddy.
        /// </summary>
        public int CompareTo(object obj)
        {
            UccChatHistoryBuddy other = obj as UccChatHistoryBuddy;
            bool otherFirst = other != null && other.BuddyKey == -1;
            // Example: this key -1 and other key 7 gives true != false, so -1 puts this first; if
            // both or neither key is -1, the display strings decide.
            if ((this.BuddyKey == -1) != otherFirst)
                return this.BuddyKey == -1 ? -1 : 1;

            return this.ToString().CompareTo(obj.ToString());
        }

        #endregion

    }
}
