/*
 * Partial main-form code that runs the update check, download and install flow, opens and closes
 * docked panels, shows the own presence, and handles fax, screen-sharing and video requests.
 * CheckForUpdates filters requests by settings, a once-per-day limit and the server connection,
 * then starts an asynchronous check on m_updateChecker. OnUpdateAvailable,
 * OnAutoUpdateDownloadFailed and OnAutoUpdateDownloadAvailable each post to the UI thread with
 * BeginInvoke, where the matching Handle method shows dialogs, starts the download, and finally
 * installs and closes the client. The panel toggles share one pattern: AddPanel when the
 * dockPanelArea widget is null, ClosePanel when it is visible, otherwise ShowPanel, with server
 * permission checks before adding or showing. Shared state includes m_updateChecker,
 * m_serverConnection, m_uciConnected, m_ownTelephonyState and the widget properties of
 * dockPanelArea and widgetQuickAccessBar.
 */
namespace UcClient
{
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;
    using UccAPI;
    using UccSipPhone;
    using NLog;

    public partial class FormMain : XtraForm, INotifyPropertyChanged
    {

        #region Update checks

        /// <summary>
        /// Runs both the automatic check (manualCheck false) and the user-requested one. Only a
        /// manual check gives feedback through message boxes on early exits; an automatic check
        /// only returns or logs. Every exception is caught and logged, so the caller never sees a
        /// failure.
        /// </summary>
        void CheckForUpdates(bool manualCheck)
        {
            try
            {
                // With no update checker, or without the installed auto-update component, both
                // kinds of check end silently.
                if (m_updateChecker == null)
                    return;

                if (!IsAutoUpdateViaCyterenCdnInstalled())
                    return;

                m_logger.Trace("{0}", manualCheck);

                // A check is refused while any download is still running, so a second download
                // cannot start on top of it. Only the manual path tells the user why.
                if (m_updateChecker.DownloadsInProgressCount != 0)
                {
                    if (manualCheck)
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("AutoUpdateMessageDownloadsInProgress"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return;
                }

                DateTime currentDatetime = DateTime.Now;
                // If no timestamp is stored, or TryParse fails, lastUpdateCheckDate keeps
                // default(DateTime). That is the earliest possible date, so the daily limit below
                // never blocks.
                DateTime lastUpdateCheckDate = default(DateTime);
                if (!string.IsNullOrEmpty(Properties.Settings.Default.AutoUpdateLastCheckTimestamp))
                    DateTime.TryParse(Properties.Settings.Default.AutoUpdateLastCheckTimestamp, out lastUpdateCheckDate);

                // Stays null for manual checks, so a manual check also offers versions the user
                // chose to ignore.
                Version ignoreTillVersion = null;
                if (!manualCheck)
                {
                    // An automatic check must not be executed, if the customer has not explicitly enabled it

                    if (!Properties.Settings.Default.AutoUpdateEnabled)
                        return;

                    // The version the user marked with "ignore this update" is passed on, so the
                    // checker can skip offers up to it. new Version throws on a malformed string,
                    // and the outer catch then logs it and ends the check.
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.AutoUpdateIgnoreTillVersion))
                        ignoreTillVersion = new Version(Properties.Settings.Default.AutoUpdateIgnoreTillVersion);

                    // Only calendar dates are compared. Say the last check was at 08:00 today and
                    // it is now 17:00: the dates are equal and the check is skipped. A stored
                    // timestamp later than now also keeps blocking until its day has passed.
                    if (currentDatetime.Date <= lastUpdateCheckDate.Date)
                    {
                        m_logger.Trace("Already checked for update today");
                        return;
                    }
                }

                // The timestamp is written before the server version and connection checks. A day
                // therefore counts as checked even if those checks end it early. A manual check
                // updates it too, which postpones that day's automatic check. Format "s" is the
                // sortable round-trip pattern that DateTime.TryParse reads back.
                Properties.Settings.Default.AutoUpdateLastCheckTimestamp = currentDatetime.ToString("s");

                var serverVersion = m_serverConnection.ServerVersion;
                // This test comes before the connection test below, so a manual check with an
                // unknown server version ends with only a log warning and no message box.
                if (serverVersion == null)
                {
                    m_logger.Warn("Unknown server version. Skip check for update");
                    return;
                }
                if (manualCheck && !m_uciConnected)
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("AutoUpdateMessageServerConnectionRequired"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                string ignoreTillVersionText = string.Empty;
                if (ignoreTillVersion != null)
                    ignoreTillVersionText = ignoreTillVersion.ToString();

                m_logger.Trace("Check for updates. Own version: {0}, server version: {1}, manual check: {2}, ignore till version: {3}",
                    "6.8.0.108", serverVersion.ToString(), manualCheck, ignoreTillVersionText);

                // The check runs asynchronously and nothing here waits for it. The manual flag and
                // the ignore version go with it and come back through the update callbacks.
                m_updateChecker.CheckForUpdateAsync(serverVersion, manualCheck, ignoreTillVersion);
            }
            catch (Exception exc)
            {
                m_logger.ErrorException("", exc);
            }
        }

        /// <summary>
        /// Can be called from any thread. BeginInvoke queues the work on the form's UI thread and
        /// returns at once, so the caller is not blocked by the dialogs that follow.
        /// </summary>
        void OnUpdateAvailable(UccUpdateInfo updateInfo, bool wasManualCheck)
        {
            BeginInvoke((MethodInvoker)(() => HandleOnUpdateAvailable(updateInfo, wasManualCheck)));
        }

        /// <summary>
        /// Runs on the UI thread. A null updateInfo means no update was offered. Otherwise it picks
        /// a release-notes link, asks the user, stores an ignore request, and on confirmation
        /// starts the download.
        /// </summary>
        void HandleOnUpdateAvailable(UccUpdateInfo updateInfo, bool wasManualCheck)
        {
            if (wasManualCheck && updateInfo == null)
            {
                XtraMessageBox.Show(this,
                    UccUtils.GetString("AutoUpdateMessageNoUpdateAvailable"),
                    UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Automatic checks that find nothing stay silent.
            if (updateInfo == null)
                return;

            bool startUpdate = false;
            UccReleaseNoteLink foundReleaseNoteLink = null;



            // 1. choose language of ReleaseNote by priority:
            // 1A. language of client ui
            // 1B. DE
            // 1C. EN
            // 1D. no language

            List<string> languagePrioList = new List<string>();
            languagePrioList.Add(Properties.Settings.Default.LanguageCodeUI);
            languagePrioList.Add("de");
            languagePrioList.Add("en");
            languagePrioList.Add(string.Empty);

            // The outer loop walks the priorities in order and the inner loop stops at the first
            // link with that exact language. Example: UI language "fr", links for "en" and "de".
            // The "fr" pass finds nothing, the "de" pass finds a link, and the outer break stops
            // before "en". When the UI language is itself "de", the second "de" pass just repeats
            // the same search.
            foreach (string language in languagePrioList)
            {
                foreach (UccReleaseNoteLink releaseNoteLink in updateInfo.ReleaseNoteLinks)
                {
                    if (releaseNoteLink.Language == language)
                    {
                        foundReleaseNoteLink = releaseNoteLink;
                        break;
                    }
                }

                // The inner break only leaves the link loop, so this break is needed to keep a
                // lower priority from replacing the match.
                if (foundReleaseNoteLink != null)
                {
                    break;
                }
            }

            // 2. if going through language prio list leds to no Releasenote link, then choose the first link in the list it has
            if (foundReleaseNoteLink == null)
            {
                // With an empty link list, no URL is set and the dialog opens without release
                // notes.
                if (updateInfo.ReleaseNoteLinks.Count > 0)
                    foundReleaseNoteLink = updateInfo.ReleaseNoteLinks[0];
            }


            // 3. if a ReleaseNote link was found, show its url to the user

            FormAutoUpdate frmAutoUpdate = new FormAutoUpdate
            {
                InstalledVersion = updateInfo.CurrentVersion.ToString(),
                UpdateVersion = updateInfo.NewVersion.ToString(),
                StartPosition = FormStartPosition.CenterParent
            };

            if (foundReleaseNoteLink != null)
            {
                frmAutoUpdate.ReleaseNotesUrl = foundReleaseNoteLink.Link;
            }

            // Reduce the perception of this dialog as topmost, because some users complain that it hides other important dialogs
            bool wasTopMost = this.TopMost;
            this.TopMost = false;

            // ShowDialog blocks until the dialog closes, so TopMost is restored only afterwards.
            if (frmAutoUpdate.ShowDialog() == DialogResult.OK)
                startUpdate = true;

            this.TopMost = wasTopMost;

            // The ignore request is saved whether or not the user also confirmed the update. Later
            // automatic checks read it as AutoUpdateIgnoreTillVersion.
            if (frmAutoUpdate.IgnoreThisUpdate)
            {
                Properties.Settings.Default.AutoUpdateIgnoreTillVersion = updateInfo.NewVersion.ToString();
            }

            if (!startUpdate)
                return;

            // The user is told before the download starts, because its result only comes back
            // later through the download callbacks.
            XtraMessageBox.Show(this,
                UccUtils.GetString("AutoUpdateMessageDownloadStarted"),
                UccUtils.GetString("ApplicationName"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            // m_updateChecker is tested again because this runs later on the UI thread, not as
            // part of CheckForUpdates.
            if (m_updateChecker != null)
                m_updateChecker.DownloadUpdateAsync(updateInfo);
        }

        /// <summary>
        /// Posts the failure to the UI thread in the same way as OnUpdateAvailable.
        /// </summary>
        void OnAutoUpdateDownloadFailed(UccUpdateInfo updateInfo, string errorMessage, string localPath)
        {
            BeginInvoke((MethodInvoker)(() => HandleOnAutoUpdateDownloadFailed(updateInfo, errorMessage, localPath)));
        }

        void HandleOnAutoUpdateDownloadFailed(UccUpdateInfo updateInfo, string errorMessage, string localPath)
        {
            // The localized text is a format string whose first placeholder receives the error
            // message from the checker.
            string messageText = string.Format(UccUtils.GetString("AutoUpdateMessageDownloadFailed"), errorMessage);
            XtraMessageBox.Show(this,
                messageText,
                UccUtils.GetString("ApplicationName"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Called with the number of files downloaded so far. The handler installs only when that
        /// number covers every download URL.
        /// </summary>
        void OnAutoUpdateDownloadAvailable(UccUpdateInfo updateInfo, int countDownloads, string localPath)
        {
            BeginInvoke((MethodInvoker)(() => HandleOnAutoUpdateDownloadAvailable(updateInfo, countDownloads, localPath)));
        }

        void HandleOnAutoUpdateDownloadAvailable(UccUpdateInfo updateInfo, int countDownloads, string localPath)
        {
            if (m_updateChecker == null)
                return;

            // Fewer downloaded files than URLs counts as incomplete. Example: three URLs and
            // countDownloads of 2 show the incomplete message and stop, with nothing installed.
            if (countDownloads < updateInfo.DownloadUrls.Count)
            {
                XtraMessageBox.Show(this,
                    UccUtils.GetString("AutoUpdateMessageDownloadIncomplete"),
                    UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (XtraMessageBox.Show(this,
                    UccUtils.GetString("AutoUpdateMessageDownloadAvailable"),
                    UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // InstallUpdate reports whether starting the installer succeeded. Only on success does
            // the client go on to shut down.
            if (!m_updateChecker.InstallUpdate(updateInfo, localPath))
            {
                XtraMessageBox.Show(this,
                    UccUtils.GetString("AutoUpdateMessageStartingUpdateFailed"),
                    UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            m_logger.Info("Terminate client because of update");
            // Logs out and closes the application, presumably so the update can replace the
            // running client.
            ForceLogoutAndCloseApplication();
        }



        #endregion Update checks

        #region Configure layout / visible panels

        /// <summary>
        /// Sets the call manager's encryption flag from a TLS state event. Nothing happens when the
        /// call manager panel has never been added.
        /// </summary>
        void UpdateTlsState(UccTlsStateChangedEvent tlsStateEvent)
        {
            if (dockPanelArea.CallManagerWidget == null)
                return;

            // The local channel counts as encrypted only when both the certificate info and the
            // host info are non-empty. If either is missing, the flag is false.
            dockPanelArea.CallManagerWidget.LocalChannelIsEncrypted = !string.IsNullOrEmpty(tlsStateEvent.CertificateInfo) && !string.IsNullOrEmpty(tlsStateEvent.HostInfo);
        }

        #endregion Configure layout / visible panels

        #region Configure presence indicator

        internal bool UciConnected { get { return m_uciConnected; } }
        /// <summary>
        /// Telephony needs both the server connection and a known own telephony state. An Unknown
        /// state makes it false even while connected.
        /// </summary>
        internal bool TelephonyConnected { get { return m_uciConnected && m_ownTelephonyState != UccTelephonyUserState.Unknown; } }
        internal bool SipConnected { get { return m_sipConnected; } }

        /// <summary>
        /// Shows a connection status text in the own-presence widget. It does nothing when the
        /// quick access bar or its presence widget is not there.
        /// </summary>
        void UpdateServerConnectionStatus(string statusMessage)
        {
            if (widgetQuickAccessBar == null)
                return;

            if (widgetQuickAccessBar.OwnPresenceWidget == null)
                return;

            widgetQuickAccessBar.OwnPresenceWidget.ConnectionStateMessage = statusMessage;
        }

        /// <summary>
        /// Stores the own telephony state, raises a change notification when the combined
        /// TelephonyConnected value flips, and then copies every presence detail to the
        /// own-presence widget.
        /// </summary>
        void UpdateOwnPresenceState(UccTelephonyUserState ownTelephonyState, string ownAvatarHash, string ownName, bool doNotDisturb, bool redirectAlways)
        {
            // Read before m_ownTelephonyState changes, so it can be compared with the derived
            // value afterwards. Without this, a change of TelephonyConnected would not be noticed.
            bool previousTelephonyConnected = TelephonyConnected;

            m_ownTelephonyState = ownTelephonyState;

            // Runs after the new state is stored, so it works with the current telephony state.
            PreventScreensaverDuringCall();

            if (previousTelephonyConnected != TelephonyConnected)
            {
                // Raised only on a real change. A change of m_uciConnected made elsewhere does not
                // raise it here.
                OnPropertyChanged("TelephonyConnected");
            }

            // The stored state and the notification above are still updated when the widget is
            // missing; only the display is skipped.
            if (widgetQuickAccessBar?.OwnPresenceWidget == null)
                return;

            widgetQuickAccessBar.OwnPresenceWidget.OwnTelephonyState = ownTelephonyState;
            widgetQuickAccessBar.OwnPresenceWidget.AvatarHash = ownAvatarHash;
            widgetQuickAccessBar.OwnPresenceWidget.OwnName = ownName;
            widgetQuickAccessBar.OwnPresenceWidget.DoNotDisturb = doNotDisturb;
            widgetQuickAccessBar.OwnPresenceWidget.RedirectAlways = redirectAlways;
            // Runs after all properties are set, so the bar's layout reflects the new name and
            // flags together.
            widgetQuickAccessBar.CalculateLayout();
        }

        #endregion Configure presence indicator

        #region Fax functions

        /// <summary>
        /// Entry point for callers off the UI thread. It queues the dialog on the form's thread and
        /// returns without waiting.
        /// </summary>
        public void OnPrintToFaxDialogAsync(string calledAddress, string faxId, string textFile, List<string> pdfFiles, bool deletePdfAfterSent)
        {
            BeginInvoke((MethodInvoker)(() => OnPrintToFaxDialog(calledAddress, faxId, textFile, pdfFiles, deletePdfAfterSent)));
        }

        public void OnPrintToFaxDialog(string calledAddress, string faxId, string textFile, List<string> pdfFiles, bool deletePdfAfterSent)
        {
            // Sets the running thread's UI and formatting cultures from the saved language
            // settings, so dialog texts and dates follow them.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Properties.Settings.Default.LanguageCodeUI);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(Properties.Settings.Default.LanguageCodeTimeAndDate);

            // The thread name is only checked and logged. The method goes on either way.
            if (Thread.CurrentThread.Name != "MainGUI")
            {
                m_logger.Error("This code must execute on the main GUI thread");
            }

            // Without a server login no fax can be sent. The owner passed here is a new Form with
            // TopMost set, and the client window is then brought to the front.
            if (!m_uciConnected)
            {
                XtraMessageBox.Show(new Form { TopMost = true },
                    UccUtils.GetString("MessageErrorFaxFailedNotLoggedIn"),
                    UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                ShowClient();
                Activate();
                return;
            }

            // TopMost is lowered while the send dialog is shown and restored afterwards, as in the
            // other dialogs of this form.
            bool wasTopMost = this.TopMost;
            this.TopMost = false;
            FaxQueue.ShowSendFaxDialog(calledAddress, faxId, textFile, pdfFiles, deletePdfAfterSent);
            this.TopMost = wasTopMost;
        }

        /// <summary>
        /// Like OnPrintToFaxDialogAsync, this posts the serial fax job to the UI thread and returns
        /// at once.
        /// </summary>
        internal void OnSendSerialFaxAsync(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes)
        {
            BeginInvoke((MethodInvoker)(() => OnSendSerialFax(serialFaxInputFile, serialFaxOutputFile, deletePdfAfterSent, countOfConcurrentSerialFaxes)));
        }

        void OnSendSerialFax(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes)
        {
            if (Thread.CurrentThread.Name != "MainGUI")
            {
                m_logger.Error("This code must execute on the main GUI thread");
            }

            // Hands all parameters unchanged to FaxQueue, which handles the input file, the output
            // file and the concurrency count.
            FaxQueue.SendSerialFax(serialFaxInputFile, serialFaxOutputFile, deletePdfAfterSent, countOfConcurrentSerialFaxes);
        }

        #endregion Fax functions

        #region Menu Events

        /// <summary>
        /// Lets the user pick a file and sends it to the given jabberId through the server
        /// connection. Cancelling the dialog sends nothing. Exceptions from the dialog or the send
        /// are logged and not rethrown.
        /// </summary>
        public void SendFile(string jabberId)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // Reduce the perception of this dialog as topmost, because some users complain that it hides other important dialogs
                bool wasTopMost = this.TopMost;
                this.TopMost = false;
                DialogResult res = dlg.ShowDialog();
                this.TopMost = wasTopMost;

                if (res != DialogResult.OK)
                    return;

                m_serverConnection.SendFile(jabberId, dlg.FileName, string.Empty, false);
            }
            catch (Exception exc)
            {
                m_logger.ErrorException("Error selecting or sending file.", exc);
            }
        }

        #endregion Menu events

        #region Docking show panels

        /// <summary>
        /// Toggles the call manager panel. Unlike most toggles it has no permission check.
        /// </summary>
        public void OnShowCallManagerToggle()
        {
            if (dockPanelArea.CallManagerWidget == null)
            {
                AddPanel(WidgetTypes.WidgetCallManager);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.CallManagerWidget))
                {
                    ClosePanel(WidgetTypes.WidgetCallManager);
                }
                else
                {
                    ShowPanel(WidgetTypes.WidgetCallManager, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// Like the other guarded toggles, the permission is checked before adding and before
        /// reshowing but not before closing. A hidden panel can therefore always be closed, but is
        /// only shown again while the permission holds.
        /// </summary>
        public void OnShowAddressbookToggle()
        {
            if (dockPanelArea.AddressbookWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("addressbook"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionAddressbook"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetAddressbook);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.AddressbookWidget))
                {
                    ClosePanel(WidgetTypes.WidgetAddressbook);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("addressbook"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionAddressbook"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetAddressbook, true);
                    // The address book reloads each time a hidden panel is shown again. A newly
                    // added panel does not reload here.
                    dockPanelArea.AddressbookWidget.ReloadAddressbook();
                }
            }
            UpdateWindowMenuCheckState();
        }

        public void OnShowFunctionKeysToggle()
        {
            if (dockPanelArea.FunctionKeysWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("quickdial"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionFunctionKeys"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetFunctionKeys);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.FunctionKeysWidget))
                {
                    ClosePanel(WidgetTypes.WidgetFunctionKeys);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("quickdial"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionFunctionKeys"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetFunctionKeys, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// A count of new chat messages other than zero takes priority. It opens the chat even
        /// without messaging permission, and it reshows a visible panel instead of closing it, so
        /// unread messages are never hidden by the toggle.
        /// </summary>
        public void OnShowChatToggle()
        {
            if (dockPanelArea.ChatPanelWidget == null)
            {
                // With no chat panel yet, unread messages alone are enough to open it.
                if (m_serverConnection.IsInstantMessagingAllowed || widgetQuickAccessBar.WindowsWidget.CountNewChatMessages != 0)
                {
                    ShowChatManager(true, true);
                }
                else
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionChat"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }
            else if (widgetQuickAccessBar.WindowsWidget.CountNewChatMessages != 0)
            {
                ShowChatManager(true, true);
            }
            else if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.ChatPanelWidget))
            {
                ClosePanel(WidgetTypes.WidgetChatManager);
            }
            else
            {
                // Reshowing a hidden panel with no unread messages needs messaging permission
                // again.
                if (!m_serverConnection.IsInstantMessagingAllowed)
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionChat"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                ShowChatManager(true, true);
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// The function ShowChatManager is called by:
        /// - the user can show the Chat panel by clicking on the toolbar function OnShowChatToggle 
        /// - the window of the main UC client gets focus and is not minimized
        ///   => check for new chat messages
        /// - the user clicked on one of the buttons in the Chat panel
        ///   EMailProperties, Voicemails, EventPopups or Settings
        ///   => see: ShowPanel(WidgetTypes.WidgetChatManager, false);
        /// </summary>
        /// <param name="showParentForm">
        /// Specifies whether the parent form UCClientFormMain or ChatFormMessage
        /// should be activated.
        /// </param>
        /// <param name="showChatTabForMostRecentMessage">
        /// Specifies whether the chat tab shall open on the most recent
        /// message or shall stay unchanged on its current selection.
        /// </param>
        public void ShowChatManager(bool showParentForm, bool showChatTabForMostRecentMessage)
        {
            // Adds the chat panel the first time and shows it otherwise, then refreshes the window
            // menu before any focus changes.
            if (dockPanelArea.ChatPanelWidget == null)
            {
                AddPanel(WidgetTypes.WidgetChatManager);
            }
            else
            {
                ShowPanel(WidgetTypes.WidgetChatManager, true);
            }
            UpdateWindowMenuCheckState();

            if (showParentForm)
            {
                // 1st user click on the chat symbol in the quick access panel brings
                // the main UC client window to foreground and activates the ChatPanelWidget
                ShowWidgetAndItsParentForm(dockPanelArea.ChatPanelWidget, true);
            }
            // else: the chat panel is already active and takes care of the scroll position itself

            if (!showChatTabForMostRecentMessage)
            {
                return;
            }

            // 2nd user click (can also be automatically called when user receives a new chat message)
            // shows chat panel if it is the active main window and selects the most recent chat message
            // for the open chat use case with context information this is an exception
            dockPanelArea.ChatPanelWidget?.ShowChatTabForMostRecentMessageAndScrollToLastMessage();
        }

        /// <summary>
        /// Toggles the chat history panel without a permission check.
        /// </summary>
        public void OnShowChatHistoryToggle()
        {
            if (dockPanelArea.ChatHistoryWidget == null)
            {
                AddPanel(WidgetTypes.WidgetChatHistory);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.ChatHistoryWidget))
                {
                    ClosePanel(WidgetTypes.WidgetChatHistory);
                }
                else
                {
                    ShowPanel(WidgetTypes.WidgetChatHistory, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        public void OnShowRedirectionsToggle()
        {
            if (dockPanelArea.RedirectionsWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("redirection"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionRedirections"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetRedirections);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.RedirectionsWidget))
                {
                    ClosePanel(WidgetTypes.WidgetRedirections);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("redirection"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionRedirections"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetRedirections, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// Same toggle and permission pattern as the other panels, using the "ifmc" permission and
        /// the FmcPhoneListWidget.
        /// </summary>
        public void OnShowIFmcToggle()
        {
            if (dockPanelArea.FmcPhoneListWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("ifmc"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionIfmc"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetIFmc);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.FmcPhoneListWidget))
                {
                    ClosePanel(WidgetTypes.WidgetIFmc);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("ifmc"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionIfmc"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetIFmc, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// Asks the server connection whether the given jabberId has any chat history.
        /// </summary>
        public bool HasChatHistory(string jabberId)
        {
            return m_serverConnection.HasChatHistory(jabberId);
        }

        /// <summary>
        /// Opens or reshows the history panel, then selects the given contact's history in it.
        /// </summary>
        public void ShowChatHistory(string jabberId)
        {
            if (dockPanelArea.ChatHistoryWidget == null)
            {
                AddPanel(WidgetTypes.WidgetChatHistory);
            }
            else
            {
                ShowPanel(WidgetTypes.WidgetChatHistory, true);
            }
            UpdateWindowMenuCheckState();

            // Checked again because AddPanel may not have produced the widget. The history is then
            // not shown, but the menu state is already refreshed.
            if (dockPanelArea.ChatHistoryWidget == null)
                return;

            dockPanelArea.ChatHistoryWidget.ShowHistoryForJabberId(jabberId);
        }

        /// <summary>
        /// Same toggle and permission pattern, using the "calllist" permission.
        /// </summary>
        public void OnShowCallListToggle()
        {
            if (dockPanelArea.CallListWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("calllist"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionCallList"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetCallList);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.CallListWidget))
                {
                    ClosePanel(WidgetTypes.WidgetCallList);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("calllist"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionCallList"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetCallList, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// Same toggle and permission pattern, using the "fax" permission.
        /// </summary>
        public void OnShowFaxListToggle()
        {
            if (dockPanelArea.FaxListWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("fax"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionFax"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetFaxList);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.FaxListWidget))
                {
                    ClosePanel(WidgetTypes.WidgetFaxList);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("fax"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionFax"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetFaxList, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// Same toggle and permission pattern, using the "conference" permission.
        /// </summary>
        public void OnShowConferenceListToggle()
        {
            if (dockPanelArea.ConferencesWidget == null)
            {
                if (!m_serverConnection.IsPermissionGranted("conference"))
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionConference"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetConferences);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.ConferencesWidget))
                {
                    ClosePanel(WidgetTypes.WidgetConferences);
                }
                else
                {
                    if (!m_serverConnection.IsPermissionGranted("conference"))
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionConference"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetConferences, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        /// <summary>
        /// Same pattern as the other guarded toggles, but the server connection's
        /// IsVoicemailAllowed flag decides instead of a named permission.
        /// </summary>
        public void OnShowVoicemailListToggle()
        {
            if (dockPanelArea.VoicemailListWidget == null)
            {
                if (!m_serverConnection.IsVoicemailAllowed)
                {
                    XtraMessageBox.Show(this,
                        UccUtils.GetString("MessageMissingPermissionVoicemail"),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                AddPanel(WidgetTypes.WidgetVoicemailList);
            }
            else
            {
                if (dockPanelArea.IsPanelWithWidgetVisible(dockPanelArea.VoicemailListWidget))
                {
                    ClosePanel(WidgetTypes.WidgetVoicemailList);
                }
                else
                {
                    if (!m_serverConnection.IsVoicemailAllowed)
                    {
                        XtraMessageBox.Show(this,
                            UccUtils.GetString("MessageMissingPermissionVoicemail"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    ShowPanel(WidgetTypes.WidgetVoicemailList, true);
                }
            }
            UpdateWindowMenuCheckState();
        }

        #endregion Docking show panels

        #region Requests from UccScreensharingRemoteControl
        /// <summary>
        /// Places the screen-sharing sidebar on the chosen screen and starts the preview of the
        /// shared device. It is hidden first so it can be moved and resized before it shows again.
        /// </summary>
        public void ShowScreensharingSideBar(UccSipVideoDevice uccSipVideoDevice, UccCall uccCall)
        {
            m_screensharingSidebar.Hide();

            // The default is the screen holding the main form. For a screen capture device, the
            // screen whose DeviceName equals the device's Driver is used. If none matches, the
            // default stays.
            Screen screen = Screen.FromControl(this);
            if (uccSipVideoDevice.IsScreenCaptureDevice)
            {
                // Find the matching screen
                foreach (Screen s in Screen.AllScreens)
                {
                    if (s.DeviceName == uccSipVideoDevice.Driver)
                    {
                        screen = s;
                        break;
                    }
                }
            }

            // Position the screen sharing sidebar / toolbar in the middle of the right edge of the screen which shows call manager
            Size sidebarSize;
            sidebarSize = UccSkinManager.UpScaleSize(50, 248, true);

            // The sidebar touches the right edge of the working area and is centred vertically.
            // Example: working area top 0, height 1040, and a sidebar 248 high give Y = 0 + (1040
            // − 248) / 2 = 396.
            int sidebarPosX = screen.WorkingArea.Right - sidebarSize.Width;
            int sidebarPosY = screen.WorkingArea.Top + ((screen.WorkingArea.Height - sidebarSize.Height) / 2);
            // Location and size are set before ShowExpanded and Show, so the sidebar appears in
            // place.
            m_screensharingSidebar.Location = new Point(sidebarPosX, sidebarPosY);
            m_screensharingSidebar.Size = sidebarSize;
            m_screensharingSidebar.ShowExpanded(true);
            m_screensharingSidebar.Show();
            m_screensharingSidebar.ShowVideoPreview(uccSipVideoDevice, uccCall);

            // some screen resolutions do not return the correct values. The values
            // can depend on the window layout. Reassign the values to workaround
            // missing interpretation
            m_screensharingSidebar.Location = new Point(sidebarPosX, sidebarPosY);
        }

        /// <summary>
        /// Hides the sidebar, ends remote control by the peer, and then stops the preview.
        /// </summary>
        public void HideScreensharingSideBar()
        {
            m_screensharingSidebar.Hide();

            m_serverConnection.RemoteControlAdapter.DisableRemoteControlByPeer();
            m_screensharingSidebar.StopPreview();
        }

        /// <summary>
        /// Passes the peer's video window handle and size to the peer video form, then shows it.
        /// Any exception is discarded, so callers get no failure signal.
        /// </summary>
        internal void ShowVideoCallPanel(int hWndVideo, int width, int height, string jabberIdPeer)
        {
            try
            {
                m_peerVideoForm.ShowVideo(hWndVideo, width, height, jabberIdPeer);
                m_peerVideoForm.Show();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Launches the external conference application through m_neonController. Exceptions are
        /// discarded.
        /// </summary>
        internal void OnShowVideoConferencePanelClicked()
        {
            try
            {
                m_logger.Trace("");
                m_neonController.LaunchNeonApp();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Cleans up the peer video form before hiding it, then refreshes the window menu check
        /// states. Exceptions are discarded.
        /// </summary>
        public void CloseVideoCallPanel()
        {
            try
            {
                m_peerVideoForm.CleanUp();
                m_peerVideoForm.Hide();
                UpdateWindowMenuCheckState();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Tells the call manager that the video panel closed, if the call manager exists, and
        /// refreshes the window menu either way.
        /// </summary>
        internal void OnVideoPanelClosed()
        {
            try
            {
                if (dockPanelArea.CallManagerWidget != null)
                {
                    dockPanelArea.CallManagerWidget.OnVideoPanelClosed();
                }
                UpdateWindowMenuCheckState();
            }
            catch (Exception) { }
        }

        #endregion Requests from UccScreensharingRemoteControl
    }
}
