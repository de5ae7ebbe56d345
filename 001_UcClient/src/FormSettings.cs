/*
 * Edits the user's settings in a tabbed dialog. The caller sets the device lists, hotkeys and web
 * links on the properties before showing it; OnLoad fills the controls from those properties and
 * from the stored application settings, and closing with OK writes the controls back. Stored
 * settings are written directly. The device lists, link lists and hotkey settings come back
 * through the same properties, for the caller to read after the dialog closes. Each audio list
 * maps item index to device index, so the order shown must stay the order of its list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using UccAPI;
using UccSipPhone;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The settings dialog, one tab a topic: the connection and soft phone, the audio devices, the
    /// hotkeys, the window and its panels, skin and language, web links. OK writes them
    /// to the settings, which the main window then applies.
    /// </summary>
    public class FormSettings : XtraForm
    {
        private readonly TextBox m_textBoxNetworkHost = new TextBox { Width = 220 };
        private readonly TextBox m_textBoxLoginId = new TextBox { Width = 220 };
        private readonly TextBox m_textBoxPassword = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly CheckBox m_checkBoxUseSoftPhone = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxSelectSoftPhoneOnLogin = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxSelectSoftPhoneOnAcceptingCall = new CheckBox { AutoSize = true };
        /// <summary>
        /// Filled by OnLoad, where the item at an index names the device at the same index of the
        /// matching device property.
        /// </summary>
        private readonly ComboBox m_comboBoxMicrophone = NewList();
        private readonly ComboBox m_comboBoxSpeakers = NewList();
        private readonly ComboBox m_comboBoxRinging = NewList();
        private readonly ComboBox m_comboBoxDialHotkey = NewList();
        private readonly ComboBox m_comboBoxDialClipboardHotkey = NewList();
        private readonly CheckBox m_checkBoxDialHotkeyControl = new CheckBox { AutoSize = true, Text = "Ctrl" };
        private readonly CheckBox m_checkBoxDialHotkeyShift = new CheckBox { AutoSize = true, Text = "Shift" };
        private readonly CheckBox m_checkBoxDialClipboardHotkeyControl = new CheckBox { AutoSize = true, Text = "Ctrl" };
        private readonly CheckBox m_checkBoxDialClipboardHotkeyShift = new CheckBox { AutoSize = true, Text = "Shift" };
        private readonly CheckBox m_checkBoxShowWindowTopmost = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxMinimizeToTrayIcon = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxStartMinimized = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxQabShowDialWidget = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxQabShowRedirectionsWidget = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxQabShowWindowsWidget = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxQabShowLogoWidget = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxQabShowPanelLabels = new CheckBox { AutoSize = true };
        private readonly ComboBox m_comboBoxSkin = NewList();
        private readonly ComboBox m_comboBoxLanguageUi = NewList();
        private readonly ComboBox m_comboBoxLanguageTimeAndDate = NewList();
        private readonly TextBox m_textBoxWebLinks = NewLines();
        private readonly TextBox m_textBoxCallActionWebLinks = NewLines();
        private readonly CheckBox m_checkBoxAutoUpdateEnabled = new CheckBox { AutoSize = true };

        /// <summary>
        /// Builds only the controls and the tab layout. No values are read here; OnLoad fills them
        /// when the dialog opens.
        /// </summary>
        public FormSettings(UccServerConnection serverConnection, FormMain mainForm, BarManager barManager, QabOwnPresenceWidget ownPresenceWidget)
        {
            Text = UccUtils.GetString("ApplicationName");
            m_checkBoxUseSoftPhone.Text = UccUtils.GetString("LoginUseSoftPhone");
            m_checkBoxSelectSoftPhoneOnLogin.Text = UccUtils.GetString("SettingsSelectSoftPhoneOnLogin");
            m_checkBoxSelectSoftPhoneOnAcceptingCall.Text = UccUtils.GetString("SettingsSelectSoftPhoneOnAcceptingCall");
            m_checkBoxShowWindowTopmost.Text = UccUtils.GetString("SettingsShowWindowTopmost");
            m_checkBoxMinimizeToTrayIcon.Text = UccUtils.GetString("SettingsMinimizeToTrayIcon");
            m_checkBoxStartMinimized.Text = UccUtils.GetString("SettingsStartMinimized");
            m_checkBoxQabShowDialWidget.Text = UccUtils.GetString("SettingsQabShowDialWidget");
            m_checkBoxQabShowRedirectionsWidget.Text = UccUtils.GetString("SettingsQabShowRedirectionsWidget");
            m_checkBoxQabShowWindowsWidget.Text = UccUtils.GetString("SettingsQabShowWindowsWidget");
            m_checkBoxQabShowLogoWidget.Text = UccUtils.GetString("SettingsQabShowLogoWidget");
            m_checkBoxQabShowPanelLabels.Text = UccUtils.GetString("SettingsQabShowPanelLabels");
            m_checkBoxAutoUpdateEnabled.Text = UccUtils.GetString("SettingsAutoUpdateEnabled");
            // Both hotkey lists hold every value of KeyboardHelper.Key as boxed enum values, so
            // ShowHotkey can select a stored key by value and TakeHotkey can cast the chosen item
            // straight back.
            foreach (ComboBox hotkey in new[] { m_comboBoxDialHotkey, m_comboBoxDialClipboardHotkey })
            {
                hotkey.Items.AddRange(Enum.GetValues(typeof(KeyboardHelper.Key)).Cast<object>().ToArray());
            }
            // Skin and language lists hold strings, which OnLoad selects by the stored value and
            // OnFormClosing casts back to string.
            m_comboBoxSkin.Items.AddRange(UccSkinManager.AvailableSkins.ToArray<object>());
            m_comboBoxLanguageUi.Items.AddRange(new object[] { "en", "de", "nl", "fr" });
            m_comboBoxLanguageTimeAndDate.Items.AddRange(new object[] { "en", "de", "nl-NL", "fr" });

            // Each tab stacks its controls top to bottom, and Row puts a label in front of the
            // controls it is given.
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(NewPage("SettingsPageConnection",
                Row("LoginServerAddress", m_textBoxNetworkHost), Row("LoginLoginId", m_textBoxLoginId), Row("LoginPassword", m_textBoxPassword),
                m_checkBoxUseSoftPhone, m_checkBoxSelectSoftPhoneOnLogin, m_checkBoxSelectSoftPhoneOnAcceptingCall));
            tabs.TabPages.Add(NewPage("SettingsPageAudio",
                Row("SettingsMicrophone", m_comboBoxMicrophone), Row("SettingsSpeakers", m_comboBoxSpeakers), Row("SettingsRinging", m_comboBoxRinging)));
            tabs.TabPages.Add(NewPage("SettingsPageHotkeys",
                Row("SettingsHotkeyDialSelection", m_checkBoxDialHotkeyControl, m_checkBoxDialHotkeyShift, m_comboBoxDialHotkey),
                Row("SettingsHotkeyDialClipboard", m_checkBoxDialClipboardHotkeyControl, m_checkBoxDialClipboardHotkeyShift, m_comboBoxDialClipboardHotkey)));
            tabs.TabPages.Add(NewPage("SettingsPageWindow",
                m_checkBoxShowWindowTopmost, m_checkBoxMinimizeToTrayIcon, m_checkBoxStartMinimized, m_checkBoxQabShowDialWidget,
                m_checkBoxQabShowRedirectionsWidget, m_checkBoxQabShowWindowsWidget, m_checkBoxQabShowLogoWidget, m_checkBoxQabShowPanelLabels,
                m_checkBoxAutoUpdateEnabled));
            tabs.TabPages.Add(NewPage("SettingsPageAppearance",
                Row("SettingsSkin", m_comboBoxSkin), Row("SettingsLanguageUi", m_comboBoxLanguageUi), Row("SettingsLanguageTimeAndDate", m_comboBoxLanguageTimeAndDate)));
            tabs.TabPages.Add(NewPage("SettingsPageWebLinks",
                new Label { Text = UccUtils.GetString("SettingsWebLinks"), AutoSize = true }, m_textBoxWebLinks,
                new Label { Text = UccUtils.GetString("SettingsCallActionWebLinks"), AutoSize = true }, m_textBoxCallActionWebLinks));

            // OK and Cancel carry their DialogResult, so a click closes the dialog and
            // OnFormClosing can tell which one ended it.
            Button buttonOk = new Button { Text = UccUtils.GetString("ButtonOk"), DialogResult = DialogResult.OK, AutoSize = true };
            Button buttonCancel = new Button { Text = UccUtils.GetString("ButtonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            // With right-to-left flow and Cancel added first, Cancel sits at the right edge and OK
            // to its left.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4) };
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOk });
            // The tabs are added before the bottom button bar, so the bar is docked first and the
            // tabs fill only the space left above it.
            Controls.Add(tabs);
            Controls.Add(buttons);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(520, 360);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
        }

        /// <summary>Stands for the stored password; another value coming back is a new password.</summary>
        public string Password { get => m_textBoxPassword.Text; set => m_textBoxPassword.Text = value; }

        /// <summary>An update server is set up: the automatic check can be switched on.</summary>
        public bool AutoUpdateViaCyterenCdnInstalled { get; set; }

        /// <summary>The devices in the order to use them; OK puts the chosen one first.</summary>
        public List<UccSipAudioDevice> MicrophoneDevices { get; set; }

        public List<UccSipAudioDevice> SpeakersDevices { get; set; }

        public List<UccSipAudioDevice> RingingDevices { get; set; }

        public UccHotkeySettings HotKeySettings { get; set; }

        public List<string> WebLinks { get; set; }

        public List<string> CallActionWebLinks { get; set; }

        /// <summary>The user's profile was saved on the server in a way that needs a new login.</summary>
        public bool UserProfileSavedNeedReLogin { get; private set; }

        /// <summary>
        /// Runs when the dialog is first shown, so the device lists, HotKeySettings, web links and
        /// AutoUpdateViaCyterenCdnInstalled must be set before then. The password box is left to
        /// the Password property.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_textBoxNetworkHost.Text = Settings.Default.NetworkHost;
            m_textBoxLoginId.Text = Settings.Default.LoginID;
            m_checkBoxUseSoftPhone.Checked = Settings.Default.UseSoftPhone;
            m_checkBoxSelectSoftPhoneOnLogin.Checked = Settings.Default.SelectSoftPhoneOnLogin;
            m_checkBoxSelectSoftPhoneOnAcceptingCall.Checked = Settings.Default.SelectSoftPhoneOnAcceptingCall;
            // Each list shows its devices in order and selects the first one.
            ShowDevices(m_comboBoxMicrophone, MicrophoneDevices);
            ShowDevices(m_comboBoxSpeakers, SpeakersDevices);
            ShowDevices(m_comboBoxRinging, RingingDevices);
            ShowHotkey(FormMain.HOTKEYID_DIAL_SELECTED_STRING, m_comboBoxDialHotkey, m_checkBoxDialHotkeyControl, m_checkBoxDialHotkeyShift);
            ShowHotkey(FormMain.HOTKEYID_DIAL_CLIPBOARD_STRING, m_comboBoxDialClipboardHotkey, m_checkBoxDialClipboardHotkeyControl, m_checkBoxDialClipboardHotkeyShift);
            m_checkBoxShowWindowTopmost.Checked = Settings.Default.ShowWindowTopmost;
            m_checkBoxMinimizeToTrayIcon.Checked = Settings.Default.MinimizeToTrayIcon;
            m_checkBoxStartMinimized.Checked = Settings.Default.StartMinimized;
            m_checkBoxQabShowDialWidget.Checked = Settings.Default.QabShowDialWidget;
            m_checkBoxQabShowRedirectionsWidget.Checked = Settings.Default.QabShowRedirectionsWidget;
            m_checkBoxQabShowWindowsWidget.Checked = Settings.Default.QabShowWindowsWidget;
            m_checkBoxQabShowLogoWidget.Checked = Settings.Default.QabShowLogoWidget;
            m_checkBoxQabShowPanelLabels.Checked = Settings.Default.QabShowPanelLabels;
            // A stored value that is not among the items cannot be selected, and OnFormClosing
            // then leaves that setting as it is.
            m_comboBoxSkin.SelectedItem = Settings.Default.SkinName;
            m_comboBoxLanguageUi.SelectedItem = Settings.Default.LanguageCodeUI;
            m_comboBoxLanguageTimeAndDate.SelectedItem = Settings.Default.LanguageCodeTimeAndDate;
            // A null list shows as an empty box instead of failing on ToArray.
            m_textBoxWebLinks.Lines = (WebLinks ?? new List<string>()).ToArray();
            m_textBoxCallActionWebLinks.Lines = (CallActionWebLinks ?? new List<string>()).ToArray();
            m_checkBoxAutoUpdateEnabled.Checked = Settings.Default.AutoUpdateEnabled;
            // Without an update server the box is greyed out, but it still shows the stored value
            // and still saves it on OK.
            m_checkBoxAutoUpdateEnabled.Enabled = AutoUpdateViaCyterenCdnInstalled;
        }

        /// <summary>
        /// Only an OK close writes anything; any other result leaves both the settings and the
        /// properties unchanged.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // Host and login id are trimmed, so surrounding spaces do not reach the stored
                // settings.
                Settings.Default.NetworkHost = m_textBoxNetworkHost.Text.Trim();
                Settings.Default.LoginID = m_textBoxLoginId.Text.Trim();
                Settings.Default.UseSoftPhone = m_checkBoxUseSoftPhone.Checked;
                Settings.Default.SelectSoftPhoneOnLogin = m_checkBoxSelectSoftPhoneOnLogin.Checked;
                Settings.Default.SelectSoftPhoneOnAcceptingCall = m_checkBoxSelectSoftPhoneOnAcceptingCall.Checked;
                // The reordered lists replace the properties, and the caller reads them after the
                // dialog to learn the new preferred device.
                MicrophoneDevices = ChosenFirst(m_comboBoxMicrophone, MicrophoneDevices);
                SpeakersDevices = ChosenFirst(m_comboBoxSpeakers, SpeakersDevices);
                RingingDevices = ChosenFirst(m_comboBoxRinging, RingingDevices);
                // TakeHotkey changes the matching setting objects inside HotKeySettings in place;
                // the property itself is not replaced.
                TakeHotkey(FormMain.HOTKEYID_DIAL_SELECTED_STRING, m_comboBoxDialHotkey, m_checkBoxDialHotkeyControl, m_checkBoxDialHotkeyShift);
                TakeHotkey(FormMain.HOTKEYID_DIAL_CLIPBOARD_STRING, m_comboBoxDialClipboardHotkey, m_checkBoxDialClipboardHotkeyControl, m_checkBoxDialClipboardHotkeyShift);
                Settings.Default.ShowWindowTopmost = m_checkBoxShowWindowTopmost.Checked;
                Settings.Default.MinimizeToTrayIcon = m_checkBoxMinimizeToTrayIcon.Checked;
                Settings.Default.StartMinimized = m_checkBoxStartMinimized.Checked;
                Settings.Default.QabShowDialWidget = m_checkBoxQabShowDialWidget.Checked;
                Settings.Default.QabShowRedirectionsWidget = m_checkBoxQabShowRedirectionsWidget.Checked;
                Settings.Default.QabShowWindowsWidget = m_checkBoxQabShowWindowsWidget.Checked;
                Settings.Default.QabShowLogoWidget = m_checkBoxQabShowLogoWidget.Checked;
                Settings.Default.QabShowPanelLabels = m_checkBoxQabShowPanelLabels.Checked;
                // An empty selection keeps the stored skin or language instead of storing null.
                if (m_comboBoxSkin.SelectedItem != null)
                    Settings.Default.SkinName = (string)m_comboBoxSkin.SelectedItem;
                if (m_comboBoxLanguageUi.SelectedItem != null)
                    Settings.Default.LanguageCodeUI = (string)m_comboBoxLanguageUi.SelectedItem;
                if (m_comboBoxLanguageTimeAndDate.SelectedItem != null)
                    Settings.Default.LanguageCodeTimeAndDate = (string)m_comboBoxLanguageTimeAndDate.SelectedItem;
                // Lines are trimmed and blank ones dropped, so the lines "  a ", "" and "b" become
                // ["a", "b"].
                WebLinks = m_textBoxWebLinks.Lines.Select(line => line.Trim()).Where(line => line.Length != 0).ToList();
                CallActionWebLinks = m_textBoxCallActionWebLinks.Lines.Select(line => line.Trim()).Where(line => line.Length != 0).ToList();
                Settings.Default.AutoUpdateEnabled = m_checkBoxAutoUpdateEnabled.Checked;
            }
            base.OnFormClosing(e);
        }

        /// <summary>
        /// With DropDownList the user can pick only from the items, so SelectedItem is one of them
        /// or null.
        /// </summary>
        private static ComboBox NewList() => new ComboBox { Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };

        /// <summary>
        /// AcceptsReturn lets Enter start a new line in the link boxes instead of pressing OK.
        /// </summary>
        private static TextBox NewLines() => new TextBox { Width = 480, Height = 100, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };

        /// <summary>
        /// Builds a tab whose title comes from the resource key. Since the panel does not wrap and
        /// can scroll, a page with more controls than fit scrolls vertically.
        /// </summary>
        private static TabPage NewPage(string titleKey, params Control[] controls)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
            panel.Controls.AddRange(controls);
            TabPage page = new TabPage(UccUtils.GetString(titleKey));
            page.Controls.Add(panel);
            return page;
        }

        /// <summary>
        /// Puts a 150-pixel label, looked up by resource key, in front of the given controls, so
        /// the controls on every row line up.
        /// </summary>
        private static Control Row(string labelKey, params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
            row.Controls.Add(new Label { Text = UccUtils.GetString(labelKey), Width = 150, Anchor = AnchorStyles.Left, TextAlign = System.Drawing.ContentAlignment.MiddleLeft });
            row.Controls.AddRange(controls);
            return row;
        }

        /// <summary>
        /// Fills a list with the device names in list order and selects the first. A null or empty
        /// list only disables the box, which leaves SelectedIndex at -1 for ChosenFirst.
        /// </summary>
        private static void ShowDevices(ComboBox list, List<UccSipAudioDevice> devices)
        {
            if (devices == null || devices.Count == 0)
            {
                list.Enabled = false;
                return;
            }
            list.Items.AddRange(devices.Select(device => device.FriendlyName).ToArray<object>());
            list.SelectedIndex = 0;
        }

        /// <summary>
        /// Moves the chosen device to the front of a copy, relying on item i being device i.
        /// Nothing chosen (-1) or the first item (0) returns the given list itself. Example: [A, B,
        /// C] with index 2 chosen gives [C, A, B], and the given list is not changed.
        /// </summary>
        private static List<UccSipAudioDevice> ChosenFirst(ComboBox list, List<UccSipAudioDevice> devices)
        {
            if (devices == null || list.SelectedIndex <= 0)
                return devices;
            List<UccSipAudioDevice> ordered = new List<UccSipAudioDevice>(devices);
            UccSipAudioDevice chosen = ordered[list.SelectedIndex];
            ordered.RemoveAt(list.SelectedIndex);
            ordered.Insert(0, chosen);
            return ordered;
        }

        /// <summary>
        /// Looks up the hotkey by its id. With no HotKeySettings or no entry for the id, the key
        /// list and both boxes are disabled and left empty.
        /// </summary>
        private void ShowHotkey(int hotkeyId, ComboBox key, CheckBox control, CheckBox shift)
        {
            UccHotkeySetting hotkey = HotKeySettings?.ConfiguredHotkeys.FirstOrDefault(setting => setting.HotkeyId == hotkeyId);
            key.Enabled = control.Enabled = shift.Enabled = hotkey != null;
            if (hotkey == null)
                return;
            key.SelectedItem = hotkey.HotkeyChar;
            // The modifier is a bit set, and each box is checked when its bit is present, so a
            // value holding both bits checks both boxes.
            control.Checked = (hotkey.HotkeyModifier & GlobalHotkeys.MOD_CONTROL) != 0;
            shift.Checked = (hotkey.HotkeyModifier & GlobalHotkeys.MOD_SHIFT) != 0;
        }

        /// <summary>
        /// Writes the chosen key and modifiers back into the matching setting; with no such setting
        /// or no chosen key it changes nothing.
        /// </summary>
        private void TakeHotkey(int hotkeyId, ComboBox key, CheckBox control, CheckBox shift)
        {
            UccHotkeySetting hotkey = HotKeySettings?.ConfiguredHotkeys.FirstOrDefault(setting => setting.HotkeyId == hotkeyId);
            if (hotkey == null || key.SelectedItem == null)
                return;
            hotkey.HotkeyChar = (KeyboardHelper.Key)key.SelectedItem;
            // Only the Ctrl and Shift bits are rebuilt: both checked gives MOD_CONTROL |
            // MOD_SHIFT, neither gives 0, and any other bit the setting had is not kept.
            hotkey.HotkeyModifier = (control.Checked ? GlobalHotkeys.MOD_CONTROL : 0) | (shift.Checked ? GlobalHotkeys.MOD_SHIFT : 0);
        }
    }
}
