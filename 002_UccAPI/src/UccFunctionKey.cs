/*
 * Data types for function keys: the key with its phone numbers and picture hash, the user state it
 * shows, the keys found by one search, and two events that carry a key or a search result through
 * the event queue. Both events use the FunctionKeys group, so a handler registered with that
 * filter gets state changes and search results alike and has to tell them apart by EventType.
 */
using System.Collections.Generic;

namespace UccAPI
{
    public enum UccFunctionKeyType
    {
        /// <summary>A user of the PBX; the key's Id is the user's number.</summary>
        UCCFunctionKeyPersonal,
        UCCFunctionKeyGroup,
        UCCFunctionKeyNumber
    }

    /// <summary>What a function key shows about its user.</summary>
    public class UccFunctionKeyUserState
    {
        /// <summary>
        /// A key starts with unknown telephony state, unavailable chat presence and both flags
        /// false, so it shows no presence until the server reports one.
        /// </summary>
        public UccFunctionKeyUserState()
        {
            TelephonyState = UccTelephonyUserState.Unknown;
            ChatPresence = UccXmppPresenceState.Unavailable;
            ChatPresenceMessage = string.Empty;
        }

        public UccTelephonyUserState TelephonyState { get; set; }
        public UccXmppPresenceState ChatPresence { get; set; }
        public string ChatPresenceMessage { get; set; }
        public bool DoNotDisturb { get; set; }
        public bool RedirectAlways { get; set; }
    }

    /// <summary>A function key (busy lamp field) for a user, a group or a number.</summary>
    public class UccFunctionKey
    {
        /// <summary>
        /// Every string starts empty and UserState starts as its own fresh instance, so ToString
        /// and comparisons need no null checks unless a setter is later given null.
        /// </summary>
        public UccFunctionKey()
        {
            Id = string.Empty;
            Name = string.Empty;
            JabberId = string.Empty;
            InternalPhone = string.Empty;
            Phone = string.Empty;
            Phone2 = string.Empty;
            MobilePhone = string.Empty;
            HomePhone = string.Empty;
            ImageHash = string.Empty;
            UserState = new UccFunctionKeyUserState();
        }

        public string Id { get; set; }
        public UccFunctionKeyType KeyType { get; set; }
        public string Name { get; set; }
        public string JabberId { get; set; }
        public string InternalPhone { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string MobilePhone { get; set; }
        public string HomePhone { get; set; }
        /// <summary>Hash of the user's picture, see UccPhoneClient.GetImageOfHash.</summary>
        public string ImageHash { get; set; }
        public UccFunctionKeyUserState UserState { get; set; }

        public override string ToString()
        {
            return $"{KeyType} {Id} {Name} {JabberId}";
        }
    }

    /// <summary>The function keys found by one search.</summary>
    public class UccFunctionKeySearchResult
    {
        /// <summary>
        /// A null list becomes an empty one, so FunctionKeys is never null; a given list is kept by
        /// reference, so later changes to it show through here.
        /// </summary>
        public UccFunctionKeySearchResult(string searchId, List<UccFunctionKey> functionKeys)
        {
            SearchId = searchId;
            FunctionKeys = functionKeys ?? new List<UccFunctionKey>();
        }

        public string SearchId { get; }
        public List<UccFunctionKey> FunctionKeys { get; }
    }

    /// <summary>The state of a function key changed.</summary>
    public class UccFunctionKeyStateEvent : UccEventBase
    {
        /// <summary>
        /// Sent under the FunctionKeys group, so it reaches handlers registered for that group or
        /// for all groups.
        /// </summary>
        public UccFunctionKeyStateEvent(UccFunctionKey functionKey) : base(UccEventType.FunctionKeyState, UccEventTypeFilter.FunctionKeys)
        {
            FunctionKey = functionKey;
        }

        public UccFunctionKey FunctionKey { get; }
    }

    /// <summary>Result of SearchFunctionKeysByJabberIdAsync.</summary>
    public class UccSearchFunctionKeyAsyncEvent : UccEventBase
    {
        /// <summary>
        /// Reported as UserWithFunctionKeyChanged rather than a type of its own, so a handler
        /// switching on EventType must treat that value as a search result, not as a key state.
        /// </summary>
        public UccSearchFunctionKeyAsyncEvent(UccFunctionKeySearchResult searchResult) : base(UccEventType.UserWithFunctionKeyChanged, UccEventTypeFilter.FunctionKeys)
        {
            SearchResult = searchResult;
        }

        public UccFunctionKeySearchResult SearchResult { get; }
    }
}
