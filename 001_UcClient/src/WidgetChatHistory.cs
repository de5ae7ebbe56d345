using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The chat history panel: the stored sessions of a contact.
    /// </summary>
    public class WidgetChatHistory : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetChatHistory(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(string.Empty, 400);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetChatHistory;

        public void ShowHistoryForJabberId(string jabberId)
        {
        }

        public void ClearDisplayedChatHistory()
        {
            m_listView.Items.Clear();
        }
    }
}
