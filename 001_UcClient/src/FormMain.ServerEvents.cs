/*
 * Handles the server side of the main form: it reads connection settings, asks for credentials,
 * and turns server events into widget updates, tray balloons and connection state changes. Events
 * can arrive on whichever thread raises them. OnUccEvent queues each one and, under
 * m_uccEventQueueHandlerLock, schedules at most one drain on the UI thread.
 * HandleUccEventsAsyncOnMainThread then passes each event to HandleUccEvent. That method routes it
 * first by filter to the panels and then by event type to form-level handlers such as
 * UpdateUciConnectionState. The tray balloon methods share m_lastStatusMessage and two flags that
 * decide when a later balloon may replace or clear an earlier one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using DevExpress.Accessibility;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Drawing;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System.Diagnostics;
using UccAPI;
using UccSettingsUtils;
using UccUpdateUtil;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using NLog;
using System.IO.Pipes;
using UccSipPhone;

namespace UcClient
{
    public partial class FormMain : XtraForm, INotifyPropertyChanged
    {
        #region Private Functions

        /// <summary>
        /// Builds the settings for a server connection from the stored user settings and reports
        /// what is still missing. needsOptions is set when the host or login ID is empty, and
        /// needsPassword when no password could be restored. The method also writes corrected port
        /// and NAT mode values back into the in-memory settings.
        /// </summary>
        private static void GetConnectionSettingsFromProperties(out UccConnectionSettings connectionSettings, out bool needsOptions, out bool needsPassword)
        {
            needsOptions = false;
            needsPassword = false;

            // When the default port is chosen, the stored port text is overwritten first, so any
            // custom port kept in the settings is ignored.
            if (Properties.Settings.Default.UseDefaultUciPort == true)
            {
                Properties.Settings.Default.UciPort = "5222";
            }
            int port = 0;
            // A failed parse leaves port at 0. Both that case and out-of-range values fall back to
            // 5222. For example, "abc" gives 0 and becomes 5222, and "70000" also becomes 5222.
            int.TryParse(Properties.Settings.Default.UciPort, out port);
            if (port <= 0) port = 5222;
            if (port > 65535) port = 5222;
            // The NAT mode is forced into 0..2 before it is cast to UccNatMode, so an unexpected
            // stored number becomes mode 0 instead of an undefined enum value.
            if (Properties.Settings.Default.NatMode < 0) Properties.Settings.Default.NatMode = 0;
            if (Properties.Settings.Default.NatMode > 2) Properties.Settings.Default.NatMode = 0;
            connectionSettings = new UccConnectionSettings
            {
                NetworkHost = Properties.Settings.Default.NetworkHost,

                UseSoftPhone = Properties.Settings.Default.UseSoftPhone,
                Codecs = Properties.Settings.Default.Codecs,
                SelectSoftPhoneOnAcceptingCall = Properties.Settings.Default.SelectSoftPhoneOnAcceptingCall,
                SelectSoftPhoneOnLogin = Properties.Settings.Default.SelectSoftPhoneOnLogin,

                UciPort = port,
                LoginId = Properties.Settings.Default.LoginID,
                NatMode = (UccNatMode)Properties.Settings.Default.NatMode,

                UseChatClient = true
            };

            // The stored encrypted password is only decrypted when the user chose to save it.
            // Otherwise SecurePassword keeps whatever UccConnectionSettings starts with.
            if (Properties.Settings.Default.SavePassword)
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.ProtectedPassword))
                {
                    connectionSettings.SecurePassword = PasswordEncryption.UnProtectToSecureString(Properties.Settings.Default.ProtectedPassword);
                }
            }

            if (string.IsNullOrEmpty(connectionSettings.NetworkHost))
            {
                needsOptions = true;
            }
            if (string.IsNullOrEmpty(connectionSettings.LoginId))
            {
                needsOptions = true;
            }
            // An empty secure password, whether never saved or saved as empty, makes the caller
            // ask for a password even when host and login are present.
            if (connectionSettings.SecurePassword.Length == 0)
            {
                needsPassword = true;
            }
        }

        /// <summary>
        /// Shows the password dialog modally and copies the user's entries back into the settings.
        /// It returns false on any result other than OK, leaving both securePassword and the
        /// settings untouched. On OK it sets securePassword either to the newly typed password or
        /// to the previously stored one.
        /// </summary>
        private bool ShowPasswordDialog(ref System.Security.SecureString securePassword, int errorCode, string errorMessage)
        {
            // When a protected password is stored, the dialog gets a random GUID string instead of
            // the real password. If the field comes back unchanged (still the GUID), the user kept
            // the old password, and it is decrypted again below.
            string passwordPlaceholder = string.IsNullOrEmpty(Properties.Settings.Default.ProtectedPassword) ?
                string.Empty :
                Guid.NewGuid().ToString();
            FormEnterPassword enterPasswordDialog = new FormEnterPassword
            {
                ServerAddress = Properties.Settings.Default.NetworkHost,
                LoginId = Properties.Settings.Default.LoginID,
                Password = passwordPlaceholder,
                SavePassword = Properties.Settings.Default.SavePassword,
                UseSoftPhone = Properties.Settings.Default.UseSoftPhone,
                LoginErrorCode = errorCode,
                LoginErrorMessage = errorMessage,
                StartPosition = FormStartPosition.CenterParent
            };

            // TopMost is switched off while the modal dialog is open so the main form does not
            // stay above it, and the saved value is restored afterwards.
            bool saveTopMost = TopMost;
            TopMost = false;
            DialogResult dialogResult = enterPasswordDialog.ShowDialog();
            TopMost = saveTopMost;

            if (dialogResult != DialogResult.OK)
            {
                return false;
            }

            // Zero means automatic provisioning supplied no port. Only a nonzero port replaces the
            // stored UCI port text.
            if (enterPasswordDialog.UciPortFromAutoProv != 0)
            {
                Properties.Settings.Default.UciPort = enterPasswordDialog.UciPortFromAutoProv.ToString();
            }
            Properties.Settings.Default.NetworkHost = enterPasswordDialog.ServerAddress;
            Properties.Settings.Default.LoginID = enterPasswordDialog.LoginId;
            Properties.Settings.Default.UseSoftPhone = enterPasswordDialog.UseSoftPhone;

            // Compared against the placeholder: any edit, including clearing the field, counts as
            // a new password.
            if (enterPasswordDialog.Password != passwordPlaceholder)
            {
                securePassword = PasswordEncryption.StringToSecureString(enterPasswordDialog.Password);
            }
            else
            {
                securePassword = PasswordEncryption.UnProtectToSecureString(Properties.Settings.Default.ProtectedPassword);
            }

            // The settings file is written only when the password is saved. When it is not saved,
            // the protected password is cleared in memory only, and this method does not persist
            // that change.
            Properties.Settings.Default.SavePassword = enterPasswordDialog.SavePassword;
            if (enterPasswordDialog.SavePassword)
            {
                Properties.Settings.Default.ProtectedPassword = PasswordEncryption.ProctectSecureString(securePassword);
                SaveSettings();
            }
            else
            {
                Properties.Settings.Default.ProtectedPassword = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Persists the whole default settings object through the settings loader, under the
        /// "UccClient" name and the "user.config" file name.
        /// </summary>
        private static void SaveSettings()
        {
            UccSettingsLoader.SaveSettings(Properties.Settings.Default, "UccClient", "user.config");
        }

        /// <summary>
        /// Entry point for server events, which can arrive off the UI thread. Events are dropped
        /// while the Windows session is not attached to the console or a remote desktop.
        /// </summary>
        private void OnUccEvent(UccEventBase uccEvent)
        {
            if (!m_consoleConnected)
            {
                m_logger.Trace("Ignore event {0}, windows session not connected to console or RDP", uccEvent.EventType);
                return;
            }

            // Enqueueing and testing the running flag happen under the same lock that the drain
            // uses for its final emptiness check. A new event is therefore either picked up by the
            // running drain or starts a new one, and at most one drain is pending at a time.
            lock (m_uccEventQueueHandlerLock)
            {
                m_uccEventQueue.Enqueue(uccEvent);
                if (m_isAsyncEventHandlerRunning) return;
                m_isAsyncEventHandlerRunning = true;
                // BeginInvoke returns immediately, and the drain runs later on the UI thread, so
                // widget code is never touched from the raising thread.
                BeginInvoke(new MethodInvoker(HandleUccEventsAsyncOnMainThread));
            }
        }

        /// <summary>
        /// Drains the queue on the UI thread. Dequeuing needs no lock because the queue is
        /// concurrent. The flag is only cleared under the lock after a last emptiness check.
        /// </summary>
        private void HandleUccEventsAsyncOnMainThread()
        {
            while (true)
            {
                UccEventBase uccEvent;
                while (m_uccEventQueue.TryDequeue(out uccEvent))
                {
                    HandleUccEvent(uccEvent);
                }
                lock (m_uccEventQueueHandlerLock)
                {
                    // Events enqueued after the inner loop ended but before the lock was taken are
                    // found here. continue leaves the lock and drains again rather than clearing
                    // the flag.
                    if (!m_uccEventQueue.IsEmpty) continue;
                    m_isAsyncEventHandlerRunning = false;
                }
                break;
            }
        }

        /// <summary>
        /// Dispatches one event in two stages. The first switch routes by filter to the panel
        /// widgets. The second switch, reached unless a branch returns early, handles form-level
        /// event types. Any exception is logged and swallowed. A throw escaping here would end the
        /// drain with m_isAsyncEventHandlerRunning still true, and no later event would schedule
        /// another drain.
        /// </summary>
        private void HandleUccEvent(UccEventBase uccEvent)
        {
            try
            {
                UccEventTypeFilter eventFilter = uccEvent.EventFilter;
                switch (eventFilter)
                {
                    case UccEventTypeFilter.Call:
                    case UccEventTypeFilter.Fax:
                    case UccEventTypeFilter.Conference:
                        // A ringing call removes a tray balloon that was shown with hideOnNewCall
                        // set. Other balloons stay.
                        if (uccEvent.EventType == UccEventType.PhoneRingingStateChanged)
                        {
                            ClearMessageOnTrayIconForNewCall();
                        }
                        // When the server renames a call, the new ID is added to the set of calls
                        // seen connected only if the old ID was already there, so that tracking
                        // follows the call. The old ID stays in the set.
                        if (uccEvent.EventType == UccEventType.PhoneCallIdChanged)
                        {
                            UccCallIdChangedEvent callIdChangedEvent = uccEvent as UccCallIdChangedEvent;
                            if (callIdChangedEvent != null && m_callsSeenInConnectedState.Contains(callIdChangedEvent.OldCallId))
                            {
                                m_callsSeenInConnectedState.Add(callIdChangedEvent.NewCallId);
                            }
                        }
                        // Only new-call and call-state events carry a call. For every other call,
                        // fax or conference event, null is passed.
                        OpenCallActionWebLinks((uccEvent as UccNewCallEvent)?.Call ?? (uccEvent as UccCallStateChangedEvent)?.Call);

                        // A missing call manager panel is created on demand. If it still cannot be
                        // found, the event is logged and dropped, and the second switch is skipped
                        // by the return.
                        WidgetCallmanager widgetCallmanager = dockPanelArea.CallManagerWidget;
                        if (widgetCallmanager == null)
                        {
                            m_logger.Trace("Call or fax event, but no call manager is visible. Create new call manager widget.");
                            AddPanel(WidgetTypes.WidgetCallManager);
                            widgetCallmanager = dockPanelArea.CallManagerWidget;
                        }
                        if (widgetCallmanager == null)
                        {
                            m_logger.Error("Could not forward call / fax event to any call manager.");
                            return;
                        }
                        // The call manager is only brought forward for ringing changes, and only
                        // when the user enabled it. Other call events update the panel silently.
                        if (uccEvent.EventType == UccEventType.PhoneRingingStateChanged &&
                            Properties.Settings.Default.ShowCallManagerPanelOnNewCall)
                        {
                            m_logger.Trace("Show window for new call");
                            ShowWidgetAndItsParentForm(widgetCallmanager, true);
                        }
                        widgetCallmanager.OnUccEvent(uccEvent);
                        break;
                    // Buddy events go to every open panel that shows presence, and to the office
                    // integration. Unlike call and chat events, missing panels are not created.
                    case UccEventTypeFilter.Buddy:
                        WidgetFunctionKeys functionKeysWidget = dockPanelArea.FunctionKeysWidget;
                        if (functionKeysWidget != null)
                        {
                            functionKeysWidget.OnUccEvent(uccEvent);
                        }
                        WidgetChatManager chatManagerWidget = dockPanelArea.ChatPanelWidget;
                        if (chatManagerWidget != null)
                        {
                            chatManagerWidget.OnUccEvent(uccEvent);
                        }
                        WidgetCallmanager callmanagerWidget = dockPanelArea.CallManagerWidget;
                        if (callmanagerWidget != null)
                        {
                            callmanagerWidget.OnUccEvent(uccEvent);
                        }
                        m_officeIntegrationSingleton.OnUccEvent(uccEvent);
                        break;
                    case UccEventTypeFilter.Chat:
                        WidgetChatManager widgetChatManager = dockPanelArea.ChatPanelWidget;
                        // These flags default to false. Only session-state and message-received
                        // events set them, and a received message never sets outbound.
                        bool showChatTab = false;
                        bool outbound = false;
                        bool wasCarbonCopy = false;
                        switch (uccEvent.EventType)
                        {
                            case UccEventType.ChatSessionStateChanged:
                                UccChatSessionEvent chatSessionEvent = uccEvent as UccChatSessionEvent;
                                if (chatSessionEvent != null)
                                {
                                    showChatTab = chatSessionEvent.ShowChatTab;
                                    outbound = chatSessionEvent.Outbound;
                                    wasCarbonCopy = chatSessionEvent.WasCarbonCopy;
                                }
                                break;
                            case UccEventType.ChatMessageReceived:
                                UccChatMessageEvent chatMessageEvent = uccEvent as UccChatMessageEvent;
                                if (chatMessageEvent != null)
                                {
                                    showChatTab = chatMessageEvent.ShowChatTab;
                                    wasCarbonCopy = chatMessageEvent.WasCarbonCopy;
                                }
                                break;
                        }

                        // As with calls, a chat panel is created when none is open, and the event
                        // is dropped if that fails.
                        if (widgetChatManager == null)
                        {
                            m_logger.Trace("Chat event, but no chat panel is visible. Create new chat panel widget.");
                            AddPanel(WidgetTypes.WidgetChatManager);
                            widgetChatManager = dockPanelArea.ChatPanelWidget;
                        }
                        if (widgetChatManager == null)
                        {
                            m_logger.Error("Could not forward chat event to any chat panel.");
                            return;
                        }
                        // This condition reduces to showChatTab and not a carbon copy, so carbon
                        // copies never raise the window. For example, showChatTab true, outbound
                        // true and wasCarbonCopy false passes on to the next check.
                        if (showChatTab && !(outbound && wasCarbonCopy) && !wasCarbonCopy)
                        {
                            // Outbound sessions always raise the chat panel. Inbound ones raise it
                            // only when ShowWindowOnNewChatMessage is set.
                            if ((outbound || Properties.Settings.Default.ShowWindowOnNewChatMessage) == true)
                            {
                                ShowWidgetAndItsParentForm(widgetChatManager, true);
                            }
                        }
                        widgetChatManager.OnUccEvent(uccEvent);
                        break;
                    case UccEventTypeFilter.System:
                    case UccEventTypeFilter.Voicemail:
                        // System and voicemail events only update list panels that are already
                        // open. No panel is created for them.
                        WidgetCallList callListWidget;
                        WidgetVoicemailList voicemailListWidget;
                        WidgetCallList callImportContainer;
                        switch (uccEvent.EventType)
                        {
                            case UccEventType.CallListChanged:
                                callListWidget = dockPanelArea.CallListWidget;
                                if (callListWidget != null)
                                    callListWidget.OnUccEvent(uccEvent);
                                break;
                            case UccEventType.FaxListChanged:
                                WidgetFaxList faxListWidget = dockPanelArea.FaxListWidget;
                                if (faxListWidget != null)
                                    faxListWidget.OnUccEvent(uccEvent);
                                // A sound plays only for a new incoming fax, with the sound
                                // setting on and telephony do-not-disturb off. Environment
                                // variables in the configured sound path are expanded first.
                                UccFaxListChangedEvent faxListChangedEvent = uccEvent as UccFaxListChangedEvent;
                                if (faxListChangedEvent != null &&
                                    faxListChangedEvent.HasNewFax)
                                {
                                    if (faxListChangedEvent.NewEntry != null &&
                                        faxListChangedEvent.NewEntry.IsIncomingFax &&
                                        Properties.Settings.Default.PlaySoundOnNewFax &&
                                        !m_serverConnection.IsTelephonyDnd)
                                    {
                                        m_serverConnection.PhoneClient.PlayNotificationSound(Environment.ExpandEnvironmentVariables(Properties.Settings.Default.SoundFileOnNewFax));
                                    }
                                }
                                break;
                            case UccEventType.VoicemailListChanged:
                            case UccEventType.VoicemailStateChanged:
                                voicemailListWidget = dockPanelArea.VoicemailListWidget;
                                if (voicemailListWidget != null)
                                {
                                    voicemailListWidget.OnUccEvent(uccEvent);
                                }
                                break;
                            // The shared call list result feeds both the voicemail list and the
                            // call list, each only if open.
                            case UccEventType.GetSharedCalllistResultReceived:
                                voicemailListWidget = dockPanelArea.VoicemailListWidget;
                                if (voicemailListWidget != null)
                                {
                                    voicemailListWidget.OnUccEvent(uccEvent);
                                }
                                callImportContainer = dockPanelArea.CallListWidget;
                                if (callImportContainer != null)
                                {
                                    callImportContainer.OnUccEvent(uccEvent);
                                }
                                break;
                        }

                        break;
                    case UccEventTypeFilter.Error:
                        switch (uccEvent.EventType)
                        {
                            // Code 10008 is shown as an information balloon with the hint text
                            // logged above, and every other code as a warning. force is true, so
                            // the same text can be shown again. The return skips the second
                            // switch.
                            case UccEventType.GenericErrorOccured:
                                UccGenericErrorEvent errorEvent = uccEvent as UccGenericErrorEvent;
                                if (errorEvent == null) return;
                                if (errorEvent.ErrorCode == 10008)
                                {
                                    m_logger.Info("Triggering call for iPhone, show hint.");
                                    ShowStatusMessageOnTrayIcon(errorEvent.LocalizedErrorMessage, ToolTipIcon.Info, true, false);
                                }
                                else
                                {
                                    ShowStatusMessageOnTrayIcon(errorEvent.LocalizedErrorMessage, ToolTipIcon.Warning, true, false);
                                }
                                return;
                        }

                        break;
                }

                // Runs for every event not returned above, whatever its filter. Direct casts here
                // throw on a mismatched event class, and the catch below then logs it.
                switch (uccEvent.EventType)
                {
                    case UccEventType.ServerConnectionStateChanged:
                        TraceResourceUsage();
                        UccServerConnectionStateEvent connectionEvent = (UccServerConnectionStateEvent)uccEvent;
                        UpdateUciConnectionState(connectionEvent.ConnectionState,
                            connectionEvent.SipConnectionState,
                            connectionEvent.ErrorMessage,
                            connectionEvent.UciConnected, connectionEvent.SipConnected,
                            connectionEvent.ErrorCode, connectionEvent.ChatConnected);
                        break;
                    case UccEventType.TlsStateChanged:
                        UccTlsStateChangedEvent tlsStateEvent = (UccTlsStateChangedEvent)uccEvent;
                        UpdateTlsState(tlsStateEvent);
                        break;
                    case UccEventType.OwnPresenceReceived:
                        UccOwnPresenceEvent ownPresenceEvent = (UccOwnPresenceEvent)uccEvent;
                        UpdateOwnPresenceState(
                            ownPresenceEvent.OwnTelephonyState,
                            ownPresenceEvent.OwnAvatarHash,
                            ownPresenceEvent.OwnName,
                            ownPresenceEvent.DoNotDisturb,
                            ownPresenceEvent.RedirectAlways);
                        break;
                    case UccEventType.PrimaryPhoneChanged:
                        UccPhoneSelectionChangedEvent phoneSelectionChangedEvent = uccEvent as UccPhoneSelectionChangedEvent;
                        if (phoneSelectionChangedEvent != null)
                        {
                            widgetQuickAccessBar.OwnPresenceWidget.UpdatePrimaryPhonePopUpMenu(phoneSelectionChangedEvent.PrimaryPhoneId, phoneSelectionChangedEvent.PhoneIds);
                        }
                        break;
                    case UccEventType.FileTransferCompleted:
                        UccFileTransmitEvent fileTransmitEvent = (UccFileTransmitEvent)uccEvent;
                        string resourceID;
                        bool isReceivedSuccessfully = false;
                        // The message resource depends on direction and result. Refused is
                        // distinguished only for sent files, so a refused incoming transfer falls
                        // into the receive-error text.
                        if (fileTransmitEvent.Outbound)
                        {
                            switch (fileTransmitEvent.Result)
                            {
                                case UccFileTransferResult.Ok:
                                    resourceID = "MessageFileSuccessfullyTransmitted";
                                    break;
                                case UccFileTransferResult.Cancel:
                                    resourceID = "MessageFileTransmitCancelled";
                                    break;
                                case UccFileTransferResult.Refused:
                                    resourceID = "MessageFileTransmitRefused";
                                    break;
                                default:
                                    resourceID = "MessageFileTransmitError";
                                    break;
                            }
                        }
                        else
                        {
                            switch (fileTransmitEvent.Result)
                            {
                                case UccFileTransferResult.Ok:
                                    resourceID = "MessageFileSuccessfullyReceived";
                                    isReceivedSuccessfully = true;
                                    break;
                                case UccFileTransferResult.Cancel:
                                    resourceID = "MessageFileReceiveCancelled";
                                    break;
                                default:
                                    resourceID = "MessageFileReceiveError";
                                    break;
                            }
                        }
                        if (string.IsNullOrEmpty(resourceID)) return;

                        string resourceTemplate = UccUtils.GetString(resourceID);
                        if (string.IsNullOrEmpty(resourceTemplate)) return;
                        // The resource template receives the peer as {0} and the file path as {1}.
                        string message = string.Format(resourceTemplate, fileTransmitEvent.Peer, fileTransmitEvent.FilePath);
                        XtraMessageBox.Show(this, message, UccUtils.GetString("ApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Explorer is opened only for a successfully received file with a known
                        // path.
                        if (isReceivedSuccessfully && !string.IsNullOrEmpty(fileTransmitEvent.FilePath))
                        {
                            OpenDirectoryInExplorer(fileTransmitEvent.FilePath);
                        }
                        break;
                    case UccEventType.FileTransferRequested:
                        UccFileReceiveRequestEvent fileRequestEvent = (UccFileReceiveRequestEvent)uccEvent;
                        // With automatic acceptance on, the file is accepted into the
                        // received-files folder without asking, and the break skips the question.
                        if (Properties.Settings.Default.AcceptIncomingFilesAutomatically)
                        {
                            m_serverConnection.AcceptFile(fileRequestEvent.StreamID, Properties.Settings.Default.ReceivedFilesFolder);
                            break;
                        }
                        string question = string.Format(UccUtils.GetString("MessageIncomingFileTransferRequest"), fileRequestEvent.Sender, fileRequestEvent.FilePath);
                        // Any answer other than Yes, including closing the box, rejects the
                        // transfer.
                        if (XtraMessageBox.Show(this, question, UccUtils.GetString("ApplicationName"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            m_serverConnection.AcceptFile(fileRequestEvent.StreamID, Properties.Settings.Default.ReceivedFilesFolder);
                        }
                        else
                        {
                            m_serverConnection.RejectFile(fileRequestEvent.StreamID);
                        }
                        break;
                    case UccEventType.FaxStateChanged:
                        FaxQueue.OnFaxStateChangedEvent(uccEvent as UccFaxStateChangedEvent);
                        break;
                    case UccEventType.FaxRemoved:
                        FaxQueue.OnFaxRemovedEvent(uccEvent as UccFaxRemovedEvent);
                        break;
                    case UccEventType.RedirectionsChanged:
                        UccRedirectionsChangedEvent redirectionChanged = (UccRedirectionsChangedEvent)uccEvent;
                        // Each consumer below gets its own copy of the redirection list, so none
                        // of them shares a list instance with another or with the event.
                        List<UccRedirectSetting> redirections = new List<UccRedirectSetting>(redirectionChanged.Redirections);

                        widgetQuickAccessBar.RedirectionsWidget.ShowRedirections(redirections);
                        // The redirections widget is shown only when at least one redirection
                        // exists and the user enabled it. The layout is then recalculated for the
                        // changed visibility.
                        widgetQuickAccessBar.WidgetRedirectionsVisible = redirections.Count != 0 && Properties.Settings.Default.QabShowRedirectionsWidget;
                        widgetQuickAccessBar.CalculateLayout();
                        widgetQuickAccessBar.OwnPresenceWidget.Redirections = new List<UccRedirectSetting>(redirectionChanged.Redirections);
                        dockPanelArea.RedirectionsWidget?.ShowRedirections(new List<UccRedirectSetting>(redirectionChanged.Redirections));
                        break;
                    case UccEventType.IFmcPhonesChanged:
                        UccFmcPhonesChangedEvent ifmcPhonesChanged = uccEvent as UccFmcPhonesChangedEvent;
                        // If the event is not the expected class, null phones are passed to the
                        // FMC list, provided that panel is open.
                        dockPanelArea.FmcPhoneListWidget?.ShowFmcPhones(ifmcPhonesChanged?.FmcPhones);
                        break;
                    case UccEventType.MessageWaitingIndicationInfoChanged:
                        UccMessageWaitingIndicationInfoEvent mwiIndication = (UccMessageWaitingIndicationInfoEvent)uccEvent;
                        UpdateNewVoicemailCount(mwiIndication.VoiceMailboxId, mwiIndication.NewMessagesCount);
                        break;
                    case UccEventType.LanguageChanged:
                        CalculateLayout();
                        TraceResourceUsage();
                        break;
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("OnUccEvent", e);
            }
        }

        /// <summary>
        /// Resets every per-mailbox count and the total shown on the windows widget.
        /// </summary>
        private void ClearNewVoicemailCount()
        {
            m_newMessagesCounter.Clear();
            widgetQuickAccessBar.WindowsWidget.CountNewVoicemails = 0;
        }

        /// <summary>
        /// Stores the count per mailbox ID, replacing any earlier value for that box, then shows
        /// the sum. For example, box A 2 and box B 3 show 5. A later update of A to 0 shows 3.
        /// </summary>
        private void UpdateNewVoicemailCount(string boxId, int count)
        {
            m_newMessagesCounter[boxId] = count;
            widgetQuickAccessBar.WindowsWidget.CountNewVoicemails = CalculateNewVoicemailCount();
        }

        /// <summary>
        /// Sums all per-mailbox counts. With no entries the result is 0.
        /// </summary>
        private int CalculateNewVoicemailCount()
        {
            int count = 0;
            foreach (var value in m_newMessagesCounter.Values)
            {
                count += value;
            }
            return count;
        }


        /// <summary>
        /// Opens Explorer on the folder that contains the given file. It does nothing when the file
        /// or its folder does not exist.
        /// </summary>
        private void OpenDirectoryInExplorer(string fullpath)
        {
            if (!File.Exists(fullpath)) return;
            var directory = Path.GetDirectoryName(fullpath);
            if (!Directory.Exists(directory)) return;
            try
            {
                Process.Start("explorer.exe", directory);
            }
            catch (Exception)
            {
                // Ignore exceptions here.
                // This method is only for opening the explorer for user information.
                // If the explorer can't be started there is no bad behaviour of UCC.
            }
        }

        /// <summary>
        /// Applies a connection state report to the form. It stores the UCI and SIP flags, raises
        /// change notifications, sets the status text and license features, and shows or clears
        /// tray balloons. On ConnectionFailed it may start a credential or password-change prompt.
        /// Work that should happen once per login runs only when the UCI connected flag actually
        /// changed.
        /// </summary>
        private void UpdateUciConnectionState(UccServerConnectionState newConnectionState,
            UccSipConnectionState sipConnectionState,
            string message, bool uciConnected, bool sipConnected, int errorCode, bool chatConnected)
        {
            bool isError = false;
            bool errorMessageWasShown = false;
            string connectionText = string.Empty;
            // Computed before the field is overwritten. Later steps use it to run the per-login
            // work, such as panel permissions, update checks and list initialization, only on a
            // transition.
            bool uciConnectedChanged = (m_uciConnected != uciConnected);
            m_uciConnected = uciConnected;
            m_sipConnected = sipConnected;
            if (m_uciConnected)
            {
                // Once UCI is connected, reconnecting on an IP address change is disabled. Only
                // the default failure branch below turns it back on.
                m_tryReconnectOnIpAddressChange = false;
            }
            // The license request button is disabled up front and re-enabled only in the Online
            // branch when the soft phone is unlicensed.
            barButtonItemRequestSoftPhoneLicense.Enabled = false;
            if (uciConnectedChanged)
            {
                OnPropertyChanged("UciConnected");
            }
            // TelephonyConnected is raised on every report, because the SIP state may change
            // without the UCI state changing.
            OnPropertyChanged("TelephonyConnected");
            SendConnectionStateChangedEvent();
            UpdateTrayIcon();

            switch (newConnectionState)
            {
                case UccServerConnectionState.LoggedOut:
                    connectionText = UccUtils.GetString("ConnectionStateLoggedOut");
                    notifyIconMain.Visible = true;
                    m_tryReconnectOnIpAddressChange = false;
                    break;
                case UccServerConnectionState.Online:
                    connectionText = UccUtils.GetString(sipConnected ? "ConnectionStateLoggedInWithSoftphone" : "ConnectionStateLoggedIn");
                    m_tryReconnectOnIpAddressChange = false;
                    // On reaching Online, the current message-waiting state is requested so the
                    // voicemail count is refreshed.
                    m_serverConnection.PhoneClient.GetCurrentMessageWaitingState();
                    // With the global line configuration on, the server's dialing values overwrite
                    // the local number-scheme settings on every Online report.
                    if (Properties.Settings.Default.UseGlobalLineConfiguration)
                    {
                        Properties.Settings.Default.PublicAccessPrefix = m_serverConnection.GlobalLinePublicAccessPrefix;
                        Properties.Settings.Default.AreaCode = m_serverConnection.GlobalLineAreaCode;
                        Properties.Settings.Default.NumberSchemeLanguageCode = m_serverConnection.GlobalLineCountry;
                        Properties.Settings.Default.InternalNumberLength = m_serverConnection.GlobalLineInternalNumberLength;
                    }
                    // A licensed soft phone counts as the premium license. The remembered
                    // basic-edition host is cleared, and hotkeys are registered, with the premium
                    // ones only if the soft phone is also in use. Without a license, the premium
                    // hotkeys are removed and the current host is remembered.
                    if (m_serverConnection.IsSoftPhoneLicensed)
                    {
                        barButtonItemRequestSoftPhoneLicense.Enabled = false;
                        m_hasPremiumLicense = true;
                        Properties.Settings.Default.LastBasicEditionWarningHostAddress = "";
                        RegisterHotkeys(false, m_hasPremiumLicense && Properties.Settings.Default.UseSoftPhone);
                    }
                    else
                    {
                        barButtonItemRequestSoftPhoneLicense.Enabled = true;
                        m_hasPremiumLicense = false;
                        UnregisterPremiumHotkeys();
                        Properties.Settings.Default.LastBasicEditionWarningHostAddress = Properties.Settings.Default.NetworkHost;
                    }
                    SetWindowCaption(string.Empty);
                    UcOfficeContactManager.m_isInstantMessagingEnabled = m_serverConnection.IsInstantMessagingAllowed;
                    notifyIconMain.Visible = true;
                    // The per-login work runs only on the transition to connected: closing panels
                    // the server does not permit, refreshing BLF states, soft phone warnings, an
                    // update check and loading the fax queue.
                    if (uciConnectedChanged)
                    {
                        HideNotPermittedPanels();
                        widgetQuickAccessBar.WidgetRedirectionsVisible = m_serverConnection.IsPermissionGranted("redirection") && Properties.Settings.Default.QabShowRedirectionsWidget;

                        dockPanelArea.ChatPanelWidget?.RefreshAllBlfStates();

                        if (Properties.Settings.Default.UseSoftPhone)
                        {
                            ShowPlantronicsHubWarningWhenRequirementsAreMissing();
                            ShowMicrophonePrivacySettingsWarningWhenRequired();
                        }

                        CheckForUpdates(false);
                        FaxQueue.LoadFaxQueue();
                    }
                    break;
                case UccServerConnectionState.Connecting:
                    connectionText = UccUtils.GetString("ConnectionStateConnectingUci");
                    m_tryReconnectOnIpAddressChange = false;
                    break;
                case UccServerConnectionState.ConnectionFailed:
                    connectionText = string.Format(UccUtils.GetString("ConnectionStateFailed"), message);
                    isError = true;
                    // Error code 5 with this exact server text is replaced by the
                    // missing-privilege message. Any other text with code 5 keeps the generic
                    // failed text.
                    if (errorCode == 5 &&
                        message == "Could not login at UCP server.")
                    {
                        connectionText = UccUtils.GetString("ErrorConnectingToUciMissingPrivilege");
                    }

                    ToolTipIcon messageType = ToolTipIcon.Error;
                    // Code 10006 shows the server's own message as an information balloon instead
                    // of the generic error.
                    if (errorCode == 10006)
                    {
                        messageType = ToolTipIcon.Info;
                        connectionText = message;
                    }
                    // The result records whether a balloon was really shown. A repeated identical
                    // text returns false, which lets the SIP check below show its own message.
                    if (ShowStatusMessageOnTrayIcon(connectionText, messageType, false, false))
                    {
                        errorMessageWasShown = true;
                    }
                    // Credential errors clear isError and prompt for login data. 10006 prompts for
                    // a password change. Every other code instead enables a reconnect on the next
                    // IP address change.
                    switch (errorCode)
                    {
                        case 5:
                        case 401:
                        case 10000:
                        case 10001:
                        case 10002:
                        case 10004:
                        case 10007:
                            isError = false;
                            PromptCredentialsAndLogin(errorCode, message);
                            break;
                        case 10006:
                            isError = false;
                            PromptPasswordChangeAndLogin(errorCode, message);
                            break;
                        default:
                            m_tryReconnectOnIpAddressChange = true;
                            break;
                    }
                    // After a failed connection, all BLF indicators in the chat and function key
                    // panels are shown as offline.
                    dockPanelArea.ChatPanelWidget?.ShowAllBlfsAsOffline();
                    dockPanelArea.FunctionKeysWidget?.ShowAllBlfsAsOffline();
                    break;
            }

            // A SIP failure is reported only when no UCI balloon was shown, a message exists and
            // the code is not 700. isError is set either way.
            if (!errorMessageWasShown &&
                sipConnectionState == UccSipConnectionState.ConnectionFailed)
            {
                isError = true;
                if (!string.IsNullOrEmpty(message) &&
                    errorCode != 700)
                {
                    connectionText = string.Format(UccUtils.GetString("ConnectionStateFailed"), message);
                    ShowStatusMessageOnTrayIcon(connectionText, ToolTipIcon.Error, false, false);
                    errorMessageWasShown = true;
                }
            }

            // With no error and no balloon shown in this report, an earlier error balloon is
            // cleared. Non-error balloons remain.
            if (!isError &&
                !errorMessageWasShown)
            {
                ClearErrorMessageOnTrayIcon();
            }


            // Without the quick access bar or its presence widget, the method stops here. List
            // initialization, the layout pass and the status text are then skipped.
            if (widgetQuickAccessBar == null ||
                widgetQuickAccessBar.OwnPresenceWidget == null)
            {
                return;
            }

            // The call, voicemail and fax lists are initialized once per transition to connected,
            // and only for panels that are open.
            if (uciConnected && uciConnectedChanged)
            {
                WidgetCallList callListWidget = dockPanelArea.CallListWidget;
                if (callListWidget != null)
                    callListWidget.InitializeCallList();

                WidgetVoicemailList voicemailListWidget = dockPanelArea.VoicemailListWidget;
                if (voicemailListWidget != null)
                    voicemailListWidget.InitializeVoicemailList();

                WidgetFaxList widgetFaxList = dockPanelArea.FaxListWidget;
                if (widgetFaxList != null)
                    widgetFaxList.InitializeFaxList();
            }

            widgetQuickAccessBar.CalculateLayout();


            UpdateServerConnectionStatus(connectionText);
        }

        /// <summary>
        /// Shows a tray balloon and records it. Unless force is set, a text equal to the last one
        /// shown is skipped and false is returned. Balloons that should vanish on a new call stay
        /// for 30000 ms, the others for 5000 ms.
        /// </summary>
        internal bool ShowStatusMessageOnTrayIcon(string statusMessage, ToolTipIcon icon, bool force, bool hideOnNewCall)
        {
            if (!force && m_lastStatusMessage == statusMessage)
            {
                return false;
            }
            m_logger.Trace(string.Format("{0}, icon: {1}, force: {2}, hide on new call: {3}", statusMessage, icon, force, hideOnNewCall));
            m_lastStatusMessage = statusMessage;
            m_hideNotifyIconMessageOnNewCall = hideOnNewCall;
            notifyIconMain.ShowBalloonTip(hideOnNewCall ? 30000 : 5000, UccUtils.GetString("ApplicationName"), statusMessage, icon);
            // Warning and error balloons mark the tray as showing an error, so
            // ClearErrorMessageOnTrayIcon can remove them later. Any other icon clears that mark.
            if (icon == ToolTipIcon.Warning || icon == ToolTipIcon.Error)
            {
                m_notifyIconIsShowingErrorMessage = true;
            }
            else
            {
                m_notifyIconIsShowingErrorMessage = false;
            }
            return true;
        }

        /// <summary>
        /// Clears the balloon only when the last one shown was a warning or error.
        /// </summary>
        internal void ClearErrorMessageOnTrayIcon()
        {
            if (!m_notifyIconIsShowingErrorMessage)
            {
                return;
            }
            ClearMessageOnTrayIcon();
        }

        /// <summary>
        /// Clears the balloon only when it was shown with hideOnNewCall set.
        /// </summary>
        internal void ClearMessageOnTrayIconForNewCall()
        {
            if (!m_hideNotifyIconMessageOnNewCall)
            {
                return;
            }
            ClearMessageOnTrayIcon();
        }

        /// <summary>
        /// Resets all balloon state, so the next text is not treated as a duplicate. Hiding and
        /// reshowing the tray icon dismisses any balloon it is showing.
        /// </summary>
        internal void ClearMessageOnTrayIcon()
        {
            m_hideNotifyIconMessageOnNewCall = false;
            m_lastStatusMessage = string.Empty;
            m_notifyIconIsShowingErrorMessage = false;
            notifyIconMain.Visible = false;
            notifyIconMain.Visible = true;
        }

        /// <summary>
        /// Closes each panel whose feature the server does not permit. Voicemail and instant
        /// messaging use dedicated flags, and the other panels use named permissions.
        /// </summary>
        private void HideNotPermittedPanels()
        {
            if (!m_serverConnection.IsPermissionGranted("fax"))
            {
                ClosePanel(WidgetTypes.WidgetFaxList);
            }
            if (!m_serverConnection.IsPermissionGranted("conference"))
            {
                ClosePanel(WidgetTypes.WidgetConferences);
            }
            if (!m_serverConnection.IsPermissionGranted("redirection"))
            {
                ClosePanel(WidgetTypes.WidgetRedirections);
            }
            if (!m_serverConnection.IsPermissionGranted("ifmc"))
            {
                ClosePanel(WidgetTypes.WidgetIFmc);
            }
            if (!m_serverConnection.IsPermissionGranted("calllist"))
            {
                ClosePanel(WidgetTypes.WidgetCallList);
            }
            if (!m_serverConnection.IsVoicemailAllowed)
            {
                ClosePanel(WidgetTypes.WidgetVoicemailList);
            }
            if (!m_serverConnection.IsPermissionGranted("quickdial"))
            {
                ClosePanel(WidgetTypes.WidgetFunctionKeys);
            }
            if (!m_serverConnection.IsPermissionGranted("addressbook"))
            {
                ClosePanel(WidgetTypes.WidgetAddressbook);
            }
            if (!m_serverConnection.IsInstantMessagingAllowed)
            {
                ClosePanel(WidgetTypes.WidgetChatManager);
            }
        }

        #endregion Private Functions
    }
}
