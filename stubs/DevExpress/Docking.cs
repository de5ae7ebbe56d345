// Stands in for DevExpress (DevExpress.XtraBars.Docking: dock panels and their containers, and the
// docking painter hooks), built on System.Windows.Forms panels. Only what the client calls.
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Styles;

namespace DevExpress.XtraBars.Docking
{
    public enum DockVisibility { Visible, Hidden }

    /// <summary>The client area of a dock panel; widgets are put into it.</summary>
    public class ControlContainer : Panel
    {
        public DockPanel Panel => Parent as DockPanel;
    }

    /// <summary>
    /// A panel with a ControlContainer filling it. Panels nested in a panel are its children; a
    /// tabbed parent shows only its active child. A panel that sits directly on a form owned by
    /// another form floats, and that form is its FloatForm.
    /// </summary>
    public class DockPanel : Panel
    {
        private DockVisibility m_visibility = DockVisibility.Visible;
        private bool m_tabbed;
        private DockPanel m_activeChild;

        public DockPanel()
        {
            ControlContainer = new ControlContainer { Dock = DockStyle.Fill };
            Controls.Add(ControlContainer);
        }

        public ControlContainer ControlContainer { get; }

        public DockPanel ParentPanel => Parent as DockPanel;

        public Form FloatForm => Parent is Form form && form.Owner != null ? form : null;

        public DockVisibility Visibility
        {
            get => m_visibility;
            set { m_visibility = value; Visible = value != DockVisibility.Hidden; }
        }

        public bool Tabbed
        {
            get => m_tabbed;
            set { m_tabbed = value; ShowActiveChild(); }
        }

        public DockPanel ActiveChild
        {
            get => m_activeChild;
            set { m_activeChild = value; ShowActiveChild(); }
        }

        private void ShowActiveChild()
        {
            if (!m_tabbed || m_activeChild == null)
                return;
            foreach (Control control in Controls)
            {
                if (control is DockPanel child)
                    child.Visible = child == m_activeChild && child.Visibility != DockVisibility.Hidden;
            }
            m_activeChild.BringToFront();
        }
    }
}

namespace DevExpress.XtraBars.Styles
{
    /// <summary>The skin paint style a docking painter is made for.</summary>
    public class SkinBarManagerPaintStyle
    {
    }
}

namespace DevExpress.XtraBars.Docking.Paint
{
    public class DrawTabArgs
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class DrawTabPanelArgs
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    /// <summary>
    /// Hooks for painting dock panel tabs with a skin. WinForms panels paint themselves, so the
    /// hooks have nothing of their own to draw.
    /// </summary>
    public class DockElementsSkinPainter
    {
        public DockElementsSkinPainter(SkinBarManagerPaintStyle paintStyle) { }

        protected virtual void DrawActiveTab(DrawTabArgs tabArgs) { }

        public virtual void DrawTabPanel(DrawTabPanelArgs args) { }
    }
}
