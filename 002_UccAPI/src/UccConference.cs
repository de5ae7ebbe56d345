/*
 * Tracks conference rooms and their participants as the server reports them.
 * UccConferenceCallInternal is built from a UCI ConferenceCall and refreshed in place by Update.
 * UccConferenceRoomInternal keeps these participants twice: in a dictionary keyed by UCI call id,
 * and in a list in join order. AddConferenceCall and RemoveConferenceCall change both together.
 * UccConferenceCall copies an internal participant's values into a read-only object for the
 * client.
 */
using System.Collections.Generic;

namespace UccAPI
{
    /// <summary>
    /// A participant of a conference room as the server reports it; updated in place.
    /// The conference call id is the UCI call id of the participant's call.
    /// </summary>
    internal class UccConferenceCallInternal
    {
        internal UccConferenceCallInternal(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
        {
            // The constructor hands off to Update, so creating and refreshing a participant fill
            // the same fields in the same way.
            Update(conferenceCall);
        }

        internal void Update(de.cyteren.integration.uci.java.v30.types.ConferenceCall conferenceCall)
        {
            UciCallId = conferenceCall.getId();
            RoomId = conferenceCall.getRoomId();
            CallState = UccUtils.ConvertCallState(conferenceCall.getState());
            // A null number or name becomes an empty string, so ToString and client code never get
            // null from these two properties.
            PhoneNumber = conferenceCall.getNumber() ?? string.Empty;
            Name = conferenceCall.getName() ?? string.Empty;
            IsMuted = conferenceCall.isMuted();
            IsListening = conferenceCall.isListening();
            WantsToTalk = conferenceCall.isWantsToTalk();
            IsAdmin = conferenceCall.isAdmin();
        }

        internal string UciCallId { get; private set; }
        internal string RoomId { get; private set; }
        internal UccCallState CallState { get; private set; }
        internal string PhoneNumber { get; private set; }
        internal string Name { get; private set; }
        internal bool IsMuted { get; private set; }
        internal bool IsListening { get; private set; }
        internal bool WantsToTalk { get; private set; }
        internal bool IsAdmin { get; private set; }
    }

    /// <summary>
    /// A conference room with its participants, kept by id and in the order they joined.
    /// </summary>
    internal class UccConferenceRoomInternal
    {
        /// <summary>
        /// Holds the same objects as DictionaryConfCalls, but in join order. Changing
        /// DictionaryConfCalls directly, outside the two methods below, leaves this list out of
        /// step with it.
        /// </summary>
        private readonly List<UccConferenceCallInternal> m_conferenceCalls = new List<UccConferenceCallInternal>();

        internal UccConferenceRoomInternal(string roomId)
        {
            RoomId = roomId;
            DictionaryConfCalls = new Dictionary<string, UccConferenceCallInternal>();
        }

        internal string RoomId { get; }

        internal Dictionary<string, UccConferenceCallInternal> DictionaryConfCalls { get; }

        internal IEnumerable<UccConferenceCallInternal> ConferenceCalls => m_conferenceCalls;

        internal bool HasCalls => m_conferenceCalls.Count != 0;

        /// <summary>A call id already in the room replaces the earlier participant.</summary>
        internal void AddConferenceCall(UccConferenceCallInternal conferenceCall)
        {
            // Removing the id first drops the old object from both collections and moves a
            // re-added call id to the end of the join order. For example, adding A, then B, then A
            // again leaves the order B, A, with the newer A object.
            RemoveConferenceCall(conferenceCall.UciCallId);
            m_conferenceCalls.Add(conferenceCall);
            DictionaryConfCalls[conferenceCall.UciCallId] = conferenceCall;
        }

        internal void RemoveConferenceCall(string uciCallId)
        {
            UccConferenceCallInternal conferenceCall;
            // An unknown call id leaves both collections unchanged and raises no error.
            if (DictionaryConfCalls.TryGetValue(uciCallId, out conferenceCall))
            {
                DictionaryConfCalls.Remove(uciCallId);
                m_conferenceCalls.Remove(conferenceCall);
            }
        }
    }

    /// <summary>
    /// Snapshot of a conference participant for the client.
    /// </summary>
    public class UccConferenceCall
    {
        internal UccConferenceCall(UccConferenceCallInternal conferenceCall)
        {
            // Values are copied once here, so a later Update on the internal participant does not
            // change this snapshot.
            UciCallId = conferenceCall.UciCallId;
            RoomId = conferenceCall.RoomId;
            CallState = conferenceCall.CallState;
            PhoneNumber = conferenceCall.PhoneNumber;
            Name = conferenceCall.Name;
            IsMuted = conferenceCall.IsMuted;
            IsListening = conferenceCall.IsListening;
            WantsToTalk = conferenceCall.WantsToTalk;
            IsAdmin = conferenceCall.IsAdmin;
        }

        public override string ToString()
        {
            return $"{UciCallId} in room {RoomId}: {CallState} {PhoneNumber} ({Name})";
        }

        public string UciCallId { get; }
        public string RoomId { get; }
        public UccCallState CallState { get; }
        public string PhoneNumber { get; }
        public string Name { get; }
        public bool IsMuted { get; }
        public bool IsListening { get; }
        public bool WantsToTalk { get; }
        public bool IsAdmin { get; }
    }
}
