/*
 * Shows the stored chat history of one contact. ShowHistoryForJabberId fills the upper list with
 * one row per session, tagged with the session object, and selects the first row. That selection
 * raises SelectedIndexChanged, and ShowMessagesOfSelectedSession then fills the lower list with
 * the messages of that session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The chat history panel: the stored sessions of a contact above, newest first; the messages
    /// of the selected session below.
    /// </summary>
    public class WidgetChatHistory : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        /// <summary>
        /// Three columns: the short time, the author and the message text.
        /// </summary>
        private readonly ListView m_listViewMessages = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetChatHistory(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(string.Empty, 400);
            m_listViewMessages.Columns.Add(string.Empty, 60);
            m_listViewMessages.Columns.Add(string.Empty, 120);
            m_listViewMessages.Columns.Add(string.Empty, 400);
            // Any change of the selection refills the lower list, so a cleared selection leaves it
            // empty.
            m_listView.SelectedIndexChanged += (sender, e) => ShowMessagesOfSelectedSession();
            SplitContainer splitContainer = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            splitContainer.Panel1.Controls.Add(m_listView);
            splitContainer.Panel2.Controls.Add(m_listViewMessages);
            Controls.Add(splitContainer);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetChatHistory;

        public void ShowHistoryForJabberId(string jabberId)
        {
            ClearDisplayedChatHistory();
            UccChatHistoryManager history = m_serverConnection.ChatClient.ChatHistoryManager;
            UccChatHistoryBuddy buddy = history.GetChatHistoryBuddyByJabberId(jabberId);
            if (buddy == null)
            {
                return;
            }

            // The whole DateTime range is asked for, so no session is left out by its time.
            List<UccChatHistorySession> sessions = history.GetChatHistorySessionsForBuddy(buddy.BuddyKey, DateTime.MinValue, DateTime.MaxValue, string.Empty);
            // The rows appear in the reverse of the order the manager returns, which puts the
            // newest session first.
            sessions.Reverse();
            foreach (UccChatHistorySession session in sessions)
            {
                // Only the other participants are named, so a session holding just the user shows
                // only its timestamp.
                string participants = string.Join(", ", session.Participants.Where(p => !p.IsSelf).Select(p => p.ToString()));
                m_listView.Items.Add(new ListViewItem(string.Format("{0:g}  {1}", session.Timestamp, participants)) { Tag = session });
            }
            if (m_listView.Items.Count > 0)
            {
                // Selecting the first row raises SelectedIndexChanged, so the newest session's
                // messages appear without a click.
                m_listView.Items[0].Selected = true;
            }
        }

        private void ShowMessagesOfSelectedSession()
        {
            m_listViewMessages.Items.Clear();
            // The pattern match also rejects a row whose Tag is not a session.
            if (m_listView.SelectedItems.Count == 0 || !(m_listView.SelectedItems[0].Tag is UccChatHistorySession session))
            {
                return;
            }

            foreach (UccChatHistoryMessage message in m_serverConnection.ChatClient.ChatHistoryManager.GetChatHistoryMessagesForSession(session.SessionKey))
            {
                // The author is matched by buddy key among the session's participants; a key not
                // found there leaves the author column empty.
                UccChatHistoryBuddy author = session.Participants.FirstOrDefault(p => p.BuddyKey == message.BuddyKey);
                m_listViewMessages.Items.Add(new ListViewItem(new[] { message.Timestamp.ToShortTimeString(), author?.ToString() ?? string.Empty, message.MessageText }));
            }
        }

        /// <summary>
        /// Called at the start of every load, so rows of the previous contact never mix with the
        /// new ones.
        /// </summary>
        public void ClearDisplayedChatHistory()
        {
            m_listView.Items.Clear();
            m_listViewMessages.Items.Clear();
        }
    }
}
