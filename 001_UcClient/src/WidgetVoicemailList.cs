using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The voicemail panel: the messages of the user's mailboxes.
    /// </summary>
    public class WidgetVoicemailList : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetVoicemailList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListDateTime"), Settings.Default.ColumnWidthVoicemailListDateTime);
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListName"), Settings.Default.ColumnWidthVoicemailListName);
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListNumber"), Settings.Default.ColumnWidthVoicemailListNumber);
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListDuration"), Settings.Default.ColumnWidthVoicemailListDuration);
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListCalledGroup"), Settings.Default.ColumnWidthVoicemailListCalledGroup);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetVoicemailList;

        public void OnUccEvent(UccEventBase uccEvent)
        {
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            Settings.Default.ColumnWidthVoicemailListDateTime = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthVoicemailListName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthVoicemailListNumber = m_listView.Columns[2].Width;
            Settings.Default.ColumnWidthVoicemailListDuration = m_listView.Columns[3].Width;
            Settings.Default.ColumnWidthVoicemailListCalledGroup = m_listView.Columns[4].Width;
        }

        public void ClearDisplayedVoicemailsAndRecordings()
        {
            m_listView.Items.Clear();
        }

        public void InitializeVoicemailList()
        {
            m_listView.Items.Clear();
        }
    }
}
