/*
 * Builds a one-line dial bar from a text field, a dial button and an arrow button in a
 * non-wrapping row. Enter in the field or the dial button places a call to the trimmed text over
 * the server connection. The arrow button opens a menu of the user's phones, and the chosen phone
 * places the call. Initialize must run first: both paths do nothing while ServerConnection is
 * null. Initialize also attaches the contact search, whose picked number is written into the field
 * and dialled at once.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The dial field of the quick access bar: a number typed in is dialled with Enter or the dial
    /// button; for a name, the contact search offers the numbers it finds and a picked one is
    /// dialled. The arrow button lists the user's phones to dial the field's number with.
    /// </summary>
    public class QabDialWidget : XtraUserControl
    {
        private readonly TextEdit m_textEditDial = new TextEdit { Width = 160 };
        private readonly Button m_buttonDial = new Button { AutoSize = true };
        private readonly Button m_buttonDialWith = new Button { Text = "\u25BE", Width = 24 };
        private readonly ContextMenuStrip m_menuPhones = new ContextMenuStrip();
        /// <summary>
        /// Created only when Initialize gets a connection; while it stays null the field has no
        /// contact search.
        /// </summary>
        private ContactSearchController m_contactSearchController;

        public QabDialWidget()
        {
            m_buttonDial.Text = UccUtils.GetString("ButtonDial");
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            panel.Controls.AddRange(new Control[] { m_textEditDial, m_buttonDial, m_buttonDialWith });
            Controls.Add(panel);
            Size = new Size(290, 32);
            m_buttonDial.Click += (sender, e) => Dial();
            m_buttonDialWith.Click += (sender, e) => ShowPhones();
            m_textEditDial.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    Dial();
                }
            };
        }

        internal UccServerConnection ServerConnection { get; private set; }

        internal void Initialize(UccServerConnection serverConnection, FormMain mainForm, BarManager barManager)
        {
            ServerConnection = serverConnection;
            // A null connection is still stored, which turns Dial and ShowPhones into no-ops.
            if (serverConnection == null)
            {
                return;
            }
            m_contactSearchController = new ContactSearchController(this, m_textEditDial, serverConnection, mainForm, barManager, null, ContactSearchUseCase.ContactSearchChoosePhoneNumber);
            m_contactSearchController.MenuItemClickEventHandler += (sender, e) =>
            {
                // The search menu item's Tag carries the picked number. Writing it into the field
                // first lets Dial handle it the same way as typed input: trim, call, clear.
                m_textEditDial.Text = (string)((ItemClickEventArgs)e).Item.Tag;
                Dial();
            };
        }

        private void Dial()
        {
            string number = m_textEditDial.Text.Trim();
            // Whitespace-only input trims to an empty string and places no call.
            if (number.Length == 0 || ServerConnection == null)
            {
                return;
            }
            ServerConnection.PlaceCallEx(number, UccPhoneNumberSource.IsUserInput, true);
            // The field is cleared only after PlaceCallEx returns, so a call that throws leaves
            // the typed number in place.
            m_textEditDial.Text = string.Empty;
        }

        /// <summary>One item a phone of the user; it dials the field's number with that phone.</summary>
        private void ShowPhones()
        {
            string number = m_textEditDial.Text.Trim();
            if (number.Length == 0 || ServerConnection == null)
            {
                return;
            }
            // Rebuilt on each opening so the list follows the phones the client reports at that
            // moment.
            m_menuPhones.Items.Clear();
            string softPhoneId = ServerConnection.PhoneClient.SipDeviceNameWithPrefix;
            foreach (string phoneId in ServerConnection.PhoneClient.GetPhoneIds())
            {
                // The soft phone is the entry whose id equals the SIP device name. It is shown
                // with the localised soft-phone name and its id in brackets; every other phone is
                // shown by its bare id.
                string caption = phoneId == softPhoneId ? UccUtils.GetString("FriendlyNameSoftPhone") + " (" + phoneId + ")" : phoneId;
                ToolStripItem item = m_menuPhones.Items.Add(caption);
                // The number is fixed into the item when the menu is built, so editing the field
                // while the menu is open does not change what gets dialled.
                item.Tag = new PaceCallMenuItemData(number, phoneId);
                item.Click += (sender, e) =>
                {
                    PaceCallMenuItemData callData = (PaceCallMenuItemData)((ToolStripItem)sender).Tag;
                    ServerConnection.PlaceCallWithPhoneEx(callData.PhoneNumber, callData.PhoneId, UccPhoneNumberSource.IsUserInput, true);
                    m_textEditDial.Text = string.Empty;
                };
            }
            // Opens the menu directly under the arrow button, at its left edge.
            m_menuPhones.Show(m_buttonDialWith, new Point(0, m_buttonDialWith.Height));
        }

        public void SetFocusToEditField()
        {
            m_textEditDial.Focus();
        }

        internal void CloseDropDownList()
        {
            m_menuPhones.Close();
        }
    }
}
