using org.jivesoftware.smackx.muc;

namespace UccAPI
{
    /// <summary>
    /// A persistent chat room on the server, or the room that belongs to a group of the PBX roster.
    /// </summary>
    public class UccChatRoomInfo
    {
        internal UccChatRoomInfo(RoomInfo roomInfo, string name)
        {
            JabberId = roomInfo.getRoom();
            Name = name;
            IsPersistent = roomInfo.isPersistent();
            RosterGroupName = string.Empty;
        }

        internal UccChatRoomInfo(string jabberId, string name, string rosterGroupName)
        {
            JabberId = jabberId;
            Name = name;
            IsPersistent = true;
            RosterGroupName = rosterGroupName;
        }

        /// <summary>JabberID of the room, name@chatrooms.domain.</summary>
        public string JabberId { get; }

        public string Name { get; }

        public bool IsPersistent { get; }

        /// <summary>The roster group the room stands for; empty for a room that exists on the server.</summary>
        public string RosterGroupName { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
