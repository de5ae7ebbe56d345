using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraTab;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The redirections panel: one tab a redirection type (always, busy, no answer), one row on it
    /// for the user's own number and one for each of the user's groups. A row's accepted change is
    /// saved to the server at once; the server's answer comes back through ShowRedirections.
    /// </summary>
    public class WidgetRedirections : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly BarManager m_barManager;
        private readonly FormMain m_mainForm;
        private readonly DXErrorProvider m_errorProvider = new DXErrorProvider();
        private readonly XtraTabControl m_tabControl = new XtraTabControl { Dock = DockStyle.Fill };
        private readonly Dictionary<UccRedirectSettingType, FlowLayoutPanel> m_rowPanels = new Dictionary<UccRedirectSettingType, FlowLayoutPanel>();

        public WidgetRedirections(UccServerConnection serverConnection, BarManager barManager, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_barManager = barManager;
            m_mainForm = mainForm;
            AddTab(UccRedirectSettingType.UCCRedirectSettingAlways, "RedirectionsTabAlways");
            AddTab(UccRedirectSettingType.UCCRedirectSettingBusy, "RedirectionsTabBusy");
            AddTab(UccRedirectSettingType.UCCRedirectSettingNoAnswer, "RedirectionsTabNoAnswer");
            if (Settings.Default.RedirectionsListTabIndex >= 0 && Settings.Default.RedirectionsListTabIndex < m_tabControl.TabPages.Count)
            {
                m_tabControl.SelectedTabPageIndex = Settings.Default.RedirectionsListTabIndex;
            }
            m_tabControl.SelectedPageChanged += (sender, e) => Settings.Default.RedirectionsListTabIndex = m_tabControl.SelectedTabPageIndex;
            Controls.Add(m_tabControl);
            ShowRedirections(m_serverConnection.Redirections.GetCachedRedirectSettings());
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetRedirections;

        private void AddTab(UccRedirectSettingType redirectType, string textKey)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            var page = new XtraTabPage { Text = UccUtils.GetString(textKey) };
            page.Controls.Add(panel);
            m_tabControl.TabPages.Add(page);
            m_rowPanels[redirectType] = panel;
        }

        /// <summary>
        /// Shows the redirections given: the whole list after a login, or the ones the server
        /// reports changed. A row of the same type, group and called number takes the new setting;
        /// others get a new row.
        /// </summary>
        public void ShowRedirections(List<UccRedirectSetting> redirections)
        {
            foreach (UccRedirectSetting redirection in redirections)
            {
                FlowLayoutPanel panel = m_rowPanels[redirection.RedirectType];
                WidgetRedirectionItem row = panel.Controls.OfType<WidgetRedirectionItem>().FirstOrDefault(item =>
                    item.Redirection.GroupId == redirection.GroupId && item.Redirection.CalledNumber == redirection.CalledNumber);
                if (row == null)
                {
                    row = new WidgetRedirectionItem(m_serverConnection, m_barManager, m_mainForm, m_errorProvider);
                    row.EvenRow = panel.Controls.Count % 2 == 0;
                    row.RedirectionChanged += OnRedirectionChanged;
                    panel.Controls.Add(row);
                }
                // The voicemail destination offers the user's mailboxes.
                if (redirection.Mailboxes.Count == 0)
                {
                    redirection.Mailboxes = m_serverConnection.PhoneClient.GetMailboxes();
                }
                row.Redirection = redirection;
            }
        }

        private void OnRedirectionChanged(object sender, System.EventArgs e)
        {
            m_serverConnection.Redirections.SetRedirectSetting(new UccRedirectSetting(((RedirectionChangedArgs)e).Redirection));
        }

        public void ClearDisplayedRedirections()
        {
            foreach (FlowLayoutPanel panel in m_rowPanels.Values)
            {
                foreach (WidgetRedirectionItem row in panel.Controls.OfType<WidgetRedirectionItem>().ToList())
                {
                    row.RedirectionChanged -= OnRedirectionChanged;
                    row.CleanUp();
                    row.Dispose();
                }
            }
        }
    }
}
