using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The fax panel: the user's sent and received faxes.
    /// </summary>
    public class WidgetFaxList : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetFaxList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListDateTime"), Settings.Default.ColumnWidthFaxListDateTime);
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListName"), Settings.Default.ColumnWidthFaxListName);
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListNumber"), Settings.Default.ColumnWidthFaxListNumber);
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListCalledGroup"), Settings.Default.ColumnWidthFaxListCalledGroup);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetFaxList;

        public void OnUccEvent(UccEventBase uccEvent)
        {
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            Settings.Default.ColumnWidthFaxListDateTime = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthFaxListName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthFaxListNumber = m_listView.Columns[2].Width;
            Settings.Default.ColumnWidthFaxListCalledGroup = m_listView.Columns[3].Width;
        }

        public void ClearDisplayedFaxes()
        {
            m_listView.Items.Clear();
        }

        public void InitializeFaxList()
        {
            m_listView.Items.Clear();
        }
    }
}
