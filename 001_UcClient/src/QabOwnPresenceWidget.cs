/*
 * Shows and edits the user's own presence. A label merges the telephony state, the connection
 * message and the do-not-disturb and redirect-always flags. A combo of the user's phones sets the
 * primary phone, and a chat-state combo works with a status text box. Each of the four state
 * properties stores its value and rebuilds the label through ShowState. Code that fills or selects
 * a combo itself raises m_updatingPhones around the change, and both combo handlers skip while it
 * is set, so a programmatic update never sends a request back. Chat changes from the combo, the
 * Enter key and the tray menu all go through SetChatState.
 */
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
    /// do-not-disturb, redirection, the phone calls go out on, and the own chat presence with its
    /// text (Enter in the text sets it).
    /// </summary>
    public class QabOwnPresenceWidget : XtraUserControl
    {
        private readonly LabelControl m_labelName = new LabelControl { AutoSize = true };
        private readonly LabelControl m_labelState = new LabelControl { AutoSize = true };
        private readonly ComboBox m_comboBoxPrimaryPhone = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly ComboBox m_comboBoxChatState = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly TextBox m_textBoxChatStateMessage = new TextBox { Width = 120 };
        /// <summary>
        /// This order is the order of the chat combo's items: a combo index picks the state at the
        /// same index here, and Array.IndexOf maps a state back to its index.
        /// </summary>
        private static readonly UccXmppPresenceState[] ChatStates = { UccXmppPresenceState.Available, UccXmppPresenceState.DoNotDisturb, UccXmppPresenceState.AppearOffline };
        private UccTelephonyUserState m_ownTelephonyState;
        private string m_connectionStateMessage = string.Empty;
        private bool m_doNotDisturb;
        private bool m_redirectAlways;
        private bool m_updatingPhones;

        public QabOwnPresenceWidget()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = true };
            panel.Controls.AddRange(new Control[] { m_labelName, m_labelState, m_comboBoxPrimaryPhone, m_comboBoxChatState, m_textBoxChatStateMessage });
            Controls.Add(panel);
            Size = new Size(520, 40);
            foreach (UccXmppPresenceState state in ChatStates)
            {
                m_comboBoxChatState.Items.Add(ChatStateName(state));
            }
            m_comboBoxChatState.SelectedIndexChanged += (sender, e) =>
            {
                // The negative-index check covers a cleared selection, which also raises this
                // event.
                if (!m_updatingPhones && m_comboBoxChatState.SelectedIndex >= 0)
                {
                    SetChatState(ChatStates[m_comboBoxChatState.SelectedIndex], m_textBoxChatStateMessage.Text);
                }
            };
            m_textBoxChatStateMessage.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter && ServerConnection != null)
                {
                    // Marks the Enter key as handled so the single-line box does not process it as
                    // an ordinary keystroke.
                    e.SuppressKeyPress = true;
                    // Re-sends the presence the connection currently reports, changing only the
                    // text.
                    SetChatState(ServerConnection.OwnPresenceState, m_textBoxChatStateMessage.Text);
                }
            };
            m_comboBoxPrimaryPhone.SelectedIndexChanged += (sender, e) =>
            {
                // The type pattern also skips a null selection, such as the one left after the
                // items are cleared.
                if (!m_updatingPhones && m_comboBoxPrimaryPhone.SelectedItem is string phoneId)
                {
                    // With no connection, the choice only changes the combo.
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
            // A non-empty connection message replaces the telephony state, and each set flag is
            // appended. Example: with no message, telephony state S and both flags set, the label
            // reads "S, <do-not-disturb text>, <redirect-always text>".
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
            // Set before Clear so that neither the cleared selection nor the new SelectedItem
            // sends SetPrimaryPhoneId back to the server.
            m_updatingPhones = true;
            m_comboBoxPrimaryPhone.Items.Clear();
            foreach (string phoneId in phoneIds)
            {
                m_comboBoxPrimaryPhone.Items.Add(phoneId);
            }
            m_comboBoxPrimaryPhone.SelectedItem = primaryPhoneId;
            m_updatingPhones = false;
        }

        private static string ChatStateName(UccXmppPresenceState state)
        {
            // Any state other than the two listed is named as available.
            switch (state)
            {
                case UccXmppPresenceState.DoNotDisturb:
                    return UccUtils.GetString("PresenceDoNotDisturb");
                case UccXmppPresenceState.AppearOffline:
                    return UccUtils.GetString("PresenceOffline");
                default:
                    return UccUtils.GetString("PresenceAvailable");
            }
        }

        /// <summary>Sets the own chat presence with its text, and keeps both for the next login.</summary>
        private void SetChatState(UccXmppPresenceState state, string message)
        {
            if (ServerConnection == null)
            {
                return;
            }
            // The presence is sent first, so the settings and the combo change only if this call
            // returns.
            ServerConnection.ChatClient.SetOwnPresence(state, Properties.Settings.Default.ChatPresencePriority, message);
            Properties.Settings.Default.LastOwnChatState = (int)state;
            Properties.Settings.Default.LastOwnChatStateMessage = message;
            // Guards the combo handler, which would otherwise call SetChatState again for the
            // index set below. A state not in ChatStates gives index -1, which clears the
            // selection.
            m_updatingPhones = true;
            m_comboBoxChatState.SelectedIndex = System.Array.IndexOf(ChatStates, state);
            m_updatingPhones = false;
        }

        /// <summary>Shows the tray menu with the chat states under the given sub item.</summary>
        public void AddChatStateCollectionAndShowMenu(PopupMenu popupMenu, BarSubItem barSubItemSetChatState, Point position)
        {
            // Cleared first so repeated openings do not pile up duplicate items.
            barSubItemSetChatState.ClearLinks();
            foreach (UccXmppPresenceState state in ChatStates)
            {
                BarButtonItem item = new BarButtonItem(popupMenu.Manager, ChatStateName(state)) { Tag = state };
                // The state comes from the item's Tag, and the text is read from the box at click
                // time, not when the menu was built.
                item.ItemClick += (sender, e) => SetChatState((UccXmppPresenceState)e.Item.Tag, m_textBoxChatStateMessage.Text);
                barSubItemSetChatState.AddItem(item);
            }
            popupMenu.ShowPopup(position);
        }
    }
}
