/*
 * Shows a call peer's video in a reusable window and forwards the mouse to that peer while the
 * peer offers remote control. ShowVideo records the peer's id and video size and fits the window
 * to it. CleanUp clears the id, which stops forwarding. Each mouse move, press or release goes
 * through SendToPeer, which sends only when an id is set and the remote control adapter reports an
 * offer from that peer. Coordinates are scaled from the client size to the video size.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The window of a video call's peer video; its caption names the peer. While the peer offers
    /// its desktop for remote control, the mouse in this window controls the peer's desktop: the
    /// moves and clicks go to the peer over XMPP, scaled to the size of its video.
    /// </summary>
    internal class FormPeerVideo : XtraForm
    {
        private readonly FormMain m_mainForm;
        private string m_jabberIdPeer;
        private Size m_videoSize;

        internal FormPeerVideo(FormMain mainForm)
        {
            m_mainForm = mainForm;
            FormClosing += (sender, e) =>
            {
                // Cancelling the close keeps the form alive so it can be shown again, and closing
                // only hides it.
                e.Cancel = true;
                Hide();
                m_mainForm.OnVideoPanelClosed();
            };
            MouseMove += (sender, e) => SendToPeer(e, chatClient => chatClient.SendMouseMoveEvent(m_jabberIdPeer, PeerX(e), PeerY(e)));
            MouseDown += (sender, e) => SendToPeer(e, chatClient => chatClient.SendMouseButtonEvent(m_jabberIdPeer, PeerX(e), PeerY(e), PeerButton(e), true));
            MouseUp += (sender, e) => SendToPeer(e, chatClient => chatClient.SendMouseButtonEvent(m_jabberIdPeer, PeerX(e), PeerY(e), PeerButton(e), false));
        }

        internal void ShowVideo(int hWndVideo, int width, int height, string jabberIdPeer)
        {
            Text = jabberIdPeer;
            m_jabberIdPeer = jabberIdPeer;
            m_videoSize = new Size(width, height);
            ClientSize = m_videoSize;
        }

        internal void CleanUp()
        {
            Text = string.Empty;
            m_jabberIdPeer = null;
        }

        private void SendToPeer(MouseEventArgs e, System.Action<UccChatClient> send)
        {
            UccServerConnection serverConnection = m_mainForm.ServerConnection;
            if (m_jabberIdPeer != null && serverConnection.RemoteControlAdapter.IsRemoteControlOfferedByPeer(m_jabberIdPeer))
            {
                send(serverConnection.ChatClient);
            }
        }

        /// <summary>
        /// Scales by video size over client size. For example, a 1280-wide video in a 640-wide
        /// window turns X 100 into 200. A zero width keeps X unscaled instead of dividing by zero.
        /// </summary>
        private int PeerX(MouseEventArgs e) => ClientSize.Width == 0 ? e.X : e.X * m_videoSize.Width / ClientSize.Width;

        private int PeerY(MouseEventArgs e) => ClientSize.Height == 0 ? e.Y : e.Y * m_videoSize.Height / ClientSize.Height;

        private static UccMouseButton PeerButton(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Right:
                    return UccMouseButton.UccMouseButtonRight;
                case MouseButtons.Middle:
                    return UccMouseButton.UccMouseButtonMiddle;
                // The left button and any other button, such as the extra X buttons, are sent as
                // the left button.
                default:
                    return UccMouseButton.UccMouseButtonLeft;
            }
        }
    }
}
