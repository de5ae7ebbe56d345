using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The active redirections in the quick access bar.
    /// </summary>
    public class QabRedirectionsWidget : XtraUserControl
    {
        private readonly LabelControl m_labelRedirections = new LabelControl { AutoSize = true, Dock = DockStyle.Fill };

        public QabRedirectionsWidget()
        {
            Controls.Add(m_labelRedirections);
            Size = new Size(200, 32);
        }

        public void ShowRedirections(List<UccRedirectSetting> redirections)
        {
            m_labelRedirections.Text = string.Join(", ", redirections.Select(redirection => redirection.ToString()));
        }

        public void ClearDisplayedRedirections()
        {
            m_labelRedirections.Text = string.Empty;
        }
    }
}
