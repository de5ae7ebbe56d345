using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The function keys panel: the user's function keys with their busy lamps.
    /// </summary>
    public class WidgetFunctionKeys : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        private readonly FlowLayoutPanel m_panelKeys = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };

        public WidgetFunctionKeys(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
            Controls.Add(m_panelKeys);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetFunctionKeys;

        public void OnUccEvent(UccEventBase uccEvent)
        {
        }

        public void RefreshBlfs()
        {
            m_panelKeys.Refresh();
        }

        public void ClearFunctionKeysAndResetSearch()
        {
            m_panelKeys.Controls.Clear();
        }

        public void ShowAllBlfsAsOffline()
        {
            m_panelKeys.Refresh();
        }
    }
}
