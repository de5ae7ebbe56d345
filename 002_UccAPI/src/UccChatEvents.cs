/*
 * Event objects the chat side of the API hands to its listeners: a received message, a change in a
 * chat session, an offered or finished file transfer, a general error and a roster presence
 * change. Each constructor passes its own fixed UccEventType and UccEventTypeFilter to
 * UccEventBase and stores its arguments in get-only properties. Only the error event derives a
 * value, choosing between a localized and a plain text when it is built. The session event has two
 * constructors, and the one for participant lists chains to the general one.
 */
using System.Collections.Generic;

namespace UccAPI
{
    public class UccChatMessageEvent : UccEventBase
    {
        /// <summary>
        /// Every argument is stored as given. A null chatMessage is not checked for here.
        /// </summary>
        public UccChatMessageEvent(UccChatMessage chatMessage, bool showChatTab, bool isError, int errorCode, bool isMultiUserChat, bool wasCarbonCopy)
            : base(UccEventType.ChatMessageReceived, UccEventTypeFilter.Chat)
        {
            ChatMessage = chatMessage;
            ShowChatTab = showChatTab;
            IsError = isError;
            ErrorCode = errorCode;
            IsMultiUserChat = isMultiUserChat;
            WasCarbonCopy = wasCarbonCopy;
        }

        public UccChatMessage ChatMessage { get; }
        public bool ShowChatTab { get; }
        public bool IsError { get; }
        /// <summary>XMPP error code of a message that could not be delivered (503: no connection).</summary>
        public int ErrorCode { get; }
        public bool IsMultiUserChat { get; }
        public bool WasCarbonCopy { get; }
    }

    public class UccChatSessionEvent : UccEventBase
    {
        /// <summary>
        /// Participants starts as an empty list here, so readers of other session events can
        /// enumerate it without a null check.
        /// </summary>
        public UccChatSessionEvent(string sessionId, UccChatSessionInfo sessionInfo, bool outbound, bool showChatTab, bool isMultiUserChat,
                                   string jabberId, string displayName, string subject, bool wasCarbonCopy)
            : base(UccEventType.ChatSessionStateChanged, UccEventTypeFilter.Chat)
        {
            SessionId = sessionId;
            SessionInfo = sessionInfo;
            Outbound = outbound;
            ShowChatTab = showChatTab;
            IsMultiUserChat = isMultiUserChat;
            JabberId = jabberId;
            DisplayName = displayName;
            Subject = subject;
            WasCarbonCopy = wasCarbonCopy;
            Participants = new List<UccMultiuserChatParticipant>();
        }

        /// <summary>
        /// The participants of a multi user chat (SessionInfo MultiUserChatParticipants).
        /// </summary>
        public UccChatSessionEvent(string sessionId, UccChatSessionInfo sessionInfo, List<UccMultiuserChatParticipant> participants)
            : this(sessionId, sessionInfo, false, false, true, string.Empty, string.Empty, string.Empty, false)
        {
            // A null list becomes an empty one, which keeps Participants non-null for every event
            // built by either constructor.
            Participants = participants ?? new List<UccMultiuserChatParticipant>();
        }

        public string SessionId { get; }
        public UccChatSessionInfo SessionInfo { get; }
        public bool Outbound { get; }
        public bool ShowChatTab { get; }
        public bool IsMultiUserChat { get; }
        public string JabberId { get; }
        public string DisplayName { get; }
        public string Subject { get; }
        public bool WasCarbonCopy { get; }
        /// <summary>
        /// The list itself is handed out, not a copy, so changes made by one listener are visible
        /// to others reading the same event.
        /// </summary>
        public List<UccMultiuserChatParticipant> Participants { get; }
    }

    public class UccFileReceiveRequestEvent : UccEventBase
    {
        /// <summary>
        /// The file is not on disk yet when this event is raised. FilePath holds only the name the
        /// sender offered.
        /// </summary>
        public UccFileReceiveRequestEvent(string filePath, string description, string streamID, string sender)
            : base(UccEventType.FileTransferRequested, UccEventTypeFilter.Chat)
        {
            FilePath = filePath;
            Description = description;
            StreamID = streamID;
            Sender = sender;
        }

        /// <summary>Name of the offered file as the sender gave it.</summary>
        public string FilePath { get; }
        public string Description { get; }
        /// <summary>Key for AcceptFile and RejectFile.</summary>
        public string StreamID { get; }
        public string Sender { get; }
    }

    public class UccFileTransmitEvent : UccEventBase
    {
        /// <summary>
        /// Used for both directions. Outbound tells which side sent the file, and Peer the other
        /// side of the transfer.
        /// </summary>
        public UccFileTransmitEvent(string filePath, string peer, bool outbound, UccFileTransferResult result)
            : base(UccEventType.FileTransferCompleted, UccEventTypeFilter.Chat)
        {
            FilePath = filePath;
            Peer = peer;
            Outbound = outbound;
            Result = result;
        }

        public string FilePath { get; }
        public string Peer { get; }
        public bool Outbound { get; }
        public UccFileTransferResult Result { get; }
    }

    public class UccGenericErrorEvent : UccEventBase
    {
        /// <param name="errorCode">Code the client tells some errors apart by</param>
        /// <param name="errorMessage">Text for the log, shown when the resource is missing</param>
        /// <param name="resourceId">Key of the localized text shown to the user</param>
        public UccGenericErrorEvent(int errorCode, string errorMessage, string resourceId)
            : base(UccEventType.GenericErrorOccured, UccEventTypeFilter.Error)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            ResourceId = resourceId;
            // GetString answers an unknown key with the key itself: then the plain text is shown.
            var localized = UccUtils.GetString(resourceId);
            // With resourceId "ErrNoConnection" and errorMessage "No connection": if GetString
            // returns "ErrNoConnection" or an empty string, the user sees "No connection". If it
            // returns a translated text, that text is shown instead. ErrorMessage always keeps the
            // plain text for the log.
            LocalizedErrorMessage = string.IsNullOrEmpty(localized) || localized == resourceId ? errorMessage : localized;
        }

        public int ErrorCode { get; }
        public string ErrorMessage { get; }
        public string ResourceId { get; }
        public string LocalizedErrorMessage { get; }
    }

    /// <summary>A contact of the roster changed its chat presence.</summary>
    public class UccContactPresenceStateChangedEvent : UccEventBase
    {
        /// <summary>
        /// Carries only the JabberID; listeners look up the new presence themselves.
        /// </summary>
        public UccContactPresenceStateChangedEvent(string jabberId)
            : base(UccEventType.UccContactPresenceStateChangedEvent, UccEventTypeFilter.Buddy)
        {
            JabberId = jabberId;
        }

        public string JabberId { get; }
    }
}
