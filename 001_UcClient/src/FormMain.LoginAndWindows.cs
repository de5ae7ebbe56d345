/*
 * Handles the main form's login and logout, bringing its windows to the front, and applying the
 * settings dialog. Every login path ends in Login: first start, wake-up after an automatic logout,
 * an IP address change, a password change and changed settings. Login reads the stored connection
 * settings and tries demo activation when no host or login ID is stored. It shows the login dialog
 * if needed, closes a session that belongs to a different identity, and then calls
 * m_serverConnection.Login. Logout clears the widgets and per-call state. The flags
 * m_needLoginAfterConsoleReconnect and m_tryReconnectOnIpAddressChange decide whether a later
 * event triggers a new login. Window handling finds the float form that holds a widget and flashes
 * or shows it; if SetForegroundWindow is refused, the request is queued and a fake hotkey is sent.
 */
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using Microsoft.Win32;
using NLog;
using NLog.Targets;
using Sentry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using UcClient.Properties;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
    public partial class FormMain : XtraForm, INotifyPropertyChanged
    {
        #region Login / logout

        /// <summary>
        /// Called once after application start.
        /// </summary>
        /// <returns>True if login succeeded</returns>
        private bool InitialLoginAfterApplicationStart()
        {
            // Set when the stored protected password cannot be used; Login then shows the login
            // dialog even if the settings look complete.
            bool forceLoginDialog = false;

            // Zero means no error. A nonzero value is passed to Login as the error code for the
            // login dialog.
            int workaroundErrorCode = 0;

            // When this DataProtection check fails, the saved protected password is wiped and
            // saving is turned off, so the user has to type the password.
            if (!PasswordEncryption.IsMicrosoftCredentialManagerWorkingCorrectly())
            {
                string workaroundHttpAddr = "http://support.microsoft.com/kb/3000850";
                string workaroundRegFilePath = Path.Combine(UccUtils.ApplicationPath(), "Workaround_Microsoft_KB3000850.reg");
                // This result only decides whether the user is offered the registry workaround;
                // the stored password is cleared in either case.
                bool isWorkaroundApplied = PasswordEncryption.IsWorkaroundForMicrosoftKb3000850Installed();

                m_logger.Info($"DataProtection API not working correctly. Customer is using samba domain instead of active directory? Please refer to {workaroundHttpAddr}. Reg file {workaroundRegFilePath} is applied: {isWorkaroundApplied}.");

                Settings.Default.ProtectedPassword = string.Empty;
                Settings.Default.SavePassword = false;
                forceLoginDialog = true;
                workaroundErrorCode = 10003;

                if (!isWorkaroundApplied)
                {
                    // Opening the help page is best effort. If no browser can be started, the
                    // error is swallowed and the prompt below is still shown.
                    try
                    {
                        Process.Start(workaroundHttpAddr);
                    }
                    catch (Exception)
                    {
                    }

                    // The resource text holds literal backslash-n sequences, which are turned into
                    // real line breaks. Only Yes starts regedit; No and Cancel fall through to the
                    // forced login dialog.
                    if (XtraMessageBox.Show(this, UccUtils.GetString("MessageApplyWorkaroundForMicrosoftKb").Replace(@"\n", Environment.NewLine), UccUtils.GetString(@"ApplicationName"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Error) == DialogResult.Yes)
                    {
                        try
                        {
                            // Character 34 is a double quote, so a path that contains spaces
                            // reaches regedit as one argument. Returning false reports that no
                            // login was started.
                            Process.Start("regedit.exe", ((char)34) + workaroundRegFilePath + ((char)34));
                            return (false);
                        }
                        catch (Exception ex)
                        {
                            // If regedit cannot be started, the problem is only logged and the
                            // method goes on to the forced login below.
                            m_logger.WarnException("", ex);
                        }
                    }
                }
            }

            // Every path except a successful regedit launch ends here. The dialog is forced only
            // when the DataProtection check failed.
            return (Login(forceLoginDialog, workaroundErrorCode, string.Empty));
        }

        /// <summary>
        /// Called after computer wakes up from hibernation in taskbar mode.
        /// Only attempts automatic login if previously logged our after user triggered logout.
        /// </summary>
        private void AutomaticLogin()
        {
            // The flag is set only by AutomaticLogout, when the client was connected and automatic
            // login was allowed. ManualLogout and Login clear it, so without a new automatic
            // logout this returns at once.
            if (!m_needLoginAfterConsoleReconnect)
            {
                return;
            }

            // Cleared before Login runs, so a second wake-up event that arrives later returns
            // early instead of logging in again.
            m_needLoginAfterConsoleReconnect = false;

            m_logger.Trace("");

            // No forced dialog and no error: the dialog appears only if the stored settings lack
            // the connection options or the password.
            Login(false, 0, string.Empty);
        }

        private void OnIpAddressChanged()
        {
            m_logger.Trace("");

            // With no connection object the method goes straight to a reconnect.
            if (m_serverConnection != null)
            {
                m_serverConnection.OnIpAddressChanged();

                // A reconnect happens only when the chat connection closed on an error or a
                // reconnect was requested. Otherwise the existing connection only gets the
                // OnIpAddressChanged notice above.
                if (!(m_serverConnection.ChatClient.IsConnectionClosedOnError || m_tryReconnectOnIpAddressChange))
                {
                    return;
                }
            }

            // Reset before logging in, so later IP change events do not each start another login
            // unless the flag is set again.
            m_tryReconnectOnIpAddressChange = false;

            m_logger.Info("Try reconnect");

            Login(false, 0, string.Empty);
        }

        private bool PromptCredentialsAndLogin(int errorCode = 0, string errorMessage = null)
        {
            m_logger.Trace("");

            // Always forces the login dialog; errorCode and errorMessage are passed on so the
            // dialog can show why it appeared.
            return (Login(true, errorCode, errorMessage));
        }

        private void PromptPasswordChangeAndLogin(int errorCode = 0, string errorMessage = null)
        {
            m_logger.Info("");

            // The server's message is shown first so the user knows why the password has to be
            // changed.
            XtraMessageBox.Show(this, errorMessage, UccUtils.GetString("ApplicationName"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);

            FormChangePassword formChangePassword = new FormChangePassword()
            {
                StartPosition = FormStartPosition.CenterParent
            };

            // If the change dialog is cancelled, the method falls back to the plain credential
            // prompt. Login returns false only when that dialog is cancelled too, and then the
            // application is closed.
            if (formChangePassword.ShowDialog() != DialogResult.OK)
            {
                if (PromptCredentialsAndLogin())
                {
                    return;
                }

                ForceLogoutAndCloseApplication();
                return;
            }

            // Both passwords are turned into SecureString before they reach the REST wrapper.
            SecureString oldPassword = PasswordEncryption.StringToSecureString(formChangePassword.OldPassword);
            SecureString newPassword = PasswordEncryption.StringToSecureString(formChangePassword.NewPassword);

            // The request runs asynchronously and this method returns at once. The outcome arrives
            // in OnPasswordChangeResult.
            m_serverConnection.RestApiWrapper.ChangePasswordAsync(Settings.Default.LoginID, oldPassword, newPassword, OnPasswordChangeResult);
        }

        private void OnPasswordChangeResult(RestApiResult restApiResult)
        {
            try
            {
                // The callback can come after the form has closed, and calling BeginInvoke on a
                // disposed form throws. Any exception from a race here is swallowed.
                if (IsDisposed)
                {
                    return;
                }

                // The result is handled on the UI thread, because the handler shows message boxes
                // and changes widgets.
                BeginInvoke(new MethodInvoker(() =>
                {
                    HandleOnPasswordChangeResult(restApiResult);
                }));
            }
            catch (Exception)
            {
            }
        }

        private void HandleOnPasswordChangeResult(RestApiResult restApiResult)
        {
            // On success the session is fully logged out, and both the plain and the protected
            // stored password are wiped, so the old password is not used again automatically.
            if (restApiResult.Succeeded)
            {
                ManualLogout();

                Settings.Default.Password = string.Empty;
                Settings.Default.ProtectedPassword = string.Empty;

                SaveSettings();

                XtraMessageBox.Show(this, UccUtils.GetString("MessageLoginWithNewPassword"), UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Forces the login dialog so the user types the new password.
                PromptCredentialsAndLogin(0, string.Empty);
                return;
            }

            // On failure the server's error code and message go back into the change prompt. The
            // loop goes on until the change succeeds or the user cancels.
            PromptPasswordChangeAndLogin(restApiResult.ErrorCode, restApiResult.ErrorMessage);
        }

        /// <summary>
        /// Logout and login to apply changes in some options.
        /// </summary>
        private void ReLoginAfterSettingsChanges()
        {
            m_logger.Trace("");

            // Logout(true) also clears chat tabs and history. Login then reads the settings the
            // dialog has just saved.
            Logout(true);

            Login(false, 0, string.Empty);
        }



        /// <summary>
        /// Login to UCServer via UCI.
        /// </summary>
        /// <param name="forceLoginDialog">True to show login dialog</param>
        /// <param name="errorCode">UCServer error code that triggered request for login, e.g. 401 - invalid credentials</param>
        /// <param name="errorMessage">UCServer error message</param>
        /// <returns>True: Success, False: Error </returns>
        private bool Login(bool forceLoginDialog, int errorCode, string errorMessage)
        {
            // Per-attempt state is reset first, so a status message or reconnect request from an
            // earlier session does not carry over.
            m_lastStatusMessage = string.Empty;

            m_tryReconnectOnIpAddressChange = false;

            // Captured before it is cleared. It only decides whether the skin is applied again
            // before the dialog is shown.
            bool isLoginAfterConsoleReconnect = m_needLoginAfterConsoleReconnect;
            m_needLoginAfterConsoleReconnect = false;

            UccConnectionSettings connectionSettings;

            bool needsOptions;
            bool needsPassword;

            // Fills connectionSettings from the stored properties and reports whether connection
            // options or the password are missing.
            GetConnectionSettingsFromProperties(out connectionSettings, out needsOptions, out needsPassword);

            // Demo activation is tried only when both host and login ID are empty. On success the
            // credentials are stored with SavePassword set, so later starts skip this branch. The
            // activation call also overwrites needsOptions and needsPassword.
            if (string.IsNullOrEmpty(connectionSettings.NetworkHost) && string.IsNullOrEmpty(connectionSettings.LoginId))
            {
                if (UccDemoClientActivation.GetLoginCredentialsFromDemoActivationCode(connectionSettings, out needsOptions, out needsPassword, out int activationError, out string activationErrorMessage))
                {
                    Settings.Default.NetworkHost = connectionSettings.NetworkHost;
                    Settings.Default.LoginID = connectionSettings.LoginId;
                    Settings.Default.ProtectedPassword = PasswordEncryption.ProctectSecureString(connectionSettings.SecurePassword);
                    Settings.Default.SavePassword = true;

                    SaveSettings();
                }
                else
                {
                    // On failure the activation error takes the place of the caller's error, so
                    // the login dialog can show why activation failed.
                    errorCode = activationError;
                    errorMessage = activationErrorMessage;
                }
            }

            // The dialog is forced when the connection options or the password are missing, as well
            // as when the caller asks for it.
            if (needsOptions || needsPassword || forceLoginDialog)
            {
                // The skin is applied again only when this login follows a console reconnect.
                if (isLoginAfterConsoleReconnect)
                {
                    ApplySkin();
                }

                // Starts empty; ShowPasswordDialog fills it through the ref parameter.
                SecureString securePasswordFromLoginDialog = new SecureString();

                // Cancelling the dialog is the only way this method returns false, and then the
                // connection is left untouched.
                if (!ShowPasswordDialog(ref securePasswordFromLoginDialog, errorCode, errorMessage))
                {
                    return false;
                }

                // The dialog's other fields are read back from Settings.Default, while the
                // password comes from the dialog's ref output.
                connectionSettings.NetworkHost = Settings.Default.NetworkHost;
                connectionSettings.LoginId = Settings.Default.LoginID;
                connectionSettings.UseSoftPhone = Settings.Default.UseSoftPhone;
                connectionSettings.Codecs = Settings.Default.Codecs;

                connectionSettings.SecurePassword = securePasswordFromLoginDialog;
            }

            string currentLoginID;
            string currentNetworkHost;

            // The identity of the current session is compared with the one about to be used.
            currentLoginID = m_serverConnection.LoginId;
            currentNetworkHost = m_serverConnection.NetworkHost;

            // A running session is closed only if a non-empty current login ID or host differs
            // from the new one. Example: current login ID "100" and new "101" on the same host
            // leads to Logout(true); a first login, where both are empty, skips it.
            if (
                    (!string.IsNullOrEmpty(currentLoginID) && (currentLoginID != connectionSettings.LoginId))
                    || (!string.IsNullOrEmpty(currentNetworkHost) && (currentNetworkHost != connectionSettings.NetworkHost))
                )
            {
                Logout(true);
            }

            // The initial presence is the last saved own chat state and message when
            // SetLastKnownChatStateAfterLogin is set; otherwise it is Available with an empty
            // message. The state is stored as an int and cast to the enum.
            m_serverConnection.Login(
                                connectionSettings,
                                (UccXmppPresenceState)(Settings.Default.SetLastKnownChatStateAfterLogin ? Settings.Default.LastOwnChatState : (int)UccXmppPresenceState.Available),
                                Settings.Default.ChatPresencePriority,
                                Settings.Default.SetLastKnownChatStateAfterLogin ? Settings.Default.LastOwnChatStateMessage : string.Empty
                                );

            // True only means the request was passed to m_serverConnection.Login; the outcome is
            // not checked here.
            return true;
        }


        /// <summary>
        /// User triggered logout. Do not automatically login again when WT indicates logon time 
        /// </summary>
        private void ManualLogout()
        {
            m_logger.Trace("");

            Logout(true);

            // Cleared after Logout, so a later AutomaticLogin call does nothing.
            m_needLoginAfterConsoleReconnect = false;
        }

        /// <summary>
        /// Automatic logout (inactivity detected). Depending on [enableAutomaticLogin] setting the client will resume operation
        /// when user indicates the desire to use the client again (e.g. logon time in taskbar mode).
        /// </summary>
        /// <param name="enableAutomaticLogin">True to automatically login when the client is need again</param>
        private void AutomaticLogout(bool enableAutomaticLogin)
        {
            m_logger.Trace("");

            // Read before Logout, because Logout resets the connection state through
            // UpdateUciConnectionState.
            bool wasConnected = m_uciConnected;

            // False keeps the chat tabs and history and shows the BLFs as offline, so they are
            // still there after an automatic login.
            Logout(false);

            if (!enableAutomaticLogin)
            {
                // User wants to close all connections and not automatically login again e.g. in screen saver scenario.

                m_needLoginAfterConsoleReconnect = false;
                return;
            }

            // Only a client that was connected is logged in again later. If it was not connected,
            // the flag keeps its current value.
            if (wasConnected)
            {
                // User wants to close all connections temporarily, e.g. Citrix logoff taskbar mode.

                m_needLoginAfterConsoleReconnect = true;
            }
        }

        /// <summary>
        /// Close all connections
        /// </summary>
        /// <param name="closeChatTabsAndHistory">To remove chat tabs showing last chat conversation results</param>
        private void Logout(bool closeChatTabsAndHistory)
        {
            // Runs before m_serverConnection.Logout, so delayed FMC phone changes are saved while
            // the connection still exists.
            dockPanelArea.FmcPhoneListWidget?.ForceSavingOfDelayedFmcPhoneChanges();

            m_serverConnection.Logout();

            m_lastStatusMessage = string.Empty;

            m_tryReconnectOnIpAddressChange = false;

            // All widget clearing sits in one try block. An exception skips the remaining clears
            // in the block, but the resets and the state update after it still run.
            try
            {
                dockPanelArea.CallManagerWidget?.RemoveAllCalls();

                dockPanelArea.FunctionKeysWidget?.ClearFunctionKeysAndResetSearch();

                dockPanelArea.CallListWidget?.ClearDisplayedCallList();

                dockPanelArea.VoicemailListWidget?.ClearDisplayedVoicemailsAndRecordings();

                dockPanelArea.FaxListWidget?.ClearDisplayedFaxes();

                dockPanelArea.AddressbookWidget?.ClearAddressbook();

                dockPanelArea.RedirectionsWidget?.ClearDisplayedRedirections();

                dockPanelArea.FmcPhoneListWidget?.ClearDisplayedFmcPhones();

                dockPanelArea.ConferencesWidget?.ClearDisplayedConferences();

                widgetQuickAccessBar.RedirectionsWidget?.ClearDisplayedRedirections();

                // Resets the new-voicemail counter together with the cleared voicemail list.
                ClearNewVoicemailCount();

                // Keep for automatic login after IP address change (logs off from console similar to Citrix taskbar logoff / abrupt WT tablet switch)
                if (closeChatTabsAndHistory)
                {
                    dockPanelArea.ChatPanelWidget?.ClearAllChatTabs();

                    dockPanelArea.ChatHistoryWidget?.ClearDisplayedChatHistory();
                }
                else
                {
                    dockPanelArea.ChatPanelWidget?.ShowAllBlfsAsOffline();
                }
            }
            catch (Exception)
            {
                //Ignore errors during logout...
            }

            // Resets the records of which calls already triggered ringing, connected or hangup
            // actions and which were seen connected.
            m_triggeredCallActionsRinging.Clear();
            m_triggeredCallActionsConnected.Clear();
            m_triggeredCallActionsHangup.Clear();
            m_callsSeenInConnectedState.Clear();

            // Tells the UI that both the server and the SIP connection are disconnected, with
            // empty status text, false flags and zero.
            UpdateUciConnectionState(
                    UccServerConnectionState.Disconnected,
                    UccSipConnectionState.Disconnected,
                    string.Empty,
                    false,
                    false,
                    0,
                    false
                    );
        }
        #endregion Login / logout

        internal void ShowClient()
        {
            m_logger.Trace(string.Empty);

            // A wrong thread is only logged; the method goes on anyway.
            if (Thread.CurrentThread.Name != "MainGUI")
            {
                m_logger.Error("This code must execute on the main GUI thread");
            }

            // Stopped first, so the launch-minimized timer cannot act on the window after it has
            // been shown.
            launchMinimizedTimer.Stop();

            Show();

            // Only a minimized window changes state; it goes back to Maximized or Normal according
            // to m_wasMaximized.
            switch (WindowState)
            {
                case FormWindowState.Minimized:
                    m_logger.Trace("Window is minimized -> restore {0}", m_wasMaximized ? FormWindowState.Maximized : FormWindowState.Normal);

                    WindowState = m_wasMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
                    break;

                case FormWindowState.Normal:
                    break;

                case FormWindowState.Maximized:
                    break;
            }

            // Required to prevent the SDL video display going black. The renderer does NOT detect the Winodws message indicating a new window size.
            DoMinimalResizeAsWorkaroundForFlickeringSdlVideo();

            // VirtualScreen is the bounding rectangle of all monitors, so this is the part of the
            // window that is on any screen.
            var intersection = Rectangle.Intersect(new Rectangle(Location, Size), SystemInformation.VirtualScreen);

            // If less than 20 pixels are visible in either direction, the window moves to 50,50
            // from the virtual screen's origin. Example: a window at X=5000 on a desktop 3840 wide
            // has an empty intersection and is moved.
            if (intersection.IsEmpty || (intersection.Width < 20) || (intersection.Height < 20))
            {
                m_logger.Trace("Restored window position does not intersect with virtual screen -> move");

                Location = new Point(SystemInformation.VirtualScreen.X + 50, SystemInformation.VirtualScreen.Y + 50);
            }
            else if (Location.Y < SystemInformation.VirtualScreen.Top)
            {
                m_logger.Trace("Window Y coordinate is outside of virtual screen -> move down");

                // A window whose top edge is above the virtual screen is moved down to its top
                // edge, keeping its X position.
                Location = new Point(Location.X, SystemInformation.VirtualScreen.Y);
            }
            else if (Location.Y > (SystemInformation.VirtualScreen.Bottom - 10))
            {
                m_logger.Trace("Window Y coordinate is outside of virtual screen -> move up");

                // The top edge is kept at least 10 pixels above the bottom of the virtual screen,
                // so part of the window stays reachable.
                Location = new Point(Location.X, SystemInformation.VirtualScreen.Bottom - 10);
            }

            SetForeground(this);
        }

        internal Form GetParentForm(XtraUserControl userControl)
        {
            // A null control falls back to the main form.
            if (userControl == null)
            {
                return (this);
            }

            // Only the layout control inside ControlContainer inside DockPanel is resolved; any
            // other parent chain gives the main form.
            if (!(userControl.Parent is ControlContainer parent))
            {
                return (this);
            }

            if (!(parent.Parent is DockPanel dockPanel))
            {
                return (this);
            }

            // A floating panel returns its own float form.
            if (dockPanel.FloatForm != null)
            {
                return (dockPanel.FloatForm);
            }

            // Walks up the parent panels and returns the first float form found. If no ancestor
            // floats, the widget is docked in the main form.
            while (dockPanel.ParentPanel != null)
            {
                dockPanel = dockPanel.ParentPanel;

                if (dockPanel.FloatForm != null)
                {
                    return (dockPanel.FloatForm);
                }
            }

            return (this);
        }

        internal void ShowWidgetAndItsParentForm(XtraUserControl userControl, bool allowClientPopUp)
        {
            m_logger.Trace(string.Empty);

            // The main window is shown only when pop-up is allowed and the widget is not on a
            // float form.
            if (!dockPanelArea.IsWidgetOnFloatForm(userControl) && allowClientPopUp)
            {
                ShowClient();
            }

            // Controls that are not an InterfaceWidget stop here, after the optional ShowClient.
            if (!(userControl is InterfaceWidget widget))
            {
                return;
            }

            m_logger.Trace("Show widget panel");

            ShowPanel(widget.WidgetType, allowClientPopUp);

            UpdateWindowMenuCheckState();

            var form = GetParentForm(userControl);

            // Nothing more is needed for the main form; ShowClient above already brought it
            // forward when allowed.
            if (form == this)
            {
                return;
            }

            SetForeground(form);
        }


        /// <summary>
        /// Show the client, if it is not in foreground. Flash it, if it is not visible
        /// </summary>
        private void ShowAndFlashWindowWhenUnseenChatMessagesAreAvailable()
        {
            // Returns only when the count is exactly zero. If widgetQuickAccessBar or
            // WindowsWidget is null, the comparison is false and the method goes on.
            if (widgetQuickAccessBar?.WindowsWidget?.CountNewChatMessages == 0)
            {
                return;
            }

            if (dockPanelArea?.ChatPanelWidget == null)
            {
                return;
            }

            // The show and flash settings for new chat messages decide what happens to the chat
            // panel's window.
            ShowUserControlsParentFormAndFlash(dockPanelArea.ChatPanelWidget, Settings.Default.ShowWindowOnNewChatMessage, Settings.Default.FlashWindowOnNewChatMessage);
        }

        internal void ShowUserControlsParentFormAndFlash(XtraUserControl userControl, bool showFormConfigured, bool flashConfigured)
        {
            if (userControl == null)
            {
                return;
            }

            // Resolves to the chat panel's float form, or to the main form when it is docked.
            Form form = GetParentForm(userControl);

            if (form == null)
            {
                return;
            }

            ShowFormAndFlash(form, showFormConfigured, flashConfigured);
        }

        internal void ShowFormAndFlash(Form form, bool showFormConfigured, bool flashConfigured)
        {
            m_logger.Trace("Form {0}, show: {1}, flash: {2}", form.Text, showFormConfigured, flashConfigured);

            // Taken before anything is shown, so the flash decision reflects the window as it was
            // when the event arrived.
            bool isMinimizedOrInBackground = IsMinimizedOrInBackground(form);

            m_logger.Trace("Minimized or in background: {0}", isMinimizedOrInBackground);

            // Flashes only when the form is minimized or not in the foreground, with a count of 2.
            // A float form's flash also flashes the main window.
            if (flashConfigured && isMinimizedOrInBackground)
            {
                m_logger.Trace("Flash");

                FlashWindow.Flash(form, 2);

                if (form != this)
                {
                    m_logger.Trace("Flash main window as well");

                    FlashWindow.Flash(this, 2);
                }
            }

            // Flashing does not depend on this setting; showing does.
            if (!showFormConfigured)
            {
                return;
            }

            // The main form goes through ShowClient, which also restores it and keeps it on
            // screen.
            if (form == this)
            {
                m_logger.Trace("Form is main window -> show client");

                ShowClient();

                return;
            }

            m_logger.Trace("Form is float form");

            if (!form.Visible)
            {
                m_logger.Trace("Form is invisible -> show form");

                form.Show();
            }

            // A minimized float form is restored to Normal, whatever its earlier state was.
            if (form.WindowState == FormWindowState.Minimized)
            {
                m_logger.Trace("Form is minimized -> restore form");

                form.WindowState = FormWindowState.Normal;
            }

            m_logger.Trace("Set foreground");

            SetForeground(form);
        }

        private static bool IsMinimizedOrInBackground(Form form)
        {
            // Null counts as not in the background, so no flash is started.
            if (form == null)
            {
                return false;
            }

            try
            {
                if (form.WindowState == FormWindowState.Minimized)
                {
                    return (true);
                }

                // Reading Handle can create the window handle. Any exception while checking counts
                // as being in the background.
                IntPtr formHandle = form.Handle;

                IntPtr foregroundWindow = InteropUtils.GetForegroundWindow();

                if (formHandle == foregroundWindow)
                {
                    return (false);
                }
            }
            catch (Exception)
            {
            }

            // Anything other than a non-minimized form that holds the foreground counts as
            // minimized or in the background.
            return (true);
        }

        internal void SetForeground(Form form)
        {
            m_logger.Trace("Form {0}", form.Text);

            IntPtr formHandle = form.Handle;
            IntPtr handle = Handle;

            IntPtr foregroundWindow = InteropUtils.GetForegroundWindow();

            // Windows can refuse SetForegroundWindow when the calling process is not in the
            // foreground; the fake hotkey path is the fallback.
            if (formHandle != foregroundWindow)
            {
                bool success = InteropUtils.SetForegroundWindow(formHandle);

                m_logger.Trace("SetForegroundWindow returned {0}", success);

                if (!success)
                {
                    m_logger.Trace("Could not set foreground window, try via hotkey");

                    // Returns without the z-order step; HandleSetForegroundWindowOnFakeHotkey
                    // performs both later.
                    TriggerFakeHotkeyForSetForegroundWindow(formHandle);

                    return;
                }
            }
            else
            {
                m_logger.Trace("Form is already in foreground");
            }

            m_logger.Trace("Set at top of z-order");

            // Moves the form to the top of the z-order; the hotkey path repeats the same call.
            InteropUtils.SetWindowPos(formHandle, IntPtr.Zero, 0, 0, 0, 0, true, true, false, true, false);
        }

        internal void TriggerFakeHotkeyForSetForegroundWindow(IntPtr handle)
        {
            m_logger.Trace("");

            // With no hotkey configured, the request is dropped and the window stays where it is.
            if (m_fakeHotkeySetForegroundWindow == Keys.None)
            {
                return;
            }

            // Queued before the key is sent, so the hotkey handler finds the handle when the key
            // press arrives.
            m_setForegroundWindowQueue.Enqueue(handle);

            KeyboardHelper.SendFakeHotey(m_fakeHotkeySetForegroundWindow);
        }

        private void HandleSetForegroundWindowOnFakeHotkey()
        {
            m_logger.Trace("");

            // Drains every queued handle in order, so several requests made before the hotkey
            // arrives are all handled and the last one ends on top.
            while (m_setForegroundWindowQueue.TryDequeue(out IntPtr handle))
            {
                bool success = InteropUtils.SetForegroundWindow(handle);

                m_logger.Trace("SetForegroundWindow returned {0}", success);

                m_logger.Trace("Set at top of z-order");

                InteropUtils.SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0, true, true, false, true, false);
            }
        }

        /// <summary>
        /// Show settings dialog
        /// </summary>
        public void OnSettingsClick()
        {
            // Hotkeys stay unregistered while the dialog is open and are registered again whatever
            // the result.
            KeyboardHelper.UnregisterAllHotkeys();

            // A new login happens only when the dialog was confirmed and a login-relevant setting
            // changed.
            if (ShowConfigurationDialog(out bool loginSettingChanged) && loginSettingChanged)
            {
                // Registered again with false as the second argument; the else branch passes the
                // premium-license and softphone condition.
                RegisterHotkeys(true, false);

                // Waiting faxes or active calls block the new login. The settings are already
                // saved, and the user is told they apply at a later login.
                if (FaxQueue.AreFaxesWaitingInQueue() || (m_serverConnection.GetActiveCalls().Count != 0))
                {
                    XtraMessageBox.Show(this, UccUtils.GetString("MessageReLoginForApplyingChanges"), UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                ReLoginAfterSettingsChanges();
            }
            else
            {
                RegisterHotkeys(true, m_hasPremiumLicense && Settings.Default.UseSoftPhone);
            }
        }

        /// <summary>
        /// Show configuration dialog
        /// </summary>
        /// <param name="loginSettingsChanged"></param>
        /// <returns>True if user clicked OK and changes will be applied</returns>
        private bool ShowConfigurationDialog(out bool loginSettingsChanged)
        {
            // Stays false when the dialog is cancelled.
            loginSettingsChanged = false;

            // The phone client fills each device list through its ref argument.
            List<UccSipAudioDevice> captureDevices = null;
            m_serverConnection.PhoneClient.GetAvailableMicrophoneDevices(ref captureDevices);

            List<UccSipAudioDevice> renderDevicesSpeakers = null;
            m_serverConnection.PhoneClient.GetAvailableSpeakersDevices(ref renderDevicesSpeakers);

            List<UccSipAudioDevice> renderDevicesRinging = null;
            m_serverConnection.PhoneClient.GetAvailableRingingDevices(ref renderDevicesRinging);

            // These values are snapshots taken before the dialog. After OK, comparing them with
            // Settings.Default shows what the dialog changed.
            string skinName = Settings.Default.SkinName;
            int skinZoomPercent = Settings.Default.SkinZoomPercent;

            string networkHost = Settings.Default.NetworkHost;
            string loginId = Settings.Default.LoginID;
            string uciPort = Settings.Default.UciPort;
            // The real password is never handed to the dialog. A fresh random GUID string, or
            // empty when none is stored, only shows whether the password field was edited.
            string password = string.IsNullOrEmpty(Settings.Default.ProtectedPassword) ? string.Empty : Guid.NewGuid().ToString();

            bool useSoftPhone = Settings.Default.UseSoftPhone;
            bool selectSoftPhoneOnLogin = Settings.Default.SelectSoftPhoneOnLogin;
            bool selectSoftPhoneOnAcceptingCall = Settings.Default.SelectSoftPhoneOnAcceptingCall;

            int natMode = Settings.Default.NatMode;

            string codecs = Settings.Default.Codecs;

            int chatPresencePriority = Settings.Default.ChatPresencePriority;
            bool checkIfRegisteredAsDefaultImApp = Settings.Default.CheckIfUccClientIsDefaultImApp;
            bool useLocalChatHistory = Settings.Default.UseLocalChatHistory;

            bool showPhoneNumberOnWidget = Settings.Default.ShowPhoneNumberOnBlf;

            bool showQabLabels = Settings.Default.QabShowPanelLabels;

            string uiLanguageCode = Settings.Default.LanguageCodeUI;
            string timeAndDateLanguageCode = Settings.Default.LanguageCodeTimeAndDate;

            FormSettings formSettings = new FormSettings(m_serverConnection, this, barManager, widgetQuickAccessBar?.OwnPresenceWidget)
            {
                Password = password,
                AutoUpdateViaCyterenCdnInstalled = IsAutoUpdateViaCyterenCdnInstalled(),
                MicrophoneDevices = captureDevices,
                SpeakersDevices = renderDevicesSpeakers,
                RingingDevices = renderDevicesRinging,
                HotKeySettings = m_hotkeySettings,
                WebLinks = m_webLinks,
                CallActionWebLinks = m_callActionUrls,
                StartPosition = FormStartPosition.CenterParent
            };

            // Marked active for the time the dialog is open and reset afterwards, whatever the
            // result.
            widgetQuickAccessBar.OwnPresenceWidget.SettingsPanelActive = true;

            // TopMost is turned off while the modal dialog is open and restored right after it
            // closes.
            bool oldTopMost = TopMost;

            TopMost = false;

            DialogResult dialogResult = formSettings.ShowDialog();

            TopMost = oldTopMost;

            widgetQuickAccessBar.OwnPresenceWidget.SettingsPanelActive = false;

            // On cancel, the phone client's busy-light flag is reset to the stored setting and
            // nothing else is applied.
            if (dialogResult != DialogResult.OK)
            {
                //Set original Kuando busylight setting
                m_serverConnection.PhoneClient.UseBusyLight = Settings.Default.KuandoBusyLightEnabled;

                return (false);
            }

            //Needs to be called here to work with dynamic log levels
            ApplyLoggingConfiguration();

            m_serverConnection.ContactResolver.IsClientInterestedInCalendarState = Settings.Default.AutoPresenceAwayOnOfficeCalendarBusy;

            UccPhoneNumberFormat tapiCallerIdFormat = UccPhoneNumberFormat.Unknown;
            try
            {
                // The caller ID format is stored as an integer setting and cast to the enum; it
                // stays Unknown if that fails.
                tapiCallerIdFormat = (UccPhoneNumberFormat)Settings.Default.TapiCallerIdFormat;
            }
            catch (Exception)
            {
            }

            m_serverConnection.SetDialParameters(Settings.Default.PublicAccessPrefix,
                                                                                 Settings.Default.AreaCode,
                                                                                 Settings.Default.NumberSchemeLanguageCode,
                                                                                 Settings.Default.InternalNumberLength,
                                                                                 tapiCallerIdFormat,
                                                                                 Settings.Default.UseGlobalLineConfiguration);

            // Only an edited password is protected and stored; an untouched field keeps the
            // existing protected password.
            if (formSettings.Password != password)
            {
                Settings.Default.ProtectedPassword = PasswordEncryption.ProctectSecureString(PasswordEncryption.StringToSecureString(formSettings.Password));
            }

            // The priority is sent directly only when no new login is pending; a new login passes
            // ChatPresencePriority to the server anyway.
            bool chatPresencePriorityChanged = chatPresencePriority != Settings.Default.ChatPresencePriority;

            // Any of these differences makes OnSettingsClick log in again. The password is
            // compared with the snapshot from before the dialog.
            if ((networkHost != Settings.Default.NetworkHost)
                || (loginId != Settings.Default.LoginID)
                || (uciPort != Settings.Default.UciPort)
                || (password != formSettings.Password)
                || (natMode != Settings.Default.NatMode)
                || (useSoftPhone != Settings.Default.UseSoftPhone)
                || (selectSoftPhoneOnLogin != Settings.Default.SelectSoftPhoneOnLogin)
                || (selectSoftPhoneOnAcceptingCall != Settings.Default.SelectSoftPhoneOnAcceptingCall)
                || (codecs != Settings.Default.Codecs)
                || formSettings.UserProfileSavedNeedReLogin
                )
            {
                loginSettingsChanged = true;
            }
            else if (chatPresencePriorityChanged)
            {
                m_serverConnection.SetOwnPresencePrio(Settings.Default.ChatPresencePriority);
            }

            m_serverConnection.PhoneClient.SetAec(Settings.Default.UseSpeexAec, Settings.Default.UseSpeexAgc, Settings.Default.UseSpeexDenoise, Settings.Default.UseWebRtcAec, Settings.Default.UseAutomaticGainControl, Settings.Default.LogAutomaticGainControl);
            m_serverConnection.PhoneClient.SetVoiceDeviceOrder(formSettings.MicrophoneDevices, formSettings.SpeakersDevices, formSettings.RingingDevices);

            UpdateDefaultVideoQualityAndSize();

            m_serverConnection.PhoneClient.UseBusyLight = Settings.Default.KuandoBusyLightEnabled;
            m_serverConnection.PhoneClient.BusyLightRingingSound = Settings.Default.KuandoBusyLightRingingSound;
            m_serverConnection.PhoneClient.BusyLightRingingVolume = Settings.Default.KuandoBusyLightRingingVolume;

            // A new UI language is set on the current thread, but the message says a restart is
            // needed to apply it fully.
            if (uiLanguageCode != Settings.Default.LanguageCodeUI)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.LanguageCodeUI);

                XtraMessageBox.Show(this, UccUtils.GetString("MessageRestartRequiredForApplyingLocalization"), UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            if (timeAndDateLanguageCode != Settings.Default.LanguageCodeTimeAndDate)
            {
                // The date and time culture is switched on the current thread. Both language codes
                // are then passed to the server connection.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(Settings.Default.LanguageCodeTimeAndDate);
            }

            m_serverConnection.SetLocalization(Settings.Default.LanguageCodeUI, Settings.Default.LanguageCodeTimeAndDate);

            if (Settings.Default.SkinZoomPercent != skinZoomPercent)
            {
                // A zoom change is not applied now; the user is only told to restart.
                XtraMessageBox.Show(this, UccUtils.GetString("MessageRestartRequiredForApplyingZoom"), UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            if (Settings.Default.SkinName != skinName)
            {
                // A new skin is applied at once.
                UccSkinManager.SelectedSkin = Settings.Default.SkinName;

                ApplySkin();
            }

            // Kept for the BLF refresh further down.
            bool phoneNumberDisplaySettingChanged = showPhoneNumberOnWidget != Settings.Default.ShowPhoneNumberOnBlf;

            TopMost = Settings.Default.ShowWindowTopmost;

            widgetQuickAccessBar.WidgetDialVisible = Settings.Default.QabShowDialWidget;
            widgetQuickAccessBar.WidgetRedirectionsVisible = Settings.Default.QabShowRedirectionsWidget;
            widgetQuickAccessBar.WidgetWindowsVisible = Settings.Default.QabShowWindowsWidget;
            widgetQuickAccessBar.WidgetLogoVisible = Settings.Default.QabShowLogoWidget;

            if (showQabLabels != Settings.Default.QabShowPanelLabels)
            {
                // The layout is recalculated only when showing panel labels was toggled.
                CalculateLayout();
            }

            m_hotkeySettings = formSettings.HotKeySettings;

            m_autoPresenceController.ApplySettings();

            bool defaultImAppSettingChanged = checkIfRegisteredAsDefaultImApp != Settings.Default.CheckIfUccClientIsDefaultImApp;

            // True only when local chat history was switched from on to off. The user is still
            // asked before the history is deleted, with No as the default button.
            bool deleteChatHistory = useLocalChatHistory && !Settings.Default.UseLocalChatHistory;

            m_webLinks = formSettings.WebLinks;

            m_callActionUrls = formSettings.CallActionWebLinks;

            ShowWebLinksInMainMenu();

            UpdatePanelsWithFavoriteNames();

            SaveSettings();
            SaveWebLinks();
            SaveHotkeySettings();
            SaveSettings(); // After adding web links

            // The chat client settings are applied after saving, from the stored values.
            m_serverConnection.ChatClient.ChatHistoryEnabled = Settings.Default.UseLocalChatHistory;

            m_serverConnection.ChatClient.OwnOfflineMessage = Settings.Default.AutoPresenceOfflineMessage;

            if (defaultImAppSettingChanged)
            {
                // IM office integration is registered again only when its check setting was
                // toggled.
                RegisterImOfficeIntegration(true);
            }

            m_serverConnection.SetRingingSound(Settings.Default.PlayRingingSound, Settings.Default.SoundFileRingingInternal, Settings.Default.SoundFileRingingExternal);

            if (phoneNumberDisplaySettingChanged)
            {
                dockPanelArea.FunctionKeysWidget?.RefreshBlfs();
            }

            if (deleteChatHistory && (XtraMessageBox.Show(this, UccUtils.GetString("MessageDeleteFullChatHistory"), UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    )
            {
                m_serverConnection.ChatClient.ClearChatHistory();
            }

            if (Settings.Default.UseSoftPhone)
            {
                // These warnings are shown only when the softphone is enabled.
                ShowPlantronicsHubWarningWhenRequirementsAreMissing();

                ShowMicrophonePrivacySettingsWarningWhenRequired();
            }

            // True means OK was pressed and the settings were applied; loginSettingsChanged tells
            // the caller whether a new login is needed.
            return (true);
        }
    }
}
