// Stands in for DevExpress (DevExpress.XtraTab: tab control and tab pages), built on the
// System.Windows.Forms TabControl. Only what the client calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTab.ViewInfo;

namespace DevExpress.XtraTab
{
    public enum ClosePageButtonShowMode { Default, InActiveTabPageHeaderAndOnMouseHover }

    [Flags]
    public enum TabButtons { Prev = 1, Next = 2 }

    public enum TabButtonShowMode { Default, WhenNeeded }

    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    public delegate void TabPageChangingEventHandler(object sender, TabPageChangingEventArgs e);

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page)
        {
            PrevPage = prevPage;
            Page = page;
        }

        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }

    public class TabPageChangingEventArgs : TabPageChangedEventArgs
    {
        public TabPageChangingEventArgs(XtraTabPage prevPage, XtraTabPage page) : base(prevPage, page) { }

        public bool Cancel { get; set; }
    }

    public class XtraTabPage : TabPage
    {
        public DefaultBoolean ShowCloseButton { get; set; } = DefaultBoolean.Default;
    }

    public class XtraTabPageCollection : IEnumerable
    {
        private readonly TabControl.TabPageCollection m_pages;

        internal XtraTabPageCollection(TabControl.TabPageCollection pages) => m_pages = pages;

        public int Count => m_pages.Count;

        public void Add(XtraTabPage page) => m_pages.Add(page);

        public XtraTabPage Add(string text)
        {
            var page = new XtraTabPage { Text = text };
            m_pages.Add(page);
            return page;
        }

        public void Remove(XtraTabPage page) => m_pages.Remove(page);

        public bool Contains(XtraTabPage page) => page != null && m_pages.Contains(page);

        public void Clear() => m_pages.Clear();

        public IEnumerator GetEnumerator() => m_pages.GetEnumerator();
    }

    public class PageAppearance
    {
        public AppearanceObject Header { get; } = new AppearanceObject();
    }

    /// <summary>
    /// A TabControl of XtraTabPages. It raises SelectedPageChanging (cancelable) and
    /// SelectedPageChanged, and draws a close mark on pages that show a close button; clicking the
    /// mark raises CloseButtonClick with a ClosePageButtonEventArgs.
    /// </summary>
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        private const int CloseMarkWidth = 16;
        private XtraTabPage m_selectedPage;
        private int m_hotIndex = -1;
        private DefaultBoolean m_multiLine = DefaultBoolean.Default;
        private DefaultBoolean m_headerAutoFill = DefaultBoolean.Default;
        private int m_tabPageWidth;

        public event TabPageChangedEventHandler SelectedPageChanged;
        public event TabPageChangingEventHandler SelectedPageChanging;
        public event EventHandler CloseButtonClick;

        public XtraTabControl()
        {
            TabPages = new XtraTabPageCollection(base.TabPages);
            DrawMode = TabDrawMode.OwnerDrawFixed;
            Padding = new Point(CloseMarkWidth, 3);
            Appearance.Bind(this);
        }

        public new XtraTabPageCollection TabPages { get; }
        public new AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// Header is kept in this stub but never applied to the tab headers, unlike DevExpress,
        /// where it sets the headers' font and colours.
        /// </summary>
        public PageAppearance AppearancePage { get; } = new PageAppearance();
        public ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }
        /// <summary>
        /// HeaderButtons and HeaderButtonsShowMode are only stored in this stub, whereas in
        /// DevExpress they decide which header buttons, such as previous and next, the control
        /// shows and when.
        /// </summary>
        public TabButtons HeaderButtons { get; set; }
        public TabButtonShowMode HeaderButtonsShowMode { get; set; }

        /// <summary>The name of the look the headers are painted in; WinForms paints its own tabs.</summary>
        public string PaintStyleName { get; set; }

        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set => SelectedTab = value;
        }

        public int SelectedTabPageIndex
        {
            get => SelectedIndex;
            set => SelectedIndex = value;
        }

        public DefaultBoolean MultiLine
        {
            get => m_multiLine;
            set { m_multiLine = value; Multiline = value == DefaultBoolean.True; }
        }

        public DefaultBoolean HeaderAutoFill
        {
            get => m_headerAutoFill;
            set { m_headerAutoFill = value; UpdateSizeMode(); }
        }

        /// <summary>A fixed header width in pixels; 0 sizes each header to its text.</summary>
        public int TabPageWidth
        {
            get => m_tabPageWidth;
            set { m_tabPageWidth = value; UpdateSizeMode(); }
        }

        private void UpdateSizeMode()
        {
            if (m_tabPageWidth > 0)
            {
                SizeMode = TabSizeMode.Fixed;
                ItemSize = new Size(m_tabPageWidth, ItemSize.Height);
            }
            else
            {
                SizeMode = m_headerAutoFill == DefaultBoolean.True ? TabSizeMode.FillToRight : TabSizeMode.Normal;
            }
        }

        /// <summary>
        /// A page asks for a close button with ShowCloseButton True, or leaves it to a show mode
        /// other than Default. The button shows on the selected page and on the page under the mouse.
        /// </summary>
        private bool HasCloseButton(int index)
        {
            var page = (XtraTabPage) base.TabPages[index];
            bool wanted = page.ShowCloseButton == DefaultBoolean.True
                || page.ShowCloseButton == DefaultBoolean.Default && ClosePageButtonShowMode != ClosePageButtonShowMode.Default;
            return wanted && (index == SelectedIndex || index == m_hotIndex);
        }

        private static Rectangle CloseMarkBounds(Rectangle header) =>
            new Rectangle(header.Right - CloseMarkWidth - 2, header.Top, CloseMarkWidth, header.Height);

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var page = (XtraTabPage) base.TabPages[e.Index];
            Rectangle textBounds = e.Bounds;
            if (HasCloseButton(e.Index))
            {
                Rectangle closeBounds = CloseMarkBounds(e.Bounds);
                textBounds.Width -= closeBounds.Width;
                TextRenderer.DrawText(e.Graphics, "\u00d7", Font, closeBounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            TextRenderer.DrawText(e.Graphics, page.Text, Font, textBounds, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            base.OnDrawItem(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
                return;
            for (int i = 0; i < base.TabPages.Count; i++)
            {
                if (HasCloseButton(i) && CloseMarkBounds(GetTabRect(i)).Contains(e.Location))
                {
                    CloseButtonClick?.Invoke(this, new ClosePageButtonEventArgs((XtraTabPage) base.TabPages[i]));
                    return;
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int hotIndex = -1;
            for (int i = 0; i < base.TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(e.Location))
                    hotIndex = i;
            }
            if (hotIndex != m_hotIndex)
            {
                m_hotIndex = hotIndex;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_hotIndex = -1;
            Invalidate();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            m_selectedPage = m_selectedPage ?? SelectedTabPage;
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            if (e.Cancel || e.TabPage == m_selectedPage)
                return;
            var args = new TabPageChangingEventArgs(m_selectedPage, e.TabPage as XtraTabPage);
            SelectedPageChanging?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            XtraTabPage prevPage = m_selectedPage;
            m_selectedPage = SelectedTabPage;
            if (prevPage != m_selectedPage)
                SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(prevPage, m_selectedPage));
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}

namespace DevExpress.XtraTab.ViewInfo
{
    public class PageEventArgs : EventArgs
    {
        public PageEventArgs(XtraTabPage page) => Page = page;

        public XtraTabPage Page { get; }
    }

    public class ClosePageButtonEventArgs : PageEventArgs
    {
        public ClosePageButtonEventArgs(XtraTabPage page) : base(page) { }
    }
}
