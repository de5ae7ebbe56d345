namespace UccAPI
{
    /// <summary>
    /// The chat client logged in or out, or its own presence changed.
    /// </summary>
    public delegate void OnChatClientLoginEventHandler(bool isLoggedIn, string loginId, string xmppDomain, UccXmppPresenceState presenceState, string presenceMessage);

    /// <summary>
    /// A peer was added to the chat history database.
    /// </summary>
    public delegate void NewChatHistoryBuddyHandler(UccChatHistoryBuddy newBuddy);

    /// <summary>
    /// A session with the buddy of this key was added to the chat history database.
    /// </summary>
    public delegate void NewChatHistorySessionHandler(long buddyKey);

    /// <summary>
    /// A message was added to the session of this key.
    /// </summary>
    public delegate void NewChatHistoryMessageHandler(long sessionKey);

    /// <summary>
    /// The chat history database was opened (true) or closed (false).
    /// </summary>
    public delegate void ChatHistoryLoadedHandler(bool isOpen);

    /// <summary>
    /// A chat history import has ended; path is empty when the user cancelled.
    /// </summary>
    public delegate void ChatHistoryImportedHandler(string path, long importedFileCount, long failedFileCount, long importedMessagesCount);

    /// <summary>
    /// A peer offers (enable true) or withdraws (false) a remote control session.
    /// </summary>
    public delegate void RemoteControlRequestFromPeer(string jabberId, bool enable);

    public delegate void MouseMovedEventFromRemoteHandler(int xPos, int yPos);

    public delegate void MouseButtonEventFromRemoteHandler(int xPos, int yPos, UccMouseButton buttonIndex, bool buttonDown);

    public delegate void MouseWheelEventFromRemoteHandler(int deltaX, int deltaY);

    public delegate void KeypressEventFromRemoteHandler(bool keyPressed, uint wParam, uint lParam, string character, uint modifierFlags);

    public delegate void CommandEventFromRemoteHandler(string commandName);
}
