/*
 * Lists the chat rooms the server reports when the form loads, and joins the selected one by
 * button or double-click, or creates a room from the typed name. Both paths count as successful
 * when the call returns a non-empty session id, and then close the dialog with OK. An empty id
 * leaves the dialog open with no message. Rooms that carry a roster group name go through the
 * server connection's roster-group call instead of the chat client.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The chat rooms: the persistent rooms of the server and of the roster groups to join, or a
    /// new room by name. A joined room opens as a session in the chat panel; closing its tab
    /// leaves it, dropping a contact on it invites the contact.
    /// </summary>
    public class FormChatRooms : XtraForm
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListBox m_listBoxRooms = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly TextBox m_textBoxName = new TextBox { Dock = DockStyle.Fill };
        private readonly Button m_buttonJoin = new Button { AutoSize = true };
        private readonly Button m_buttonCreate = new Button { AutoSize = true };

        public FormChatRooms(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            Text = UccUtils.GetString("ChatRoomsTitle");
            m_buttonJoin.Text = UccUtils.GetString("ChatRoomsJoin");
            m_buttonCreate.Text = UccUtils.GetString("ChatRoomsCreate");
            Size = new Size(360, 320);
            StartPosition = FormStartPosition.CenterParent;

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { m_buttonCreate, m_buttonJoin });
            // The panel is one text line high, so the Fill-docked text box inside it keeps a
            // single-line height.
            Panel namePanel = new Panel { Dock = DockStyle.Bottom, Height = m_textBoxName.PreferredHeight };
            namePanel.Controls.Add(m_textBoxName);
            // Docking runs in the reverse order of adding. The buttons take the bottom edge first,
            // the name panel sits above them, and the list, added first, fills what is left.
            Controls.Add(m_listBoxRooms);
            Controls.Add(namePanel);
            Controls.Add(buttons);

            m_buttonJoin.Click += (sender, e) => JoinSelectedRoom();
            m_buttonCreate.Click += (sender, e) => CreateRoom();
            m_listBoxRooms.DoubleClick += (sender, e) => JoinSelectedRoom();
            // Rooms are fetched once, when the form loads, not in the constructor. A new form
            // therefore shows a fresh list.
            Load += (sender, e) => m_listBoxRooms.Items.AddRange(m_serverConnection.ChatClient.GetPersistentMultiUserChatRooms().ToArray());
        }

        private void JoinSelectedRoom()
        {
            // With nothing selected, or an item that is not a room info, the call does nothing.
            if (!(m_listBoxRooms.SelectedItem is UccChatRoomInfo room))
            {
                return;
            }
            // A non-empty RosterGroupName chooses the roster-group path. Otherwise the user id
            // taken from the room's JabberId and the room's name go to the chat client with false
            // as the last argument, where CreateRoom passes true.
            string sessionId = room.RosterGroupName.Length > 0
                ? m_serverConnection.CreateOrJoinPersistentMultiUserChatForRosterGroup(room.RosterGroupName)
                : m_serverConnection.ChatClient.CreateOrJoinPersistentMultiUserChat(UccUtils.GetUserIdFromJabberId(room.JabberId), room.Name, false);
            if (sessionId.Length > 0)
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void CreateRoom()
        {
            // The name is trimmed, so a blank or whitespace-only name does nothing. The same name
            // is passed as both the first and the second argument.
            string name = m_textBoxName.Text.Trim();
            if (name.Length == 0)
            {
                return;
            }
            if (m_serverConnection.ChatClient.CreateOrJoinPersistentMultiUserChat(name, name, true).Length > 0)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
