using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using UccAPI;
using UccSipPhone;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The settings dialog: the connection (server, login id, password, soft phone) and the
    /// window options; OK writes them to the settings, which the main window then applies.
    /// </summary>
    public class FormSettings : XtraForm
    {
        private readonly TextBox m_textBoxNetworkHost = new TextBox { Width = 220 };
        private readonly TextBox m_textBoxLoginId = new TextBox { Width = 220 };
        private readonly TextBox m_textBoxPassword = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly CheckBox m_checkBoxUseSoftPhone = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxShowWindowTopmost = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxMinimizeToTrayIcon = new CheckBox { AutoSize = true };

        public FormSettings(UccServerConnection serverConnection, FormMain mainForm, BarManager barManager, QabOwnPresenceWidget ownPresenceWidget)
        {
            Text = UccUtils.GetString("ApplicationName");
            m_checkBoxUseSoftPhone.Text = UccUtils.GetString("LoginUseSoftPhone");
            m_checkBoxShowWindowTopmost.Text = UccUtils.GetString("SettingsShowWindowTopmost");
            m_checkBoxMinimizeToTrayIcon.Text = UccUtils.GetString("SettingsMinimizeToTrayIcon");
            Button buttonOk = new Button { Text = UccUtils.GetString("ButtonOk"), DialogResult = DialogResult.OK, AutoSize = true };
            Button buttonCancel = new Button { Text = UccUtils.GetString("ButtonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            table.Controls.Add(new Label { Text = UccUtils.GetString("LoginServerAddress"), AutoSize = true }, 0, 0);
            table.Controls.Add(m_textBoxNetworkHost, 1, 0);
            table.Controls.Add(new Label { Text = UccUtils.GetString("LoginLoginId"), AutoSize = true }, 0, 1);
            table.Controls.Add(m_textBoxLoginId, 1, 1);
            table.Controls.Add(new Label { Text = UccUtils.GetString("LoginPassword"), AutoSize = true }, 0, 2);
            table.Controls.Add(m_textBoxPassword, 1, 2);
            table.Controls.Add(m_checkBoxUseSoftPhone, 1, 3);
            table.Controls.Add(m_checkBoxShowWindowTopmost, 1, 4);
            table.Controls.Add(m_checkBoxMinimizeToTrayIcon, 1, 5);
            table.Controls.Add(buttonOk, 0, 6);
            table.Controls.Add(buttonCancel, 1, 6);
            Controls.Add(table);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        /// <summary>Stands for the stored password; another value coming back is a new password.</summary>
        public string Password { get => m_textBoxPassword.Text; set => m_textBoxPassword.Text = value; }

        public bool AutoUpdateViaCyterenCdnInstalled { get; set; }

        public List<UccSipAudioDevice> MicrophoneDevices { get; set; }

        public List<UccSipAudioDevice> SpeakersDevices { get; set; }

        public List<UccSipAudioDevice> RingingDevices { get; set; }

        public UccHotkeySettings HotKeySettings { get; set; }

        public List<string> WebLinks { get; set; }

        public List<string> CallActionWebLinks { get; set; }

        /// <summary>The user's profile was saved on the server in a way that needs a new login.</summary>
        public bool UserProfileSavedNeedReLogin { get; private set; }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            m_textBoxNetworkHost.Text = Settings.Default.NetworkHost;
            m_textBoxLoginId.Text = Settings.Default.LoginID;
            m_checkBoxUseSoftPhone.Checked = Settings.Default.UseSoftPhone;
            m_checkBoxShowWindowTopmost.Checked = Settings.Default.ShowWindowTopmost;
            m_checkBoxMinimizeToTrayIcon.Checked = Settings.Default.MinimizeToTrayIcon;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                Settings.Default.NetworkHost = m_textBoxNetworkHost.Text.Trim();
                Settings.Default.LoginID = m_textBoxLoginId.Text.Trim();
                Settings.Default.UseSoftPhone = m_checkBoxUseSoftPhone.Checked;
                Settings.Default.ShowWindowTopmost = m_checkBoxShowWindowTopmost.Checked;
                Settings.Default.MinimizeToTrayIcon = m_checkBoxMinimizeToTrayIcon.Checked;
            }
            base.OnFormClosing(e);
        }
    }
}
