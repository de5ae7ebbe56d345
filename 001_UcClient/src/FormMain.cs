/*
 * Drives the main window's system integration: it registers global hotkeys and answers them in
 * WndProc, applies skin fonts, SVG palette colors and drag-and-drop cursors, and lays out the
 * quick access bar above the dock panel area. ResizeBegin and ResizeEnd bracket a window update
 * lock, and m_isResizing keeps SizeChanged from laying out during a drag. Power and session events
 * are posted to the GUI thread, where they pause the event queue and trigger automatic login or
 * logout while m_consoleConnected tracks the session. Closing asks the user, saves settings and
 * detaches handlers; FormClosed then starts a timer whose handler kills the process.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.Principal;
using Timer = System.Windows.Forms.Timer;

using Microsoft.Win32;
using DevExpress.XtraBars;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.Utils.Svg;

namespace UcClient
{
    using System.Threading.Tasks;
    using UccAPI;

    public partial class FormMain : XtraForm, INotifyPropertyChanged
    {
        //// private methods
        //
        private void RegisterInternalHotkeys()
        {
            // Tries each key from F13 up to, but not including, F24 with Ctrl+Shift as modifiers
            // and keeps the first combination that registers. The chosen key is stored in
            // m_fakeHotkeySetForegroundWindow. If no key registers, no internal hotkey exists, and
            // WndProc never sees HOTKEYID_SETFOREGROUNDWINDOW.
            try { 
                for (var key = Keys.F13; key < Keys.F24; key++)
                {
                    // The same hotkey id is used on every attempt, so at most one key ends up
                    // bound to it; a false result moves on to the next key.
                    if (GlobalHotkeys.RegisterHotKey(Handle, HOTKEYID_SETFOREGROUNDWINDOW, GlobalHotkeys.MOD_CONTROL + GlobalHotkeys.MOD_SHIFT, (int)key) == true)
                    {
                        m_fakeHotkeySetForegroundWindow = key;
                        m_logger.Trace("Registered setForeground hotkey: Strg+Shift+{0}", m_fakeHotkeySetForegroundWindow);
                        // Stopping at the first success keeps the remaining keys free for other
                        // programs.
                        break; // for
                    }
                    else
                    {
                        m_logger.Trace("Could not register setForeground hotkey: Strg+Shift+{0}", key);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }
        
        /// <summary>
        /// Releases the internal id registered by RegisterInternalHotkeys; any exception is
        /// swallowed so that FormClosing can go on with its teardown.
        /// </summary>
        private void UnRegisterInternalHotkeys()
        {
            try {
                GlobalHotkeys.UnregisterHotKey(Handle, HOTKEYID_SETFOREGROUNDWINDOW);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only the call-accept id counts as premium. Every other id is treated as common by
        /// RegisterHotkeys and is skipped by UnregisterPremiumHotkeys.
        /// </summary>
        internal static bool IsPremiumHotkey(int hotkeyId)
        {
            return (hotkeyId == HOTKEYID_CALL_ACCEPT);
        }

        /// <summary>
        /// Registers the configured hotkeys, filtered by the two flags: premium ids only when
        /// registerPremiumHotkeys is true, all others only when registerCommonHotkeys is true. For
        /// example, calling it with false, true registers just the call-accept hotkey. Entries
        /// whose key is None are skipped whatever the flags.
        /// </summary>
        private void RegisterHotkeys(bool registerCommonHotkeys, bool registerPremiumHotkeys)
        {
            m_logger.Trace("");
            try {

                foreach (UccHotkeySetting hotkeySetting in m_hotkeySettings.ConfiguredHotkeys)
                {
                    if (hotkeySetting.HotkeyChar != KeyboardHelper.Key.None)
                    {
                        if (IsPremiumHotkey(hotkeySetting.HotkeyId))
                        {
                            if(registerPremiumHotkeys == false)
                                continue; // foreach hotkeySetting
                        }
                        else
                        {
                            if(registerCommonHotkeys == false)
                                continue; // foreach hotkeySetting
                        }
                        // Each registration has its own try, so one failing entry is logged and
                        // the loop still registers the remaining hotkeys.
                        try
                        {
                            KeyboardHelper.RegisterHotkey(hotkeySetting.HotkeyChar, hotkeySetting.HotkeyModifier, Handle, hotkeySetting.HotkeyId);
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("KeyboardHelper.RegisterHotkey", ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                m_logger.ErrorException("RegisterHotkey", ex);
            }
        }

        /// <summary>
        /// Undoes the premium half of RegisterHotkeys: only premium ids that have a key configured
        /// are unregistered, and common hotkeys stay registered.
        /// </summary>
        private void UnregisterPremiumHotkeys()
        {
            m_logger.Trace("");
            try {

                foreach (UccHotkeySetting hotkeySetting in m_hotkeySettings.ConfiguredHotkeys)
                {
                    if (hotkeySetting.HotkeyChar != KeyboardHelper.Key.None)
                    {
                        if (IsPremiumHotkey(hotkeySetting.HotkeyId) == false)
                        {
                            continue; // foreach hotkeySetting
                        }

                        try
                        {
                            KeyboardHelper.UnregisterHotkey(hotkeySetting.HotkeyId);
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("KeyboardHelper.UnregisterHotkey", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("RegisterHotkey", ex);
            }
        }

        /// <summary>
        /// Pushes the current skin into global look-and-feel state and into the widgets, in this
        /// order: default fonts, the custom SVG palette, the docking color swap, a forced
        /// look-and-feel change, per-type and per-instance widget skins, then drag-and-drop
        /// cursors. The two inner try blocks let palette or docking failures be logged while later
        /// steps still run; a failure anywhere else ends the method at the outer catch.
        /// </summary>
        private void ApplySkin()
        {
            try
            {
                UccSkinFormat skinFormatFont = UccSkinManager.GetFormat("Default", "Default");

                // Default always
                AppearanceObject.DefaultFont = new Font(skinFormatFont.Font, skinFormatFont.FontSize, skinFormatFont.FontUnit);
                // Menus get the same font as all other appearances, both built from the
                // Default/Default format.
                AppearanceObject.DefaultMenuFont = new Font(skinFormatFont.Font, skinFormatFont.FontSize, skinFormatFont.FontUnit);

                try
                {
                    // Builds a palette with one SvgColor per configured skin color, keyed by name,
                    // so SVG images that refer to those color names draw with these values.
                    SvgPalette customPalette = new SvgPalette();

                    foreach (XmlSkinColor xmlSkinColor in UccSkinManager.Colors)
                    {
                        customPalette.Colors.Add(new SvgColor(xmlSkinColor.Name, xmlSkinColor.Color));
                    }

                    DevExpress.Skins.Skin selectedSkin = CommonSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default);
                    // Sets the custom palette on the active skin's default palette entry, so the
                    // default palette shows the configured colors.
                    selectedSkin.SvgPalettes[DevExpress.Skins.Skin.DefaultSkinPaletteName].CustomPalette = customPalette;

                    // change skinPalette is much slower, so apply palette and skin manually
                    selectedSkin.CustomSvgPalettes.Add(new DevExpress.Utils.Svg.SvgPaletteKey(selectedSkin.CustomSvgPalettes.Count, "Custom Palette"), customPalette);
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Apply palette", ex);
                }

                try
                {
                    // Special case: Docking panels
                    // Issue: Docking => selection of active page header container does not respect selected/custom palette colors
                    // => replace selected palette color in docking skin
                    // Network.config: <Color name="Accent Paint Light" value="Color: 0x8C25A0" />
                    // replace color Accent Paint Light with Key Paint

                    Skin skin = SkinManager.Default.GetSkin(SkinProductId.Docking, DevExpress.LookAndFeel.UserLookAndFeel.Default);
                    var dockWindowElement = skin[DockingSkins.SkinDockWindow];
                    ReplaceSvgColorId(dockWindowElement, "Accent Paint Light", "Key Paint");

                    // Floating dock windows use their own skin element, so the same color swap is
                    // applied there as well as on the docked window element.
                    var floatSkinElement = skin[DockingSkins.SkinFloatingWindow];
                    ReplaceSvgColorId(floatSkinElement, "Accent Paint Light", "Key Paint");
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("docking skin", ex);
                }

                // Raised after all palette and skin element edits, so controls redraw with the
                // final colors rather than an intermediate state.
                LookAndFeelHelper.ForceDefaultLookAndFeelChanged();

                // These three are called on the widget types rather than on instances; the two
                // calls after them update this form's own quick access bar and dock panel area.
                WidgetBusyLampField.ApplySkinStatic();
                WidgetChatSession.ApplySkinStatic();
                VisualChatMessage.ApplySkinStatic();

                widgetQuickAccessBar.ApplySkin();
                dockPanelArea.ApplySkin();

                // Each cursor bitmap and its format are looked up under matching names, so every
                // cursor's hot spot comes from the format with the same name.
                Bitmap cursorPlaceCall = UccSkinManager.GetPng("Cursor", "CursorPlaceCall.png", false, true);
                Bitmap cursorTransfer = UccSkinManager.GetPng("Cursor", "CursorTransfer.png", false, true);
                Bitmap cursorConsult = UccSkinManager.GetPng("Cursor", "CursorConsult.png", false, true);
                Bitmap cursorConference = UccSkinManager.GetPng("Cursor", "CursorConference.png", false, true);
                Bitmap cursorChat = UccSkinManager.GetPng("Cursor", "CursorChat.png", false, true);
                Bitmap cursorGroupChat = UccSkinManager.GetPng("Cursor", "CursorGroupChat.png", false, true);
                UccSkinFormat skinFormatPlaceCall = UccSkinManager.GetFormat("Cursor", "CursorPlaceCall");
                UccSkinFormat skinFormatChat = UccSkinManager.GetFormat("Cursor", "CursorChat");
                UccSkinFormat skinFormatGroupChat = UccSkinManager.GetFormat("Cursor", "CursorGroupChat");
                UccSkinFormat skinFormatConsult = UccSkinManager.GetFormat("Cursor", "CursorConsult");
                UccSkinFormat skinFormatConference = UccSkinManager.GetFormat("Cursor", "CursorConference");
                UccSkinFormat skinFormatTransfer = UccSkinManager.GetFormat("Cursor", "CursorTransfer");

                // One cursor per drag-and-drop effect; the hot spot is the point of the bitmap
                // that marks the pointer position.
                UccDragDropControl.AddDragDropCursor(UccDragDropEffect.DragDropPlaceCall, cursorPlaceCall, skinFormatPlaceCall.HotSpot);
                UccDragDropControl.AddDragDropCursor(UccDragDropEffect.DragDropTransfer, cursorTransfer, skinFormatTransfer.HotSpot);
                UccDragDropControl.AddDragDropCursor(UccDragDropEffect.DragDropConsultation, cursorConsult, skinFormatConsult.HotSpot);
                UccDragDropControl.AddDragDropCursor(UccDragDropEffect.DragDropConference, cursorConference, skinFormatConference.HotSpot);
                UccDragDropControl.AddDragDropCursor(UccDragDropEffect.DragDropChat, cursorChat, skinFormatChat.HotSpot);
                UccDragDropControl.AddDragDropCursor(UccDragDropEffect.DragDropGroupchat, cursorGroupChat, skinFormatGroupChat.HotSpot);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Apply skin failed", ex);
            }
        }

        /// <summary>
        /// Walks every palette of the element's image and renames each color whose skin color id
        /// equals colorOld to colorNew, so that slot is then resolved from the colorNew entry of
        /// the active palette. Any failure is swallowed.
        /// </summary>
        private void ReplaceSvgColorId(SkinElement skinElement, string colorOld, string colorNew)
        {
            try
            {
                foreach (var palette in skinElement.Image.SvgPalettes.Values)
                {
                    foreach (var color in palette.Colors)
                    {
                        if (color.SkinColorId == colorOld)
                        {
                            color.SkinColorId = colorNew;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Sets m_isResizing so SizeChanged skips layout while the user drags, closes any open
        /// drop-down list, and freezes painting until ResizeEnd.
        /// </summary>
        private void FormMain_ResizeBegin(object sender, EventArgs e)
        {
            m_isResizing = true;
            this.CloseDropDownList();
            LockWindow();
        }

        /// <summary>
        /// During a drag this returns at once and ResizeEnd does the layout. Otherwise (maximize,
        /// restore, minimize or a size set in code) it records whether the window is maximized,
        /// lays out again, and on minimize hides to the tray when the setting allows it.
        /// </summary>
        private void FormMain_SizeChanged(object sender, EventArgs e)
        {
            if(m_isResizing == true)
                return;

            // Minimized is left out on purpose, so m_wasMaximized keeps the state from before
            // minimizing, which FormClosing saves as StartFullscreen.
            switch(WindowState)
            {
                case FormWindowState.Normal:
                    m_wasMaximized = false;
                    break;
                case FormWindowState.Maximized:
                    m_wasMaximized = true;
                    break;
                default:
                    break;
            }
            // CalculateLayout returns at once when the client area has no height, so calling it
            // here for a minimized window does no layout.
            this.CalculateLayout();

            if (this.WindowState == FormWindowState.Minimized)
            {
                if (UcClient.Properties.Settings.Default.MinimizeToTrayIcon == true)
                {
                    // Problem scenario: 
                    // - ucc client is closed using Windows logout(Close() is called)
                    // - during logout the client window now receives a SizeChanged event with WindowState minimized, which would move the window to the tray, although the client was completely closed only
                    // Solution: do not hide client if the thin client version is not connected to a Windows session(activity logout)
                    if (m_consoleConnected)
                    {
                        m_logger.Trace("Hide client");
                        this.Hide();
                    }
                    else
                    {
                        m_logger.Trace("Windows session not connected, do not hide client");
                    }
                }
            }
        }

        /// <summary>
        /// Keeps m_wasMaximized in step even during a drag, because unlike SizeChanged this handler
        /// has no m_isResizing check.
        /// </summary>
        private void FormMain_ClientSizeChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case FormWindowState.Normal:
                    m_wasMaximized = false;
                    break;
                case FormWindowState.Maximized:
                    m_wasMaximized = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// True only between ResizeBegin and ResizeEnd, so other code can tell a user drag from
        /// other size changes.
        /// </summary>
        internal bool IsResizing
        {
            get
            {
                return m_isResizing;
            }
        }

        /// <summary>
        /// The flag is cleared and painting unlocked before the layout, so the final size is laid
        /// out once with drawing enabled.
        /// </summary>
        private void FormMain_ResizeEnd(object sender, EventArgs e)
        {
            m_isResizing = false;
            UnlockWindow();
            this.CalculateLayout();
        }

        /// <summary>
        /// isLocked keeps the lock from being taken twice; LockWindowUpdate locks one window at a
        /// time, and UnlockWindow releases it only if this flag is set.
        /// </summary>
        private void LockWindow()
        {
            if (isLocked == false)
            {
                isLocked = true;
                LockWindowUpdate(this.Handle);
            }
        }

        private void UnlockWindow()
        {
            if (isLocked == true)
            {
                isLocked = false;
                // A zero handle passed to LockWindowUpdate releases the current lock.
                LockWindowUpdate(new IntPtr(0));
            }
            // Refresh runs even when nothing was locked, so every resize end repaints the form.
            Refresh();
        }

        /// <summary>
        /// Runs the one-pixel resize and layout first, then applies the start settings:
        /// StartFullscreen maximizes at once, and StartMinimized starts a timer so the minimize
        /// happens later rather than inside Shown.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            this.DoMinimalResizeAsWorkaroundForFlickeringSdlVideo();

            this.CalculateLayout();

            if (UcClient.Properties.Settings.Default.StartFullscreen == true)
            {
                this.WindowState = FormWindowState.Maximized;
            }

            if (UcClient.Properties.Settings.Default.StartMinimized == true)
            {
                // Problem: the client window is visible shortly before it is hidden
                // => delay minimize by timer -> the client window is invisible during the entire launch
                m_logger.Trace("Start minimized -> start timer for delayed minimization");
                launchMinimizedTimer.Start();
            }
        }

        /// <summary>
        /// Thread safe call <see cref="Control.UseWaitCursor"/> <paramref name="useWaitCursor"/> for this form
        /// </summary>
        internal void ShowWaitCursor(bool useWaitCursor)
        {
            // BeginInvoke posts the assignment to the form's thread and returns without waiting,
            // so this can be called from worker threads once the window handle exists.
            BeginInvoke(new MethodInvoker(delegate { this.UseWaitCursor = useWaitCursor; }));
        }

        /// <summary>
        /// As a work-around for the flickering sdl video issue do a minimal window se resize to trigger the real window maximize.
        /// </summary>
        private void DoMinimalResizeAsWorkaroundForFlickeringSdlVideo()
        {
            // Shrinks the width by one pixel and then restores the saved size, producing two size
            // changes that end at the original size.
            var size = this.Size;
            this.Width -= 1;
            this.Size = size;
        }


        //// public methods
        //

        /// <summary>
        /// "call" this method when you need to recalculate the layout explicitly, because the automatic method is not satisfying
        /// </summary>
        internal void CalculateLayout()
        {
            // Stacks the quick access bar one pixel below the menu bar and the dock panel area one
            // pixel below the quick access bar, the dock area filling the rest of the client
            // height. If the menu bar or its control is null nothing is laid out; any exception is
            // swallowed.
            try
            {
                Rectangle rc = ClientRectangle;
                // With zero or negative height the dock area height computed below would be
                // negative, so layout stops here.
                if (rc.Height <= 0)
                    return; // not resizeable
                
                if (barMainMenu != null)
                {
                    Control control = barMainMenu.GetBarControl();
                    if (control != null)
                    {
                        Size menuBarSize = control.Size;

                        widgetQuickAccessBar.Location = new Point(0, menuBarSize.Height + 1);
                        widgetQuickAccessBar.Width = rc.Width;
                        // The bar's own layout runs before its minimum size is read and before its
                        // Height is used to place the dock area.
                        widgetQuickAccessBar.CalculateLayout();

                        Size minimumSize = widgetQuickAccessBar.GetMinimumSize();

                        // frameWidth is the border width outside the client area. frameHeight adds
                        // the menu bar and one spacing pixel to the border height. For example, a
                        // form 816 wide with a client area 800 wide gives frameWidth 16.
                        int frameWidth = this.Width - rc.Width;
                        int frameHeight = this.Height - rc.Height + menuBarSize.Height + 1;
                        // Minimum window size is the bar's minimum content plus all non-client
                        // space. Example: a bar minimum of 400x60, frameWidth 16, and a border
                        // height of 39 plus a 24-pixel menu bar plus 1 give frameHeight 64, so
                        // MinimumSize becomes 416x124.
                        this.MinimumSize = new Size(minimumSize.Width + frameWidth, minimumSize.Height + frameHeight);

                        // Example: a 24-pixel menu bar and a 60-pixel quick access bar put the
                        // dock area at y = 24 + 1 + 60 + 1 = 86; a 700-pixel client height then
                        // leaves it 614 pixels high.
                        dockPanelArea.Location = new Point(0, menuBarSize.Height + 1 + widgetQuickAccessBar.Height + 1);
                        dockPanelArea.Width = rc.Width;
                        dockPanelArea.Height = rc.Height - dockPanelArea.Location.Y;
                        dockPanelArea.CalculateLayout();
                    }
                }
            }
            catch (Exception)
            {

            }
        }




        /// <summary>
        /// Asks the user only when this is a plain user close and no quit was confirmed earlier; a
        /// No cancels the close before anything is torn down. After that it saves window bounds,
        /// column widths, panel layout, web links and hotkeys, notifies, logs out, unregisters
        /// hotkeys and detaches the event handlers.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            m_logger.Trace("Reason: {0}", e.CloseReason);
        
            try
            {
                CloseDropDownList();
            }
            catch(Exception ex)
            {
                m_logger.ErrorException("", ex);
            }

            // if UserClosing because WindowsOS is shuting down, we do not have the time for asking user
            if (!m_quitAppRequested && e.CloseReason == CloseReason.UserClosing && !AskUserForQuitClientConfirmation())
            {
                e.Cancel = true;
                return;
            }

            // Reached only when the close goes ahead; a cancelled close has already returned.
            UccSentryReporting.SessionEnd();

            try
            {
                notifyIconMain.Visible = false; // set invisible instead of dispose, so NotifyIcon can be set visible again when an error occures

                timerGarbageCollector.Stop();

                // A non-zero cookie means a COM class object was registered by this process;
                // revoking with that cookie withdraws the registration.
                if (m_cookieSimpleObj != 0)
                {
                    COMNative.CoRevokeClassObject(m_cookieSimpleObj);
                }

                //// save user settings
                //
                if (WindowState == FormWindowState.Minimized)
                {
                    // While minimized, Location and Size describe the minimized window, so the
                    // restore bounds are saved instead.
                    UcClient.Properties.Settings.Default.Location = base.RestoreBounds.Location;
                    UcClient.Properties.Settings.Default.Size = base.RestoreBounds.Size;
                }
                else
                {
                    UcClient.Properties.Settings.Default.Location = base.Location;
                    UcClient.Properties.Settings.Default.Size = base.Size;
                }

                // The DPI is stored next to the size so the saved size can be related to the DPI
                // it was measured at.
                UcClient.Properties.Settings.Default.SizeDpi = DeviceDpi;

                // Saved as maximized when the window is maximized now or was maximized before
                // being minimized.
                UcClient.Properties.Settings.Default.StartFullscreen = (m_wasMaximized == true || WindowState == FormWindowState.Maximized);

                // save log settings
                if (dockPanelArea.CallListWidget != null)
                {
                    // Each list widget that exists gets GetColumnWidths before SaveSettings runs
                    // below; widgets never created are null and skipped.
                    dockPanelArea.CallListWidget.GetColumnWidths();
                }

                if (dockPanelArea.VoicemailListWidget != null)
                {
                    dockPanelArea.VoicemailListWidget.GetColumnWidths();
                }

                if (dockPanelArea.FaxListWidget != null)
                {
                    dockPanelArea.FaxListWidget.GetColumnWidths();
                }

                // save addressbook settings
                if (dockPanelArea.AddressbookWidget != null)
                {
                    dockPanelArea.AddressbookWidget.GetColumnWidths();
                }

                SaveSettings();
                dockPanelArea.SavePanelLayout();
                SaveWebLinks();
                SaveHotkeySettings();



                SaveSettings();

                // Saved inside the same try, so an exception in any earlier save step skips the
                // redial list.
                m_serverConnection.PhoneClient.SaveRedialList();
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }

            // These steps sit outside the try above, so they still run when saving settings
            // throws.
            SendClientShuttingDownEvent();

            RegisterImOfficeIntegration(false);

            //// remove SendTo link when packed with 'inno setup'
            //
            RemoveSendToLink();

            // Logs out before hotkeys are unregistered and event handlers detached, so the logout
            // still runs with the event sinks attached.
            ManualLogout();

            try
            {
                //// unregister all hotkeys
                //
                KeyboardHelper.UnregisterAllHotkeys();
                UnRegisterInternalHotkeys();

                //// detach event sink
                //
                m_serverConnection.EventQueue.RemoveEventHandler(new UccEventHandler(OnUccEvent));
                m_serverConnection.PrintToFaxDialogEvent -= OnPrintToFaxDialogAsync;

                // SystemEvents handlers are static events, so they are removed here to stop them
                // reaching this form after it closes.
                SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

                m_serverConnection.StopMouseHook();
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }

            // The fax queue is disposed last, after the quit question above has used it to check
            // for waiting faxes.
            FaxQueue.Dispose();
        }

        /// <summary>
        /// Runs only after FormClosing let the close go ahead. Disposes the presence controller and
        /// the server connection, then starts selfDestructTimer, whose handler kills the process.
        /// </summary>
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            ResetThreadExecutionState();

            m_autoPresenceController.Dispose();

            m_serverConnection.Dispose();

            try
            { 
                // DevEx does not terminate the main process(.Net core does no longer allow to terminate the .net (main) thread after the procress startup,  
                // - above all DevEx maintain a separate main thread for the ui), so the process persists in the background. This can be seen if the application is launched a 2nd time or
                // if the ucc client is shut-down because of a log-out, the windows log-out process must wait for the ucc process to terminate which is stuck in the background
                // => start a timer to call Process.GetCurrentProcess().Kill() in 10000 ms -> should be enough to terminate the thread while the DevEx shut-down returns immediately
                selfDestructTimer.Start();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Stops the timer first so the kill is attempted once; Kill ends the process at once
        /// without further managed cleanup.
        /// </summary>
        private void OnSelfDestructTimer_Elapsed(object sender, EventArgs e)
        {
            try 
            {
                selfDestructTimer.Stop();
                Process.GetCurrentProcess().Kill();    // kill process so resources are immediately released
            }
            catch (Exception)
            {
            }
        }

        private void barButtonItemSettings_ItemClick(object sender, ItemClickEventArgs e)
        {
            OnSettingsClick();
        }

        /// <summary>
        /// Asks first and does nothing on No; on Yes the logout and exit run without a second
        /// question.
        /// </summary>
        private void barButtonItemQuit_ItemClick(object sender, ItemClickEventArgs e)
        {
            m_logger.Trace("");

            if (!AskUserForQuitClientConfirmation())
                return;

            ForceLogoutAndCloseApplication();
        }

        /// <summary>
        /// Returns true only on Yes, and No is the default button. When faxes still wait in the
        /// queue the warning text is shown, with literal backslash-n pairs from the resource turned
        /// into line breaks.
        /// </summary>
        private bool AskUserForQuitClientConfirmation()
        {
            if (FaxQueue.AreFaxesWaitingInQueue())
            {
                return DialogResult.Yes == XtraMessageBox.Show(
                                            this, 
                                            UccUtils.GetString("MessageQuitClientUnsentFaxesInQueue").Replace("\\n", Environment.NewLine),
                                            UccUtils.GetString("ApplicationName"),
                                            MessageBoxButtons.YesNo, 
                                            MessageBoxIcon.Warning, 
                                            MessageBoxDefaultButton.Button2);
            }
            else
            {
                return DialogResult.Yes == XtraMessageBox.Show(this, UccUtils.GetString("MessageQuitClient"), UccUtils.GetString("ApplicationName"), 
                                                                MessageBoxButtons.YesNo, 
                                                                MessageBoxIcon.Question,
                                                                MessageBoxDefaultButton.Button2);
            }
        }

        /// <summary>
        /// Application.Exit closes all forms and reports through ev.Cancel whether any refused. In
        /// that case m_quitAppRequested is set so this form's FormClosing skips the confirmation,
        /// and Close is tried directly.
        /// </summary>
        private void ForceLogoutAndCloseApplication()
        {
            CloseDropDownList();
            notifyIconMain.Visible = false;
            var ev = new CancelEventArgs();

            try
            {
                ManualLogout();

                Application.Exit(ev);
            }
            catch (Exception exc)
            {
                m_logger.ErrorException("Application.Exit threw an exception.", exc);
            }

            if (ev.Cancel)
            {
                m_quitAppRequested = true;
                try
                {
                    Close();
                }
                catch (Exception exc)
                {
                    m_logger.ErrorException("Close() threw an exception.", exc);
                }
            }
        }

        private void barButtonItemTrayShow_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.ShowClient();
        }

        /// <summary>
        /// A left double-click opens the chat manager while the new-message signal timer runs,
        /// otherwise it shows the client.
        /// </summary>
        private void notifyIconMain_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
                return;

            if (timerSignalNewChatMessages.Enabled == true)
            {
                this.ShowChatManager(true, true);
            }
            else
            {
                this.ShowClient();
            }
        }

        /// <summary>
        /// On right button release, Quit is disabled while any open form is modal, so the app can't
        /// be quit from the tray under a dialog. The own presence widget then fills the chat-state
        /// submenu and shows the tray menu at the cursor; if that widget is null no menu appears.
        /// </summary>
        private void notifyIconMain_MouseUp(object sender, MouseEventArgs mouseEvent)
        {
            if (mouseEvent.Button != System.Windows.Forms.MouseButtons.Right)
                return;
            
            bool anyFormModal = false;
            try
            {
                foreach(var form in System.Windows.Forms.Application.OpenForms)
                {
                    if(((System.Windows.Forms.Form)form).Modal == true)
                    {
                        anyFormModal = true;
                        break; // foreach
                    }
                }
            }
            catch(Exception)
            { }
            barButtonItemTrayQuit.Enabled = !anyFormModal;

            (widgetQuickAccessBar.OwnPresenceWidget)?.AddChatStateCollectionAndShowMenu(popupMenuTrayIcon, barSubItemSetChatState, Control.MousePosition);
        }

        /// <summary>
        /// Adds one extended window style bit to those from the base class; CreateParams is read
        /// when the handle is created, so it takes effect only then.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;
                return cp;
            }
        }

        /// <summary>
        /// The two registered messages are checked first and return without reaching base.WndProc.
        /// Mouse-up messages are consumed here; hotkey, session-end and device-change messages are
        /// handled and then usually passed on to base.WndProc. Exceptions from both parts are
        /// logged, not rethrown.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                // These message ids are instance fields known only at run time, so they are
                // compared with if rather than used as switch cases.
                if (m.Msg == m_terminationRequest)
                {
                    m_logger.Trace("Received termination request WM -> terminate");
                    this.ForceLogoutAndCloseApplication();
                    return;
                }

                else if (m.Msg == m_popUpRequest)
                {
                    this.ShowClient();
                    return;
                }

                switch (m.Msg)
                {
                        //// handle mouse clicks
                    case 0x0402: // WM_USER + 2:
                        {
                            // The sender puts x in wParam and y in lParam. The handler is copied
                            // to a local so an unsubscribe between the null check and the call
                            // can't leave a null delegate.
                            int x = m.WParam.ToInt32();
                            int y = m.LParam.ToInt32();

                            MouseUpEventHandler handler = MouseUpEvent;
                            if (handler != null)
                            {
                                handler(x, y);
                            }
                            return;
                        }


                    //// global hotkeys
                    //
                    case 0x0312: // WM_HOTKEY
                        // wParam holds the id given when the hotkey was registered; the cast keeps
                        // its low 16 bits for the comparison.
                        switch ((Int16)m.WParam)
                        {
                            case HOTKEYID_DIAL_SELECTED_STRING: // dial selected number
                                {
                                    try
                                    {
                                        // Returning here also skips base.WndProc for this message.
                                        if (m_serverConnection == null)
                                            return;

                                        m_logger.Trace("Hotkey pressed: Dial selected number");

                                        {
                                            // Starts empty, so when the foreground window belongs
                                            // to another process the clipboard fallback below is
                                            // used.
                                            string dialstring = String.Empty;

                                            // 1st: if the foreground window belongs to this client (or another window of this process),
                                            // copy the selection of the focused control to the clipboard
                                            IntPtr ownHandle = Handle;
                                            IntPtr foregroundWindowHandle = InteropUtils.GetForegroundWindow();
                                            int ownProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

                                            uint foregroundProcessId = 0;

                                            InteropUtils.GetWindowThreadProcessId(foregroundWindowHandle, out foregroundProcessId);

                                            // The main window itself or any other window of this
                                            // process counts as own.
                                            if (ownHandle == foregroundWindowHandle || foregroundProcessId == ownProcessId)
                                            {
                                                // Note: we have to use Windows native method, otherwise unexpected terminate
                                                var focus = InteropUtils.GetFocus();
                                                if (focus != IntPtr.Zero)
                                                {
                                                    const int WM_COPY = 0x0301;

                                                    // WM_COPY asks the focused control to copy its
                                                    // selection; the clipboard is then read with false,
                                                    // not forcing another copy.
                                                    InteropUtils.SendMessage(focus, WM_COPY, 0, 0);

                                                    m_logger.Trace("Dial selected number from UCC Client");

                                                    dialstring = KeyboardHelper.GetDialstringFromClipboard(false);
                                                }
                                            }

                                            if (String.IsNullOrEmpty(dialstring))
                                            {
                                                m_logger.Trace("Dial selected number from 3rd party app (get number via clipboard)");
                                                // Case 2: use clipboard method (copy to clipboard forcibly)
                                                dialstring = KeyboardHelper.GetDialstringFromClipboard(true);
                                            }

                                            // If neither attempt yields text, the hotkey is
                                            // ignored without dialing.
                                            if (String.IsNullOrEmpty(dialstring))
                                            {
                                                m_logger.Trace("No selected text retrieved via clipboard -> ignore");
                                                return;
                                            }

                                            m_logger.Trace("Dial: {0}", dialstring);
                                            m_serverConnection.PlaceCallEx(dialstring, UccPhoneNumberSource.Clipboard, true);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorException("Dial selected string", ex);
                                    }
                                    break;
                                }

                            case HOTKEYID_DIAL_CLIPBOARD_STRING: // dial number from clipboard
                                {
                                    try
                                    {
                                        m_logger.Trace("Hotkey pressed: Dial number from clipboard");

                                        // Reads the clipboard as it is, without forcing a copy,
                                        // unlike the selected-string hotkey.
                                        string number = KeyboardHelper.GetDialstringFromClipboard(false);
                                        if (m_serverConnection == null)
                                            return;

                                        if (String.IsNullOrEmpty(number))
                                        {
                                            m_logger.Trace("No text retrieved via clipboard -> ignore");
                                            return;
                                        }

                                        m_logger.Trace("Dial: {0}", number);
                                        m_serverConnection.PlaceCallEx(number, UccPhoneNumberSource.Clipboard, true);
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorException("Dial number from clipboard", ex);
                                    }
                                    break;
                                }

                            case HOTKEYID_CALL_ACCEPT: // accept call
                                {
                                    try
                                    {
                                        m_logger.Trace("Hotkey pressed: Accept call");
                                        // No null check on the server connection here; any
                                        // exception, including one from a null connection, is
                                        // caught and logged.
                                        m_serverConnection.AcceptLongestRingingSipCall();
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorException("Accept call", ex);
                                    }
                                    break;
                                }

                            // This id is matched by its literal value; the handler hangs up the
                            // primary call.
                            case 45: // disconnect call
                                {
                                    try
                                    {
                                        m_logger.Trace("Hotkey pressed: Disconnect call");
                                        m_serverConnection.HangupPrimaryCall();
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorException("Disconnect call", ex);
                                    }
                                    break;
                                }

                            // Shows the client, makes the dial widget visible if it is hidden,
                            // then focuses its edit field so typing goes straight into it.
                            case HOTKEYID_SEARCH_BLF: // set focus to dial edit field
                                {
                                    try
                                    {
                                        m_logger.Trace("Hotkey pressed: Search in BLF");
                                        this.ShowClient();
                                        if (widgetQuickAccessBar.WidgetDialVisible == false)
                                        {
                                            widgetQuickAccessBar.WidgetDialVisible = true;
                                        }
                                        widgetQuickAccessBar.DialWidget.Focus();
                                        widgetQuickAccessBar.DialWidget.SetFocusToEditField();
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorException("Search in BLF", ex);
                                    }
                                    break;
                                }

                            // Raised by the internal Ctrl+Shift hotkey that
                            // RegisterInternalHotkeys bound at startup.
                            case HOTKEYID_SETFOREGROUNDWINDOW: // setForegourndWindow fallback for some situations
                                {
                                    HandleSetForegroundWindowOnFakeHotkey();
                                    break;
                                }
                        }
                        break;

                    //// System.Windows.Forms
                    //
                    case 0x16: // WM_ENDSESSION
                        m_logger.Trace("WM_ENDSESSION, wParam = {0}", m.WParam.ToInt32());
                        // A non-zero wParam means the session really ends; zero means the end was
                        // cancelled, and nothing is done.
                        if (m.WParam.ToInt32() != 0)
                        {
                            UccSentryReporting.SessionEnd();
                            this.AutomaticLogout(false);
                        }
                        break;

                    case (int)Win32Msg.WM_DEVICECHANGE:
                        // Device changes are acted on only while the session is connected and the
                        // computer is not locked.
                        if (m_consoleConnected && !this.m_autoPresenceController.IsComputerLocked)
                        {
                            m_logger.Trace("WM_DEVICECHANGE");
                            StartDeviceChangedTimerWhenNotRunningOnTerminalServer();
                        }
                        break;

                    default:
                        break;
                }
            }

            catch (Exception exc)
            {
                m_logger.ErrorException("", exc);
            }

            try
            {
                // Reached unless a branch above returned, so standard form processing still sees
                // hotkeys and session messages. A corrupt panel layout gets its own log message.
                base.WndProc(ref m);
            }
            catch (PanelLayoutCorruptException exc)
            {
                m_logger.ErrorException("Could not load pnael layout. Layout file or skin is corrupt", exc);
            }
            catch (Exception exc)
            {
                m_logger.ErrorException("Calling base WndProc threw an exception.", exc);
            }
        }



        /// <summary>
        /// Only a change of the default audio device is acted on; BeginInvoke posts the timer start
        /// to the form's thread, and other notification reasons are only logged.
        /// </summary>
        private void OnAudioDeviceManagerEvent(object sender, AudioDeviceUtil.AudioDeviceNotificationEventArgs e)
        {
            try
            {
                m_logger.Trace(String.Format("Device: {0}, Reason: {1}, State: {2}", e.DeviceId, e.Reason, e.State));

                switch (e.Reason)
                {
                    case AudioDeviceUtil.AudioDeviceNotificationEventType.DefaultDeviceChanged:
                        m_logger.Trace("Default audio device changed");

                        this.BeginInvoke(new Action(this.StartDeviceChangedTimerWhenNotRunningOnTerminalServer));

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }


        /// <summary>
        /// Logs, then hands the event to a task that posts OnPowerModeChanged to the form with
        /// BeginInvoke, so this handler returns before the work runs.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if(System.Threading.Thread.CurrentThread.Name != "MainGUI")
                m_logger.Warn("PowerModeChanged not received on the main GUI thread");
            
            m_logger.Trace("Mode: {0}", e.Mode);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    base.BeginInvoke(new Action(() => OnPowerModeChanged(e)));
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("OnPowerModeChanged", ex);
                }
            });

            m_logger.Trace("Enqueued async handler");
        }

        /// <summary>
        /// Resume restarts the device timer and logs in again; Suspend logs out with true, the same
        /// argument used for console and remote disconnects; other modes are ignored.
        /// </summary>
        private void OnPowerModeChanged(PowerModeChangedEventArgs e)
        {
            if (System.Threading.Thread.CurrentThread.Name != "MainGUI")
                m_logger.Error("This code must execute on the main GUI thread");

            m_logger.Trace("Mode: {0}", e.Mode);

            switch (e.Mode)
            {
                case PowerModes.Resume:
                    m_logger.Trace("Power resume");
                    StartDeviceChangedTimerWhenNotRunningOnTerminalServer();
                    this.AutomaticLogin();
                    break;

                case PowerModes.Suspend:
                    m_logger.Trace("Power suspend");
                    this.AutomaticLogout(true);
                    break;

                default:
                    break;
            }

            m_logger.Trace("Done mode: {0}", e.Mode);
        }

        /// <summary>
        /// Same hand-off as the power handler: a task posts OnSessionSwitch to the form, so the
        /// switch is processed after this handler returns.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Note: this method is always called since the Ucc Client is set up to listen for window session events 

            if (System.Threading.Thread.CurrentThread.Name != "MainGUI")
                m_logger.Warn("SessionSwitch not received on the main GUI thread");
            
            m_logger.Trace("Reason: {0}", e.Reason);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    base.BeginInvoke(new Action(() => OnSessionSwitch(e)));
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("OnSessionSwitch", ex);
                }
            });
            
            m_logger.Trace("Enqueued async handler");
        }

        /// <summary>
        /// Connect reasons act only on a change from disconnected, so a repeated connect does not
        /// log in twice. Disconnects pause the event queue and log out, logoff logs out with false,
        /// and lock or unlock go to the presence controller.
        /// </summary>
        private void OnSessionSwitch(SessionSwitchEventArgs e)
        {
            if (System.Threading.Thread.CurrentThread.Name != "MainGUI")
                m_logger.Error("This code must execute on the main GUI thread");

            m_logger.Trace("Reason: {0}", e.Reason);
            switch (e.Reason)
            {
                case SessionSwitchReason.ConsoleConnect:
                    m_logger.Trace("ConsoleConnect");
                    // m_consoleConnected is also read by SizeChanged, which hides the window to
                    // the tray only while it is true.
                    if (m_consoleConnected == false)
                    {
                        m_consoleConnected = true;
                        m_serverConnection.PauseEventQueue(false);
                        StartDeviceChangedTimerWhenNotRunningOnTerminalServer();
                        this.AutomaticLogin();
                    }
                    break;

                case SessionSwitchReason.ConsoleDisconnect:
                    m_logger.Trace("ConsoleDisconnect");
                    m_consoleConnected = false;
                    m_serverConnection.PauseEventQueue(true);
                    this.AutomaticLogout(true);
                    break;

                case SessionSwitchReason.RemoteConnect:
                    m_logger.Trace("RemoteConnect");
                    if (m_consoleConnected == false)
                    {
                        m_consoleConnected = true;
                        m_serverConnection.PauseEventQueue(false);
                        StartDeviceChangedTimerWhenNotRunningOnTerminalServer();
                        this.AutomaticLogin();
                    }
                    break;

                case SessionSwitchReason.RemoteDisconnect:
                    m_logger.Trace("RemoteDisconnect");
                    m_consoleConnected = false;
                    m_serverConnection.PauseEventQueue(true);
                    this.AutomaticLogout(true);
                    break;

                case SessionSwitchReason.SessionLogon:
                    m_logger.Trace("SessionLogon");
                    // Logon sets the flag and restarts the device timer, but neither resumes the
                    // event queue nor logs in.
                    m_consoleConnected = true;
                    StartDeviceChangedTimerWhenNotRunningOnTerminalServer();
                    break;

                case SessionSwitchReason.SessionLogoff:
                    m_logger.Trace("SessionLogoff");
                    // Logs out before clearing the flag, so the logout runs while the session
                    // still counts as connected.
                    this.AutomaticLogout(false);
                    m_consoleConnected = false;
                    break;

                case SessionSwitchReason.SessionLock:
                    m_logger.Trace("SessionLock");
                    m_autoPresenceController.OnComputerLocked(true);
                    break;

                case SessionSwitchReason.SessionUnlock:
                    m_logger.Trace("SessionUnlock");
                    StartDeviceChangedTimerWhenNotRunningOnTerminalServer();
                    m_autoPresenceController.OnComputerLocked(false);
                    // After the presence controller learns of the unlock, unseen chat messages
                    // cause the window to be shown and flashed.
                    ShowAndFlashWindowWhenUnseenChatMessagesAreAvailable();
                    break;
            }
            m_logger.Trace("Done reason: {0}", e.Reason);
        }
    }
}
