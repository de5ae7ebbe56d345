using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The FMC phones panel: one row a mobile phone of the user.
    /// </summary>
    public class WidgetFmcPhoneList : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetFmcPhoneList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(string.Empty, 400);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetIFmc;

        public void ShowFmcPhones(List<UccFmcPhone> fmcPhones)
        {
            m_listView.Items.Clear();
            foreach (UccFmcPhone fmcPhone in fmcPhones ?? new List<UccFmcPhone>())
            {
                m_listView.Items.Add(fmcPhone.ToString());
            }
        }

        /// <summary>Changes are saved as they are made; nothing waits.</summary>
        public void ForceSavingOfDelayedFmcPhoneChanges()
        {
        }

        public void ClearDisplayedFmcPhones()
        {
            m_listView.Items.Clear();
        }
    }
}
