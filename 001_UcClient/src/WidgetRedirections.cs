using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The redirections panel: one row a redirection of the user.
    /// </summary>
    public class WidgetRedirections : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetRedirections(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(string.Empty, 400);
            Controls.Add(m_listView);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetRedirections;

        public void ShowRedirections(List<UccRedirectSetting> redirections)
        {
            m_listView.Items.Clear();
            foreach (UccRedirectSetting redirection in redirections)
            {
                m_listView.Items.Add(redirection.ToString());
            }
        }

        public void ClearDisplayedRedirections()
        {
            m_listView.Items.Clear();
        }
    }
}
