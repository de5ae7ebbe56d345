using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using NLog;
using org.jivesoftware.smack;
using org.jivesoftware.smack.filter;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.jivesoftware.smackx;
using org.jivesoftware.smackx.filetransfer;
using org.jivesoftware.smackx.forward;
using org.jivesoftware.smackx.muc;
using org.jivesoftware.smackx.packet;
using org.jivesoftware.smackx.provider;
using org.jivesoftware.smackx.pubsub;
using org.jivesoftware.smackx.receipts;
using org.jivesoftware.smackx.search;
using Exception = System.Exception;
using HostedRoom = org.jivesoftware.smackx.muc.HostedRoom;
using MessageType = org.jivesoftware.smack.packet.Message.Type;

namespace UccAPI
{
    /// <summary>
    /// XMPP based chat client. See RFC 3920 Extensible Messaging and Presence Protocol (XMPP): Core
    /// </summary>
    public class UccChatClient : UccSequentialActionProcessor,
                                 ConnectionListener, PacketListener, PacketFilter, ChatManagerListener, ReceiptReceivedListener, InvitationListener, FileTransferListener
    {
        /// <summary>
        /// Chosen once in the constructor and used for all instance logging. Headless clients log
        /// under the server connection's logger name, all others under this class's logger.
        /// </summary>
        private readonly Logger m_logger;
        /// <summary>
        /// Static logger used by LogPacket, which is static and so cannot reach the per-instance
        /// m_logger.
        /// </summary>
        private static readonly Logger m_staticLogger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serializes Login and Logout, which hold this lock for their whole body, so that one
        /// connection is torn down and the next one built without interleaving. Login calls Logout
        /// while already holding the lock, which works because C# locks are re-entrant on the same
        /// thread.
        /// </summary>
        private readonly object m_xmppConnectionLock = new object();
        /// <summary>
        /// Settings of the current or last login, null until the first Login. Login compares them
        /// to decide whether the open connection can be reused, and the ping timer replays them for
        /// an automatic re-login after a missed ping.
        /// </summary>
        private UccConnectionSettings m_connectionSettings;
        /// <summary>
        /// Kept only so that an automatic re-login from the ping timer passes the same
        /// authentication choice to GetXmppSecret as the original login did.
        /// </summary>
        private bool m_isServerUsingActiveDirectoryAuthentication;

        /// <summary>
        /// Name of the multi user chat service
        /// </summary>
        private const string ChatRoomServiceName = "chatrooms";

        /// <summary>
        /// Log XMPP packets
        /// </summary>
        internal static bool LogXmppMessages = false;

        /// <summary>
        /// Keep chat message bodies in logged XMPP packets
        /// </summary>
        internal static bool LogChatMessageBody = false;

        /// <summary>
        /// Stores chat messages
        /// </summary>
        public UccChatHistoryManager ChatHistoryManager;

        /// <summary>
        /// Manages the roster
        /// </summary>
        public UccRosterManager RosterManager;

        /// <summary>
        /// My own presence text
        /// </summary>
        public string OwnPresenceMessage { get; private set; } = string.Empty;

        /// <summary>
        /// Presence text sent with the unavailable presence at logout
        /// </summary>
        public string OwnOfflineMessage { get; set; } = string.Empty;

        /// <summary>
        /// Did the connection break (instead of being closed by logout)? Cleared by the next login
        /// </summary>
        public bool IsConnectionClosedOnError { get; private set; }

        /// <summary>
        /// The real XMPP connection 
        /// </summary>
        private XMPPConnection m_xmppConnection;

        /// <summary>
        /// Manages live chat sessions
        /// </summary>
        private ChatManager m_chatManager;

        /// <summary>
        /// Notifies peers about own chat states (e.g. typing)
        /// </summary>
        private ChatStateManager m_chatStateManager;

        /// <summary>
        /// Manages file transfers
        /// </summary>
        private FileTransferManager m_fileTransferManager;

        /// <summary>
        /// Allows sending chat message receipts
        /// </summary>
        private DeliveryReceiptManager m_deliveryReceiptManager;
        
        /// <summary>
        /// Collects items to be transmitted
        /// </summary>
        private readonly Queue<UccFileTransmitInfo> m_fileTransmitQueue = new Queue<UccFileTransmitInfo>();

        /// <summary>
        /// Known chat sessions
        /// </summary>
        private readonly Dictionary<string, UccChatSession> m_jabberIdToChatSessions;
        /// <summary>
        /// Holds the same session objects as m_jabberIdToChatSessions, keyed by session ID for
        /// calls coming from the UI. Both maps are changed together, always under the lock on
        /// m_jabberIdToChatSessions, and that one lock is also taken for lookups in this map.
        /// </summary>
        private readonly Dictionary<string, UccChatSession> m_sessionIdToChatSessions;

        /// <summary>
        /// Known file transfers
        /// </summary>
        private readonly Dictionary<string, FileTransferRequest> m_pendingFileTransferRequests = new Dictionary<string, FileTransferRequest>();

        /// <summary>
        /// Peers we subscribed to for remote control invitations
        /// </summary>
        private readonly HashSet<string> m_remoteControlItemSubscriptions = new HashSet<string>();

        /// <summary>
        /// Packet ID of the XMPP ping whose result is awaited
        /// </summary>
        private string m_awaitedXmppPingResultPacketId = string.Empty;

        /// <summary>
        /// Time the last XMPP ping was sent to the server
        /// </summary>
        private DateTime m_lastXmppPingToServerTimestamp = DateTime.MinValue;

        /// <summary>
        /// Own current presence state
        /// </summary>
        private UccXmppPresenceState m_ownPresenceState;

        /// <summary>
        /// Own current presence state
        /// </summary>
        public UccXmppPresenceState OwnPresenceState => IsLoggedIn ? m_ownPresenceState : UccXmppPresenceState.Unavailable;

        /// <summary>
        /// Timer for synchronizing chat history with server
        /// </summary>
        private Timer m_syncChatHistoryTimer;

        /// <summary>
        /// Timer for timeout checks
        /// </summary>
        private Timer m_syncChatHistoryWaitForResponsesTimer;

        /// <summary>
        /// Timer for sending pings
        /// </summary>
        private Timer m_sendXmppPingToServerTimer;

        /// <summary>
        /// Synchronize collection lists: outstanding requests
        /// </summary>
        private readonly ConcurrentDictionary<string, IqCollectionListRequest> m_syncRunningCollectionListRequests = new ConcurrentDictionary<string, IqCollectionListRequest>();

        /// <summary>
        /// Synchronize collections: outstanding requests
        /// </summary>
        private readonly ConcurrentDictionary<string, IqCollectionRetrieveRequest> m_syncRunningCollectionRetrieveRequests = new ConcurrentDictionary<string, IqCollectionRetrieveRequest>();

        /// <summary>
        /// Display name (use user's full name or own XMPP login ID as fallback)
        /// </summary>
        internal string OwnDisplayName { get; private set; }

        /// <summary>
        /// Domain name of XMPP server
        /// </summary>
        internal string OwnXmppDomain { get; private set; }

        /// <summary>
        /// Nickname to be used in multi user chats
        /// </summary>
        internal string OwnMultiUserChatNickName { get; private set; }

        /// <summary>
        /// Own JabberID in form loginid@server
        /// </summary>
        public string OwnJabberId { get; private set; }

        /// <summary>
        /// Own full JabberID in form loginid@server/resource
        /// </summary>
        public string OwnFullJabberId { get; private set; }

        /// <summary>
        /// Own XMPP presence priority (-1..127)
        /// </summary>
        internal int OwnPresencePriority { get; private set; }

        /// <summary>
        /// Can we use chat?
        /// </summary>
        internal bool IsChatAllowed => OwnPresencePriority >= 0 && m_ownPresenceState != UccXmppPresenceState.DoNotDisturb;

        /// <summary>
        /// Is this client running without GUI?
        /// </summary>
        internal bool IsHeadlessClient { get; }

        /// <summary>
        /// Reference to the global server connection
        /// </summary>
        internal UccServerConnection ServerConnection { get; }

        /// <summary>
        /// Allow sanity checks to be made from outside
        /// </summary>
        internal XMPPConnection OpenFireConnection => m_xmppConnection;

        /// <summary>
        /// Is the chat client available?
        /// </summary>
        public bool IsLoggedIn
        {
            get => m_isLoggedIn;
            set
            {
                // Every assignment raises the login event, even when the value does not change, so
                // listeners see each login, logout, reconnect and failure path. The state passed
                // is read through OwnPresenceState, which reports Unavailable once this flag is
                // false.
                m_isLoggedIn = value;
                SendOnChatClientLoggedInEvent(OwnPresenceState, OwnPresenceMessage);
            }
        }
        private bool m_isLoggedIn;
        /// <summary>
        /// Raised through SendOnChatClientLoggedInEvent whenever IsLoggedIn is assigned, after each
        /// presence change in SetOwnPresence, and once more with Unavailable during Logout.
        /// </summary>
        public event OnChatClientLoginEventHandler ChatCliengLoggedInEvent;

        /// <summary>
        /// Are chat messages stored?
        /// </summary>
        public bool ChatHistoryEnabled
        {
            get => ChatHistoryManager.UseChatHistory;
            set
            {
                // Assigning the value the manager already holds does nothing, so repeated toggles
                // neither reopen nor close the database.
                if (ChatHistoryManager.UseChatHistory == value)
                {
                    return;
                }

                // The flag is stored before the identity checks below. Enabling history before the
                // first login therefore only switches the flag on, and Login later opens the
                // database through OpenDatabase.
                ChatHistoryManager.UseChatHistory = value;
                if (value)
                {
                    // Without an own JID and a display name there is no database to open yet;
                    // Login fills in both before it opens the history.
                    if (string.IsNullOrEmpty(OwnJabberId))
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(OwnDisplayName))
                    {
                        return;
                    }

                    ChatHistoryManager.OpenDatabaseAsync(OwnJabberId, OwnDisplayName);
                }
                else
                {
                    // Disabling closes the database asynchronously. UseChatHistory is already
                    // false at this point, so archive responses that arrive meanwhile are dropped
                    // by the sync handlers.
                    ChatHistoryManager.CloseDatabaseAsync();
                }
            }
        }

        /// <summary>
        /// New buddy added
        /// </summary>
        public event NewChatHistoryBuddyHandler NewChatHistoryBuddyEvent;

        /// <summary>
        /// New session added
        /// </summary>
        public event NewChatHistorySessionHandler NewChatHistorySessionEvent;

        /// <summary>
        /// New message added
        /// </summary>
        public event NewChatHistoryMessageHandler NewChatHistoryMessageEvent;

        /// <summary>
        /// Chat history database loaded
        /// </summary>
        public event ChatHistoryLoadedHandler ChatHistoryLoadedEvent;

        /// <summary>
        /// Chat history database import
        /// </summary>
        public event ChatHistoryImportedHandler ChatHistoryImportedEvent;

        /// <summary>
        /// Peer wants to remote control
        /// </summary>
        public event RemoteControlRequestFromPeer ReceivedRemoteControlRequestFromPeer;

        /// <summary>
        /// Mouse movement
        /// </summary>
        internal event MouseMovedEventFromRemoteHandler RemoteControlMouseMovedEvent;

        /// <summary>
        /// Mouse button
        /// </summary>
        internal event MouseButtonEventFromRemoteHandler RemoteControlMouseButtonEvent;

        /// <summary>
        /// Mouse wheel
        /// </summary>
        internal event MouseWheelEventFromRemoteHandler RemoteControlMouseWheelEvent;

        /// <summary>
        /// Keyboard input at caller
        /// </summary>
        internal event KeypressEventFromRemoteHandler RemoteControlKeypressEvent;

        /// <summary>
        /// Command input at caller
        /// </summary>
        public event CommandEventFromRemoteHandler RemoteControlCommandEvent;
        
        /// <summary>
        /// Prototype for a chat client constructor
        /// </summary>
        /// <param name="serverConnection">Connection to remote UcServer</param>
        internal UccChatClient(UccServerConnection serverConnection)
        {
            ServerConnection = serverConnection;
            IsHeadlessClient = serverConnection.IsHeadlessClient;
            // The headless flag is copied from the server connection once and never changes
            // afterwards; it decides which logger name is used.
            if (IsHeadlessClient)
            {
                m_logger = LogManager.GetLogger(serverConnection.LoggerName);
            }
            else
            {
                m_logger = LogManager.GetCurrentClassLogger();
            }
            m_jabberIdToChatSessions = new Dictionary<string, UccChatSession>();
            m_sessionIdToChatSessions = new Dictionary<string, UccChatSession>();
            // Identity strings start empty rather than null, so the IsNullOrEmpty checks in
            // ChatHistoryEnabled and the comparisons in chatCreated and
            // OnCyterenPubSubEventReceived work before any login.
            OwnMultiUserChatNickName = string.Empty;
            OwnDisplayName = string.Empty;
            OwnXmppDomain = string.Empty;
            OwnJabberId = string.Empty;
            OwnFullJabberId = string.Empty;
            // Both managers are created once per client and live until Dispose. Login and Logout
            // only open and close the history database and initialize and uninitialize the roster
            // manager.
            ChatHistoryManager = new UccChatHistoryManager(this);
            RosterManager = new UccRosterManager(this);
        }

        /// <summary>
        /// Free all resources
        /// </summary>
        public void Dispose()
        {
            // Disposes the two managers before the base processor. It does not call Logout, so an
            // open XMPP connection is left for the caller to close first.
            ChatHistoryManager.Dispose();
            RosterManager.Dispose();
            base.Dispose();
        }
        #region Login and Logout


        /// <summary>
        /// Connect to openfire server
        /// </summary>
        /// <param name="settings">Shared server endpoint</param>
        /// <param name="ownPresenceState">Own current presence state</param>
        /// <param name="priority">Own chat presence priority (-1..127)</param>
        /// <param name="ownPresenceMessage">Own current presence message</param>
        /// <param name="ownUserName">Display name</param>
        /// <param name="serverIsUsingActiveDirectoryAuthentication">Does the UCServer use Active Directory authentication for XMPP connections?</param>
        internal void LoginAsync(UccConnectionSettings settings, UccXmppPresenceState ownPresenceState, int priority, string ownPresenceMessage, string ownUserName, bool serverIsUsingActiveDirectoryAuthentication)
        {
            // Only hands Login to EnqueueSequentialAction and returns at once. Failures are logged
            // inside Login and end with IsLoggedIn false; they are not reported back to this
            // caller.
            EnqueueSequentialAction(() => Login(settings, ownPresenceState, priority, ownPresenceMessage, ownUserName, serverIsUsingActiveDirectoryAuthentication), "Chat Login");
        }
        /// <summary>
        /// Builds a complete connection in a fixed order: reuse check, teardown of any earlier
        /// login, identity setup, connect and authenticate, listener and parser registration,
        /// roster, carbons, presence, remote-control node, and finally the ping timer. The last
        /// assignment to IsLoggedIn is what announces success to listeners.
        /// </summary>
        private void Login(UccConnectionSettings settings, UccXmppPresenceState ownPresenceState, int priority, string ownPresenceMessage, string ownUserName, bool serverIsUsingActiveDirectoryAuthentication)
        {
            lock (m_xmppConnectionLock)
            {
                m_logger.Trace("");
                try
                {
                    // An existing authenticated connection is kept only when host, login ID and
                    // password all match the previous settings. In that case only presence is
                    // updated, and no listener, timer or parser is registered again.
                    if (m_xmppConnection != null && m_xmppConnection.isConnected() && m_xmppConnection.isAuthenticated())
                    {
                        // Reuse connection
                        if (settings.NetworkHost == m_connectionSettings.NetworkHost &&
                            settings.LoginId == m_connectionSettings.LoginId &&
                            UcClient.PasswordEncryption.AreSeucreStringsEqual(settings.SecurePassword, m_connectionSettings.SecurePassword))
                        {
                            m_logger.Info("Keep chat session running, just update own presence");
                            SetOwnPresence(ownPresenceState, priority, ownPresenceMessage);
                            return;
                        }
                    }

                    // Any stored settings mean an earlier login attempt, possibly to another
                    // account or host. The old connection, timers and listeners are torn down
                    // first; Logout copes with a connection that is already null.
                    if (m_connectionSettings != null)
                    {
                        // Logout as other user
                        Logout();
                    }

                    m_connectionSettings = settings;
                    m_isServerUsingActiveDirectoryAuthentication = serverIsUsingActiveDirectoryAuthentication;
                    OwnPresencePriority = priority;

                    var networkHost = m_connectionSettings.NetworkHost;
                    var networkPort = m_connectionSettings.UciPort;
                    var loginId = m_connectionSettings.LoginId;
                    OwnDisplayName = ownUserName;
                    // The domain is first taken to be the network host, so that the history
                    // database can be opened under a JID before connecting. After login it is
                    // replaced by the service name that the server reports.
                    OwnXmppDomain = networkHost;
                    // Example: display name D, login ID L and host H give the nickname "D <L@H>"
                    // and the JID "L@H". The full JID has no resource until login succeeds.
                    OwnMultiUserChatNickName = $"{OwnDisplayName} <{loginId}@{OwnXmppDomain}>";
                    OwnJabberId = $"{loginId}@{OwnXmppDomain}";
                    OwnFullJabberId = OwnJabberId;
                    // Opened synchronously, before any connection attempt, under the provisional
                    // JID built from the network host.
                    ChatHistoryManager.OpenDatabase(OwnJabberId, OwnDisplayName);

                    m_logger.Info("Login as chat client. Host: {0}:{1}, loginID: {2}", networkHost, networkPort, loginId);
                    // This is a Smack-wide static setting, not a per-connection one: it sets the
                    // keep-alive interval to 30000 ms (30 s) for every connection in the process.
                    SmackConfiguration.setKeepAliveInterval(30000);
                    var config = new ConnectionConfiguration(networkHost, networkPort);
                    // Security config
                    config.setSecurityMode(ConnectionConfiguration.SecurityMode.enabled);
                    config.setSelfSignedCertificateEnabled(true);
                    config.setVerifyChainEnabled(false);
                    config.setVerifyRootCAEnabled(false);
                    config.setSASLAuthenticationEnabled(false);
                    config.setNotMatchingDomainCheckEnabled(false);
                    config.setExpiredCertificatesCheckEnabled(false);
                    m_xmppConnection = new XMPPConnection(config);
                    if (m_xmppConnection == null)
                    {
                        return;
                    }

                    m_chatManager = m_xmppConnection.getChatManager();
                    m_chatManager.addChatListener(this);
                    // With bare-JID matching, Smack routes an incoming message to an existing Chat
                    // no matter which resource of the peer sent it. This fits the bare-JID keys
                    // used in m_jabberIdToChatSessions.
                    m_chatManager.setMatchMode(ChatManager.MatchMode.BARE_JID);
                    m_chatStateManager = ChatStateManager.getInstance(m_xmppConnection);
                    m_deliveryReceiptManager = DeliveryReceiptManager.getInstanceFor(m_xmppConnection);
                    m_deliveryReceiptManager.addReceiptReceivedListener(this);
                    // With automatic receipts enabled, Smack answers receipt requests in incoming
                    // messages by itself. Receipts for own messages only reach onReceiptReceived,
                    // which just logs them.
                    m_deliveryReceiptManager.setAutoReceiptsEnabled(true);

                    m_logger.Info("Connect to chat server");
                    // connect opens the stream, and login below authenticates with the secret
                    // derived from the login ID and the secure password. Both throw on failure,
                    // which lands in the catch that logs out again.
                    m_xmppConnection.connect();
                    m_logger.Info("Login on chat server");

                    // The resource combines a fixed client tag with the OS user name and machine
                    // name, so each workstation login gets its own full JID. That full JID becomes
                    // the sender of pings and pubsub requests.
                    var resource = $"CyterenUcClient-v6.6.0.232-{Environment.UserName}-{Environment.MachineName}";
                    m_xmppConnection.login(loginId, UcClient.PasswordEncryption.GetXmppSecret(loginId, m_connectionSettings.SecurePassword, serverIsUsingActiveDirectoryAuthentication), resource);
                    // Starts as Available; SetOwnPresence below overwrites it with the requested
                    // state.
                    m_ownPresenceState = UccXmppPresenceState.Available;
                    // The server's service name replaces the network host as the domain, and the
                    // identity strings below are rebuilt from it. Room JIDs later use
                    // chatrooms.<domain> built from this value.
                    OwnXmppDomain = m_xmppConnection.getServiceName();
                    m_logger.Info("Domain: {0}", OwnXmppDomain);

                    OwnMultiUserChatNickName = $"{OwnDisplayName} <{loginId}@{OwnXmppDomain}>";
                    OwnJabberId = $"{loginId}@{OwnXmppDomain}";
                    // Full JID is the bare JID, a slash, then the resource built above.
                    OwnFullJabberId = $"{OwnJabberId}/{resource}";

                    m_logger.Info("Multi User Chat Nickname: {0}", OwnMultiUserChatNickName);

                    m_logger.Trace("Register callbacks");
                    // Listeners are added only after authentication. This object is both the
                    // packet listener and the filter, so for every incoming packet Smack asks
                    // accept first and calls processPacket only when it returns true.
                    m_xmppConnection.addConnectionListener(this);
                    m_xmppConnection.addPacketListener(this, this);
                    MultiUserChat.addInvitationListener(m_xmppConnection, this);

                    m_fileTransferManager = new FileTransferManager(m_xmppConnection);
                    m_fileTransferManager.addFileTransferListener(this);
                    FileTransferNegotiator.setServiceEnabled(m_xmppConnection, true);
                    // IBB_ONLY is a static Smack flag. It limits stream negotiation to in-band
                    // bytestreams for every connection, not only this one.
                    FileTransferNegotiator.IBB_ONLY = true;

                    // Add Smack Packet Extensions
                    ProviderManager.getInstance().addIQProvider("list", "urn:xmpp:archive", new ListIQProvider());
                    // ProviderManager is a process-wide singleton, so registering the same element
                    // and namespace on the next login replaces the earlier provider. These parsers
                    // turn archive lists, archive chats and pings into the packet classes that
                    // processPacket switches on.
                    ProviderManager.getInstance().addIQProvider("chat", "urn:xmpp:archive", new ChatIQProvider());
                    ProviderManager.getInstance().addIQProvider("ping", "urn:xmpp:ping", new PingIQProvider());

                    // Delay extensions are parsed so that OnCyterenPubSubEventReceived can spot
                    // archive replays. One carbons provider is registered for both the received
                    // and the sent wrapper.
                    ProviderManager.getInstance().addExtensionProvider("x", "jabber:x:delay", new DelayExtensionProvider());
                    ProviderManager.getInstance().addExtensionProvider("x-cyteren-remotecontrol", "urn:xmpp:x-cyteren-remotecontrol", new CyterenRemotecontrolExtensionProvider());
                    ProviderManager.getInstance().addExtensionProvider("received", "urn:xmpp:carbons:2", new CarbonExtensionProvider());
                    ProviderManager.getInstance().addExtensionProvider("sent", "urn:xmpp:carbons:2", new CarbonExtensionProvider());
                    
                    // Update rosters after XMPP connection is established
                    RosterManager.Initalize(m_xmppConnection);

                    // Asks the server to copy messages from the account's other resources to this
                    // one. The copies arrive with the carbons extension and go to
                    // OnCarbonCopyReceived.
                    EnableCarbonCopies();
                    
                    // Sends the first presence. SetOwnPresence also raises the login event here,
                    // while IsLoggedIn is still false, so listeners see it once with false and
                    // again with true a few steps later.
                    SetOwnPresence(ownPresenceState, priority, ownPresenceMessage);

                    // There is no reliable way to detect other clients you connected to
                    // Thus add node for this client and publish state, other clients who want to
                    // see this state are informed
                    AddRemoteControlNode();

                    // Create timer for pinging
                    m_sendXmppPingToServerTimer= new Timer(OnSendXmppPingToServerTimer, null, 60 * 1000, 60 * 1000);
                    // The ping timer first fires 60 s after login and then every 60 s. Clearing
                    // the awaited ID here keeps a stale ID from the previous connection from
                    // triggering a reconnect.
                    m_awaitedXmppPingResultPacketId = string.Empty;
                    m_lastXmppPingToServerTimestamp = DateTime.MinValue;

                    // Cleared here so that a successful login ends the broken-connection state.
                    // IsLoggedIn is set last, so the login is announced only after every step
                    // above has succeeded.
                    IsConnectionClosedOnError = false;
                    IsLoggedIn = true;
                    m_logger.Info("done");
                }
                catch (Exception ex)
                {
                    // IsLoggedIn is cleared before Logout so the event reports failure. Logout
                    // then unregisters whatever listeners, timers and managers were set up before
                    // the exception.
                    m_logger.ErrorException("Login as chat client failed.", ex);
                    IsLoggedIn = false;
                    Logout();
                }
            }
        }
        
        
        /// <summary>
        /// Can run again after itself or after a failed login. The timer and connection steps are
        /// null-checked, and the collections are only emptied, so a second call finds nothing left
        /// to do.
        /// </summary>
        internal void Logout()
        {
            lock (m_xmppConnectionLock)
            {
                try
                {
                    // Cleared first, so a ping tick that races with this teardown sees the
                    // logged-out state and returns without pinging.
                    IsLoggedIn = false;

                    // Change(-1, -1) stops further ticks before disposal. Resetting the awaited ID
                    // and timestamp means the next login starts with no pending ping.
                    m_sendXmppPingToServerTimer?.Change(-1, -1);
                    m_sendXmppPingToServerTimer?.Dispose();
                    m_sendXmppPingToServerTimer = null;
                    m_awaitedXmppPingResultPacketId = string.Empty;
                    m_lastXmppPingToServerTimestamp = DateTime.MinValue;
                    // Sent while the connection is still open. Once m_xmppConnection is null, the
                    // send inside is skipped.
                    RemoveRemoteControlNode();
                    // Stops both sync timers and drops outstanding archive requests, so archive
                    // responses arriving later are ignored by their handlers.
                    StopAutomaticChatHistorySynchronization();

                    // Queued outgoing files are dropped. A DoSendFile task that was already
                    // started then finds the queue empty and returns without sending.
                    lock (m_fileTransmitQueue)
                    {
                        m_fileTransmitQueue.Clear();
                    }

                    // Every incoming offer the user has not answered yet is rejected at the peer,
                    // and the map is emptied, so AcceptFile and RejectFile find nothing
                    // afterwards.
                    lock (m_pendingFileTransferRequests)
                    {
                        foreach (var ftr in m_pendingFileTransferRequests.Values)
                        {
                            ftr.reject();
                        }
                        m_pendingFileTransferRequests.Clear();
                    }

                    if (m_xmppConnection != null)
                    {
                        m_logger.Info("Logout as chat client");
                        // Rooms are left before the listeners are removed. The sessions themselves
                        // stay in both maps until ClearChatSessionsWithEvent removes them.
                        LeaveMultiUserChats();
                        if (m_fileTransferManager != null)
                        {
                            m_fileTransferManager.removeFileTransferListener(this);
                        }
                        FileTransferNegotiator.setServiceEnabled(m_xmppConnection, false);
                        MultiUserChat.removeInvitationListener(m_xmppConnection, this);
                        m_chatManager.removeChatListener(this);
                        m_deliveryReceiptManager.removeReceiptReceivedListener(this);

                        m_xmppConnection.removeConnectionListener(this);
                        m_xmppConnection.removePacketListener(this);
                        RosterManager.UnInitialize();
                        // disconnect sends this unavailable presence, carrying OwnOfflineMessage
                        // as status text, as the last stanza before the stream closes.
                        var offlinePresence = new Presence(Presence.Type.unavailable);
                        offlinePresence.setStatus(OwnOfflineMessage);
                        m_xmppConnection.disconnect(offlinePresence);
                        // Announces Unavailable explicitly. IsLoggedIn is already false at this
                        // point, so listeners receive the logged-out state.
                        SendOnChatClientLoggedInEvent(UccXmppPresenceState.Unavailable, OwnPresenceMessage);

                        // Close chat database
                        ChatHistoryManager.CloseDatabaseAsync();
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                }

                // Cleared even when teardown threw, so later checks of the form m_xmppConnection
                // == null treat the client as disconnected.
                m_xmppConnection = null;
                m_fileTransferManager = null;
                m_chatManager = null;
                m_chatStateManager = null;
            }
        }
        private void SendOnChatClientLoggedInEvent(UccXmppPresenceState presenceState, string presenceMessage)
        {
            // The delegate is copied to a local before the null-conditional invoke, so a handler
            // removed on another thread between the check and the call does no harm. The login ID
            // stays empty until the first Login stores its settings.
            var onChatCliengLoggedInEvent = ChatCliengLoggedInEvent;
            var loginId = string.Empty;
            if (m_connectionSettings != null)
            {
                loginId = m_connectionSettings.LoginId;
            }
            onChatCliengLoggedInEvent?.Invoke(IsLoggedIn, loginId, OwnXmppDomain, presenceState, presenceMessage);
        }
        /// <summary>
        /// These relays pass history-manager notifications on to UI subscribers; nothing happens
        /// when no one has subscribed.
        /// </summary>
        internal void SendNewChatHistoryBuddy(UccChatHistoryBuddy newBuddy)
        {
            NewChatHistoryBuddyEvent?.Invoke(newBuddy);
        }
        internal void SendNewChatHistorySession(long buddyKey)
        {
            NewChatHistorySessionEvent?.Invoke(buddyKey);
        }
        internal void SendNewChatHistoryMessage(long sessionKey, string withJabberId, bool triggerReloadForOpenChatSession)
        {
            // When asked to, an open session for that JID reloads its latest messages from the
            // history before listeners receive the new-message event.
            if (triggerReloadForOpenChatSession)
            {
                if (m_jabberIdToChatSessions.TryGetValue(withJabberId, out var chatSession))
                {
                    chatSession.LoadLastChatMessagesFromHistory(true);   
                }
            }
            NewChatHistoryMessageEvent?.Invoke(sessionKey);
        }

        internal void SendChatHistoryLoaded(bool isOpen)
        {
            ChatHistoryLoadedEvent?.Invoke(isOpen);
            // Periodic archive synchronization starts only once the database reports that it is
            // open. A closed report leaves the timers as they are.
            if (isOpen)
            {
                StartAutomaticChatHistorySynchronization();
            }
        }

        /// <summary>
        /// Advise listeners that chat history import has completed
        /// </summary>
        /// <param name="path">Folder path - empty if user cancelled</param>
        /// <param name="importedFileCount">Successfully imported files - also with new or modified messages</param>
        /// <param name="failedFileCount">Files that could not be imported due to exceptions</param>
        /// <param name="importedMessagesCount">Successfully imported messages</param>
        internal void SendChatHistoryImported(string path, long importedFileCount, long failedFileCount, long importedMessagesCount)
        {
            ChatHistoryImportedEvent?.Invoke(path, importedFileCount, failedFileCount, importedMessagesCount);
        }




        /// <summary>
        /// Announces SessionClosed for every known session and then disposes it. A failure on one
        /// session is swallowed so the remaining sessions still close.
        /// </summary>
        internal void ClearChatSessionsWithEvent()
        {
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    foreach (var session in m_jabberIdToChatSessions.Values)
                    {
                        try
                        {
                            ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(session.SessionId,
                                                                                        UccChatSessionInfo.SessionClosed,
                                                                                        false,
                                                                                        false,
                                                                                        session.IsMultiUserChat,
                                                                                        session.JabberId,
                                                                                        string.Empty,
                                                                                        string.Empty,
                                                                                        false));
                            session.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs in the finally block, so both maps are emptied even if the enumeration
                    // itself throws.
                    m_sessionIdToChatSessions.Clear();
                    m_jabberIdToChatSessions.Clear();
                }
            }
        }

        /// <summary>
        /// Delete the chat history
        /// </summary>
        public void ClearChatHistory()
        {
            ChatHistoryManager.ClearAllDatabases();
        }
        #endregion

        #region Own Presence

        /// <summary>
        /// Change own presence state
        /// </summary>
        /// <param name="priority">New own presence priority (-1..127)</param>
        internal void SetOwnPresencePrio(int priority)
        {
            // These two keep the current state and change only the priority or only the message.
            // SetOwnPresence still builds and sends the whole presence again.
            SetOwnPresence(m_ownPresenceState, priority, OwnPresenceMessage);
        }

        /// <summary>
        /// Change own presence message
        /// </summary>
        /// <param name="presenceMessage">New own presence message displayed in clients</param>
        internal void SetOwnPresenceMessage(string presenceMessage)
        {
            SetOwnPresence(m_ownPresenceState, OwnPresencePriority, presenceMessage);
        }

        /// <summary>
        /// Change own presence
        /// </summary>
        /// <param name="presenceState">Own current presence state</param>
        /// <param name="priority">Own chat presence priority (-1..127)</param>
        /// <param name="presenceMessage">Own new presence message displayed in clients</param>
        public void SetOwnPresence(UccXmppPresenceState presenceState, int priority, string presenceMessage)
        {
            // Stored before the connection check, so changes made while disconnected are kept in
            // these fields. Login, however, passes its own arguments and does not read them.
            m_ownPresenceState = presenceState;
            OwnPresencePriority = priority;
            OwnPresenceMessage = UccUtils.CleanChatPresenceStateMessae(presenceMessage);

            if (m_xmppConnection == null)
            {
                return;
            }

            try
            {
                // The defaults unavailable/away are overwritten by ConvertPresence only for a
                // priority of 0 or more. A negative priority such as -1 is sent as available with
                // mode xa and still carries -1, and IsChatAllowed then blocks chat use.
                var type = Presence.Type.unavailable;
                var mode = Presence.Mode.away;
                if (priority >= 0)
                {
                    UccUtils.ConvertPresence(presenceState, ref type, ref mode);
                }
                else
                {
                    // Looks like IM+ does not react to a negative number, thus use XA when priority is negative
                    type = Presence.Type.available;
                    mode = Presence.Mode.xa;
                }
                m_logger.Info("Set own presente state: {0}, {1}", presenceState, presenceMessage);
                var p = new Presence(type);
                p.setStatus(presenceMessage);
                p.setMode(mode);
                p.setPriority(priority);
                LogPacket(true, p, nameof(SetOwnPresence));
                // The stanza is built now but sent later from the sequential queue. The lambda
                // reads m_xmppConnection when it runs, not when it is queued.
                EnqueueSequentialAction(() => { m_xmppConnection.sendPacket(p); }, "sendPacket Presence");

                // Listeners hear about the new state at once, before the queued send has run.
                SendOnChatClientLoggedInEvent(m_ownPresenceState, OwnPresenceMessage);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not set own presence state.", ex);
            }
        }

        /// <summary>
        /// Dump packet content to log
        /// </summary>
        /// <param name="outbound">Direction of packet</param>
        /// <param name="packet">Packet to be logged</param>
        /// <param name="location">Place in program flow</param>
        internal static void LogPacket(bool outbound, Packet packet, string location)
        {
            // Returns early when packet logging is off, so toXML is not built for every packet.
            if (LogXmppMessages == false)
            {
                return;
            }
            var directionText = outbound ? "OUT =>" : "IN <=";

            try
            {
                var text = packet.toXML();
                // Message bodies are removed from the logged XML unless LogChatMessageBody is set.
                // Logging failures are swallowed so they never break packet handling.
                if (LogChatMessageBody == false)
                {
                    text = UccUtils.StripChatMessageBody(text);
                }
                m_staticLogger.Trace($"{location}\r\n--- XMPP --- {directionText}\r\n{text}\r\n");
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region SendChatMessage
        /// <summary>
        /// Only the lookup runs under the sessions lock; GetChatMessages runs after the lock is
        /// released. An unknown ID yields a new empty list, not null.
        /// </summary>
        internal List<UccChatMessage> GetMessagesForSession(string sessionId)
        {
            UccChatSession chatSession = null;
            lock (m_jabberIdToChatSessions)
            {
                if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                {
                    return new List<UccChatMessage>();
                }
            }
            return chatSession.GetChatMessages();
        }
        /// <summary>
        /// Send XMPP chat message to peer that belongs to the session
        /// </summary>
        /// <param name="sessionId">ID of session to be used</param>
        /// <param name="messageText">Message to be sent</param>
        /// <param name="showChatTab">Show message window</param>
        /// <returns>XMPP message ID</returns>
        internal string SendChatMessageToSession(string sessionId, string messageText, bool showChatTab)
        {
            // Chat is refused while the priority is negative or the presence is DoNotDisturb. The
            // empty string is the failure value that callers get.
            if (!IsChatAllowed)
            {
                m_logger.Warn("Own chat prio is set to {0}, do not use chat.", OwnPresencePriority);
                return string.Empty;
            }

            UccChatSession chatSession = null;

            lock (m_jabberIdToChatSessions)
            {
                if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                {
                    return string.Empty;
                }
            }

            string messageID;
            var errorCondition = false;
            var xmppErrorCondition = 0;
            // Rooms and one-to-one chats send through different session methods. Both report
            // failure through the two ref values instead of throwing.
            if (chatSession.IsMultiUserChat)
            {
                messageID = chatSession.SendMultiUserChatMessageInternal(messageText, ref errorCondition, ref xmppErrorCondition);
            }
            else
            {
                messageID = chatSession.SendChatMessageInternal(messageText, true, sessionId, ref errorCondition, ref xmppErrorCondition);
            }

            // On failure the text is recorded in the session as an error entry from the own JID,
            // with the XMPP error code, and no ID is returned. On success the message is added as
            // sent under the returned ID.
            if (errorCondition)
            {
                // Log locally
                chatSession.AddReceivedChatMessageError(OwnJabberId, messageText, messageText, DateTime.Now, xmppErrorCondition);
                return string.Empty;
            }
            chatSession.AddSentChatMessage(messageID, messageText, DateTime.Now, showChatTab, false);
            return messageID;
        }
        #endregion

        #region Synchronize Chat History with Server
        /// <summary>
        /// Synchronize chat history with server at timeing interval
        /// </summary>
        private void StartAutomaticChatHistorySynchronization()
        {
            // The lock on the collection-list request map also guards the two timer fields. Stop
            // runs first, so a second start, for example when the database reopens, replaces the
            // timers instead of adding more.
            lock (m_syncRunningCollectionListRequests)
            {
                try
                {
                    // Stop if already running
                    StopAutomaticChatHistorySynchronization();

                    // Periodic sync first fires 10 s after the start and then every 600000 ms (10
                    // min). The timeout checker fires every 5 s, starting 5 s after the start.
                    m_syncChatHistoryTimer = new Timer(OnSyncChatHistoryTimer_Elapsed, null, 10000, 600000);
                    m_syncChatHistoryWaitForResponsesTimer = new Timer(OnSyncChatHistoryWaitForResponsesTimer_Elapsed, null, 5000, 5000);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Stop automatic synchronizatio
        /// </summary>
        private void StopAutomaticChatHistorySynchronization()
        {
            // Outstanding archive requests are cleared even when no timer exists. The null check
            // covers both timers because they are always created and disposed together.
            lock (m_syncRunningCollectionListRequests)
            {
                try
                {
                    StopSync();
                    if (m_syncChatHistoryTimer == null)
                    {
                        return;
                    }
                    m_syncChatHistoryTimer.Change(-1, -1);
                    m_syncChatHistoryTimer.Dispose();
                    m_syncChatHistoryTimer = null;

                    m_syncChatHistoryWaitForResponsesTimer.Change(-1, -1);
                    m_syncChatHistoryWaitForResponsesTimer.Dispose();
                    m_syncChatHistoryWaitForResponsesTimer = null;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Keepalive Ping
        /// <summary>
        /// Send ping to server and await result
        /// </summary>
        private void OnSendXmppPingToServerTimer(object sender)
        {
            try
            {
                // A tick while logged out clears any awaited ping, so the reconnect branch below
                // never fires for a session that is already closed.
                if (!IsLoggedIn)
                {
                    m_awaitedXmppPingResultPacketId = string.Empty;
                    return;
                }

                // Have we already detected that the connection is broken?
                if (!string.IsNullOrEmpty(m_awaitedXmppPingResultPacketId))
                {
                    // A non-empty awaited ID at this tick means the previous ping got no result
                    // within one timer period of 60 s. For example, a ping sent at t that is still
                    // unanswered at t+60 s makes the client log out and queue a fresh login with
                    // the stored settings, state, priority, message and name.
                    var errorString = $"Did not receive response to XMPP ping {m_awaitedXmppPingResultPacketId} since {m_lastXmppPingToServerTimestamp}, reconnect chat client";
                    m_logger.Warn(errorString);

                    // Enqueue generic error event for listeners
                    ServerConnection.EventQueue.Enqueue(new UccGenericErrorEvent(0, errorString, "XmppErrorPingNotAnswered"));
                    // Cleared before Logout and re-login; the new Login resets it once more.
                    m_awaitedXmppPingResultPacketId = string.Empty;
                    // Logout disposes this very timer from inside its own callback. LoginAsync
                    // then creates a new timer when the queued login runs.
                    Logout();

                    // Try to relogin
                    LoginAsync(m_connectionSettings, m_ownPresenceState, OwnPresencePriority, OwnPresenceMessage, OwnDisplayName, m_isServerUsingActiveDirectoryAuthentication);
                    return;
                }

                // Each ping gets a fresh packet ID, and accept and processPacket match incoming
                // packets against that ID to recognize the result.
                var pingRequest = new IqPingRequest();
                // NOTE: Setting two additional fields:
                // "from" & "to" are required to get correct XML tag to be used by OpenFire's IQPingHandler class:
                // <iq from="xxxxxxxxx" to="xxxxx" type="get" id="jPLIU-493">
                // Otherwise chat server does not react since IQPingHandler.handleIQ method performs some sanity checks
                pingRequest.setType(IQ.Type.GET);
                pingRequest.setFrom(OwnFullJabberId);
                pingRequest.setTo(OwnXmppDomain);

                LogPacket(true, pingRequest, "OnPingServerTimer");
                if (LogXmppMessages)
                {
                    m_logger.Trace($"Send XMPP ping {pingRequest.getPacketID()}");
                }
                // The awaited ID and the timestamp are set before sending, so even a result that
                // arrives very quickly finds the ID it must match.
                m_awaitedXmppPingResultPacketId = pingRequest.getPacketID();
                m_lastXmppPingToServerTimestamp = DateTime.Now;
                m_xmppConnection.sendPacket(pingRequest);
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
        }

        /// <summary>
        /// We also act as ping server - this is used by chat server to check the XMPP connection
        /// </summary>
        /// <param name="pingRequest"></param>
        private void OnIqPingRequestReceived(IqPingRequest pingRequest)
        {
            try
            {
                // Answers pings from the server with a RESULT IQ carrying the same packet ID, with
                // from and to swapped. The server pairs the reply with its request by that ID.
                var packetID = pingRequest.getPacketID();
                m_logger.Trace($"Received XMPP Ping Request {packetID}");
                LogPacket(false, pingRequest, nameof(OnIqPingRequestReceived));

                var pingResponse = new IqPingRequest();
                // NOTE: Just copy packet ID
                pingResponse.setPacketID(packetID);

                pingResponse.setType(IQ.Type.RESULT);
                pingResponse.setFrom(pingRequest.getTo());
                pingResponse.setTo(pingRequest.getFrom());

                m_logger.Trace($"Send XMPP Ping Result {packetID}");
                LogPacket(true, pingResponse, nameof(OnIqPingRequestReceived));
                m_xmppConnection.sendPacket(pingResponse);
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
        }
        #endregion

        #region Synchronize Chat History with Server
        /// <summary>
        /// Start chat history synchronization timer event
        /// </summary>
        /// <param name="sender"></param>
        private void OnSyncChatHistoryTimer_Elapsed(object sender)
        {
            // The timer thread calls the same entry point that UI code can call. Its guards make
            // ticks harmless while history is off, while logged out, or while a sync is still
            // running.
            UpdateChatHistoryFromServerNow();
        }

        /// <summary>
        /// Periodically check if a request timed out
        /// </summary>
        /// <param name="sender"></param>
        private void OnSyncChatHistoryWaitForResponsesTimer_Elapsed(object sender)
        {
            // Requests older than one minute are dropped from both outstanding maps. Example: a
            // list request stamped t that is still waiting at t+62 s is removed by the next 5 s
            // tick. Its late response then finds no request and is ignored, and once both maps are
            // empty, IsSyncInProgress lets the next periodic run start.
            lock (m_syncRunningCollectionListRequests)
            {
                if (m_syncRunningCollectionListRequests.Count == 0 && m_syncRunningCollectionRetrieveRequests.Count == 0)
                {
                    return;
                }
                var now = DateTime.Now;
                var timeout = new TimeSpan(0, 1, 0);
                var potentiallyTimedOut = new List<string>();

                // Timed-out IDs are collected first and removed in a second loop; the same list is
                // cleared and reused for the retrieve map.
                foreach (var request in m_syncRunningCollectionListRequests.Values)
                {
                    var age = now - request.Timestamp;
                    if (age >= timeout)
                    {
                        potentiallyTimedOut.Add(request.getPacketID());
                        m_logger.Warn("IqCollectionListRequest timed out: {0}", request.Timestamp);
                    }
                }

                foreach (var key in potentiallyTimedOut)
                {
                    m_syncRunningCollectionListRequests.TryRemove(key, out _);
                }

                potentiallyTimedOut.Clear();
                foreach (var request in m_syncRunningCollectionRetrieveRequests.Values)
                {
                    var age = now - request.Timestamp;
                    if (age >= timeout)
                    {
                        potentiallyTimedOut.Add(request.getPacketID());
                        m_logger.Warn("IqCollectionRetrieveRequest timed out: {0}", request.Timestamp);
                    }
                }

                foreach (var key in potentiallyTimedOut)
                {
                    m_syncRunningCollectionRetrieveRequests.TryRemove(key, out _);
                }
            }
        }

        /// <summary>
        /// Is there a synchronization in progress?
        /// </summary>
        /// <returns></returns>
        private bool IsSyncInProgress()
        {
            // A sync counts as running while any list or retrieve request still awaits a response.
            // Collection fetches started by the last list page therefore keep blocking a new run.
            lock (m_syncRunningCollectionListRequests)
            {
                return m_syncRunningCollectionListRequests.Count != 0 || m_syncRunningCollectionRetrieveRequests.Count != 0;
            }
        }

        /// <summary>
        /// Stop synchronizing
        /// </summary>
        private void StopSync()
        {
            // Drops all outstanding requests without telling the server. Their late responses are
            // discarded by the handlers because the IDs are gone.
            lock (m_syncRunningCollectionListRequests)
            {
                if (!IsSyncInProgress())
                {
                    return;
                }

                m_logger.Info("Stop synchronization.");
                m_syncRunningCollectionListRequests.Clear();
                m_syncRunningCollectionRetrieveRequests.Clear();
            }

            return;
        }

        /// <summary>
        /// Starts one archive sync run. It asks for the list of collections since the stored sync
        /// point, and the response handlers then fetch each collection page by page. It does
        /// nothing while history is disabled, while logged out, or while an earlier run still has
        /// outstanding requests.
        /// </summary>
        public void UpdateChatHistoryFromServerNow()
        {
            if (ChatHistoryManager.UseChatHistory == false)
            {
                // Chat history not activated - do nothing
                return;
            }
            if (IsLoggedIn == false)
            {
                return;
            }
            m_logger.Info("");

            lock (m_syncRunningCollectionListRequests)
            {
                var syncInProgress = IsSyncInProgress();

                if (syncInProgress)
                {
                    m_logger.Trace("Synchronization is already in progress.");
                    return;
                }
                var lastSynchronizationUtc = ChatHistoryManager.GetLastSynchronizationTimestampUtc();
                // DateTime.MinValue means never synchronized. The whole archive is then requested
                // from MinValue, unchanged.
                if (lastSynchronizationUtc == DateTime.MinValue)
                {
                    m_logger.Trace("Last sync: Not yet synchronized");
                }
                else
                {
                    // Latest item in database might have been modified - request a somewhat earlier interval and take newer items afterwards
                    var oneDayPlus = new TimeSpan(0, 2, 1, 0);
                    // The stored point is moved back by 2 h 1 min, since the TimeSpan is 0 days, 2
                    // hours, 1 minute, 0 seconds. Example: a last sync at 12:00 UTC requests from
                    // 09:59 UTC. The comparison keeps the subtraction from going below MinValue.
                    if (lastSynchronizationUtc > DateTime.MinValue + oneDayPlus)
                    {
                        lastSynchronizationUtc = lastSynchronizationUtc - oneDayPlus;
                    }
                }

                // The first list request has no peer filter, runs up to DateTime.MaxValue and
                // starts at result index 0. Later pages are requested by
                // OnIqCollectionListReceived.
                m_logger.Trace("Update since: {0} {1}", lastSynchronizationUtc, lastSynchronizationUtc.Kind);
                // Request all collections since last sync from server
                RequestChatHistoryCollectionList(string.Empty, lastSynchronizationUtc , DateTime.MaxValue, 0);
            }
        }
        /// <summary>
        /// The request is registered under its packet ID before it is sent, so a fast response can
        /// be matched. If sendPacket throws, the entry stays registered until the timeout check
        /// removes it.
        /// </summary>
        private void RequestChatHistoryCollectionList(string withJabberId, DateTime start, DateTime end, int after)
        {
            if (m_xmppConnection == null)
            {
                return;
            }
            try
            {
                var request = new IqCollectionListRequest(withJabberId, start, end, after);
                m_syncRunningCollectionListRequests[request.getPacketID()] = request;

                m_logger.Trace("Start time: {0}, after: {1}, request ID: {2}", start, after, request.getPacketID());
                LogPacket(true, request, "RequestChatHistoryCollectionList");
                m_xmppConnection.sendPacket(request);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Same pattern for one peer's collection, identified by the peer JID and the collection's
        /// start string, beginning at message index after.
        /// </summary>
        private void RequestChatHistoryCollection(string withJabberId, String start, int after)
        {
            if (m_xmppConnection == null)
            {
                return;
            }
            try
            {
                var request = new IqCollectionRetrieveRequest(withJabberId, start, after);
                m_syncRunningCollectionRetrieveRequests[request.getPacketID()] = request;
                m_logger.Trace("With: {0}, start time: {1}, start index: {2}, request ID: {3}", withJabberId, start, after, request.getPacketID());
                LogPacket(true, request, "RequestChatHistoryCollection");
                m_xmppConnection.sendPacket(request);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Response to LocationList request received
        /// </summary>
        /// <param name="packet"></param>
        private void OnIqCollectionListReceived(IqCollectionListPacket packet)
        {
            // Responses are ignored while history is off. The matching request then stays
            // outstanding until the timeout check removes it.
            if (ChatHistoryManager.UseChatHistory == false)
            {
                return;
            }
            var packetID = packet.getPacketID();
            m_logger.Trace("{0}", packetID);
            LogPacket(false, packet, nameof(OnIqCollectionListReceived));
            lock (m_syncRunningCollectionListRequests)
            {
                // Get request: It is removed from dictionary of open requests if found
                m_syncRunningCollectionListRequests.TryRemove(packetID, out var request);
                if (request == null)
                {
                    // Hmm, strange - we did not request this - maybe the request timed out... ignore
                    m_logger.Trace("Related request has been cancelled.");
                    return;
                }

                // An empty page ends the list walk without updating the sync point.
                var totalChatsCount = packet.Chats.Count;
                if (totalChatsCount == 0)
                {
                    // No more chats - we are done
                    m_logger.Trace("No elements received. Done.");
                    return;
                }

                // Start jobs for parallel retrieval of collections for each peer
                foreach (var chat in packet.Chats)
                {
                    // One retrieve request per listed collection is sent at once, without waiting
                    // for the earlier ones to answer.
                    RequestChatHistoryCollection(chat.With, chat.Start, 0);
                }

                // Are there more results?
                var indexFirstChatReceived = packet.Set.IndexAt;
                // Paging uses the result set. The next index is this page's first index plus the
                // number of items received, and the walk ends once that reaches the total.
                // Example: IndexAt 0 with 30 chats of 75 gives next index 30; IndexAt 60 with 15
                // chats gives 75, so that is the last page.
                var countChatsAvailable = packet.Set.Count;
                var firstPage = indexFirstChatReceived == 0;
                var indexForNextPage = indexFirstChatReceived + totalChatsCount;
                var lastPage = indexForNextPage >= countChatsAvailable;
                m_logger.Trace("Count received: {0}, count available: {1}, index first received: {2}, is first page: {3}, is last page: {4}", totalChatsCount, countChatsAvailable, indexFirstChatReceived, firstPage, lastPage);

                if (lastPage)
                {
                    m_logger.Trace("Received last page. Done.");
                    // The last chat of the last page is taken as the latest one. Its start is
                    // stored as the sync point, with 0 extra seconds.
                    var latestStart = packet.Chats[packet.Chats.Count - 1].Start;
                    ChatHistoryManager.UpdateLastSynchronizationTimestampUtc(latestStart, 0);
                    return;
                }

                // We don't have all messages - request more
                m_logger.Trace("Request next page.");
                // We could leave start time out, but let's be nice and put it in explicitly to recycle original request
                RequestChatHistoryCollectionList(string.Empty, request.StartUtc, DateTime.MaxValue, indexForNextPage);
            }
        }

        /// <summary>
        /// Response to LocationRetrieve request 
        /// </summary>
        /// <param name="packet"></param>
        private void OnIqChatReceived(IqChatPacket packet)
        {
            if (ChatHistoryManager.UseChatHistory == false)
            {
                return;
            }
            var packetID = packet.getPacketID();
            m_logger.Trace("{0}", packetID);
            LogPacket(false, packet, nameof(OnIqChatReceived));
            lock (m_syncRunningCollectionListRequests)
            {
                // Get request: It is removed from dictionary of open requests if found
                m_syncRunningCollectionRetrieveRequests.TryRemove(packetID, out var request);
                if (request == null)
                {
                    // Hmm, strange - we did not request this - maybe the request timed out... ignore
                    m_logger.Trace("Related request has been cancelled.");
                    return;
                }

                // Same paging as the list handler, counting messages instead of chats. Each
                // non-empty page is stored before the next page is requested, and an empty page
                // ends the walk for this collection.
                var totalMessagesCount = packet.Messages.Count;
                if (totalMessagesCount == 0)
                {
                    // No more messages - we are done
                    m_logger.Trace("No elements received. Done.");
                    return;
                }

                foreach (var message in packet.Messages)
                {
                    m_logger.Trace("Secs: {0}, outbound: {1}, jid: {2}", message.Seconds, message.Outbound, message.Jid);
                }

                // Save all messages to database
                ChatHistoryManager.SynchronizeMessagesFromServerSideArchiveAsync(packet.Messages, request.Start, request.With);

                // Are there more results?
                var indexFirstMessageReceived = packet.Set.IndexAt;
                // Example: IndexAt 100 with 50 messages of 150 gives index 150, which is the last
                // page; with a total of 200 the next request starts at 150.
                var countMessagesAvailable = packet.Set.Count;
                var firstPage = indexFirstMessageReceived == 0;
                var indexForNextPage = indexFirstMessageReceived + packet.Messages.Count;
                var lastPage = indexForNextPage >= countMessagesAvailable;
                m_logger.Trace("Count received: {0}, count available: {1}, index first received: {2}, is first page: {3}, is last page: {4}", totalMessagesCount, countMessagesAvailable, indexFirstMessageReceived, firstPage, lastPage);

                if (lastPage)
                {
                    m_logger.Trace("Received last page. Done.");
                    // On the last page, the collection start and the last message's Seconds value
                    // go to UpdateLastSynchronizationTimestampUtc. Each collection makes this
                    // update when it finishes, in whatever order the collections finish.
                    int latestSeconds = packet.Messages[packet.Messages.Count - 1].Seconds;
                    ChatHistoryManager.UpdateLastSynchronizationTimestampUtc(request.Start, latestSeconds);
                    return;
                }

                // We don't have all messages - request more
                m_logger.Trace("Request next page.");
                // Requests the next page of the same collection, starting at the index after the
                // messages received so far.
                RequestChatHistoryCollection(request.With, request.Start, indexForNextPage);
            }
        }
        
        #endregion

        #region Create Session
        /// <summary>
        /// String wrapper for UI callers. It returns the session ID, or empty when chat is not
        /// allowed or no session was found or created.
        /// </summary>
        internal string CreateOrFindChatSession(string jabberId, bool showChatTab, bool createIfNotExists)
        {
            if (!CreateOrFindChatSession(jabberId, showChatTab, createIfNotExists, out var chatSession, false))
            {
                return string.Empty;
            }
            return chatSession?.SessionId;
        }

        /// <summary>
        /// Finds the session for a peer by bare JID, creating one when allowed, and queues
        /// SessionCreated or SessionReOpened for the UI. It returns false when chat is blocked, or
        /// when no session exists and createIfNotExists is false.
        /// </summary>
        internal bool CreateOrFindChatSession(string jabberId, bool showChatTab, bool createIfNotExists, out UccChatSession chatSession, bool wasCarbonCopy)
        {
            chatSession = null;
            if (!IsChatAllowed)
            {
                m_logger.Warn($"Own chat prio is set to {OwnPresencePriority}, do not use chat.");
                return false;
            }

            m_logger.Trace($"({jabberId})");
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    // The resource is stripped, so "a@h/phone" and "a@h/desk" both map to the
                    // single session stored under "a@h".
                    var peerJabberId = UccUtils.RemoveResourceFromJabberId(jabberId);
                    if (!m_jabberIdToChatSessions.TryGetValue(peerJabberId, out chatSession) && createIfNotExists)
                    {
                        // The display name is taken from the roster once, when the session is
                        // created. The new session is registered in both maps before its event is
                        // queued.
                        var displayName = RosterManager.GetDisplayNameForJabberId(peerJabberId);
                        chatSession = new UccChatSession(this, peerJabberId, displayName);
                        m_logger.Trace($"Created new chat session with id {chatSession.SessionId}");
                        m_jabberIdToChatSessions[peerJabberId] = chatSession;
                        m_sessionIdToChatSessions[chatSession.SessionId] = chatSession;
                        ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(chatSession.SessionId,
                                                                                    UccChatSessionInfo.SessionCreated,
                                                                                    true,
                                                                                    showChatTab,
                                                                                    chatSession.IsMultiUserChat,
                                                                                    peerJabberId,
                                                                                    string.Empty,
                                                                                    string.Empty,
                                                                                    wasCarbonCopy));
                    }
                    else if (chatSession != null)
                    {
                        // An existing session is announced again as reopened, carrying its subject
                        // and the caller's showChatTab flag; nothing new is created.
                        m_logger.Trace($"Found existing chat session with id {chatSession.SessionId}");
                        ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(chatSession.SessionId,
                                                                                    UccChatSessionInfo.SessionReOpened,
                                                                                    true,
                                                                                    showChatTab,
                                                                                    chatSession.IsMultiUserChat,
                                                                                    peerJabberId,
                                                                                    string.Empty,
                                                                                    chatSession.Subject,
                                                                                    wasCarbonCopy));
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                }
            }

            return chatSession != null;
        }
        #endregion

        #region XMPP(Openfire) Stuff
        /// <summary>
        /// Wrapper for Smack
        /// </summary>
        /// <param name="jabberId">Peer to talk to</param>
        /// <param name="messageListener">XMPP Smack message listener</param>
        /// <returns></returns>
        internal Chat CreateChat(string jabberId, MessageListener messageListener)
        {
            // Returns null while logged out, when there is no chat manager, or when Smack throws;
            // callers have to handle a null chat.
            Chat chat = null;
            try
            {
                chat = m_chatManager?.createChat(jabberId, messageListener);
            }
            catch (Exception)
            {
            }
            return chat;
        }

        /// <summary>
        /// Set typing state at peer
        /// </summary>
        /// <param name="newChatState"></param>
        /// <param name="chat"></param>
        internal void SetChatState(ChatState newChatState, Chat chat)
        {
            try 
            { 
                // Does nothing while logged out. Errors from Smack are swallowed.
                m_chatStateManager?.setCurrentState(newChatState, chat);
            }
            catch (Exception)
            {
                
            }
        }
        #endregion

        #region MessageManagerListener
        /// <summary>
        /// Creates a new chat session and shows chat panel
        /// </summary>
        /// <param name="newChat"></param>
        /// <param name="wasCreatedLocally"></param>
        public void chatCreated(Chat newChat, bool wasCreatedLocally)
        {
            if (wasCreatedLocally)
            {
                // This is a chat session that we created ourselves. Ignore it - we will already have a UcChatSession
                return;
            }

            var peerJabberId = newChat.getParticipant();

            // Chats with the own account are ignored. So are chats whose participant contains
            // "@chatrooms", the room service prefix that this client uses for multi-user chats.
            if (peerJabberId == OwnJabberId)
            {
                return;
            }

            if (peerJabberId.Contains("@chatrooms"))
            {
                // This is temporary chat room that OpenFire just created - ignore it...
                return;
            }

            m_logger.Trace($"Chat created for: {peerJabberId}");
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    UccChatSession chatSession = null;
                    // A peer that already has a session, for example one made by
                    // CreateOrFindChatSession, gets the new Smack chat attached to it. Otherwise a
                    // session wrapping the chat is registered in both maps. No session event is
                    // queued here.
                    var key = UccUtils.RemoveResourceFromJabberId(peerJabberId);
                    var displayName = RosterManager.GetDisplayNameForJabberId(key);
                    if (m_jabberIdToChatSessions.TryGetValue(key, out chatSession))
                    {
                        chatSession.AssignToNewChat(newChat);
                        m_logger.Trace("Assigned to existing chat session with id {0}", chatSession.SessionId);
                    }
                    else
                    {
                        chatSession = new UccChatSession(this, key, displayName, newChat);
                        m_logger.Trace("Created new chat session with id {0}", chatSession.SessionId);
                        m_jabberIdToChatSessions[key] = chatSession;
                        m_sessionIdToChatSessions[chatSession.SessionId] = chatSession;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                }
            }
        }
        #endregion

        #region ReceiptReceivedListener
        // Receiver got message
        public void onReceiptReceived(string fromJid, string toJid, string messageId)
        {
            // Delivery receipts are only logged; no message state is updated.
            m_logger.Trace($"From: {fromJid}, message ID: {messageId}");
        }
        #endregion

        #region Multi User Chats
        /// <summary>
        /// Creates an unnamed, non-persistent room through CreateAndConfigureMultiUserChat, which
        /// gives it a GUID name and at most 50 users. The room is registered under its JID, and its
        /// session ID is returned, or empty when logged out or creation fails.
        /// </summary>
        internal string CreateTemporaryMultiUserChat(string subject)
        {
            m_logger.Info("({0})", subject);
            if (m_xmppConnection == null)
            {
                return string.Empty;
            }
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    var multiUserChat = CreateAndConfigureMultiUserChat(string.Empty, subject, false);
                    var session = new UccChatSession(this, multiUserChat.getRoom(), string.Empty, multiUserChat, true, false, OwnMultiUserChatNickName);
                    m_jabberIdToChatSessions[multiUserChat.getRoom()] = session;
                    m_sessionIdToChatSessions[session.SessionId] = session;
                    session.Subject = subject;
                    ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(session.SessionId, UccChatSessionInfo.SessionCreated, true, true, session.IsMultiUserChat, session.JabberId, String.Empty, session.Subject, false));
                    m_logger.Trace("Created new multi user chat session with id {0}", session.SessionId);
                    return session.SessionId;
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Could not create multi user chat.", ex);
                }
            }
            return string.Empty;

        }

        public string CreateOrJoinPersistentMultiUserChat(string chatRoomName, string description, bool createIfNotExists)
        {
            // Invalid characters are removed from the name first. The room JID is
            // name@chatrooms.<domain>, while the session subject keeps the name as the caller
            // passed it.
            var normalizedRoomName = UccUtils.RemoveInvalidCharactersFromChatRoomName(chatRoomName);
            m_logger.Info($"({chatRoomName} / {normalizedRoomName} , {description}, {createIfNotExists})");
            if (m_xmppConnection == null)
            {
                return string.Empty;
            }
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    var chatRoomJid = $"{normalizedRoomName}@chatrooms.{OwnXmppDomain}";
                    m_logger.Trace("JabberId: {0}", chatRoomJid);
                    // A room that this client already has a session for is announced again as
                    // created, and its session ID is returned without joining again.
                    if (m_jabberIdToChatSessions.TryGetValue(chatRoomJid, out var existingMultiUserChatSession))
                    {
                        ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(existingMultiUserChatSession.SessionId, UccChatSessionInfo.SessionCreated, true, true, existingMultiUserChatSession.IsMultiUserChat, existingMultiUserChatSession.JabberId, String.Empty, existingMultiUserChatSession.Subject, false));
                        m_logger.Info("Found existing multi user chat session with id {0}", existingMultiUserChatSession.SessionId);
                        return existingMultiUserChatSession.SessionId;
                    }

                    // Chat does not exist yet - try to join a new one (returns null if room does not exist)
                    var multiUserChat = JoinPersistentMultiUserChat(normalizedRoomName);

                    // Creation is tried only when joining found no room and the caller allows it,
                    // and only for names that IsChatRoomNameValid accepts.
                    if (multiUserChat == null && createIfNotExists)
                    {
                        // Try to create chat - a xmpp conform name is required
                        if (!UccUtils.IsChatRoomNameValid(normalizedRoomName))
                        {
                            m_logger.Warn("Chat room name is invalid: {0}", normalizedRoomName);
                            return string.Empty;
                        }
                        multiUserChat = CreateAndConfigureMultiUserChat(normalizedRoomName, description, true);
                    }
                    if (multiUserChat == null)
                    {
                        return string.Empty;
                    }

                    // The room JID that Smack reports becomes the session key, so later lookups
                    // such as DestroyPersistentMultiUserChat must use that form.
                    var chatRoomId = multiUserChat.getRoom();
                    var session = new UccChatSession(this, chatRoomId, string.Empty, multiUserChat, true, true, OwnMultiUserChatNickName);
                    m_jabberIdToChatSessions[chatRoomId] = session;
                    m_sessionIdToChatSessions[session.SessionId] = session;
                    session.Subject = chatRoomName;
                    ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(session.SessionId, UccChatSessionInfo.SessionCreated, true, true, session.IsMultiUserChat, session.JabberId, String.Empty, session.Subject, false));
                    m_logger.Info("Created new multi user chat session with id {0}", session.SessionId);

                    // New chat room created: trigger delayed listing of participants as chat window is not created yet...
                    // Requires some time to get chat window opened and message receiver assigned
                    session.TriggerDelayedListingOfMultiUserChatParticipants();

                    return session.SessionId;
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Could not create multi user chat.", ex);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Leaves any own session for the room, looks the room up on the server, joins it without
        /// history and destroys it. It returns true only when destroy completed; false when logged
        /// out, when the room is not hosted, or when a call threw.
        /// </summary>
        internal bool DestroyPersistentMultiUserChat(string chatRoomJid)
        {
            m_logger.Info("({0})", chatRoomJid);
            if (m_xmppConnection == null)
            {
                return false;
            }
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    if (m_jabberIdToChatSessions.TryGetValue(chatRoomJid, out var existingMultiUserChatSession))
                    {
                        m_logger.Info("Leave chat room before destroying it");
                        LeaveChatSession(existingMultiUserChatSession.SessionId);
                    }

                    if (LookupMultiUserChat(chatRoomJid, out var multiUserChat))
                    {
                        m_logger.Info("Destroy room {0}", multiUserChat.getRoom());
                        // A join is made before destroy. History is requested from the start of
                        // tomorrow with 0 stanzas, so no past messages are delivered, and the join
                        // waits up to 20000 ms.
                        var participateWithZeroHistory = new DiscussionHistory();

                        // Join with history starting tomorrow to get access before destroying
                        var today = DateTime.Now.Date;
                        var tomorrow = today.AddDays(1);
                        var since = UccUtils.ConvertUciTimestampWithAdjustment(tomorrow);
                        participateWithZeroHistory.setSince(since);
                        participateWithZeroHistory.setMaxStanzas(0);
                        multiUserChat.join(OwnMultiUserChatNickName, String.Empty, participateWithZeroHistory, 20000);

                        // destroy sends a localized reason to the occupants and gives the own bare
                        // JID as the alternate address.
                        multiUserChat.destroy(UccUtils.GetString("MessageChatRoomDestroyed"), OwnJabberId);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Could not destroy multi user chat.", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// For persistent rooms, an existing room with that name is joined and returned instead of
        /// created; a failed join is only traced, and creation then goes ahead. Otherwise the room
        /// is created with the own nickname, its subject is set and a configuration form is
        /// submitted. Any failure in the creation part is logged and rethrown to the caller.
        /// </summary>
        private MultiUserChat CreateAndConfigureMultiUserChat(string chatRoomName, string subject, bool makeRoomPersistent)
        {
            try
            {
                m_logger.Info("Create new multi user chat. Name: {0}, subject: {1}, persistent: {2}", chatRoomName, subject, makeRoomPersistent);
                var roomName = chatRoomName;
                // An empty name becomes a random GUID. These are the rooms that
                // GetPersistentMultiUserChatRooms later hides as temporary.
                if (string.IsNullOrEmpty(roomName))
                {
                    roomName = Guid.NewGuid().ToString();
                }
                var chatRoomJid = $"{roomName}@chatrooms.{OwnXmppDomain}";
                m_logger.Info("JabberId: {0}", chatRoomJid);

                if (makeRoomPersistent)
                {
                    try
                    {
                        // Check if there is already a chat with this name - join it if it exists
                        var multiUserChat = JoinPersistentMultiUserChat(chatRoomName);
                        if (multiUserChat != null)
                        {
                            return multiUserChat;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.TraceException("", ex);
                    }
                }


                m_logger.Info("Create chat room with own nick name {0}", OwnMultiUserChatNickName);
                var multiUserChatNew = new MultiUserChat(m_xmppConnection, chatRoomJid);
                multiUserChatNew.create(OwnMultiUserChatNickName);
                multiUserChatNew.changeSubject(subject);

                TraceDefaultMultiuserChatConfigurationFormFields(multiUserChatNew);

                m_logger.Info("Configure chat room");
                // Only these fields are submitted. A persistent room gets persistentroom 1,
                // maxusers 3000 and publicroom 1; a temporary room gets 0, 50 and 0. Subject
                // changes and invites are allowed in both.
                var form = new org.jivesoftware.smackx.Form("submit");
                AddConfigurationFormParameter(form, "muc#roomconfig_roomdesc", "text-single", subject);
                AddConfigurationFormParameter(form, "muc#roomconfig_changesubject", "boolean", "1");
                AddConfigurationFormParameter(form, "muc#roomconfig_persistentroom", "boolean", makeRoomPersistent ? "1" : "0");
                AddConfigurationFormParameter(form, "muc#roomconfig_allowinvites", "boolean", "1");
                AddConfigurationFormParameter(form, "muc#roomconfig_maxusers", "list-single", makeRoomPersistent ? "3000" : "50");
                AddConfigurationFormParameter(form, "muc#roomconfig_publicroom", "boolean", makeRoomPersistent ? "1" : "0");
                multiUserChatNew.sendConfigurationForm(form);

                return multiUserChatNew;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Creating multiUserChat failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Joins a room only when the server already hosts one matching that name or JID. It
        /// returns null otherwise, and also on any error.
        /// </summary>
        private MultiUserChat JoinPersistentMultiUserChat(string chatRoomName)
        {
            try
            {
                m_logger.Info("Join multi user chat. Name: {0}", chatRoomName);
                var roomName = chatRoomName;
                if (string.IsNullOrEmpty(roomName))
                {
                    roomName = Guid.NewGuid().ToString();
                }
                var chatRoomJid = $"{roomName}@chatrooms.{OwnXmppDomain}";
                m_logger.Info("JabberId: {0}", chatRoomJid);
                if (LookupMultiUserChat(chatRoomName, out var multiUserChat))
                {
                    // join the room
                    var discussionHistory = new DiscussionHistory();
                    // History starts at midnight six days before today, so it covers today and the
                    // six previous days. Example: on day 10 of a month it starts at the beginning
                    // of day 4. At most 42 stanzas are delivered, and the join waits up to 20000
                    // ms.
                    var today = DateTime.Now.Date;
                    var archiveDays = 7;
                    var firstArchiveDay = today.AddDays(-(archiveDays - 1));
                    var since = UccUtils.ConvertUciTimestampWithAdjustment(firstArchiveDay);
                    discussionHistory.setSince(since);
                    discussionHistory.setMaxStanzas(42);
                    multiUserChat.join(OwnMultiUserChatNickName, String.Empty, discussionHistory, 20000);
                    return multiUserChat;
                }

                m_logger.Info("Multi user chat does not yet exist. Name: {0}", chatRoomName);
                return null;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Creating multiUserChat failed", ex);
                return null;
            }
        }

        private void TraceDefaultMultiuserChatConfigurationFormFields(MultiUserChat multiUserChat)
        {
        }

        /// <summary>
        /// Walks every room hosted by chatrooms.&lt;domain&gt; and matches the search string
        /// against either the room name or the full room JID. The first match is wrapped in a new
        /// MultiUserChat without joining it. It returns false when nothing matches or when the room
        /// query throws.
        /// </summary>
        private bool LookupMultiUserChat(string searchString, out MultiUserChat multiUserChat)
        {
            multiUserChat = null;
            try
            {
                m_logger.Info("Lookup multi user chat {0}", searchString);
                var it = MultiUserChat.getHostedRooms(m_xmppConnection, $"chatrooms.{OwnXmppDomain}")?.iterator();
                if (it == null)
                {
                    return false;
                }
                while (it.hasNext())
                {
                    if (!(it.next() is HostedRoom room))
                    {
                        continue;
                    }
                    if (room.getName() != searchString && room.getJid() != searchString)
                    {
                        continue;
                    }
                    m_logger.Info("Found room {0}", searchString);
                    multiUserChat = new MultiUserChat(m_xmppConnection, room.getJid());
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Looking up multiUserChat failed", ex);
            }
            return false;
        }

        /// <summary>
        /// Lists the rooms hosted on the server, skipping temporary ones, then adds an entry for
        /// every roster group whose derived room name is not already listed. An error on one room
        /// skips only that room; an error in the outer part returns what was collected so far.
        /// </summary>
        public List<UccChatRoomInfo> GetPersistentMultiUserChatRooms()
        {
            var rooms = new List<UccChatRoomInfo>();

            try
            {
                m_logger.Info("");
                var it = MultiUserChat.getHostedRooms(m_xmppConnection, $"chatrooms.{OwnXmppDomain}")?.iterator();
                if (it == null)
                {
                    return rooms;
                }
                var roomNames = new HashSet<string>();
                while (it.hasNext())
                {
                    try
                    {
                        if (!(it.next() is HostedRoom room))
                        {
                            continue;
                        }
                        // Costs one extra server query per room, and a null answer skips the room.
                        // A room is hidden as temporary only when it is not persistent and its
                        // local part parses as a GUID, which is the naming used for rooms created
                        // without a name.
                        var unfilteredChatRoomInformation = MultiUserChat.getRoomInfo(m_xmppConnection, room.getJid());
                        if (unfilteredChatRoomInformation == null)
                        {
                            continue;
                        }

                        // Do not show temporary chat rooms
                        if (!unfilteredChatRoomInformation.isPersistent() && Guid.TryParse(UccUtils.GetUserIdFromJabberId(room.getJid()), out _))
                        {
                            continue;
                        }

                        m_logger.Info("Found room {0}", room.getName());
                        var info = new UccChatRoomInfo(unfilteredChatRoomInformation, room.getName());
                        rooms.Add(info);
                        roomNames.Add(info.Name);
                    }
                    catch (Exception ex)
                    {
                        m_logger.ErrorException("", ex);
                    }
                }

                // Each roster group is mapped to a room name. A group whose room is already in the
                // list is skipped; otherwise an entry built from the computed room JID, the room
                // name and the group name is added.
                foreach (var rosterGroupName in RosterManager.GetRosterGroupNames())
                {
                    var openFireRoomName = UccUtils.GetChatRoomNameFromPbxRosterGroupName(rosterGroupName);
                    if (roomNames.Contains(openFireRoomName))
                    {
                        continue;
                    }

                    var info = new UccChatRoomInfo($"{openFireRoomName}@chatrooms.{OwnXmppDomain}", openFireRoomName, rosterGroupName);
                    rooms.Add(info);
                    roomNames.Add(rosterGroupName);
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Enumerating chat rooms failed", ex);
            }
            return rooms;
        }

        /// <summary>
        /// Adds one field with one value. Errors are rethrown, so the whole room configuration
        /// fails with them.
        /// </summary>
        private void AddConfigurationFormParameter(org.jivesoftware.smackx.Form configurationForm, string variableName, string variableType, string variableValue)
        {
            try
            {
                m_logger.Trace("Variable {0}, type {1}, value {2}", variableName, variableType, variableValue);
                var name = new FormField(variableName);
                name.setType(variableType);
                name.addValue(variableValue);
                configurationForm.addField(name);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Setting value failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Leave session (synchronized)
        /// </summary>
        /// <param name="sessionId"></param>
        internal void LeaveChatSessionAsync(string sessionId)
        {
            // Returns before the room is left; LeaveChatSession runs later from the sequential
            // queue.
            EnqueueSequentialAction(() =>
            {
                LeaveChatSession(sessionId);
            }, "LeaveChatSessionAsync", true);
        }

        /// <summary>
        /// Leave session
        /// </summary>
        /// <param name="sessionId"></param>
        private void LeaveChatSession(string sessionId)
        {
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    UccChatSession chatSession = null;
                    if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                    {
                        return;
                    }

                    // Only rooms are left and removed. A one-to-one session stays registered, so
                    // this call has no effect on it.
                    if (!chatSession.IsMultiUserChat)
                    {
                        // Do not care about 1 to 1 chat sessions
                        return;
                    }
                    // Leaves the room, announces SessionClosed, removes the session from both
                    // maps, and disposes it last.
                    chatSession.LeaveMultiUserChat();
                    ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(sessionId, UccChatSessionInfo.SessionClosed, false, false, chatSession.IsMultiUserChat, chatSession.JabberId, string.Empty, string.Empty, false));
                    m_jabberIdToChatSessions.Remove(chatSession.JabberId);
                    m_sessionIdToChatSessions.Remove(chatSession.SessionId);
                    chatSession.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        public void InviteToMultiUserChatSessionAsync(string sessionId, string jabberId, bool ignoreWhenAlreadyParticipant)
        {
            // The priority check is made when the invite is queued, not when the queued invite
            // runs.
            if (!IsChatAllowed)
            {
                m_logger.Warn("Own chat prio is set to {0}, do not use chat.", OwnPresencePriority);
                return;
            }
            EnqueueSequentialAction(() =>
            {
                InviteToMultiUserChatSession(sessionId, jabberId, ignoreWhenAlreadyParticipant);
            }, "InviteToMultiUserChatSessionAsync");
        }

        /// <summary>
        /// Invite additional chat partner to chat room
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="jabberId"></param>
        /// <param name="ignoreWhenAlreadyParticipant">Do not send inviation to users that are already in the chat room</param>
        private void InviteToMultiUserChatSession(string sessionId, string jabberId, bool ignoreWhenAlreadyParticipant)
        {
            UccChatSession chatSession = null;
            // Without a session ID, a temporary room is created first and the peer is invited into
            // it. If that creation fails, the empty ID finds no session and nothing is sent.
            if (string.IsNullOrEmpty(sessionId))
            {
                sessionId = CreateTemporaryMultiUserChat(string.Empty);
            }
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    // The lock covers only the lookup; the invite itself runs outside it.
                    if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                    {
                        return;   
                    }
                }
                catch (Exception)
                {
                }
            }

            try
            {
                chatSession?.InviteToMultiUserChatSession(jabberId, ignoreWhenAlreadyParticipant);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Used by Logout. It leaves every room but keeps the sessions registered, and one-to-one
        /// sessions are not touched.
        /// </summary>
        private void LeaveMultiUserChats()
        {
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    // Leave all multi user chat rooms
                    foreach (var session in m_sessionIdToChatSessions.Values)
                    {
                        if (session.IsMultiUserChat)
                        {
                            session.LeaveMultiUserChat();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region FileTransfer
        internal void SendFileAsync(string jabberId, string localFileFullPath, string fileTransferDescription, bool deleteTempFile)
        {
            EnqueueSequentialAction(() =>
            {
                SendFile(jabberId, localFileFullPath, fileTransferDescription, deleteTempFile);
            }, "SendFileAsync");
        }

        /// <summary>
        /// Send a file to the given jabberId. This function is called from the ChatWindow.
        /// </summary>
        /// <param name="jabberId">JabberId of the recipient.</param>
        /// <param name="localFileFullPath">Absolute path to the file on the local computer.</param>
        /// <param name="fileTransferDescription">Sent as additional info.</param>
        /// <param name="deleteTempFile">Delete the tempfile after sending.</param>
        private void SendFile(string jabberId, string localFileFullPath, string fileTransferDescription, bool deleteTempFile)
        {
            // Resolves the recipient to a full JID, checks that the file exists, queues the
            // details and starts a task that sends one queued item. It returns without sending
            // when logged out, when the file is missing, or when the recipient resolves to empty.
            try
            {
                if (m_xmppConnection == null)
                {
                    return;
                }

                m_logger.Info("Send file to {0}. File path: {1}", jabberId, localFileFullPath);

                // Complete receiver jid if not provided
                if (!UccUtils.JabberIdContainsResource(jabberId))
                {
                    // A bare JID gets a resource here. The JID that last wrote in the session with
                    // that peer is preferred. Otherwise roster presences are ranked: one with
                    // IsWinClient set wins (the last such one in the list), then the first with
                    // IsCyterenClient set, then the first other presence whose JID has a resource.
                    UccChatSession  peerChatSession = null;
                    // We have a real candidate?
                    if (m_jabberIdToChatSessions.TryGetValue(jabberId, out peerChatSession) && !string.IsNullOrEmpty(peerChatSession.LastReceivedJabberId))
                    {
                        jabberId = peerChatSession.LastReceivedJabberId;
                    }
                    else
                    {
                        // Try to get the full jabberId of the recipient. First check for Win client
                        var jabberIdCyterenClient = string.Empty;
                        var jabberIdOtherMatches = string.Empty;
                        var foundWinClient = false;
                        foreach (var rosterPresence in RosterManager.GetPresencesForJabberid(jabberId))
                        {
                            if (rosterPresence.IsWinClient)
                            {
                                jabberId = rosterPresence.JabberId;
                                m_logger.Info("Found logged in UC client. Send file to {0}", jabberId);
                                foundWinClient = true;
                            }
                            else if (rosterPresence.IsCyterenClient && string.IsNullOrEmpty(jabberIdCyterenClient))
                            {
                                // Use this if no Win client was found.
                                jabberIdCyterenClient = rosterPresence.JabberId;
                            }
                            else if (string.IsNullOrEmpty(jabberIdOtherMatches) && UccUtils.JabberIdContainsResource(rosterPresence.JabberId))
                            {
                                // If no Win client and no mobile client was found, use this client.
                                jabberIdOtherMatches = rosterPresence.JabberId;
                            }
                        }
                        // If no Win client was found...
                        if (!foundWinClient)
                        {
                            // Mobile client?
                            if (!string.IsNullOrEmpty(jabberIdCyterenClient))
                            {
                                // If no presence matches, jabberId keeps its bare value; the
                                // return below fires only for an empty ID.
                                jabberId = jabberIdCyterenClient;
                            }
                            else if (!string.IsNullOrEmpty(jabberIdOtherMatches))
                            {
                                jabberId = jabberIdOtherMatches;
                            }

                            // Abort if there is no client to which we can send the file.
                            if (string.IsNullOrEmpty(jabberId))
                            {
                                return;
                            }
                            m_logger.Info("Found other logged in client. Send file to {0}", jabberId);
                        }
                    }
                }

                // Existence is checked after the recipient is resolved, and nothing is queued for
                // a missing file.
                if (!File.Exists(localFileFullPath))
                {
                    m_logger.Info("File not found. Ignore file transfer request.");
                    return;
                }

                // Put file in queue
                m_logger.Info("Start worker thread for file transfer");
                // Each call queues exactly one item and starts exactly one task, and each task
                // dequeues at most one item, so tasks and items pair up even when the tasks run
                // out of order.
                var fileTransmitInfo = new UccFileTransmitInfo(jabberId, localFileFullPath, fileTransferDescription, deleteTempFile);
                lock (m_fileTransmitQueue)
                {
                    m_fileTransmitQueue.Enqueue(fileTransmitInfo);
                }

                // Transmit file asynchronously
                Task.Factory.StartNew(DoSendFile, CancellationToken.None);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("SendFile failed.", ex);
            }
        }

        /// <summary>
        /// Get items from queue and send it asynchronously
        /// </summary>
        private void DoSendFile()
        {
            // Runs on a pool task. It takes one queued item, starts the Smack transfer, polls it
            // once a second and then writes the outcome into the chat with the recipient. Errors
            // are logged and reported as a UccFileTransmitEvent with Error; the success path
            // queues no such event.
            UccFileTransmitInfo fileTransmitInfo = null;
            try
            {
                lock (m_fileTransmitQueue)
                {
                    if (m_fileTransmitQueue.Count > 0)
                    {
                        fileTransmitInfo = m_fileTransmitQueue.Dequeue();
                    }
                }
                // Happens when Logout emptied the queue after this task was started.
                if (fileTransmitInfo == null)
                {
                    m_logger.Info("DoSendFile: nothing to transmit, ignore request.");
                    return;
                }

                m_logger.Info("Open file {0}", fileTransmitInfo.LocalFileFullPath);
                var fi = new FileInfo(fileTransmitInfo.LocalFileFullPath);
                var fileSize = fi.Length;
                var file = new java.io.File(fileTransmitInfo.LocalFileFullPath);

                m_logger.Info("Create file transfer for recipient {0}", fileTransmitInfo.Recipient);
                var myTransfer = m_fileTransferManager.createOutgoingFileTransfer(fileTransmitInfo.Recipient);
                // Without a description, the file name, for example report.pdf, is sent instead.
                var realDescription = fileTransmitInfo.Description;
                if (string.IsNullOrEmpty(realDescription))
                {
                    realDescription = fi.Name;
                }

                m_logger.Info("sendFile {0}, {1}, {2}", fileTransmitInfo.LocalFileFullPath, fileSize, realDescription);

                myTransfer.sendFile(file, realDescription);

                // Wait for transfer to complete
                while (!myTransfer.isDone())
                {
                    // Aborting? 
                    if (IsTerminating)
                    {
                        // When IsTerminating from the base processor is set, polling ends early,
                        // and the status read below is whatever the transfer has reached by then.
                        break;
                    }

                    var status = myTransfer.getStatus();
                    var progress = myTransfer.getProgress();
                    var written = myTransfer.getAmountWritten();

                    m_logger.Trace("Sending file. Status: {0}, progress: {3}, written: {1}/{2}", status, written, fileSize, progress);

                    // Polls once per second, so a large transfer keeps this pool thread busy until
                    // it is done.
                    Thread.Sleep(1000);
                }

                m_logger.Info("File transfer done. Status: {0}", myTransfer.getStatus());
                // The Java status enum is converted through its ordinal, so UccFileTransferResult
                // must declare its members in the same order as Smack's status values.
                var result = (UccFileTransferResult)((java.lang.Enum)myTransfer.getStatus()).ordinal();

                // Add info to chat history
                var uri = new Uri(fileTransmitInfo.LocalFileFullPath);
                var localFilePath = uri.AbsoluteUri;
                var isImage = UccUtils.IsImageFilename(fileTransmitInfo.LocalFileFullPath);
                string message;
                switch (result)
                {
                    case UccFileTransferResult.Complete:
                        message = UccUtils.GetString(isImage ? "ChatMessageSentImage" : "ChatMessageSentFile");
                        break;
                    case UccFileTransferResult.Refused:
                        message = UccUtils.GetString("ChatMessageFileTransferRefused");
                        break;
                    case UccFileTransferResult.Cancelled:
                        message = UccUtils.GetString("ChatMessageFileTransferCancelled");
                        break;
                    default:
                        message = UccUtils.GetString("ChatMessageSentFileError");
                        break;
                }
                // The localized template receives the URI as {0}. Every outcome, including refused
                // and cancelled, is written into the chat.
                var composedMessage = string.Format(message, localFilePath);

                // The note goes into the recipient's session, which is created and shown if
                // needed, as a sent message under a new GUID ID.
                if (CreateOrFindChatSession(fileTransmitInfo.Recipient, true, true, out var chatSession, false))
                {
                    chatSession?.AddSentChatMessage(Guid.NewGuid().ToString(), composedMessage, DateTime.Now, true, false);
                }


                // The temporary file is deleted whatever the transfer result, but this step is
                // skipped when an exception occurred earlier.
                if (fileTransmitInfo.DeleteTempFile)
                {
                    File.Delete(fileTransmitInfo.LocalFileFullPath);
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not send file.", ex);
                if (fileTransmitInfo != null)
                {
                    ServerConnection.EventQueue.Enqueue(new UccFileTransmitEvent(fileTransmitInfo.LocalFileFullPath, fileTransmitInfo.Recipient, true, UccFileTransferResult.Error));
                }
            }
        }

        public void SendTypingNotificationToSession(string sessionId, bool typing)
        {
            // Called often, so it returns silently when chat is not allowed, for unknown sessions
            // and for rooms.
            if (!IsChatAllowed)
            {
                // return without warning - this might be called a lot...
                return;
            }

            UccChatSession chatSession = null;
            lock (m_jabberIdToChatSessions)
            {
                if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                {
                    return;
                }
            }

            if (chatSession.IsMultiUserChat)
            {
                // Not allowed to typing states in MUCs
                return;
            }

            // The typing state is sent from the sequential queue, with the third argument false.
            EnqueueSequentialAction(() =>
            {
                chatSession.SendTypingNotification(typing);
            }, "SendTypingNotificationToSession", false);

        }
        #endregion

        #region ConnectionListener
        /// <summary>
        /// A normal close changes only IsLoggedIn, and its event announces that; sessions are not
        /// notified.
        /// </summary>
        public void connectionClosed()
        {
            m_logger.Info("");
            IsLoggedIn = false;
        }

        public void connectionClosedOnError(java.lang.Exception e)
        {
            m_logger.ErrorException("connectionClosedOnError", e);
            // Marks the break for callers, tells every session about it, then clears IsLoggedIn.
            // An exception in one session does not stop the others from being told.
            IsConnectionClosedOnError = true;
            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    // Notify all chat session about error
                    foreach (var chatSession in m_jabberIdToChatSessions.Values)
                    {
                        try
                        {
                            chatSession.OnConnectionClosedOnError(e);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            IsLoggedIn = false;
        }

        public void reconnectingIn(int seconds)
        {
            m_logger.Trace($"Try reconnect in {seconds} sec.");
        }

        /// <summary>
        /// Smack's own reconnect succeeded. IsLoggedIn is set again without resending presence or
        /// rerunning any of the login steps.
        /// </summary>
        public void reconnectionSuccessful()
        {
            m_logger.Info("");
            IsLoggedIn = true;
        }

        public void reconnectionFailed(java.lang.Exception e)
        {
            m_logger.ErrorException("reconnectionFailed", e);
            IsLoggedIn = false;
        }
        #endregion

        #region PacketListener & PacketFilter, The "I receive a packet" stuff
        /// <summary>
        /// Filter that Smack calls for every incoming packet; only packets for which it returns
        /// true reach processPacket. The awaited ping result is matched by ID whatever its class,
        /// archive and ping IQs by class name, and messages only when they carry the
        /// remote-control, pubsub event or carbons extension.
        /// </summary>
        public bool accept(Packet receivedPacket)
        {
            if (receivedPacket == null)
            {
                return false;
            }
            LogPacket(false, receivedPacket, nameof(accept));
            try
            {
                if (!string.IsNullOrEmpty(m_awaitedXmppPingResultPacketId) && m_awaitedXmppPingResultPacketId == receivedPacket.getPacketID())
                {
                    if (LogXmppMessages)
                    {
                        m_logger.Trace($"This is an expected XMPP ping result {receivedPacket.getPacketID()}");
                    }
                    return true;
                }

                // Matching is on the exact runtime class name, so subclasses of these types are
                // not accepted.
                var packetClassName = receivedPacket.GetType().Name;

                switch (packetClassName)
                {
                    case nameof(IqCollectionListPacket):
                        return true;

                    case nameof(IqChatPacket):
                        return true;

                    case nameof(IqPingRequest):
                        return true;

                    case nameof(Message):
                        var xmppMessage = receivedPacket as Message;
                        PacketExtension remoteControlExtension = xmppMessage?.getExtension("x-cyteren-remotecontrol", "urn:xmpp:x-cyteren-remotecontrol");
                        PacketExtension pubSubEventExtension = xmppMessage?.getExtension("event", "http://jabber.org/protocol/pubsub#event");
                        PacketExtension carbonCopyExtension = xmppMessage?.getExtension("urn:xmpp:carbons:2");

                        // Extension is available = this is what we are interested in...
                        if (remoteControlExtension != null)
                        {
                            return true;
                        }
                        if (pubSubEventExtension != null)
                        {
                            return true;
                        }
                        if (carbonCopyExtension != null)
                        {
                            return true;
                        }
                        return false;
                }
            }
            catch (InvalidCastException)
            {
                return false;
            }
            return false;
        }

        public void processPacket(Packet receivedPacket)
        {
            if (receivedPacket == null)
            {
                return;
            }
            LogPacket(false, receivedPacket, nameof(processPacket));
            try
            {
                // The awaited ping result is handled first. Clearing the ID tells the next ping
                // tick that the connection answered.
                if (!string.IsNullOrEmpty(m_awaitedXmppPingResultPacketId) && m_awaitedXmppPingResultPacketId == receivedPacket.getPacketID())
                {
                    m_awaitedXmppPingResultPacketId = string.Empty;
                    if (LogXmppMessages)
                    {
                        m_logger.Trace($"Received XMPP Ping result {receivedPacket.getPacketID()}");
                    }
                    return;
                }
                // Type patterns route each accepted packet to its handler; any other packet falls
                // through and is ignored.
                switch (receivedPacket)
                {
                    case IqCollectionListPacket collectionListPacket:
                        OnIqCollectionListReceived(collectionListPacket);
                        break;

                    case IqChatPacket chatPacket:
                        OnIqChatReceived(chatPacket);
                        break;

                    case IqPingRequest pingRequest:
                        OnIqPingRequestReceived(pingRequest);
                        break;

                    case Message message:
                        var remoteControlExtension = message.getExtension("x-cyteren-remotecontrol", "urn:xmpp:x-cyteren-remotecontrol") as CyterenRemotecontrolExtension;
                        var pubSubEventExtension = message.getExtension("event", "http://jabber.org/protocol/pubsub#event") as EventElement;
                        var carbonCopyExtension = CarbonExtension.GetFrom(message);
                        
                        // Carbon copy of a message
                        if (carbonCopyExtension != null)
                        {
                            // A carbon is handled only as a carbon, so any other extension in the
                            // same message is not looked at.
                            OnCarbonCopyReceived(carbonCopyExtension);
                            break;
                        }
                        
                        // Remote control content available at all? Only the peer allowed to control this desktop is followed.
                        if (remoteControlExtension != null && UccRemoteControlAdapter.BareJid(message.getFrom()) == ServerConnection.RemoteControlAdapter.ControllingPeer)
                        {
                            // Remote-control input is acted on only when the sender's bare JID
                            // equals the controlling peer held by RemoteControlAdapter; events
                            // from any other sender are dropped.
                            OnCyterenRemotecontrolEventReceived(remoteControlExtension);
                        }

                        // PubSub event available at all?
                        if (pubSubEventExtension != null)
                        {
                            // A message can carry both remote-control data and a pubsub event, and
                            // in that case both are handled.
                            OnCyterenPubSubEventReceived(receivedPacket, pubSubEventExtension);
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Message sent from another instance of the user
        /// </summary>
        /// <param name="carbonCopy"></param>
        internal void OnCarbonCopyReceived(CarbonExtension carbonCopy)
        {
            // The forwarded message is unwrapped from the carbon, and copies without a body are
            // dropped.
            var visibleForwardedExtension = carbonCopy.GetForwarded();
            var direction = carbonCopy.GetDirection();
            var message = visibleForwardedExtension.getForwardedPacket() as Message;
            if (string.IsNullOrEmpty(message?.getBody()))
            {
                return;
            }

            // For a copy of a message that another of the own resources sent, the peer is the
            // recipient; for a copy of a received message, the peer is the sender. Example: a sent
            // carbon addressed to b@h gives peer b@h. The session is found or created with the
            // carbon flag set on the UI event.
            var peer = (direction == CarbonExtension.Direction.Sent) ? message.getTo() : message.getFrom();
            if (!CreateOrFindChatSession(peer, true, true, out var chatSession, true))
            {
                return;
            }
            if (chatSession == null)
            {
                return;
            }
            m_logger.Trace($"Recevied carbon copy. Peer: {peer}, direction: {direction}");
            chatSession.OnCarbonCopyReceived(message, direction == CarbonExtension.Direction.Sent);
        }
        #endregion

        #region InvitationListener
        public void invitationReceived(Connection connection, string room, string inviter, string reason, string password, Message message)
        {
            // Ignored while logged out, as is an invitation for a room that is already in the
            // session maps.
            if (m_xmppConnection == null)
            {
                return;
            }
            LogPacket(false, message, nameof(invitationReceived));

            if (!IsChatAllowed)
            {
                m_logger.Warn("Own chat prio is set to {0}, do not use chat.", OwnPresencePriority);
                return;
            }

            lock (m_jabberIdToChatSessions)
            {
                try
                {
                    UccChatSession chatSession = null;

                    // Double check if we already know this chat room
                    if (m_jabberIdToChatSessions.TryGetValue(room, out chatSession))
                    {
                        m_logger.Trace("Received invitation for chat room where we already participate: {0}", room);
                        return;
                    }

                    // Joining with the invitation's password runs later from the sequential queue,
                    // while the session is registered and announced right now. The subject is read
                    // from the room object at this point.
                    var multiUserChat = new MultiUserChat(m_xmppConnection, room);
                    EnqueueSequentialAction(() => { multiUserChat.join(OwnMultiUserChatNickName, password); }, "join multi user chat");
                    
                    chatSession = new UccChatSession(this, room, string.Empty, multiUserChat, false, false, OwnMultiUserChatNickName);

                    // Register by jabberId and session ID
                    m_jabberIdToChatSessions[room] = chatSession;
                    m_sessionIdToChatSessions[chatSession.SessionId] = chatSession;
                    var subject = multiUserChat.getSubject();
                    chatSession.Subject = subject;
                    ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(chatSession.SessionId,
                                                                                UccChatSessionInfo.SessionCreated,
                                                                                false,
                                                                                true,
                                                                                chatSession.IsMultiUserChat,
                                                                                room,
                                                                                String.Empty,
                                                                                chatSession.Subject,
                                                                                false));
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region FileTransferListener
        public void fileTransferRequest(FileTransferRequest ftr)
        {
            // Smack callback for an incoming file offer. Offers without a file name are rejected
            // at once. Others are kept by stream ID until AcceptFile or RejectFile handles them,
            // or until Logout rejects them, and the UI gets a request event.
            try
            {
                var fileName = ftr.getFileName();
                m_logger.Info("fileTransferRequest {0}, {1}, {2}", fileName, ftr.getStreamID(), ftr.getRequestor());
                if (string.IsNullOrEmpty(fileName))
                {
                    m_logger.Warn("Reject file transfer request without file name.");
                    ftr.reject();
                    return;
                }
                lock (m_pendingFileTransferRequests)
                {
                    // A second offer with the same stream ID replaces the first one in the map.
                    m_pendingFileTransferRequests[ftr.getStreamID()] = ftr;
                    m_logger.Info("Enqueue event");
                    ServerConnection.EventQueue.Enqueue(new UccFileReceiveRequestEvent(ftr.getFileName(), ftr.getDescription(), ftr.getStreamID(), ftr.getRequestor()));
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not enqueue file transfer request", ex);
            }
        }

        /// <summary>
        /// Accept the file with the given stream ID, save it to destinationFolder
        /// </summary>
        /// <param name="streamID">Unique ID</param>
        /// <param name="destinationFolder">Where to store the incoming file</param>
        internal void AcceptFile(string streamID, string destinationFolder)
        {
            // Empty or unknown stream IDs do nothing. A known offer is removed under the lock
            // before any work starts, so it cannot be accepted twice or also rejected.
            if (string.IsNullOrEmpty(streamID))
            {
                return;
            }
            FileTransferRequest ftr = null;

            m_logger.Info("AcceptFile {0}", streamID);
            try
            {
                lock (m_pendingFileTransferRequests)
                {
                    if (!m_pendingFileTransferRequests.TryGetValue(streamID, out ftr))
                    {
                        return;
                    }
                    m_logger.Info("Remove from pending transfer list {0}", streamID);
                    m_pendingFileTransferRequests.Remove(streamID);
                }
                m_logger.Info("Start worker thread");
                // Receiving runs on a pool task, so this call returns before any data arrives.
                Task.Factory.StartNew(() => { AcceptFileTransferRequest(ftr, destinationFolder); });
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not start async file transfer receiver", ex);
            }
        }

        /// <summary>
        /// Reject a pending file transfer request
        /// </summary>
        /// <param name="streamID">ID of the transfer request</param>
        internal void RejectFile(string streamID)
        {
            if (string.IsNullOrEmpty(streamID))
            {
                return;
            }
            FileTransferRequest ftr = null;

            m_logger.Info("RejectFile {0}", streamID);
            try
            {
                lock (m_pendingFileTransferRequests)
                {
                    if (!m_pendingFileTransferRequests.TryGetValue(streamID, out ftr))
                    {
                        return;
                    }
                    m_logger.Info("Remove from pending transfer list {0}", streamID);
                    m_pendingFileTransferRequests.Remove(streamID);
                }
                m_logger.Info("Reject");
                // The reject is sent from the sequential queue, with the third argument false.
                EnqueueSequentialAction(() => { ftr.reject(); }, "reject file transfer", false);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not reject file transfer request", ex);
            }
        }

        /// <summary>
        /// Accept the file with the given stream ID, save it to destinationFolder
        /// </summary>
        /// <param name="ftr">File transfer request</param>
        /// <param name="destinationFolder">Where to store the incoming file</param>
        private void AcceptFileTransferRequest(FileTransferRequest ftr, string destinationFolder)
        {
            m_logger.Info("AcceptFileTransferRequest");
            // The folder is created when missing and then checked again. If it still does not
            // exist, the offer is rejected.
            if (!Directory.Exists(destinationFolder))
            {
                m_logger.Info("Create download directory {0}", destinationFolder);
                Directory.CreateDirectory(destinationFolder);
            }
            if (!Directory.Exists(destinationFolder))
            {
                m_logger.Info("Download directory {0} does not exist. Reject file transfer request.", destinationFolder);
                ftr.reject();
                return;
            }

            m_logger.Info("Accept file transfer");
            var completeFilePath = string.Empty;
            var sender = string.Empty;
            try
            {
                // accept returns the incoming transfer object that is used below for receiving and
                // polling.
                var it = ftr.accept();

                // Build a filename that does not exist yet
                var incomingFilename = Path.GetFileName(ftr.getFileName());
                // Path.GetFileName keeps only the part after the last directory separator of the
                // name the peer sent, so the file is placed directly in destinationFolder.
                var baseFilename = Path.GetFileNameWithoutExtension(incomingFilename);
                var extension = Path.GetExtension(incomingFilename);

                // Take new name if file exists
                for (var i = 0; i < 1000; i++)
                {
                    // Looks for a free name: report.pdf, then report-1.pdf, report-2.pdf and so on
                    // up to report-999.pdf. If all 1000 names exist, the last candidate is used.
                    if (i == 0)
                    {
                        completeFilePath = Path.Combine(destinationFolder, incomingFilename);
                    }
                    else
                    {
                        var newFilename = $"{baseFilename}-{i}{extension}";
                        completeFilePath = Path.Combine(destinationFolder, newFilename);
                    }
                    if (!File.Exists(completeFilePath))
                    {
                        break;
                    }
                }
                sender = ftr.getRequestor();

                // Create empty file to write into...
                m_logger.Info("Create local file {0}", completeFilePath);
                var file = new java.io.File(completeFilePath);
                // The empty target file is created before recieveFile writes into it.
                file.createNewFile();

                var fileSize = it.getFileSize();
                m_logger.Info("Receive file {0}, size {1}", completeFilePath, fileSize);
                it.recieveFile(file);

                // Wait for transfer to complete
                while (!it.isDone())
                {
                    // Aborting? 
                    if (IsTerminating)
                    {
                        // Same early exit on IsTerminating as when sending. The status is then
                        // read as it stands.
                        break;
                    }
                    m_logger.Trace("Progress: {0}", it.getProgress());
                    Thread.Sleep(1000);
                }

                // The ordinal is mapped the same way as in DoSendFile, so the same enum order rule
                // applies.
                var result = (UccFileTransferResult)((java.lang.Enum)it.getStatus()).ordinal();
                m_logger.Info("Receiving file {0} completed with state {1}", completeFilePath, result);

                string message;
                // Success shows the URI of the saved file; any other result names the incoming
                // file in the message instead.
                if (result == UccFileTransferResult.Complete)
                {
                    var uri = new Uri(completeFilePath);
                    var localFilePath = uri.AbsoluteUri;

                    message = string.Format(UccUtils.GetString(UccUtils.IsImageFilename(completeFilePath)
                                                                           ? "ChatMessageReceivedImage"
                                                                           : "ChatMessageReceivedFile"), localFilePath);
                }
                else
                {
                    message = string.Format(UccUtils.GetString("ChatMessageReceivedFileError"), incomingFilename);
                }

                // The note is added to the sender's session as a received message, and the session
                // is created and shown if needed.
                if (CreateOrFindChatSession(sender, true, true, out var chatSession, false))
                {
                    chatSession.AddReceivedChatMessage(sender, Guid.NewGuid().ToString(), message, DateTime.Now, string.Empty, true, true, false);
                }
            }
            catch (Exception ex)
            {
                // The error event carries the path chosen so far, which is empty if accept failed
                // before naming, and the sender once it is known.
                ServerConnection.EventQueue.Enqueue(new UccFileTransmitEvent(completeFilePath, sender, false, UccFileTransferResult.Error));
                m_logger.ErrorException("Could not accept file transfer request.", ex);
            }
        }
        #endregion

        #region External communications
        /// <summary>
        /// Retrieve currently selected DisplayName
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        internal string GetDisplayNameForSession(string sessionId)
        {
            UccChatSession chatSession = null;

            lock (m_jabberIdToChatSessions)
            {
                if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                {
                    return string.Empty;
                }
            }

            // The display name comes from the roster by the session's JID; unknown sessions give
            // an empty string.
            return RosterManager.GetDisplayNameForJabberId(chatSession.JabberId);
        }
        /// <summary>
        /// Retrieve jabber ID of chat session partner
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        public string GetJabberIdForSession(string sessionId)
        {
            UccChatSession chatSession = null;
            lock (m_jabberIdToChatSessions)
            {
                if (!m_sessionIdToChatSessions.TryGetValue(sessionId, out chatSession))
                {
                    return string.Empty;
                }
            }
            // Returns the bare peer JID or room JID that serves as the session's key.
            return chatSession.JabberId;
        }
        #endregion

        #region Remote Control

        /// <summary>
        /// Someone wants to control our desktop, or stop someone from doing so...
        /// </summary>
        /// <param name="cyterenRemotecontrolExtension"></param>
        private void OnCyterenRemotecontrolEventReceived(CyterenRemotecontrolExtension cyterenRemotecontrolExtension)
        {
            try
            {
                // Passes one remote-control extension to the event for its type, with the values
                // that type uses. Unknown types are ignored, and exceptions from handlers are
                // swallowed.
                switch (cyterenRemotecontrolExtension.EventType)
                {
                    case CyterenRemotecontrolEventType.MouseMovedEvent:
                        RemoteControlMouseMovedEvent?.Invoke(cyterenRemotecontrolExtension.XPos, cyterenRemotecontrolExtension.YPos);
                        break;

                    case CyterenRemotecontrolEventType.MouseButtonEvent:
                        RemoteControlMouseButtonEvent?.Invoke(cyterenRemotecontrolExtension.XPos, cyterenRemotecontrolExtension.YPos, cyterenRemotecontrolExtension.ButtonIndex, cyterenRemotecontrolExtension.ButtonDown);

                        break;
                    case CyterenRemotecontrolEventType.MouseWheelEvent:
                        RemoteControlMouseWheelEvent?.Invoke(cyterenRemotecontrolExtension.DeltaX, cyterenRemotecontrolExtension.DeltaY);
                        break;

                    case CyterenRemotecontrolEventType.KeypressEvent:
                        // Keypress and command payloads are traced in full.
                        m_logger.Trace(cyterenRemotecontrolExtension.toXML());
                        RemoteControlKeypressEvent?.Invoke(cyterenRemotecontrolExtension.KeyPressed,
                                                           cyterenRemotecontrolExtension.KeyPressWparam,
                                                           cyterenRemotecontrolExtension.KeyPressLparam,
                                                           cyterenRemotecontrolExtension.Character,
                                                           cyterenRemotecontrolExtension.ModifierFlags);

                        break;

                    case CyterenRemotecontrolEventType.CommandEvent:
                        m_logger.Trace(cyterenRemotecontrolExtension.toXML());
                        RemoteControlCommandEvent?.Invoke(cyterenRemotecontrolExtension.Name);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// A remote control invitation was sent to us
        /// </summary>
        /// <param name="receivedPacket"></param>
        /// <param name="eventExtension"></param>
        private void OnCyterenPubSubEventReceived(Packet receivedPacket, EventElement eventExtension)
        {
            if (eventExtension == null)
            {
                return;
            }

            var sender = receivedPacket.getFrom();
            var receiver = receivedPacket.getTo();

            // Events from the own bare JID are ignored.
            if (sender == OwnJabberId)
            {
                // This should not happen...
                return;
            }


            // A delay extension marks a copy replayed from the server archive. Such events are
            // skipped, so an older enable or disable is not applied again.
            var it = receivedPacket.getExtensions().iterator();
            while (it.hasNext())
            {
                // No Archive reply?
                if (it.next() is PacketExtension packetExt && packetExt.getElementName() == "delay")
                {
                    // Received from server-side archive -  do not process it
                    return;
                }
            }

            var xmlPayload = eventExtension.toXML();
            m_logger.Trace($"From: {sender}, to: {receiver}, event payload: {xmlPayload}");
            try
            {

                // With XmlResolver set to null, the parser does not resolve external resources
                // referenced in the payload.
                var x = new XmlDocument { XmlResolver = null };
                x.LoadXml(xmlPayload);
                // Exactly one enable element with text starts a request from the JID given in that
                // text. Otherwise, exactly one disable element ends it for the sender's JID.
                // Payloads with none, or several, of either element are ignored.
                var enableList = x.GetElementsByTagName("enable");
                if (enableList.Count == 1)
                {
                    if (enableList[0] is XmlElement item)
                    {
                        var value = item.InnerText;
                        if (!string.IsNullOrEmpty(value))
                        {
                            m_logger.Info($"Remote control requested by {value}");
                            ReceivedRemoteControlRequestFromPeer?.Invoke(value, true);
                            return;
                        }
                    }
                }
                var disableList = x.GetElementsByTagName("disable");
                if (disableList.Count == 1)
                {
                    ReceivedRemoteControlRequestFromPeer?.Invoke(sender, false);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Send a mouse move event to a peer
        /// </summary>
        /// <param name="jabberId"></param>
        /// <param name="xPos"></param>
        /// <param name="yPos"></param>
        public void SendMouseMoveEvent(string jabberId, int xPos, int yPos)
        {
            // Each Send...Event method fills one extension and hands it to
            // SendCyterenRemoteControlEvent. Nothing is sent while logged out, and errors are not
            // reported to the caller.
            var ext = new CyterenRemotecontrolExtension();
            ext.SetMouseMovedEvent(xPos, yPos);
            SendCyterenRemoteControlEvent(jabberId, ext);
        }

        /// <summary>
        /// Send a mouse button event to a peer
        /// </summary>
        /// <param name="jabberId"></param>
        /// <param name="xPos"></param>
        /// <param name="yPos"></param>
        /// <param name="buttonIndex"></param>
        /// <param name="buttonDown"></param>
        public void SendMouseButtonEvent(string jabberId, int xPos, int yPos, UccMouseButton buttonIndex, bool buttonDown)
        {
            var ext = new CyterenRemotecontrolExtension();
            ext.SetMouseButtonEvent(xPos, yPos, buttonIndex, buttonDown);
            SendCyterenRemoteControlEvent(jabberId, ext);
        }

        /// <summary>
        /// Send mouse wheel event to a peer
        /// </summary>
        /// <param name="jabberId"></param>
        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        internal void SendMouseWheelEvent(string jabberId, int deltaX, int deltaY)
        {
            var ext = new CyterenRemotecontrolExtension();
            ext.SetMouseWheelEvent(deltaX, deltaY);
            SendCyterenRemoteControlEvent(jabberId, ext);
        }

        /// <summary>
        /// Send semantic keyboard input to peer
        /// </summary>
        /// <param name="jabberId"></param>
        /// <param name="keyPressed"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="unicodeChars"></param>
        internal void SendKeypressEvent(string jabberId, bool keyPressed, uint wParam, uint lParam, string unicodeChars)
        {
            var ext = new CyterenRemotecontrolExtension();
            ext.SetKeypressEvent(keyPressed, wParam, lParam, unicodeChars);
            m_logger.Trace($"Send keypress: {ext.toXML()}");
            SendCyterenRemoteControlEvent(jabberId, ext);
        }

        /// <summary>
        /// Send high level command to peer
        /// </summary>
        /// <param name="jabberId"></param>
        /// <param name="commandName"></param>
        internal void SendCommandEvent(string jabberId, string commandName)
        {
            var ext = new CyterenRemotecontrolExtension();
            ext.SetCommandEvent(commandName);
            m_logger.Trace($"Send command: {ext.toXML()}");
            SendCyterenRemoteControlEvent(jabberId, ext);
        }


        /// <summary>
        /// Internal method to send a remote control event to another client
        /// </summary>
        /// <param name="jabberId"></param>
        /// <param name="extension"></param>
        private void SendCyterenRemoteControlEvent(string jabberId, CyterenRemotecontrolExtension extension)
        {
            try
            {
                // Sent as a plain message to jabberId with the extension attached; the receiving
                // client's accept lets it through because of that extension.
                var msg = new Message(jabberId);
                msg.addExtension(extension);
                LogPacket(true, msg, nameof(SendCyterenRemoteControlEvent));
                m_xmppConnection?.sendPacket(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Defines a place where other clients can post remote control requests
        /// </summary>
        private void AddRemoteControlNode()
        {
            try
            {
                // Asks for creation of the pubsub node for remote-control publications, with the
                // own full JID as sender and no recipient set. Errors are only logged.
                var node = new IqCyterenPubSubRequest
                {
                    PubSubRequestType = CyterenPubSubRequestType.CreateNode
                };
                node.setType(IQ.Type.SET);
                node.setFrom(OwnFullJabberId);
                LogPacket(true, node, nameof(AddRemoteControlNode));
                m_xmppConnection?.sendPacket(node);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Send packets to peer and myself
        /// </summary>
        private void EnableCarbonCopies()
        {
            try
            {
                // Enables carbons; the request carries the own full JID as sender.
                var node = new IqCarbonRequest(true);
                node.setFrom(OwnFullJabberId);
                LogPacket(true, node, nameof(EnableCarbonCopies));
                m_xmppConnection?.sendPacket(node);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Node no longer needed - delete it
        /// </summary>
        private void RemoveRemoteControlNode()
        {
            try
            {
                // Deletes the node at Logout while the connection is still open. Errors are only
                // logged.
                var node = new IqCyterenPubSubRequest
                {
                    PubSubRequestType = CyterenPubSubRequestType.DeleteNode
                };
                node.setType(IQ.Type.SET);
                node.setFrom(OwnFullJabberId);
                LogPacket(true, node, nameof(RemoveRemoteControlNode));
                m_xmppConnection?.sendPacket(node);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }


        /// <summary>
        /// Add a special node to peer - we want to receive publications for remote control invitations
        /// </summary>
        /// <param name="peerJabberId"></param>
        internal void SubscribeForRemoteControlInvitations(string peerJabberId)
        {
            try
            {
                if (string.IsNullOrEmpty(peerJabberId))
                {
                    return;
                }
                // Subscriptions are tracked per peer JID, so subscribing twice to the same peer
                // sends nothing the second time. Only this method and
                // UnSubscribeForRemoteControlInvitations change the set.
                if (m_remoteControlItemSubscriptions.Contains(peerJabberId))
                {
                    return;
                }

                // Subscribe to request...
                m_remoteControlItemSubscriptions.Add(peerJabberId);

                // The JID is recorded before sending, so a send error still leaves the peer
                // counted as subscribed.
                var list = new IqCyterenPubSubRequest
                {
                    PubSubRequestType = CyterenPubSubRequestType.Subsribe
                };
                list.setType(IQ.Type.SET);
                list.Jid = OwnFullJabberId;
                list.setFrom(OwnFullJabberId);
                list.setTo(peerJabberId);

                LogPacket(true, list, nameof(SubscribeForRemoteControlInvitations));
                m_xmppConnection?.sendPacket(list);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Remove the node to peer - we are not longer interested in publications
        /// </summary>
        /// <param name="peerJabberId"></param>
        internal void UnSubscribeForRemoteControlInvitations(string peerJabberId)
        {
            try
            {
                if (string.IsNullOrEmpty(peerJabberId))
                {
                    return;
                }
                // Unsubscribes only peers that SubscribeForRemoteControlInvitations recorded; all
                // others are ignored.
                if (m_remoteControlItemSubscriptions.Contains(peerJabberId) == false)
                {
                    return;
                }

                // No more interested in publication
                m_remoteControlItemSubscriptions.Remove(peerJabberId);

                var request = new IqCyterenPubSubRequest
                {
                    PubSubRequestType = CyterenPubSubRequestType.Unsubscribe
                };
                request.setType(IQ.Type.SET);
                request.Jid = OwnFullJabberId;
                request.setFrom(OwnFullJabberId);
                request.setTo($"{peerJabberId}");
                LogPacket(true, request, nameof(UnSubscribeForRemoteControlInvitations));
                m_xmppConnection?.sendPacket(request);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }


        /// <summary>
        /// Send for example to other clients that we are able to acceppt remote control requests
        /// </summary>
        internal void PublishRemoteControlRequest(bool enable)
        {
            try
            {
                // Publishes the enable flag with the own full JID as Jid. No sender or recipient
                // is set on the packet, and errors are only logged.
                var request = new IqCyterenPubSubRequest
                {
                    PubSubRequestType = CyterenPubSubRequestType.Publish
                };
                request.setType(IQ.Type.SET);
                request.Jid = OwnFullJabberId;
                request.EnableRemoteControl = enable;
                LogPacket(true, request, nameof(PublishRemoteControlRequest));
                m_xmppConnection?.sendPacket(request);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }
        #endregion

        internal void EnqueueAsyncChatSessionAction(Action action, string info, bool isEssential)
        {
            // Lets chat sessions queue their own work on this client's sequential action queue,
            // passing the label and the essential flag through unchanged.
            EnqueueSequentialAction(action, info, isEssential);
        }
    }
}
