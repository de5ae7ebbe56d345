using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The active redirections in the quick access bar, e.g. "101 → 102". It is handed the whole
    /// list after a login and the changed redirections after that, and keeps the latest of each.
    /// </summary>
    public class QabRedirectionsWidget : XtraUserControl
    {
        private readonly LabelControl m_labelRedirections = new LabelControl { AutoSize = true, Dock = DockStyle.Fill };
        private readonly List<UccRedirectSetting> m_redirections = new List<UccRedirectSetting>();

        public QabRedirectionsWidget()
        {
            Controls.Add(m_labelRedirections);
            Size = new Size(200, 32);
        }

        public void ShowRedirections(List<UccRedirectSetting> redirections)
        {
            foreach (UccRedirectSetting redirection in redirections)
            {
                m_redirections.RemoveAll(shown => shown.RedirectType == redirection.RedirectType
                    && shown.GroupId == redirection.GroupId && shown.CalledNumber == redirection.CalledNumber);
                m_redirections.Add(redirection);
            }
            m_labelRedirections.Text = string.Join(", ", m_redirections.Where(redirection => redirection.IsEnabled)
                .Select(redirection => redirection.CalledNumber + " → " + redirection.Destination));
        }

        public void ClearDisplayedRedirections()
        {
            m_redirections.Clear();
            m_labelRedirections.Text = string.Empty;
        }
    }
}
