using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The address book panel: the contacts the server's address book finds.
    /// </summary>
    public class WidgetAddressbook : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetAddressbook(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
            m_listView.Columns.Add(UccUtils.GetString("ColumnAddressbookFirstName"), Settings.Default.ColumnWidthAddressbookFirstName);
            m_listView.Columns.Add(UccUtils.GetString("ColumnAddressbookLastName"), Settings.Default.ColumnWidthAddressbookLastName);
            m_listView.Columns.Add(UccUtils.GetString("ColumnAddressbookThirdColumn"), Settings.Default.ColumnWidthAddressbookThirdColumn);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetAddressbook;

        public void ReloadAddressbook()
        {
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            Settings.Default.ColumnWidthAddressbookFirstName = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthAddressbookLastName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthAddressbookThirdColumn = m_listView.Columns[2].Width;
        }

        public void ClearAddressbook()
        {
            m_listView.Items.Clear();
        }
    }
}
