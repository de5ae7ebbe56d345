namespace UccAPI
{
    /// <summary>
    /// Own and peer chat presence. Two names for one value are the spellings different callers use;
    /// the uc* names label separate cases of one switch in the client, so they stay distinct values.
    /// </summary>
    public enum UccXmppPresenceState
    {
        ucXmppPresenceStateDefault = 0,
        Unavailable = 1,
        ucXmppPresenceStateUnknown = Unavailable,
        Available = 2,
        ucXmppPresenceStateOnline = Available,
        DoNotDisturb = 3,
        ucXmppPresenceStateDnd = DoNotDisturb,
        AppearOffline = 4
    }

    /// <summary>
    /// What a chat session event reports.
    /// </summary>
    public enum UccChatSessionInfo
    {
        SessionCreated,
        Began = SessionCreated,
        SessionReOpened,
        SessionClosed,
        Terminated = SessionClosed,
        ReceiveComposingNotification,
        ReceiveIdleNotification,
        MultiUserChatParticipants,
        PeerJoinedMultiUserChat,
        PeerLeftMultiUserChat,
        SubjectChanged
    }

    /// <summary>
    /// Outcome of a file transfer. The order is the one of Smack's FileTransfer.Status, whose
    /// ordinal() is cast onto this enum; Ok and Cancel are the client's names for two of them.
    /// </summary>
    public enum UccFileTransferResult
    {
        Error,
        Initial,
        NegotiatingTransfer,
        Refused,
        NegotiatingStream,
        Negotiated,
        InProgress,
        Complete,
        Ok = Complete,
        Cancelled,
        Cancel = Cancelled
    }

    public enum UccMouseButton
    {
        UccMouseButtonLeft,
        UccMouseButtonRight,
        UccMouseButtonMiddle
    }

    /// <summary>
    /// Kinds of the remote control extension's event element.
    /// </summary>
    public enum CyterenRemotecontrolEventType
    {
        MouseMovedEvent,
        MouseButtonEvent,
        MouseWheelEvent,
        KeypressEvent,
        CommandEvent
    }

    /// <summary>
    /// Requests on the remote control publish-subscribe node (XEP-0060).
    /// </summary>
    public enum CyterenPubSubRequestType
    {
        CreateNode,
        DeleteNode,
        Subsribe,
        Unsubscribe,
        Publish
    }

    /// <summary>
    /// File kinds a skin category holds, taken from the file extension.
    /// </summary>
    public enum UccSkinElementType
    {
        UccSkinElementUnknown,
        UccSkinElementPng,
        UcSkinElementGif,
        UccSkinElementIco,
        UccSkinElementJpg,
        UccSkinElementSvg
    }

    /// <summary>
    /// LED colour of a function key on a desk phone's key expansion; no caller names a value yet.
    /// </summary>
    public enum UccSnomD7Color
    {
    }

    /// <summary>
    /// Named skin colours: looked up in the selected skin's colour list by name (GetColor), or
    /// used directly as the colour of the same name.
    /// </summary>
    public enum UccColors
    {
        White,
        HighContrast,
        NETWORKCONNECTICONCONNECTING,
        CAMERASELECTIONMOUSEOVER,
        CAMERASELECTIONBORDER
    }
}
