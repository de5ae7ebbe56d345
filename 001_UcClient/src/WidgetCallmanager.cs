using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NLog;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The call manager panel: one row a call of the user, with its state, peer and duration.
    /// </summary>
    public class WidgetCallmanager : XtraUserControl, InterfaceWidget
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        private readonly ListView m_listViewCalls = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        private readonly Timer m_timerDuration = new Timer { Interval = 1000 };

        public WidgetCallmanager(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
            m_listViewCalls.Columns.Add(UccUtils.GetString("CallManagerColumnState"), 120);
            m_listViewCalls.Columns.Add(UccUtils.GetString("CallManagerColumnPeer"), 200);
            m_listViewCalls.Columns.Add(UccUtils.GetString("CallManagerColumnDuration"), 80);
            Controls.Add(m_listViewCalls);
            m_timerDuration.Tick += (sender, e) => ShowCalls();
            m_timerDuration.Start();
            ShowCalls();
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetCallManager;

        /// <summary>The TLS state of the server link, as the main window reports it.</summary>
        public bool LocalChannelIsEncrypted { get; set; }

        public void OnUccEvent(UccEventBase uccEvent)
        {
            ShowCalls();
        }

        public void OnVideoPanelClosed()
        {
            m_logger.Trace("");
            ShowCalls();
        }

        private void ShowCalls()
        {
            m_listViewCalls.BeginUpdate();
            m_listViewCalls.Items.Clear();
            foreach (UccCall call in m_serverConnection.GetActiveCalls())
            {
                string peer = call.HasPeerName ? $"{call.PeerName} ({call.PeerNumber})" : call.PeerNumber;
                string duration = call.WasConnected ? (DateTime.Now - call.ConnectedTimestamp).ToString(@"hh\:mm\:ss") : string.Empty;
                m_listViewCalls.Items.Add(new ListViewItem(new[] { call.FriendlyCallState, peer, duration }) { Tag = call.UciCallId });
            }
            m_listViewCalls.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_timerDuration.Dispose();
            }
            base.Dispose(disposing);
        }

        public void RemoveAllCalls()
        {
            m_listViewCalls.Items.Clear();
        }
    }
}
