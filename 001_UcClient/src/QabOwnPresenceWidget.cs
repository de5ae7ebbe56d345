using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The own presence in the quick access bar: name, telephony state, connection state,
    /// do-not-disturb, redirection, and the phone calls go out on.
    /// </summary>
    public class QabOwnPresenceWidget : XtraUserControl
    {
        private readonly LabelControl m_labelName = new LabelControl { AutoSize = true };
        private readonly LabelControl m_labelState = new LabelControl { AutoSize = true };
        private readonly ComboBox m_comboBoxPrimaryPhone = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private UccTelephonyUserState m_ownTelephonyState;
        private string m_connectionStateMessage = string.Empty;
        private bool m_doNotDisturb;
        private bool m_redirectAlways;
        private bool m_updatingPhones;

        public QabOwnPresenceWidget()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            panel.Controls.AddRange(new Control[] { m_labelName, m_labelState, m_comboBoxPrimaryPhone });
            Controls.Add(panel);
            Size = new Size(220, 40);
            m_comboBoxPrimaryPhone.SelectedIndexChanged += (sender, e) =>
            {
                if (!m_updatingPhones && m_comboBoxPrimaryPhone.SelectedItem is string phoneId)
                {
                    ServerConnection?.PhoneClient.SetPrimaryPhoneId(phoneId);
                }
            };
        }

        internal UccServerConnection ServerConnection { get; set; }

        public string OwnName { get => m_labelName.Text; set => m_labelName.Text = value; }

        public string AvatarHash { get; set; }

        public List<UccRedirectSetting> Redirections { get; set; } = new List<UccRedirectSetting>();

        /// <summary>Set while the settings dialog is open.</summary>
        public bool SettingsPanelActive { get; set; }

        public UccTelephonyUserState OwnTelephonyState { get => m_ownTelephonyState; set { m_ownTelephonyState = value; ShowState(); } }

        public string ConnectionStateMessage { get => m_connectionStateMessage; set { m_connectionStateMessage = value; ShowState(); } }

        public bool DoNotDisturb { get => m_doNotDisturb; set { m_doNotDisturb = value; ShowState(); } }

        public bool RedirectAlways { get => m_redirectAlways; set { m_redirectAlways = value; ShowState(); } }

        private void ShowState()
        {
            string text = string.IsNullOrEmpty(m_connectionStateMessage) ? m_ownTelephonyState.ToString() : m_connectionStateMessage;
            if (m_doNotDisturb)
            {
                text += ", " + UccUtils.GetString("PresenceDoNotDisturb");
            }
            if (m_redirectAlways)
            {
                text += ", " + UccUtils.GetString("PresenceRedirectAlways");
            }
            m_labelState.Text = text;
        }

        public void UpdatePrimaryPhonePopUpMenu(string primaryPhoneId, List<string> phoneIds)
        {
            m_updatingPhones = true;
            m_comboBoxPrimaryPhone.Items.Clear();
            foreach (string phoneId in phoneIds)
            {
                m_comboBoxPrimaryPhone.Items.Add(phoneId);
            }
            m_comboBoxPrimaryPhone.SelectedItem = primaryPhoneId;
            m_updatingPhones = false;
        }

        /// <summary>Shows the tray menu with the chat states under the given sub item.</summary>
        public void AddChatStateCollectionAndShowMenu(PopupMenu popupMenu, BarSubItem barSubItemSetChatState, Point position)
        {
            popupMenu.ShowPopup(position);
        }
    }
}
