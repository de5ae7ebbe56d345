using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The call list panel: the user's calls with direction, peer and time.
    /// </summary>
    public class WidgetCallList : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetCallList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListDateTime"), Settings.Default.ColumnWidthCallerListDateTime);
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListName"), Settings.Default.ColumnWidthCallerListName);
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListNumber"), Settings.Default.ColumnWidthCallerListNumber);
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListDuration"), Settings.Default.ColumnWidthCallerListDuration);
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListOwnNumber"), Settings.Default.ColumnWidthCallerListOwnNumber);
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListCalledGroup"), Settings.Default.ColumnWidthCallerListCalledGroup);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetCallList;

        public void OnUccEvent(UccEventBase uccEvent)
        {
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            Settings.Default.ColumnWidthCallerListDateTime = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthCallerListName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthCallerListNumber = m_listView.Columns[2].Width;
            Settings.Default.ColumnWidthCallerListDuration = m_listView.Columns[3].Width;
            Settings.Default.ColumnWidthCallerListOwnNumber = m_listView.Columns[4].Width;
            Settings.Default.ColumnWidthCallerListCalledGroup = m_listView.Columns[5].Width;
        }

        public void ClearDisplayedCallList()
        {
            m_listView.Items.Clear();
        }

        public void InitializeCallList()
        {
            m_listView.Items.Clear();
        }
    }
}
