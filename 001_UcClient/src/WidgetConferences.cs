using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The managed conferences panel: the user's conference rooms.
    /// </summary>
    public class WidgetConferences : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetConferences(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(string.Empty, 400);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetConferences;

        public void ClearDisplayedConferences()
        {
            m_listView.Items.Clear();
        }
    }
}
