/*
 * Lays out four sub-widgets in one non-wrapping row inside a 64-pixel-high bar and forwards setup
 * and visibility to them. The ServerConnection setter passes the current MainForm and BarManager
 * values to the dial and window widgets. MainForm and BarManager must therefore be set before
 * ServerConnection, or those widgets receive null. The redirections widget gets no setup here.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The bar at the top of the main window: own presence, the dial field, the window buttons and
    /// the active redirections, side by side.
    /// </summary>
    public class WidgetQuickAccessBar : XtraUserControl
    {
        private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
        private UccServerConnection m_serverConnection;

        public WidgetQuickAccessBar()
        {
            OwnPresenceWidget = new QabOwnPresenceWidget();
            DialWidget = new QabDialWidget();
            WindowsWidget = new QabWindowsWidget();
            RedirectionsWidget = new QabRedirectionsWidget();
            // The order given here is the left-to-right order on screen.
            m_panel.Controls.AddRange(new Control[] { OwnPresenceWidget, DialWidget, WindowsWidget, RedirectionsWidget });
            Controls.Add(m_panel);
            Height = 64;
        }

        public BarManager BarManager { get; set; }

        public FormMain MainForm { get; set; }

        public UccServerConnection ServerConnection
        {
            get => m_serverConnection;
            set
            {
                m_serverConnection = value;
                OwnPresenceWidget.ServerConnection = value;
                DialWidget.Initialize(value, MainForm, BarManager);
                WindowsWidget.Initialize(MainForm);
            }
        }

        public QabOwnPresenceWidget OwnPresenceWidget { get; }

        public QabDialWidget DialWidget { get; }

        public QabWindowsWidget WindowsWidget { get; }

        public QabRedirectionsWidget RedirectionsWidget { get; }

        public bool WidgetDialVisible { get => DialWidget.Visible; set => DialWidget.Visible = value; }

        public bool WidgetWindowsVisible { get => WindowsWidget.Visible; set => WindowsWidget.Visible = value; }

        public bool WidgetRedirectionsVisible { get => RedirectionsWidget.Visible; set => RedirectionsWidget.Visible = value; }

        /// <summary>The bar has no logo of its own; the flag is kept for the settings.</summary>
        public bool WidgetLogoVisible { get; set; }

        public Size GetMinimumSize()
        {
            // Only the presence and dial widths count toward the minimum; the height is the bar's
            // own.
            return new Size(OwnPresenceWidget.Width + DialWidget.Width, Height);
        }

        public void CalculateLayout()
        {
            m_panel.PerformLayout();
        }

        public void ApplySkin()
        {
            Invalidate(true);
        }

        internal void CloseDropDownList()
        {
            DialWidget.CloseDropDownList();
        }
    }
}
