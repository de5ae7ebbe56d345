using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
    /// <summary>
    /// The small bar at the screen's edge while the own screen or camera is shared in a call: it
    /// names the shared device and the call. While a screen is shared, its button lets the peer
    /// control this desktop (the offer goes to the peer over XMPP).
    /// </summary>
    internal class FormScreensharingSidebar : XtraForm
    {
        private readonly Label m_labelPreview = new Label { Dock = DockStyle.Fill };
        private readonly Button m_buttonRemoteControl = new Button { Dock = DockStyle.Bottom, Text = UccUtils.GetString("ScreensharingButtonRemoteControl") };
        private readonly FormMain m_mainForm;
        private UccCall m_call;

        internal FormScreensharingSidebar(FormMain mainForm)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            Owner = mainForm;
            m_mainForm = mainForm;
            Controls.Add(m_labelPreview);
            Controls.Add(m_buttonRemoteControl);
            m_buttonRemoteControl.Click += (sender, e) => m_mainForm.ServerConnection.RemoteControlAdapter.EnableRemoteControlByPeer(m_call.PeerJabberId);
        }

        internal void ShowExpanded(bool expanded)
        {
            m_labelPreview.Visible = expanded;
        }

        internal void ShowVideoPreview(UccSipVideoDevice videoDevice, UccCall call)
        {
            m_labelPreview.Text = $"{videoDevice.Name}\n{call.PeerName} {call.PeerNumber}";
            m_call = call;
            m_buttonRemoteControl.Visible = videoDevice.IsScreenCaptureDevice;
        }

        internal void StopPreview()
        {
            m_labelPreview.Text = string.Empty;
        }
    }
}
