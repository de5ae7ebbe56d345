using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
    /// <summary>
    /// The small bar at the screen's edge while the own screen or camera is shared in a call: it
    /// names the shared device and the call.
    /// </summary>
    internal class FormScreensharingSidebar : XtraForm
    {
        private readonly Label m_labelPreview = new Label { Dock = DockStyle.Fill };

        internal FormScreensharingSidebar(FormMain mainForm)
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            Owner = mainForm;
            Controls.Add(m_labelPreview);
        }

        internal void ShowExpanded(bool expanded)
        {
            m_labelPreview.Visible = expanded;
        }

        internal void ShowVideoPreview(UccSipVideoDevice videoDevice, UccCall call)
        {
            m_labelPreview.Text = $"{videoDevice.Name}\n{call.PeerName} {call.PeerNumber}";
        }

        internal void StopPreview()
        {
            m_labelPreview.Text = string.Empty;
        }
    }
}
