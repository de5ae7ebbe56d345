/*
 * Builds the main window. The constructor runs the designer setup, registers two named window
 * messages, creates the single server connection and hands it, with the form, to the quick access
 * bar, the dock panel area and the fax queue. The Load handler then subscribes to connection and
 * system events, pushes saved settings into the connection, reads the two web link files,
 * registers hotkeys, restores the panel layout, opens the client services and posts the first
 * login so it runs after the window is up. Menu and timer handlers forward to form methods, and
 * every panel change refreshes the View menu check marks. Settings.Default is the shared store,
 * and m_uciConnected selects the tray icon.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using NLog;
using UccAPI;
using UccNlog;
using UccSettingsUtils;
using UccUpdateUtil;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The main window's fields, its constructor and start, the handlers InitializeComponent wires
    /// and the helpers the other parts of FormMain call.
    /// </summary>
    public partial class FormMain : XtraForm, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so the static helpers below (registry, SendTo link, native calls) can log as
        /// well.
        /// </summary>
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        // Ids of the hotkeys that WndProc receives with WM_HOTKEY (45 hangs up).
        internal const int HOTKEYID_DIAL_SELECTED_STRING = 42;
        internal const int HOTKEYID_DIAL_CLIPBOARD_STRING = 43;
        internal const int HOTKEYID_CALL_ACCEPT = 44;
        internal const int HOTKEYID_SEARCH_BLF = 46;
        internal const int HOTKEYID_SETFOREGROUNDWINDOW = 47;

        public delegate void MouseUpEventHandler(int x, int y);

        /// <summary>Mouse clicks the mouse hook posts as WM_USER + 2.</summary>
        public event MouseUpEventHandler MouseUpEvent;

        /// <summary>
        /// Raised through OnPropertyChanged for anything bound to the form's properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Designer fields

        private IContainer components;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel;
        private BarManager barManager;
        private Bar barToolbar;
        private Bar barMainMenu;
        private Bar barStatusbar;
        private BarSubItem barSubItemCyteren;
        private BarSubItem barSubItemView;
        private BarSubItem barSubItemHelp;
        private BarSubItem barSubItemLogging;
        private BarSubItem barSubItemFavorites;
        private BarSubItem barSubItemFunctions;
        private BarSubItem barSubItemSetChatState;
        private BarButtonItem barButtonItemSettings;
        private BarButtonItem barButtonItemLogin;
        private BarButtonItem barButtonItemLogout;
        private BarButtonItem barButtonItemQuit;
        private BarButtonItem barButtonItemAbout;
        private BarButtonItem barButtonItemAdvancedView;
        private BarButtonItem barButtonItemChatRooms;
        private BarButtonItem barButtonItemCheckForUpdate;
        private BarButtonItem barButtonItemDownloadDocu;
        private BarButtonItem barButtonItemRequestSoftPhoneLicense;
        private BarButtonItem barButtonItemSendLogFiles;
        private BarButtonItem barButtonItemShowDoorline;
        private BarButtonItem barButtonItemShowWebConfig;
        private BarButtonItem barButtonItemSoundTest;
        private BarButtonItem barButtonItemStartVideoMeeting;
        private BarButtonItem barButtonItemTrayQuit;
        private BarButtonItem barButtonItemTrayShow;
        private BarCheckItem barButtonItemErrorLogging;
        private BarCheckItem barCheckItemStandardLogging;
        private BarCheckItem barCheckItemDebugLogging;
        private BarCheckItem barCheckItemAddressbook;
        private BarCheckItem barCheckItemCallList;
        private BarCheckItem barCheckItemCallManager;
        private BarCheckItem barCheckItemChatHistory;
        private BarCheckItem barCheckItemChatPanel;
        private BarCheckItem barCheckItemConferences;
        private BarCheckItem barCheckItemFaxList;
        private BarCheckItem barCheckItemFunctionKeys;
        private BarCheckItem barCheckItemIFmc;
        private BarCheckItem barCheckItemRedirections;
        private BarCheckItem barCheckItemVoicemails;
        private BarStaticItem barStaticItem1;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private PopupMenu popupMenuTrayIcon;
        private DevExpress.Utils.Behaviors.BehaviorManager behaviorManager1;
        private NotifyIcon notifyIconMain;
        /// <summary>
        /// The device-changed, launch-minimized and IP-change timers act as one-shot delays because
        /// their Tick handlers stop them first. The chat-message and collection timers keep
        /// repeating while they are enabled.
        /// </summary>
        private Timer timerDeviceChangedHandler;
        private Timer timerSignalNewChatMessages;
        private Timer timerGarbageCollector;
        private Timer selfDestructTimer;
        private Timer launchMinimizedTimer;
        private Timer timerIpAddressChangeHandler;
        private WidgetQuickAccessBar widgetQuickAccessBar;
        private ControlDockPanelArea dockPanelArea;

        #endregion Designer fields

        private readonly UccServerConnection m_serverConnection;
        private readonly ConcurrentQueue<UccEventBase> m_uccEventQueue = new ConcurrentQueue<UccEventBase>();
        private readonly object m_uccEventQueueHandlerLock = new object();
        private bool m_isAsyncEventHandlerRunning;
        private readonly ConcurrentQueue<IntPtr> m_setForegroundWindowQueue = new ConcurrentQueue<IntPtr>();
        /// <summary>
        /// Call ids seen connected, so that a hangup triggers links only for calls that were
        /// answered.
        /// </summary>
        private readonly HashSet<string> m_callsSeenInConnectedState = new HashSet<string>();
        /// <summary>
        /// Each trigger set records the call ids whose links for that trigger have already opened,
        /// so a repeated state event for the same call opens nothing twice.
        /// </summary>
        private readonly HashSet<string> m_triggeredCallActionsRinging = new HashSet<string>();
        private readonly HashSet<string> m_triggeredCallActionsConnected = new HashSet<string>();
        private readonly HashSet<string> m_triggeredCallActionsHangup = new HashSet<string>();
        private readonly Dictionary<string, int> m_newMessagesCounter = new Dictionary<string, int>();
        private readonly AutoPresenceController m_autoPresenceController;
        private readonly NeonController m_neonController = new NeonController();
        private readonly UcOfficeContactManager m_officeIntegrationSingleton = UcOfficeContactManager.Instance;
        private readonly FormPeerVideo m_peerVideoForm;
        private readonly FormScreensharingSidebar m_screensharingSidebar;
        /// <summary>
        /// Ids returned by RegisterWindowMessage in the constructor. The same string yields the
        /// same id in every process of the session, so another process can post these messages to
        /// this window.
        /// </summary>
        private readonly int m_terminationRequest;
        private readonly int m_popUpRequest;
        private UccUpdateChecker m_updateChecker;
        private UccClientServices m_clientServices;
        private UccHotkeySettings m_hotkeySettings;
        private List<string> m_webLinks;
        private List<string> m_callActionUrls;
        private UccTelephonyUserState m_ownTelephonyState = UccTelephonyUserState.Unknown;
        private Keys m_fakeHotkeySetForegroundWindow = Keys.None;
        private string m_lastStatusMessage = string.Empty;
        private bool m_uciConnected;
        private bool m_sipConnected;
        private bool m_hasPremiumLicense;
        private bool m_consoleConnected = true;
        private bool m_needLoginAfterConsoleReconnect;
        private bool m_tryReconnectOnIpAddressChange;
        private bool m_hideNotifyIconMessageOnNewCall;
        private bool m_notifyIconIsShowingErrorMessage;
        private bool m_quitAppRequested;
        private bool m_wasMaximized;
        private bool m_isResizing;
        private bool isLocked;
        private int m_cookieSimpleObj;

        public FormMain()
        {
            // This must run first: the designer creates widgetQuickAccessBar, dockPanelArea and
            // the timers that the lines below and Load use.
            InitializeComponent();

            m_terminationRequest = (int)InteropUtils.RegisterWindowMessage("TerminateSfUcClientReq");
            m_popUpRequest = (int)InteropUtils.RegisterWindowMessage("PopUpSfUcClientReq");

            // The one connection for the whole form, built with the executing assembly's version
            // and the SIP logging, audio trace and DirectX video settings. The helpers below take
            // it, so it must exist before them.
            m_serverConnection = new UccServerConnection("UccClient", Assembly.GetExecutingAssembly().GetName().Version,
                Settings.Default.LogLevelSip, Settings.Default.LogSipMessages, Settings.Default.TraceLocalAudio, Settings.Default.UseDirectXVideo);
            m_autoPresenceController = new AutoPresenceController(m_serverConnection);
            m_peerVideoForm = new FormPeerVideo(this);
            m_screensharingSidebar = new FormScreensharingSidebar(this);

            // The bar gets its bar manager, form and connection here, before Load sets which of
            // its widgets are visible.
            widgetQuickAccessBar.BarManager = barManager;
            widgetQuickAccessBar.MainForm = this;
            widgetQuickAccessBar.ServerConnection = m_serverConnection;
            dockPanelArea.BarManager = barManager;
            // The dock area receives the connection and the form. The widget properties used by
            // the menu check marks and by FunctionKeysWidget are read from it afterwards.
            dockPanelArea.Initialize(m_serverConnection, this);
            FaxQueue.Initialize(m_serverConnection);
        }

        internal UccServerConnection ServerConnection => m_serverConnection;
        /// <summary>
        /// Read through dockPanelArea on every access; UpdatePanelsWithFavoriteNames uses it with
        /// ?. to allow a null widget.
        /// </summary>
        internal WidgetFunctionKeys FunctionKeysWidget => dockPanelArea.FunctionKeysWidget;

        /// <summary>
        /// The application compatibility layers Windows may have put on the program (registry
        /// values naming the executable) are removed, so the client runs without them.
        /// </summary>
        internal static void RemoveAppCompatibilitySettings()
        {
            // Any failure is logged as a warning and never reaches the caller.
            try
            {
                string exePath = Application.ExecutablePath;
                // The key is opened writable under the current user; it is null when absent. The
                // value name is the full path of the running executable.
                using (RegistryKey layers = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers", true))
                {
                    if (layers != null && layers.GetValue(exePath) != null)
                    {
                        // With false, DeleteValue does not throw if the value has disappeared in
                        // between.
                        layers.DeleteValue(exePath, false);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
        }

        /// <summary>The border of the client's dialogs: fixed, without minimize and maximize boxes.</summary>
        internal static void ConfigureFormBorder(Form form)
        {
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Marks entry into Load in the trace log only.
            m_logger.Trace("");

            // Registered first, so events raised by the steps below and by the login already reach
            // OnUccEvent.
            m_serverConnection.EventQueue.AddEventHandler(new UccEventHandler(OnUccEvent));
            m_serverConnection.PrintToFaxDialogEvent += OnPrintToFaxDialogAsync;
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            // Language, ringing sound and chat options go into the connection before the first
            // login, which is posted at the end of Load.
            m_serverConnection.SetLocalization(Settings.Default.LanguageCodeUI, Settings.Default.LanguageCodeTimeAndDate);
            m_serverConnection.SetRingingSound(Settings.Default.PlayRingingSound, Settings.Default.SoundFileRingingInternal, Settings.Default.SoundFileRingingExternal);
            m_serverConnection.ChatClient.ChatHistoryEnabled = Settings.Default.UseLocalChatHistory;
            m_serverConnection.ChatClient.OwnOfflineMessage = Settings.Default.AutoPresenceOfflineMessage;

            // An empty size means none was saved, and the designer size stays.
            if (!Settings.Default.Size.IsEmpty)
            {
                Size = Settings.Default.Size;
            }
            TopMost = Settings.Default.ShowWindowTopmost;

            widgetQuickAccessBar.WidgetDialVisible = Settings.Default.QabShowDialWidget;
            // The redirections widget of the bar is always hidden, whatever the settings say.
            widgetQuickAccessBar.WidgetRedirectionsVisible = false;
            widgetQuickAccessBar.WidgetWindowsVisible = Settings.Default.QabShowWindowsWidget;
            widgetQuickAccessBar.WidgetLogoVisible = Settings.Default.QabShowLogoWidget;

            m_hotkeySettings = UccHotkeySettings.FromSettings();
            // Both lists must be read before ShowWebLinksInMainMenu and before any call uses
            // OpenCallActionWebLinks. A missing file gives an empty list.
            m_webLinks = ReadLinkList(WebLinksFileName);
            m_callActionUrls = ReadLinkList(CallActionWebLinksFileName);
            ShowWebLinksInMainMenu();

            RegisterInternalHotkeys();
            RegisterHotkeys(true, false);

            ApplySkin();
            ApplyLoggingConfiguration();
            try
            {
                // Only PanelLayoutCorruptException is caught here; any other exception leaves
                // Load.
                dockPanelArea.RestorePanelLayout();
            }
            catch (PanelLayoutCorruptException exc)
            {
                // As in WndProc: logged, the window starts with the panels opened so far, and
                // closing it writes a new layout.
                m_logger.ErrorException("Could not load panel layout. Layout file is corrupt", exc);
            }
            // Runs after the layout restore, so the View menu checks match the panels actually
            // shown.
            UpdateWindowMenuCheckState();
            UpdateTrayIcon();
            // With empty text the caption is the application name, followed by " - loginId" when a
            // login id is set.
            SetWindowCaption(string.Empty);

            // From now on every tick forces a full collection, at the interval set in the
            // designer.
            timerGarbageCollector.Start();

            // The handlers are attached right after construction, before any check runs, such as
            // the one started from the menu.
            m_updateChecker = new UccUpdateChecker(Settings.Default.AutoUpdateCheckUrl);
            m_updateChecker.OnUpdateAvailable += OnUpdateAvailable;
            m_updateChecker.OnAutoUpdateDownloadFailed += OnAutoUpdateDownloadFailed;
            m_updateChecker.OnAutoUpdateDownloadAvailable += OnAutoUpdateDownloadAvailable;

            // The programs beside the client (command line, fax printer, Outlook, TAPI) reach it
            // through these services while it runs.
            m_clientServices = new UccClientServices(m_serverConnection, this);
            // These services stay open until SendClientShuttingDownEvent closes them.
            m_clientServices.Open();

            // The login dialog must have the main window as its parent, so the first login runs
            // once the window is up.
            BeginInvoke(new MethodInvoker(() => InitialLoginAfterApplicationStart()));
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes a change with no subscribers a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Panels

        private void AddPanel(WidgetTypes widgetType)
        {
            dockPanelArea.AddWidget(widgetType);
            // Each panel helper refreshes all check marks afterwards, so the View menu always
            // mirrors what the dock area shows.
            UpdateWindowMenuCheckState();
        }

        private void ShowPanel(WidgetTypes widgetType, bool activate)
        {
            dockPanelArea.ShowWidget(widgetType, activate);
            UpdateWindowMenuCheckState();
        }

        private void ClosePanel(WidgetTypes widgetType)
        {
            dockPanelArea.CloseWidget(widgetType);
            UpdateWindowMenuCheckState();
        }

        private void UpdateWindowMenuCheckState()
        {
            // Every check item is recomputed from its widget's panel visibility rather than
            // toggled, so a panel closed some other way is reflected as well.
            barCheckItemCallManager.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.CallManagerWidget);
            barCheckItemAddressbook.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.AddressbookWidget);
            barCheckItemChatPanel.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.ChatPanelWidget);
            barCheckItemChatHistory.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.ChatHistoryWidget);
            barCheckItemFunctionKeys.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.FunctionKeysWidget);
            barCheckItemRedirections.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.RedirectionsWidget);
            barCheckItemIFmc.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.FmcPhoneListWidget);
            barCheckItemConferences.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.ConferencesWidget);
            barCheckItemCallList.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.CallListWidget);
            barCheckItemVoicemails.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.VoicemailListWidget);
            barCheckItemFaxList.Checked = dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.FaxListWidget);
        }

        private void UpdatePanelsWithFavoriteNames()
        {
            dockPanelArea.FunctionKeysWidget?.RefreshBlfs();
        }

        private void CloseDropDownList()
        {
            widgetQuickAccessBar.CloseDropDownList();
        }

        #endregion Panels

        #region Menu and timer handlers

        private void barButtonItemLogin_ItemClick(object sender, ItemClickEventArgs e)
        {
            PromptCredentialsAndLogin();
        }

        private void barButtonItemLogout_ItemClick(object sender, ItemClickEventArgs e)
        {
            ManualLogout();
        }

        private void barCheckItemCallManager_ItemClick(object sender, ItemClickEventArgs e) => OnShowCallManagerToggle();

        private void barCheckItemAddressbook_ItemClick(object sender, ItemClickEventArgs e) => OnShowAddressbookToggle();

        private void barCheckItemChatPanel_ItemClick(object sender, ItemClickEventArgs e) => OnShowChatToggle();

        private void barCheckItemChatHistory_ItemClick(object sender, ItemClickEventArgs e) => OnShowChatHistoryToggle();

        private void barCheckItemFunctionKeys_ItemClick(object sender, ItemClickEventArgs e) => OnShowFunctionKeysToggle();

        private void barCheckItemRedirections_ItemClick(object sender, ItemClickEventArgs e) => OnShowRedirectionsToggle();

        private void barCheckItemIFmc_ItemClick(object sender, ItemClickEventArgs e) => OnShowIFmcToggle();

        private void barCheckItemConferences_ItemClick(object sender, ItemClickEventArgs e) => OnShowConferenceListToggle();

        private void barButtonItemCallList_ItemClick(object sender, ItemClickEventArgs e) => OnShowCallListToggle();

        private void barCheckItemVoicemails_ItemClick(object sender, ItemClickEventArgs e) => OnShowVoicemailListToggle();

        private void barCheckItemFaxList_ItemClick(object sender, ItemClickEventArgs e) => OnShowFaxListToggle();

        /// <summary>
        /// The chat panel is shown before the modal rooms dialog opens. The dialog is disposed once
        /// it closes, and its result is not read here.
        /// </summary>
        private void barButtonItemChatRooms_itemPress(object sender, ItemClickEventArgs e)
        {
            ShowChatManager(true, false);
            using (FormChatRooms formChatRooms = new FormChatRooms(m_serverConnection))
            {
                formChatRooms.ShowDialog(this);
            }
        }

        private void barButtonItemStartVideoMeeting_ItemClick(object sender, ItemClickEventArgs e)
        {
            OnShowVideoConferencePanelClicked();
        }

        private void barButtonItemAdvancedView_ItemClick(object sender, ItemClickEventArgs e)
        {
            OnSettingsClick();
        }

        private void barButtonItemRequestSoftPhoneLicense_ItemClick(object sender, ItemClickEventArgs e)
        {
            XtraMessageBox.Show(this, UccUtils.GetString("MessageRequestSoftPhoneLicense"), UccUtils.GetString("ApplicationName"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void barButtonItemDownloadDocu_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                Process.Start(Settings.Default.NetworkHost.Length == 0 ? "about:blank" : "http://" + Settings.Default.NetworkHost + "/");
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
        }

        private void barButtonItemCheckForUpdate_ItemClick(object sender, ItemClickEventArgs e)
        {
            CheckForUpdates(true);
        }

        // Levels of NLogConfigurator.SetLogLevel: errors only, Info, everything (Trace, the default).
        private const int LogLevelError = 1;
        private const int LogLevelStandard = 3;
        private const int LogLevelDebug = 5;

        private void barButtonItemErrorLogging_ItemClick(object sender, ItemClickEventArgs e) => SetLogLevel(LogLevelError);

        private void barCheckItemStandardLogging_ItemClick(object sender, ItemClickEventArgs e) => SetLogLevel(LogLevelStandard);

        private void barCheckItemDebugLogging_ItemClick(object sender, ItemClickEventArgs e) => SetLogLevel(LogLevelDebug);

        /// <summary>
        /// The level is saved first and applied afterwards, so it survives a restart.
        /// </summary>
        private void SetLogLevel(int logLevel)
        {
            Settings.Default.LogLevel = logLevel;
            SaveSettings();
            ApplyLoggingConfiguration();
        }

        private void ApplyLoggingConfiguration()
        {
            // Exactly one logging item ends up checked for levels 1, 3 and 5. A stored value such
            // as 2 leaves all three unchecked.
            NLogConfigurator.SetLogLevel(Settings.Default.LogLevel);
            barButtonItemErrorLogging.Checked = Settings.Default.LogLevel == LogLevelError;
            barCheckItemStandardLogging.Checked = Settings.Default.LogLevel == LogLevelStandard;
            barCheckItemDebugLogging.Checked = Settings.Default.LogLevel == LogLevelDebug;
        }

        private void barButtonSendLogFiles_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Builds the support archive and opens its location in Explorer. Failures are
                // logged as errors, and the user gets no message.
                string archivePath = new UccSupportUtils().CreateSupportPackage("LogFiles", string.Empty, string.Empty, out string supportPath, null);
                OpenDirectoryInExplorer(archivePath);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        private void barButtonItemSoundTest_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                // A relative file lies in the application folder, as UccPhoneClient.SetRingingSound finds it.
                string soundFile = Environment.ExpandEnvironmentVariables(Settings.Default.SoundFileRinging);
                // File.Exists checks the path against the current working directory first. For
                // example, "ring.wav" that is not found there becomes the application path
                // combined with "ring.wav".
                soundFile = File.Exists(soundFile) ? soundFile : Path.Combine(UccUtils.ApplicationPath(), soundFile);
                // The file plays through the phone client, and the chosen path is logged.
                m_serverConnection.PhoneClient.PlayNotificationSound(soundFile);
                m_logger.Info("Sound test: {0}", soundFile);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        private void barButtonItemAbout_ItemClick(object sender, ItemClickEventArgs e)
        {
            XtraMessageBox.Show(this,
                string.Format("{0} {1}", UccUtils.GetString("ApplicationName"), Assembly.GetExecutingAssembly().GetName().Version),
                UccUtils.GetString("ApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void timerDeviceChangedHandler_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once. Because each notification restarts it, a
            // burst of device changes ends in one OnWmDeviceChanged call.
            timerDeviceChangedHandler.Stop();
            m_serverConnection.PhoneClient.OnWmDeviceChanged();
        }

        private void StartDeviceChangedTimerWhenNotRunningOnTerminalServer()
        {
            // On a terminal server, device change notifications are ignored completely.
            if (m_serverConnection.IsRunningOnTerminalServer())
            {
                return;
            }
            // Stop followed by Start restarts the full interval, even if the timer was already
            // running.
            timerDeviceChangedHandler.Stop();
            timerDeviceChangedHandler.Start();
        }

        private void timerSignalNewChatMessages_Tick(object sender, EventArgs e)
        {
            // This repeats for as long as SetUnseenChatMessagesCount keeps the timer running.
            ShowAndFlashWindowWhenUnseenChatMessagesAreAvailable();
        }

        private void timerGarbageCollector_Tick(object sender, EventArgs e)
        {
            GC.Collect();
        }

        private void OnLaunchMinimizedTimer_Elapsed(object sender, EventArgs e)
        {
            // The timer is one-shot. The window is minimized and, when MinimizeToTrayIcon is set,
            // hidden so that only the tray icon remains.
            launchMinimizedTimer.Stop();
            WindowState = FormWindowState.Minimized;
            if (Settings.Default.MinimizeToTrayIcon)
            {
                Hide();
            }
        }

        private void OnTimerIpAddressChangeHandler_Tick(object sender, EventArgs e)
        {
            // The timer is one-shot like the device timer; the IP change is handled once per
            // expiry.
            timerIpAddressChangeHandler.Stop();
            OnIpAddressChanged();
        }

        #endregion Menu and timer handlers

        #region Window, tray and settings helpers

        internal void SetUnseenChatMessagesCount(int count)
        {
            widgetQuickAccessBar.WindowsWidget.CountNewChatMessages = count;
            // Only zero stops the flashing; any other count, including a negative one, starts it.
            // Start on a running timer changes nothing.
            if (count != 0)
            {
                timerSignalNewChatMessages.Start();
            }
            else
            {
                timerSignalNewChatMessages.Stop();
            }
        }

        private void SetWindowCaption(string text)
        {
            string caption = UccUtils.GetString("ApplicationName");
            if (!string.IsNullOrEmpty(m_serverConnection.LoginId))
            {
                caption += " - " + m_serverConnection.LoginId;
            }
            // For example, login id "u100" and text "Connecting" give "App - u100 - Connecting",
            // where App stands for the application name string.
            Text = string.IsNullOrEmpty(text) ? caption : caption + " - " + text;
        }

        private System.Drawing.Icon m_trayIconLoggedOut;

        /// <summary>The tray icon is the window's icon while telephony is logged in and a grey one otherwise.</summary>
        private void UpdateTrayIcon()
        {
            if (m_trayIconLoggedOut == null)
            {
                // The greyed icon is built from the window icon on first use and cached for every
                // later call.
                m_trayIconLoggedOut = System.Drawing.Icon.FromHandle(((System.Drawing.Bitmap)ToolStripRenderer.CreateDisabledImage(Icon.ToBitmap())).GetHicon());
            }
            // m_uciConnected decides both the icon and the tooltip, so callers must update that
            // flag before calling this.
            notifyIconMain.Icon = m_uciConnected ? Icon : m_trayIconLoggedOut;
            notifyIconMain.Text = UccUtils.GetString(m_uciConnected ? "ConnectionStateLoggedIn" : "ConnectionStateLoggedOut");
        }

        private void SendConnectionStateChangedEvent()
        {
            // The widget receives the connection state enum's name as text.
            widgetQuickAccessBar.OwnPresenceWidget.ConnectionStateMessage = m_serverConnection.ConnectionState().ToString();
        }

        private void SendClientShuttingDownEvent()
        {
            m_logger.Info("Client shuts down");
            // The null-conditional call covers a shutdown that happens before Load has created the
            // services.
            m_clientServices?.Close();
        }

        private void TraceResourceUsage()
        {
            using (Process process = Process.GetCurrentProcess())
            {
                // Integer division by 1024 turns bytes into whole kilobytes.
                m_logger.Trace("Working set {0} KB, handles {1}, threads {2}", process.WorkingSet64 / 1024, process.HandleCount, process.Threads.Count);
            }
        }

        private void SaveWebLinks()
        {
            // Both lists are written together, each into its own file, overwriting the previous
            // content.
            WriteLinkList(WebLinksFileName, m_webLinks);
            WriteLinkList(CallActionWebLinksFileName, m_callActionUrls);
        }

        private const string WebLinksFileName = "WebLinks.txt";
        private const string CallActionWebLinksFileName = "CallActionWebLinks.txt";

        /// <summary>Web links are kept one a line in a file beside the user's settings.</summary>
        private static List<string> ReadLinkList(string fileName)
        {
            string path = Path.Combine(UccSettingsLoader.GetSettingsDirectory("UccClient"), fileName);
            // Each line becomes one entry, blank lines included.
            return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
        }

        private static void WriteLinkList(string fileName, List<string> links)
        {
            string directory = UccSettingsLoader.GetSettingsDirectory("UccClient");
            // CreateDirectory does nothing when the folder exists, and creates it on the first
            // save.
            Directory.CreateDirectory(directory);
            File.WriteAllLines(Path.Combine(directory, fileName), links);
        }

        private void SaveHotkeySettings()
        {
            // This does nothing while the settings are still null, that is, before Load has read
            // them.
            m_hotkeySettings?.ToSettings();
        }

        /// <summary>The configured web links as items of the Functions menu.</summary>
        private void ShowWebLinksInMainMenu()
        {
            // The menu is rebuilt from scratch, so repeated calls do not duplicate items.
            barSubItemFunctions.ClearLinks();
            foreach (string webLink in m_webLinks)
            {
                BarButtonItem item = new BarButtonItem(barManager, webLink);
                // Since C# 5 the foreach variable is fresh on each pass, so each item opens its
                // own link.
                item.ItemClick += (sender, e) => OpenWebLink(webLink);
                barSubItemFunctions.AddItem(item);
            }
            // The Functions menu is hidden completely when there are no links.
            barSubItemFunctions.Visibility = m_webLinks.Count != 0 ? BarItemVisibility.Always : BarItemVisibility.Never;
        }

        private void OpenWebLink(string webLink)
        {
            m_logger.Info("Open web link {0}", webLink);
            try
            {
                // The shell opens the link. A failure is logged as a warning that names the link,
                // and the loop of callers continues.
                Process.Start(webLink);
            }
            catch (Exception ex)
            {
                m_logger.WarnException(webLink, ex);
            }
        }

        /// <summary>
        /// A call action web link is "ringing URL", "connected URL" or "hangup URL"; {number} in the
        /// URL is the peer's number. Each trigger opens its links once per call: when the call rings,
        /// is connected, or ends after it was seen connected.
        /// </summary>
        private void OpenCallActionWebLinks(UccCall call)
        {
            string trigger;
            HashSet<string> triggered;
            // A null call has a null state, falls to default and returns.
            switch (call?.CallState)
            {
                case UccCallState.CallStateRinging:
                    trigger = "ringing";
                    triggered = m_triggeredCallActionsRinging;
                    break;
                case UccCallState.CallStateConnected:
                    // Recording the call here lets a later hangup open its links. An unanswered
                    // call that ends opens no hangup links.
                    m_callsSeenInConnectedState.Add(call.UciCallId);
                    trigger = "connected";
                    triggered = m_triggeredCallActionsConnected;
                    break;
                case UccCallState.CallStateHangup when m_callsSeenInConnectedState.Contains(call.UciCallId):
                    trigger = "hangup";
                    triggered = m_triggeredCallActionsHangup;
                    break;
                default:
                    return;
            }
            // HashSet.Add returns false for an id already present, so each trigger fires at most
            // once per call id.
            if (!triggered.Add(call.UciCallId))
            {
                return;
            }
            foreach (string line in m_callActionUrls)
            {
                string[] entry = line.Split(new[] { ' ' }, 2);
                if (entry.Length == 2 && entry[0].Equals(trigger, StringComparison.OrdinalIgnoreCase))
                {
                    // The number is escaped before it is inserted: "+49 30" becomes "%2B49%2030",
                    // and a null number becomes an empty string.
                    OpenWebLink(entry[1].Trim().Replace("{number}", Uri.EscapeDataString(call.PeerNumber ?? string.Empty)));
                }
            }
        }

        /// <summary>Updates come from the update server the settings name.</summary>
        private bool IsAutoUpdateViaCyterenCdnInstalled()
        {
            // This is true whenever a check URL is configured, whatever its content.
            return !string.IsNullOrEmpty(Settings.Default.AutoUpdateCheckUrl);
        }

        private void UpdateDefaultVideoQualityAndSize()
        {
            m_serverConnection.PhoneClient.SetDefaultVideoFormat(Settings.Default.VideoQuality);
        }

        private void RegisterImOfficeIntegration(bool register)
        {
            // Registration happens only when both the argument and the setting are true. Otherwise
            // false is passed, so turning the setting off unregisters on the next call.
            m_officeIntegrationSingleton.Register(register && Settings.Default.CheckIfUccClientIsDefaultImApp);
        }

        private static void RemoveSendToLink()
        {
            try
            {
                // The shortcut is looked up by the application name in the user's SendTo folder.
                // Failures are only logged.
                string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), UccUtils.GetString("ApplicationName") + ".lnk");
                if (File.Exists(link))
                {
                    File.Delete(link);
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
        }

        /// <summary>
        /// Flags for SetThreadExecutionState. ES_CONTINUOUS keeps the requested state until the
        /// next call, and the two other flags keep the system from sleeping and the display from
        /// turning off.
        /// </summary>
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        private static extern bool NativeLockWindowUpdate(IntPtr hWndLock);

        /// <summary>While a call is active, the screen saver and sleep are held off.</summary>
        private void PreventScreensaverDuringCall()
        {
            // With at least one active call all three flags are set. With none, ES_CONTINUOUS
            // alone clears the earlier request.
            CallThreadExecutionState(m_serverConnection.GetActiveCalls().Count != 0
                ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED
                : ES_CONTINUOUS);
        }

        private static void ResetThreadExecutionState()
        {
            CallThreadExecutionState(ES_CONTINUOUS);
        }

        private static void CallThreadExecutionState(uint flags)
        {
            try
            {
                SetThreadExecutionState(flags);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                m_logger.Info("SetThreadExecutionState not available: {0}", ex.Message);
            }
        }

        private static void LockWindowUpdate(IntPtr handle)
        {
            try
            {
                // LockWindowUpdate locks one window at a time, and passing IntPtr.Zero releases
                // the lock.
                NativeLockWindowUpdate(handle);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                m_logger.Trace("LockWindowUpdate not available: {0}", ex.Message);
            }
        }

        /// <summary>A Plantronics SDK is installed, but its hub, which the SDK needs, is not running.</summary>
        private void ShowPlantronicsHubWarningWhenRequirementsAreMissing()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT"))
            {
                // A missing key, or a value other than 1, ends the check silently. The default 0
                // keeps Convert.ToInt32 from seeing null.
                if (key == null || Convert.ToInt32(key.GetValue("InstalledPlantronicsSDK", 0)) != 1)
                {
                    return;
                }
            }
            // The process is looked up by name without ".exe". When none is running, a warning
            // appears on the tray icon.
            if (Process.GetProcessesByName("PLTHub").Length == 0)
            {
                ShowStatusMessageOnTrayIcon(UccUtils.GetString("MessagePlantronicsHubMissing"), ToolTipIcon.Warning, true, false);
            }
        }

        /// <summary>Windows' privacy settings deny the microphone to desktop programs.</summary>
        private void ShowMicrophonePrivacySettingsWarningWhenRequired()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\microphone"))
            {
                // Only a "Value" equal to "Deny", ignoring case, triggers the warning. A missing
                // key or any other value shows nothing.
                if (key != null && string.Equals(key.GetValue("Value") as string, "Deny", StringComparison.OrdinalIgnoreCase))
                {
                    ShowStatusMessageOnTrayIcon(UccUtils.GetString("MessageMicrophoneAccessDenied"), ToolTipIcon.Warning, true, false);
                }
            }
        }

        #endregion Window, tray and settings helpers
    }
}
