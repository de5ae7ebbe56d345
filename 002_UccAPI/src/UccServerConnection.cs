/*
 * Connects the client to one UC server and keeps the connection state that every part of the
 * client reads. Login and a lost UCI connection are handled on the inherited sequential worker,
 * under m_connectionLock: DoLogin opens a UciProxy, reads the offered request interfaces as
 * permissions, connects PhoneClient, Redirections and FmcPhoneRequests to the proxy, logs in to
 * REST, reports Online and then starts chat and the SIP soft phone. Each state change goes through
 * SetConnectionState, which publishes a snapshot of the server state, the SIP state and the UCI
 * and chat flags to EventQueue and to the TAPI link, if one is open. Call events coming back from
 * EventQueue fill m_ownCallStates, from which UpdateOwnTelephonyState derives the user's own
 * telephony state and reports it as a presence event. The remaining public methods forward to
 * PhoneClient, ChatClient or the roster.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using NLog;
using de.cyteren.integration.uci.java.v30.exceptions;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.v30.client;

namespace UccAPI
{
    /// <summary>
    /// Signature of PrintToFaxDialogEvent: the number to send to, the fax id, a text file and the
    /// PDF files, and whether those PDF files are deleted once sent.
    /// </summary>
    public delegate void PrintToFaxDialogHandler(string calledAddress, string faxId, string textFile, List<string> pdfFiles, bool deletePdfAfterSent);

    /// <summary>
    /// The client's one connection to the UC server: logs the user in to the server's three
    /// services (UCI for telephony, XMPP for chat and presence, REST for address book and
    /// configuration), keeps the connection state and hands every event to the client through
    /// EventQueue. Telephony, chat and REST work is done by PhoneClient, ChatClient and
    /// RestApiWrapper; the calls the client makes most are forwarded from here.
    /// Login and the handling of a lost UCI connection run one after the other on this object's
    /// worker; Logout runs at once on the caller's thread.
    /// </summary>
    public class UccServerConnection : UccSequentialActionProcessor
    {
        /// <summary>UCI request interface behind each permission name the client asks for.</summary>
        private static readonly Dictionary<string, Type> PermissionRequests = new Dictionary<string, Type>
        {
            { "fax", typeof(UciFaxListRequests) },
            { "conference", typeof(UciConferenceCallRequests) },
            { "redirection", typeof(UciRedirectRequests) },
            { "ifmc", typeof(UciFmcPhoneRequests) },
            { "calllist", typeof(UciCallListRequests) },
            { "voicemail", typeof(UciVoicemailListRequests) },
            { "monitor", typeof(UciMonitorListRequests) }
        };

        private readonly Logger m_logger;
        /// <summary>
        /// Held by DoLogin, Logout, the lost-connection handler and the IP change handler, so that
        /// these never interleave; a Logout on the caller's thread waits for a login that is
        /// running on the worker.
        /// </summary>
        private readonly object m_connectionLock = new object();
        /// <summary>
        /// Locked on itself. ReadPermissions fills it from the server's UCI offer, a successful
        /// REST login adds "addressbook" and "quickdial", and logout clears it.
        /// </summary>
        private readonly HashSet<string> m_grantedPermissions = new HashSet<string>();
        /// <summary>
        /// UCI call id to the last known state of each own call. It is locked on itself because
        /// OnOwnCallEvent, DoLogout and UpdateOwnTelephonyState all use it.
        /// </summary>
        private readonly Dictionary<string, UccCallState> m_ownCallStates = new Dictionary<string, UccCallState>();
        /// <summary>
        /// Ids of the searches still wanted, locked on itself; a null id is stored as the empty
        /// string, so it matches a null id given later.
        /// </summary>
        private readonly HashSet<string> m_activeSearches = new HashSet<string>();

        /// <summary>
        /// The live UCI proxy, or null. OnUciConnectionClosed compares the closing sender against
        /// it, so a close from a proxy that has already been replaced changes nothing.
        /// </summary>
        private UciProxy m_proxy;
        private UccConnectionSettings m_connectionSettings;
        private UccServerConnectionState m_connectionState = UccServerConnectionState.Disconnected;
        private UccSipConnectionState m_sipConnectionState = UccSipConnectionState.Disconnected;
        /// <summary>
        /// Set only after every part is connected to the proxy; while it is false the own telephony
        /// state is Unknown and a chat login reports no state.
        /// </summary>
        private bool m_uciConnected;
        private bool m_chatConnected;
        /// <summary>
        /// True while an intended SIP unregistration is under way, so OnSipRegistrationChanged
        /// reports Disconnected instead of ConnectionFailed.
        /// </summary>
        private bool m_isSipLoggingOut;
        /// <summary>
        /// True only while DoLogout runs; while it is set, the chat and SIP callbacks stay quiet
        /// and the logout reports the whole state once at its end.
        /// </summary>
        private bool m_isLoggingOut;
        /// <summary>
        /// Starts as Unknown, so the first derived state that differs from it gets reported.
        /// </summary>
        private UccTelephonyUserState m_ownTelephonyUserState = UccTelephonyUserState.Unknown;

        /// <summary>The link to the Windows telephony (TAPI) bridge; null while stopped.</summary>
        internal UccTapiLink m_uccTapiLink;

        /// <summary>Set at login from the server's offer of voicemail requests.</summary>
        internal bool m_voicemailAllowed;

        /// <param name="applicationName">Program name for headset SDKs.</param>
        /// <param name="applicationVersion">Program version for headset SDKs.</param>
        /// <param name="logLevel">Log level of the SIP engine.</param>
        /// <param name="logSipMessages">Log the SIP messages.</param>
        /// <param name="recordAudio">Record the soft phone's audio for support.</param>
        /// <param name="useDirectXVideo">Render video with DirectX.</param>
        /// <param name="isHeadlessClient">No user interface: no dialogs, no headsets, own logger.</param>
        /// <param name="loggerName">Logger name of a headless client (several may run in one process).</param>
        public UccServerConnection(string applicationName, Version applicationVersion, int logLevel, bool logSipMessages,
            bool recordAudio, bool useDirectXVideo, bool isHeadlessClient = false, string loggerName = null)
        {
            IsHeadlessClient = isHeadlessClient;
            // A null or empty name falls back to this class's full name, which is also the name
            // passed on to REST and remote control.
            LoggerName = string.IsNullOrEmpty(loggerName) ? typeof(UccServerConnection).FullName : loggerName;
            m_logger = IsHeadlessClient ? LogManager.GetLogger(LoggerName) : LogManager.GetCurrentClassLogger();

            // Only a headless client passes its logger name on to the queue; an interactive client
            // passes null.
            EventQueue = new UccEventQueue(IsHeadlessClient ? LoggerName : null);
            // Only call events reach OnOwnCallEvent, which keeps the own telephony state current.
            EventQueue.AddEventHandler(OnOwnCallEvent, UccEventTypeFilter.Call);
            ContactResolver = new UccContactResolver();
            RestApiWrapper = new UccRestApiWrapper(IsHeadlessClient, LoggerName);
            // The chat client is built before the remote control adapter because the adapter takes
            // it as an argument.
            ChatClient = new UccChatClient(this);
            // Chat login and logout feed m_chatConnected through OnChatClientLoggedIn.
            ChatClient.ChatCliengLoggedInEvent += OnChatClientLoggedIn;
            RemoteControlAdapter = new UccRemoteControlAdapter(ChatClient, IsHeadlessClient, LoggerName);
            PhoneClient = new UccPhoneClient(this, logLevel, logSipMessages, recordAudio, applicationName, applicationVersion, useDirectXVideo);
            // SIP registration results come back through OnSipRegistrationChanged, which turns
            // them into SIP connection states.
            PhoneClient.SipClient.SipRegistrationChanged += OnSipRegistrationChanged;
            Redirections = new UccRedirections(this);
            FmcPhoneRequests = new UccFmcPhoneRequests(this);
        }

        #region Parts and properties

        /// <summary>
        /// Every connection, presence, language and search event of this class is put on this
        /// queue.
        /// </summary>
        public UccEventQueue EventQueue { get; }

        public UccPhoneClient PhoneClient { get; }

        public UccChatClient ChatClient { get; }

        public UccRestApiWrapper RestApiWrapper { get; }

        public UccRedirections Redirections { get; }

        public UccFmcPhoneRequests FmcPhoneRequests { get; }

        public UccContactResolver ContactResolver { get; }

        public UccRemoteControlAdapter RemoteControlAdapter { get; }

        public bool IsHeadlessClient { get; }

        public string LoggerName { get; }

        /// <summary>Login id of the current or last session; empty before the first login.</summary>
        public string LoginId => m_connectionSettings?.LoginId ?? string.Empty;

        /// <summary>Server host of the current or last session; empty before the first login.</summary>
        public string NetworkHost => m_connectionSettings?.NetworkHost ?? string.Empty;

        /// <summary>The version the UCI server reported at login; null before it or when it gave none.</summary>
        public Version ServerVersion { get; private set; }

        public UccServerConnectionState ConnectionState()
        {
            // The last state given to SetConnectionState, read without a lock.
            return m_connectionState;
        }

        public UccSipConnectionState SipConnectionState()
        {
            return m_sipConnectionState;
        }

        public bool IsPermissionGranted(string permission)
        {
            lock (m_grantedPermissions)
            {
                // A null permission becomes the empty string, which is never added, so the answer
                // for it is false.
                return m_grantedPermissions.Contains(permission ?? string.Empty);
            }
        }

        public bool IsVoicemailAllowed => m_voicemailAllowed;

        /// <summary>
        /// Asks only whether chat is configured and UCI is connected, not whether the chat login
        /// has already succeeded.
        /// </summary>
        public bool IsInstantMessagingAllowed => m_connectionSettings != null && m_connectionSettings.UseChatClient && m_uciConnected;

        /// <summary>The server gives this user the soft phone licence (it offers the licence's UCI interface).</summary>
        public bool IsSoftPhoneLicensed { get; private set; }

        /// <summary>An enabled "always" forwarding of the user's own number.</summary>
        public bool IsTelephonyDnd
        {
            get
            {
                // Reads the cached redirect settings; no server request is made here.
                foreach (var redirection in Redirections.GetCachedRedirectSettings())
                {
                    // Group redirects and every type other than "always" are ignored, as are
                    // disabled settings.
                    if (redirection.IsEnabled && !redirection.IsGroupRedirect && redirection.RedirectType == UccRedirectSettingType.UCCRedirectSettingAlways)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public UccTelephonyUserState OwnTelephonyUserState => m_ownTelephonyUserState;

        public UccXmppPresenceState OwnPresenceState => ChatClient.OwnPresenceState;

        /// <summary>Dial rules the server's line configuration would give; here the ones in use.</summary>
        public string GlobalLinePublicAccessPrefix => PhoneClient.PhoneNumberConverter.PublicAccessPrefix;
        /// <summary>
        /// These come from PhoneClient's number converter, which SetDialParameters sets.
        /// </summary>
        public string GlobalLineAreaCode => PhoneClient.PhoneNumberConverter.AreaCode;
        public string GlobalLineCountry => PhoneClient.PhoneNumberConverter.LanguageCode;
        public int GlobalLineInternalNumberLength => PhoneClient.PhoneNumberConverter.InternalNumberLength;

        public bool IsRunningOnTerminalServer()
        {
            // True only on a Windows server edition and inside an RDP session; either one alone is
            // not enough.
            return UccUtils.IsWindowsServer() && UccUtils.IsRunningInRdpSession();
        }

        #endregion

        #region Login and logout

        /// <summary>
        /// Logs in to the UC server in the background. The state events follow on EventQueue:
        /// Connecting, then Online once the telephony (UCI) login succeeded (again when chat and
        /// the soft phone come up), or ConnectionFailed with the error (the server's code, or 401: wrong credentials).
        /// A login with the same server, user and password while online only updates the presence.
        /// </summary>
        public void Login(UccConnectionSettings connectionSettings, UccXmppPresenceState ownPresenceState, int chatPresencePriority, string ownPresenceMessage)
        {
            // A null argument is checked on the caller's thread, so it throws at once and is never
            // queued.
            if (connectionSettings == null)
            {
                throw new ArgumentNullException(nameof(connectionSettings));
            }

            // Queued as non-essential, so a login that is still waiting when Dispose starts is
            // dropped without reporting anything.
            EnqueueSequentialAction(() => DoLogin(connectionSettings, ownPresenceState, chatPresencePriority, ownPresenceMessage), nameof(Login));
        }

        private void DoLogin(UccConnectionSettings settings, UccXmppPresenceState ownPresenceState, int chatPresencePriority, string ownPresenceMessage)
        {
            // The whole login holds the connection lock, so a Logout from another thread runs
            // before it or after it, never in the middle.
            lock (m_connectionLock)
            {
                // A repeated login to the same host and user with the same password, while UCI is
                // connected, only logs in to chat again to push the new presence; the passwords
                // are compared as plain strings.
                if (m_uciConnected && m_connectionSettings != null
                    && settings.NetworkHost == m_connectionSettings.NetworkHost
                    && settings.LoginId == m_connectionSettings.LoginId
                    && UcClient.PasswordEncryption.SecureStringToString(settings.SecurePassword) == UcClient.PasswordEncryption.SecureStringToString(m_connectionSettings.SecurePassword))
                {
                    m_logger.Info("Already logged in as {0}, update presence only", settings.LoginId);
                    if (settings.UseChatClient)
                    {
                        ChatClient.LoginAsync(settings, ownPresenceState, chatPresencePriority, ownPresenceMessage, OwnDisplayName(), false);
                    }
                    return;
                }

                // An earlier session is fully logged out first, so LoggedOut is reported before
                // the new Connecting.
                if (m_proxy != null)
                {
                    DoLogout();
                }

                // The settings are stored before connecting, so LoginId and NetworkHost show the
                // attempted session even when it fails.
                m_connectionSettings = settings;
                SetConnectionState(UccServerConnectionState.Connecting, string.Empty, 0);
                UccUtils.WriteSupportLog($"Login as {settings.LoginId} at {settings.NetworkHost}, UCI port {settings.UciServerPort}");

                UciProxy proxy;
                try
                {
                    // Building the proxy performs the UCI login; it either returns a connected
                    // proxy or throws.
                    proxy = new UciProxy(settings.NetworkHost, settings.UciServerPort, settings.LoginId, UcClient.PasswordEncryption.SecureStringToString(settings.SecurePassword));
                }
                catch (UciIllegalAccessException e)
                {
                    m_logger.Warn("UCI login refused: {0}", e.Message);
                    RestApiWrapper.RestInterfacePath = settings.GetRestInterfacePath(); // a password change (10006) goes there before any REST login
                    // A refusal without a server code is reported as 401 with the localized
                    // invalid-credentials text; otherwise the server's own code and message are
                    // passed on.
                    SetConnectionState(UccServerConnectionState.ConnectionFailed, e.Code != 0 ? e.Message : UccUtils.GetString("ConnectionErrorInvalidCredentials"), e.Code != 0 ? e.Code : 401);
                    return;
                }
                catch (Exception e)
                {
                    // Any other failure, such as an unreachable host, is reported with error code
                    // 0 and the exception's message.
                    m_logger.Warn("UCI server {0}:{1} not reachable: {2}", settings.NetworkHost, settings.UciServerPort, e.Message);
                    SetConnectionState(UccServerConnectionState.ConnectionFailed, e.Message, 0);
                    return;
                }

                // The proxy is stored before its close event is subscribed, so a close that
                // arrives at once already matches m_proxy.
                m_proxy = proxy;
                // A reported version such as "3.1.2" becomes 3.1.2; text that Version.TryParse
                // cannot read gives null.
                ServerVersion = Version.TryParse(proxy.getServerVersion(), out Version serverVersion) ? serverVersion : null;
                proxy.ConnectionClosed += OnUciConnectionClosed;
                // Permissions and the soft phone licence are read before the parts connect; the
                // licence decides the SIP login further down.
                ReadPermissions(proxy);

                // The three parts are connected to the proxy before any of them asks for data;
                // PhoneClient's data is fetched with a plain call, the other two through their
                // Async methods.
                PhoneClient.ConnectToUci(proxy);
                Redirections.ConnectToUci(proxy);
                FmcPhoneRequests.ConnectToUci(proxy);
                PhoneClient.GetInitialData();
                Redirections.GetInitialDataAsync();
                FmcPhoneRequests.GetInitialDataAsync();
                // Set only now, after the parts are connected, so UpdateOwnTelephonyState and
                // IsInstantMessagingAllowed see the session as live.
                m_uciConnected = true;

                // The address book and configuration are optional: without REST the user stays
                // online, only those permissions are missing.
                RestApiWrapper.Connect(settings.GetRestInterfacePath(), settings.LoginId, settings.SecurePassword);
                // Whether REST succeeded decides only these two permissions; the login goes on
                // either way.
                if (RestApiWrapper.IsLoggedIn)
                {
                    lock (m_grantedPermissions)
                    {
                        m_grantedPermissions.Add("addressbook");
                        m_grantedPermissions.Add("quickdial");
                    }
                }
                else
                {
                    m_logger.Warn("REST login at {0} failed", settings.GetRestInterfacePath());
                }

                // Online is reported before chat and the soft phone start; their callbacks report
                // the state again once they change.
                SetConnectionState(UccServerConnectionState.Online, string.Empty, 0);
                // With UCI connected and no calls yet known, this gives Available.
                UpdateOwnTelephonyState();

                if (settings.UseChatClient)
                {
                    ChatClient.LoginAsync(settings, ownPresenceState, chatPresencePriority, ownPresenceMessage, OwnDisplayName(), false);
                }

                // The soft phone is started only when the settings ask for it and the server
                // offers the licence interface.
                if (settings.UseSoftPhone && IsSoftPhoneLicensed)
                {
                    SipLogin(settings);
                }
            }
        }

        private void SipLogin(UccConnectionSettings settings)
        {
            // Cleared so that a later loss of registration counts as a failure, not as an intended
            // logout.
            m_isSipLoggingOut = false;
            SetSipConnectionState(UccSipConnectionState.Connecting, string.Empty, 0);
            // The old password form: Base64 of the UTF-8 bytes.
            PhoneClient.EncryptedPassword = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UcClient.PasswordEncryption.SecureStringToString(settings.SecurePassword)));
            bool started;
            try
            {
                // A false result and an exception are treated alike: the SIP login did not start.
                started = PhoneClient.SipLogin(settings);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("SIP login", e);
                started = false;
            }

            // Failure is reported only while the state is still Connecting, so a registration
            // result that has already arrived through the callback is not overwritten; error code
            // 700 marks a failed soft phone login.
            if (!started && m_sipConnectionState == UccSipConnectionState.Connecting)
            {
                SetSipConnectionState(UccSipConnectionState.ConnectionFailed, UccUtils.GetString("ConnectionErrorSoftPhoneLogin"), 700);
            }
        }

        /// <summary>
        /// Logs out of all three services at once and reports LoggedOut. Calls of the SIP soft
        /// phone are dropped.
        /// </summary>
        public void Logout()
        {
            // Runs on the caller's thread, not queued, so it is not dropped during Dispose and
            // waits for a login in progress.
            lock (m_connectionLock)
            {
                DoLogout();
            }
        }

        private void DoLogout()
        {
            m_logger.Info("Logout");
            // Silences OnChatClientLoggedIn and the SIP callback for the rest of the logout.
            m_isLoggingOut = true;
            // Cleared before the chat logout, so the chat callback finds nothing left to change.
            m_chatConnected = false;
            RemoteControlAdapter.Stop();
            ChatClient.Logout();

            // Marks the following SIP unregistration as intended.
            m_isSipLoggingOut = true;
            PhoneClient.SipLogout(false);
            // Set without an event; the single LoggedOut event at the end carries it.
            m_sipConnectionState = UccSipConnectionState.Disconnected;

            // Here the argument is true; the lost-connection handler passes false.
            PhoneClient.DisconnectFromUci(true);
            Redirections.DisconnectFromUci();
            FmcPhoneRequests.DisconnectFromUci();
            // The proxy is taken and the field cleared before closing, so a close event that still
            // arrives finds a different m_proxy and is ignored.
            var proxy = m_proxy;
            m_proxy = null;
            if (proxy != null)
            {
                // Unsubscribed before close, so the deliberate close is not handled as a lost
                // connection.
                proxy.ConnectionClosed -= OnUciConnectionClosed;
                try
                {
                    // Errors while closing are only logged; the local state is reset regardless.
                    proxy.close();
                }
                catch (Exception e)
                {
                    m_logger.Warn("Closing UCI connection: {0}", e.Message);
                }
            }
            // From here on all session flags and permissions return to their values before login.
            m_uciConnected = false;
            m_voicemailAllowed = false;
            IsSoftPhoneLicensed = false;
            lock (m_grantedPermissions)
            {
                m_grantedPermissions.Clear();
            }

            if (RestApiWrapper.IsLoggedIn)
            {
                RestApiWrapper.Disconnect();
            }

            // The own calls are forgotten, so nothing from this session can affect the next
            // telephony state.
            lock (m_ownCallStates)
            {
                m_ownCallStates.Clear();
            }
            // Cleared before the final event, so later chat and SIP callbacks report normally
            // again.
            m_isLoggingOut = false;
            // The event carries SIP Disconnected and UCI and chat both false.
            SetConnectionState(UccServerConnectionState.LoggedOut, string.Empty, 0);
            // UCI is no longer connected, so the own state becomes Unknown and, if it changed, is
            // reported.
            UpdateOwnTelephonyState();
        }

        /// <summary>
        /// Turns the request interfaces the proxy offers into permission names and reads the soft
        /// phone licence.
        /// </summary>
        private void ReadPermissions(UciProxy proxy)
        {
            lock (m_grantedPermissions)
            {
                // Cleared first, so permissions from an earlier session never carry over.
                m_grantedPermissions.Clear();
                foreach (var permission in PermissionRequests)
                {
                    // Each check has its own try, so one interface the server does not know does
                    // not stop the others.
                    try
                    {
                        if (proxy.providesRequests(permission.Value))
                        {
                            m_grantedPermissions.Add(permission.Key);
                        }
                    }
                    catch (Exception e)
                    {
                        m_logger.Warn("Permission {0} unknown: {1}", permission.Key, e.Message);
                    }
                }
                // Set from the same check, so the voicemail flag and the "voicemail" permission
                // agree.
                m_voicemailAllowed = m_grantedPermissions.Contains("voicemail");
            }

            try
            {
                // Checked outside the lock; a failed check means no licence.
                IsSoftPhoneLicensed = proxy.providesRequests(typeof(UciSoftPhoneLicenseRequests));
            }
            catch (Exception)
            {
                IsSoftPhoneLicensed = false;
            }
        }

        /// <summary>The server closed the UCI connection or it broke: report the failure.</summary>
        private void OnUciConnectionClosed(object sender, EventArgs e)
        {
            // Queued as essential, so a lost connection is still handled after Dispose has begun.
            EnqueueSequentialAction(() =>
            {
                lock (m_connectionLock)
                {
                    // Ignores a close from a proxy that has been replaced or logged out since this
                    // action was queued.
                    if (sender != m_proxy)
                    {
                        return;
                    }
                    m_logger.Warn("UCI connection lost");
                    // The proxy is dropped without being closed.
                    m_proxy = null;
                    m_uciConnected = false;
                    // Only the UCI parts are disconnected; chat, REST and SIP stay as they are.
                    PhoneClient.DisconnectFromUci(false);
                    Redirections.DisconnectFromUci();
                    FmcPhoneRequests.DisconnectFromUci();
                    // Reported as ConnectionFailed with code 0; the next Login then starts a fresh
                    // session, since m_uciConnected is false.
                    SetConnectionState(UccServerConnectionState.ConnectionFailed, UccUtils.GetString("ConnectionErrorServerConnectionLost"), 0);
                }
            }, nameof(OnUciConnectionClosed), true);
        }

        /// <summary>A new local address: the soft phone registers again from it.</summary>
        public void OnIpAddressChanged()
        {
            // Queued as non-essential, so it is dropped once Dispose has begun.
            EnqueueSequentialAction(() =>
            {
                lock (m_connectionLock)
                {
                    // Nothing is done unless a UCI session is live and the soft phone is both
                    // configured and licensed.
                    if (!m_uciConnected || m_connectionSettings == null || !m_connectionSettings.UseSoftPhone || !IsSoftPhoneLicensed)
                    {
                        return;
                    }
                    m_logger.Info("IP address changed, register soft phone again");
                    // Marks the unregistration as intended, so it reports Disconnected instead of
                    // a failure.
                    m_isSipLoggingOut = true;
                    PhoneClient.SipLogout(true);
                    // Registers again with the stored settings; SipLogin clears the flag and
                    // reports Connecting.
                    SipLogin(m_connectionSettings);
                }
            }, nameof(OnIpAddressChanged));
        }

        private void OnChatClientLoggedIn(bool isLoggedIn, string loginId, string domain, UccXmppPresenceState presenceState, string presenceMessage)
        {
            // Ignored during logout and when the chat state has not actually changed.
            if (m_isLoggingOut || m_chatConnected == isLoggedIn)
            {
                return;
            }
            m_chatConnected = isLoggedIn;
            // Repeats the current server state with the new chat flag; before UCI is up there is
            // no state worth reporting. E.g. once chat comes up, a second Online event follows
            // with chat true.
            if (m_uciConnected)
            {
                SetConnectionState(m_connectionState, string.Empty, 0);
            }
        }

        private void OnSipRegistrationChanged(bool registered, int statusCode, string statusMessage, string serverAddress)
        {
            // A successful registration also ends any intended logout.
            if (registered)
            {
                m_isSipLoggingOut = false;
                SetSipConnectionState(UccSipConnectionState.LoggedIn, string.Empty, 0);
            }
            else if (m_isLoggingOut)
            {
                // Logout reports the whole state once at its end.
                m_sipConnectionState = UccSipConnectionState.Disconnected;
            }
            else if (m_isSipLoggingOut)
            {
                // An intended unregistration, for example while re-registering after an IP change.
                SetSipConnectionState(UccSipConnectionState.Disconnected, string.Empty, 0);
            }
            else
            {
                // An unregistration nobody asked for is a failure and carries the SIP status code
                // and message.
                SetSipConnectionState(UccSipConnectionState.ConnectionFailed, statusMessage, statusCode);
            }
        }

        /// <summary>Sets the connection state and reports it (EventQueue and TAPI bridge).</summary>
        public void OnConnectionStateChanged(UccServerConnectionState connectionState, string message, int errorCode)
        {
            // Public entry for parts that set the state themselves; nothing is checked or locked
            // here.
            SetConnectionState(connectionState, message, errorCode);
        }

        /// <summary>Sets the soft phone's state and reports it (EventQueue and TAPI bridge).</summary>
        public void OnSipConnectionStateChanged(UccSipConnectionState sipConnectionState, string message, int errorCode)
        {
            SetSipConnectionState(sipConnectionState, message, errorCode);
        }

        private void SetConnectionState(UccServerConnectionState connectionState, string message, int errorCode)
        {
            // Unlocked: the field and the event reflect the last caller.
            m_connectionState = connectionState;
            // Each event is a full snapshot, so one event tells the receiver everything: the SIP
            // flag is true only in LoggedIn.
            var connectionEvent = new UccServerConnectionStateEvent(connectionState, m_sipConnectionState, message, errorCode,
                m_uciConnected, m_sipConnectionState == UccSipConnectionState.LoggedIn, m_chatConnected);
            m_logger.Info("Connection state: {0}", connectionEvent);
            EventQueue.Enqueue(connectionEvent);
            // Only a TAPI link that StartTapiLink opened gets the update.
            m_uccTapiLink?.SendConnectionStateEvent();
        }

        private void SetSipConnectionState(UccSipConnectionState sipConnectionState, string message, int errorCode)
        {
            m_sipConnectionState = sipConnectionState;
            // Each SIP change produces a full connection event with the unchanged server state.
            SetConnectionState(m_connectionState, message, errorCode);
        }

        private string OwnDisplayName()
        {
            // Takes the REST user's first and family name when REST is logged in and has the user
            // cached.
            var user = RestApiWrapper.IsLoggedIn ? RestApiWrapper.GetCachedUserMe() : null;
            var name = user == null ? string.Empty : UccUtils.MakeDisplayName(user.FirstName, user.FamilyName, string.Empty, string.Empty);
            // Without a name the login id is used, which is empty before the first login.
            return string.IsNullOrEmpty(name) ? LoginId : name;
        }

        #endregion

        #region Own telephony state

        /// <summary>Follows the own calls' states to derive the own telephony state.</summary>
        private void OnOwnCallEvent(UccEventBase uccEvent)
        {
            lock (m_ownCallStates)
            {
                switch (uccEvent)
                {
                    // New and changed calls both just store the call's current state under its UCI
                    // id.
                    case UccNewCallEvent newCall:
                        m_ownCallStates[newCall.Call.UciCallId] = newCall.Call.CallState;
                        break;
                    case UccCallStateChangedEvent changedCall:
                        m_ownCallStates[changedCall.Call.UciCallId] = changedCall.Call.CallState;
                        break;
                    case UccCallRemovedEvent removedCall:
                        // A null id becomes the empty string, which is never a key, so nothing is
                        // removed.
                        m_ownCallStates.Remove(removedCall.CallId ?? string.Empty);
                        break;
                    // A changed id carries the state over to the new key; an unknown old id
                    // changes nothing.
                    case UccCallIdChangedEvent idChanged:
                        UccCallState state;
                        if (m_ownCallStates.TryGetValue(idChanged.OldCallId ?? string.Empty, out state))
                        {
                            m_ownCallStates.Remove(idChanged.OldCallId);
                            m_ownCallStates[idChanged.NewCallId] = state;
                        }
                        break;
                    default:
                        // Other call events do not touch the map, so the state is not recomputed.
                        return;
                }
            }
            // Called outside the lock; UpdateOwnTelephonyState takes the lock itself.
            UpdateOwnTelephonyState();
        }

        private void UpdateOwnTelephonyState()
        {
            // The strongest state wins: Active over OffHook, OffHook over Ringing, Ringing over
            // Available. E.g. a ringing call plus an outgoing one gives OffHook in either order,
            // and adding a call in any other state gives Active.
            var state = UccTelephonyUserState.Available;
            if (!m_uciConnected)
            {
                state = UccTelephonyUserState.Unknown;
            }
            else
            {
                lock (m_ownCallStates)
                {
                    foreach (var callState in m_ownCallStates.Values)
                    {
                        switch (callState)
                        {
                            case UccCallState.CallStateIncoming:
                            case UccCallState.CallStateRinging:
                                // Ringing only lifts Available, never a stronger state.
                                if (state == UccTelephonyUserState.Available) state = UccTelephonyUserState.Ringing;
                                break;
                            case UccCallState.CallStateOutgoing:
                            case UccCallState.CallStateRingback:
                                // Outgoing and ringback lift anything below Active.
                                if (state != UccTelephonyUserState.Active) state = UccTelephonyUserState.OffHook;
                                break;
                            // Ended, empty and CCBS entries do not count as activity.
                            case UccCallState.CallStateHangup:
                            case UccCallState.CallStateNone:
                            case UccCallState.CallStateCCBS:
                                break;
                            default:
                                // Any other state counts as an active call.
                                state = UccTelephonyUserState.Active;
                                break;
                        }
                    }
                }
            }

            // Only a change is reported, so repeated call events send no duplicate presence
            // events.
            if (state == m_ownTelephonyUserState)
            {
                return;
            }
            m_ownTelephonyUserState = state;
            // Called after the new state is stored.
            PhoneClient.DetermineRequiredBusyLightState();

            var isDnd = IsTelephonyDnd;
            // The DND flag is passed in both of its positions.
            EventQueue.Enqueue(new UccOwnPresenceEvent(state, string.Empty, OwnDisplayName(), isDnd, isDnd));
        }

        #endregion

        #region Event queue and settings

        /// <summary>Holds the events while paused (e.g. the session is locked) and hands them on at resume.</summary>
        public void PauseEventQueue(bool pause)
        {
            // Passed straight to the event queue.
            EventQueue.Pause(pause);
        }

        public void SetDialParameters(string publicAccessPrefix, string areaCode, string languageCode, int internalNumberLength,
            UccPhoneNumberFormat tapiCallerIdFormat, bool useGlobalLineConfiguration)
        {
            // These values are what the GlobalLine properties read back.
            PhoneClient.SetDialParameters(publicAccessPrefix, areaCode, languageCode, internalNumberLength);
            PhoneClient.TapiCallerIdFormat = tapiCallerIdFormat;
        }

        /// <summary>The ringing sound for external calls is used when the one for internal calls is not set.</summary>
        public void SetRingingSound(bool playRingingSound, string soundFileInternal, string soundFileExternal)
        {
            PhoneClient.SetRingingSound(playRingingSound, string.IsNullOrEmpty(soundFileInternal) ? soundFileExternal : soundFileInternal);
        }

        /// <summary>Sets the UI and the date/time language ("de", "en", "nl-NL"...) and reports LanguageChanged.</summary>
        public void SetLocalization(string languageCodeUi, string languageCodeTimeAndDate)
        {
            // Both cultures share one try, so an unknown UI code also leaves the date and time
            // culture unchanged.
            try
            {
                if (!string.IsNullOrEmpty(languageCodeUi))
                {
                    var culture = CultureInfo.GetCultureInfo(languageCodeUi);
                    // Sets the default for threads created from now on and for the current thread;
                    // threads already running keep their culture.
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
                if (!string.IsNullOrEmpty(languageCodeTimeAndDate))
                {
                    var culture = CultureInfo.GetCultureInfo(languageCodeTimeAndDate);
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
            catch (CultureNotFoundException e)
            {
                m_logger.Warn("Unknown language: {0}", e.Message);
            }
            // LanguageChanged is reported even when a code was unknown.
            EventQueue.Enqueue(new UccLanguageChangedEvent(languageCodeUi, languageCodeTimeAndDate));
        }

        public List<UccGroupSetting> GetCachedGroupSettings()
        {
            // Returns a copy, so the caller can change the list without affecting PhoneClient.
            return new List<UccGroupSetting>(PhoneClient.GroupSettings);
        }

        /// <summary>The fax printer asks the client to show its send dialog.</summary>
        public event PrintToFaxDialogHandler PrintToFaxDialogEvent;

        #endregion

        #region Telephony

        /// <summary>
        /// Passes an empty phone id and an empty last argument.
        /// </summary>
        public string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource, bool async)
        {
            return PhoneClient.PlaceCallEx(phoneNumber, string.Empty, phoneNumberSource, async, string.Empty);
        }

        public string PlaceCallWithPhoneEx(string phoneNumber, string phoneId, UccPhoneNumberSource phoneNumberSource, bool async)
        {
            return PhoneClient.PlaceCallEx(phoneNumber, phoneId, phoneNumberSource, async, string.Empty);
        }

        public string PlaceConsultationCallEx(string destination, string uciCallId, UccPhoneNumberSource phoneNumberSource)
        {
            return PhoneClient.PlaceConsultationCallEx(destination, uciCallId, phoneNumberSource);
        }

        public void AcceptCall(string uciCallId)
        {
            PhoneClient.AcceptCall(uciCallId);
        }

        public void AcceptLongestRingingSipCall()
        {
            PhoneClient.AcceptLongestRingingSipCall();
        }

        public void HangupCall(string uciCallId)
        {
            PhoneClient.HangupCall(uciCallId);
        }

        public void HangupPrimaryCall()
        {
            PhoneClient.HangupPrimaryCall();
        }

        public void Hold(string uciCallId)
        {
            PhoneClient.Hold(uciCallId);
        }

        public void Resume(string uciCallId, string phoneId)
        {
            PhoneClient.Resume(uciCallId, phoneId);
        }

        public void Transfer(string uciCallIdActive, string uciCallIdOnHold)
        {
            PhoneClient.Transfer(uciCallIdActive, uciCallIdOnHold);
        }

        public void Forward(string uciCallId, string destination)
        {
            PhoneClient.Forward(uciCallId, destination);
        }

        public void ForwardEx(string uciCallId, string destination, UccPhoneNumberSource phoneNumberSource)
        {
            PhoneClient.ForwardEx(uciCallId, destination, phoneNumberSource);
        }

        public void PlayDtmf(string uciCallId, string dtmfDigits)
        {
            PhoneClient.PlayDtmf(uciCallId, dtmfDigits);
        }

        public List<UccCall> GetActiveCalls()
        {
            return PhoneClient.GetActiveCalls();
        }

        /// <summary>Video bit rate limit of a quality, in bits per second.</summary>
        public static uint GetMaxBpsFromVideoQuaility(UccVideoQuality videoQuality)
        {
            // Any quality not listed, the medium one among them, gets 512000 bit/s.
            switch (videoQuality)
            {
                case UccVideoQuality.UccVideoLowest:
                    return 128000;
                case UccVideoQuality.UccVideoLow:
                    return 256000;
                case UccVideoQuality.UccVideoHigh:
                    return 1024000;
                case UccVideoQuality.UccVideoHighest:
                    return 2048000;
                default:
                    return 512000;
            }
        }

        /// <summary>Frames per second of a quality.</summary>
        public static int GeFpsNumFromVideoQuaility(UccVideoQuality videoQuality)
        {
            // High is not listed, so it shares the default 25 fps with medium; e.g. Low gives 15,
            // High gives 25.
            switch (videoQuality)
            {
                case UccVideoQuality.UccVideoLowest:
                    return 10;
                case UccVideoQuality.UccVideoLow:
                    return 15;
                case UccVideoQuality.UccVideoHighest:
                    return 30;
                default:
                    return 25;
            }
        }

        /// <summary>
        /// Opens the loopback port the Windows telephony bridge connects to; the bridge then gets
        /// the connection and call states. False when the port cannot be opened.
        /// </summary>
        public bool StartTapiLink(int port)
        {
            // An open link is closed first, so at most one link exists.
            StopTapiLink();
            var tapiLink = new UccTapiLink(this);
            if (!tapiLink.OpenLinkPort(port))
            {
                // A link whose port could not be opened is disposed and never stored.
                tapiLink.Dispose();
                return false;
            }
            // Stored only once open, so SetConnectionState never reaches a half-open link.
            m_uccTapiLink = tapiLink;
            return true;
        }

        public void StopTapiLink()
        {
            // The field is cleared before closing, so no further state events go to a link that is
            // closing.
            var tapiLink = m_uccTapiLink;
            m_uccTapiLink = null;
            if (tapiLink != null)
            {
                tapiLink.CloseLinkPort();
                tapiLink.Dispose();
            }
        }

        #endregion

        #region Chat

        public void SetOwnPresencePrio(int priority)
        {
            ChatClient.SetOwnPresencePrio(priority);
        }

        /// <summary>Opens (or finds) the chat with the contact; returns the session id.</summary>
        public string CreateChatSession(string jabberId, bool showChatTab)
        {
            // The last argument is always true here.
            return ChatClient.CreateOrFindChatSession(jabberId, showChatTab, true);
        }

        /// <summary>Joins the chat room of a PBX roster group, creating it when needed.</summary>
        public string CreateOrJoinPersistentMultiUserChatForRosterGroup(string rosterGroupName)
        {
            // The room name is derived from the group name; the group name is passed along with
            // it.
            var roomName = UccUtils.GetChatRoomNameFromPbxRosterGroupName(rosterGroupName);
            return ChatClient.CreateOrJoinPersistentMultiUserChat(roomName, rosterGroupName, true);
        }

        /// <summary>Sends the text to the peer(s) of the session; returns the message id, empty when not sent.</summary>
        public string SendChatMessageToSession(string sessionId, string messageText)
        {
            return ChatClient.SendChatMessageToSession(sessionId, messageText, true);
        }

        /// <summary>Leaves the session; a multi-user chat is left on the server too.</summary>
        public void LeaveChatSession(string sessionId)
        {
            ChatClient.LeaveChatSessionAsync(sessionId);
        }

        public bool HasChatHistory(string jabberId)
        {
            return ChatClient.ChatHistoryManager.GetChatHistoryBuddyByJabberId(jabberId) != null;
        }

        public void SendFile(string jabberId, string localFileFullPath, string fileTransferDescription, bool deleteTempFile)
        {
            ChatClient.SendFileAsync(jabberId, localFileFullPath, fileTransferDescription, deleteTempFile);
        }

        /// <summary>An empty folder (the setting's default) stands for the user's documents folder.</summary>
        public void AcceptFile(string streamId, string destinationFolder)
        {
            ChatClient.AcceptFile(streamId, string.IsNullOrEmpty(destinationFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : destinationFolder);
        }

        public void RejectFile(string streamId)
        {
            ChatClient.RejectFile(streamId);
        }

        /// <summary>
        /// Looks up the function key of the user with this jabber id among the chat contacts and
        /// reports it as UccSearchFunctionKeyAsyncEvent with the search id, unless the search was
        /// terminated before. includeUnknown: an unknown contact still gets a key built from the id.
        /// </summary>
        public void SearchFunctionKeysByJabberIdAsync(string jabberId, string searchId, bool includeUnknown)
        {
            // The id is registered before the work is queued, so a TerminateSearchRequest that
            // comes before the worker runs suppresses the result.
            lock (m_activeSearches)
            {
                m_activeSearches.Add(searchId ?? string.Empty);
            }

            // Runs on the sequential worker behind any login still queued, and is dropped once
            // Dispose has begun.
            EnqueueSequentialAction(() =>
            {
                // Strips the resource, so "name@domain/desk" is looked up as "name@domain".
                var bareJabberId = UccUtils.RemoveResourceFromJabberId(jabberId ?? string.Empty);
                var functionKeys = new List<UccFunctionKey>();
                var rosterEntry = ChatClient.RosterManager.GetRosterEntryForJabberId(bareJabberId);
                // A contact not in the roster gets a key only when includeUnknown is set and the
                // id is not empty; it is then named by its user id.
                if (rosterEntry != null || (includeUnknown && !string.IsNullOrEmpty(bareJabberId)))
                {
                    var userId = UccUtils.GetUserIdFromJabberId(bareJabberId);
                    var name = rosterEntry?.DisplayName;
                    var functionKey = new UccFunctionKey
                    {
                        Id = userId,
                        KeyType = UccFunctionKeyType.UCCFunctionKeyPersonal,
                        Name = string.IsNullOrEmpty(name) ? userId : name,
                        JabberId = bareJabberId
                    };
                    // The presence and its message come from the roster for both known and unknown
                    // ids.
                    functionKey.UserState.ChatPresence = ChatClient.RosterManager.GetPresenceStateForJabberId(bareJabberId, out var presenceMessage);
                    functionKey.UserState.ChatPresenceMessage = presenceMessage;
                    functionKeys.Add(functionKey);
                }

                // Checked after the lookup, so a search terminated meanwhile reports nothing; the
                // id stays registered until TerminateSearchRequest.
                lock (m_activeSearches)
                {
                    if (!m_activeSearches.Contains(searchId ?? string.Empty))
                    {
                        return;
                    }
                }
                // A search that found nothing still reports, with an empty list.
                EventQueue.Enqueue(new UccSearchFunctionKeyAsyncEvent(new UccFunctionKeySearchResult(searchId, functionKeys)));
            }, nameof(SearchFunctionKeysByJabberIdAsync));
        }

        /// <summary>
        /// The function keys of the chat contacts whose name contains the text, from the roster.
        /// </summary>
        public List<UccFunctionKey> FindFunctionKeysByName(string text)
        {
            var functionKeys = new List<UccFunctionKey>();
            // Empty or null text returns an empty list without asking the roster.
            if (string.IsNullOrEmpty(text))
            {
                return functionKeys;
            }
            // Unlike the jabber id search, no presence is filled in here.
            foreach (var rosterEntry in ChatClient.RosterManager.GetRosterEntriesForDisplayNamePart(text))
            {
                var bareJabberId = UccUtils.RemoveResourceFromJabberId(rosterEntry.JabberId);
                functionKeys.Add(new UccFunctionKey
                {
                    Id = UccUtils.GetUserIdFromJabberId(bareJabberId),
                    KeyType = UccFunctionKeyType.UCCFunctionKeyPersonal,
                    Name = rosterEntry.DisplayName,
                    JabberId = bareJabberId
                });
            }
            return functionKeys;
        }

        /// <summary>No more results for this search.</summary>
        public void TerminateSearchRequest(string searchId)
        {
            lock (m_activeSearches)
            {
                // A null id removes the empty-string entry, matching how it was added.
                m_activeSearches.Remove(searchId ?? string.Empty);
            }
        }

        /// <summary>Ends any remote control of this desktop and stops listening to remote input.</summary>
        public void StopMouseHook()
        {
            // The same call DoLogout makes.
            RemoteControlAdapter.Stop();
        }

        #endregion

        /// <summary>Logs out, stops the TAPI link and ends all workers.</summary>
        public new void Dispose()
        {
            // Logout runs first while every part still exists; an essential lost-connection action
            // that is still queued afterwards finds m_proxy null and returns.
            Logout();
            StopTapiLink();
            FmcPhoneRequests.Dispose();
            Redirections.Dispose();
            PhoneClient.Dispose();
            ChatClient.Dispose();
            RestApiWrapper.Dispose();
            // The event queue is disposed after the parts that post to it.
            EventQueue.Dispose();
            // The base ends the sequential worker last; this method is declared with new, so a
            // call through an IDisposable reference runs only the base Dispose.
            base.Dispose();
        }
    }
}
