using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The window part of the quick access bar, with the counters of unseen chat messages and new
    /// voicemails.
    /// </summary>
    public class QabWindowsWidget : XtraUserControl
    {
        private readonly LabelControl m_labelCounters = new LabelControl { AutoSize = true, Dock = DockStyle.Fill };
        private int m_countNewChatMessages;
        private int m_countNewVoicemails;

        public QabWindowsWidget()
        {
            Controls.Add(m_labelCounters);
            Size = new Size(160, 32);
            ShowCounters();
        }

        public int CountNewChatMessages { get => m_countNewChatMessages; set { m_countNewChatMessages = value; ShowCounters(); } }

        public int CountNewVoicemails { get => m_countNewVoicemails; set { m_countNewVoicemails = value; ShowCounters(); } }

        private void ShowCounters()
        {
            m_labelCounters.Text = string.Format(UccUtils.GetString("QabCounters"), m_countNewChatMessages, m_countNewVoicemails);
        }
    }
}
