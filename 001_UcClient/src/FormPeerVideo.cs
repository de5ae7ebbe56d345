using System.Drawing;
using DevExpress.XtraEditors;

namespace UcClient
{
    /// <summary>
    /// The window of a video call's peer video; its caption names the peer.
    /// </summary>
    internal class FormPeerVideo : XtraForm
    {
        private readonly FormMain m_mainForm;

        internal FormPeerVideo(FormMain mainForm)
        {
            m_mainForm = mainForm;
            FormClosing += (sender, e) =>
            {
                e.Cancel = true;
                Hide();
                m_mainForm.OnVideoPanelClosed();
            };
        }

        internal void ShowVideo(int hWndVideo, int width, int height, string jabberIdPeer)
        {
            Text = jabberIdPeer;
            ClientSize = new Size(width, height);
        }

        internal void CleanUp()
        {
            Text = string.Empty;
        }
    }
}
