// Stands in for DevExpress (DevExpress.XtraBars: bar manager, bars, bar items, links and popup
// menus), built on System.Windows.Forms tool strips. Only what the client calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Controls;
using DevExpress.XtraBars.ViewInfo;

namespace DevExpress.XtraBars
{
    /// <summary>
    /// Only two of DevExpress's dock styles are defined here; there is no None, Left, Right or
    /// Standalone, so a bar can only dock at the top or the bottom of the form.
    /// </summary>
    public enum BarDockStyle { Top, Bottom }

    [Flags]
    public enum BarCanDockStyle { Bottom = 1 }

    /// <summary>
    /// DevExpress's OnlyInCustomizing and OnlyInRuntime values are missing from this stub.
    /// </summary>
    public enum BarItemVisibility { Always, Never }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) => Item = item;

        public BarItem Item { get; }
    }

    /// <summary>A collection that can be filled from a designer array and reports each added entry.</summary>
    public class BarCollection<T> : Collection<T>
    {
        private readonly Action<T> m_onAdd;

        internal BarCollection(Action<T> onAdd) => m_onAdd = onAdd;

        public void AddRange(T[] items)
        {
            foreach (T item in items)
                Add(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            m_onAdd?.Invoke(item);
        }
    }

    /// <summary>One appearance of an item in a bar, sub menu or popup menu.</summary>
    public class BarItemLink
    {
        internal BarItemLink(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }

        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    public class BarItemLinkCollection : ReadOnlyCollectionBase
    {
        internal event EventHandler Changed;

        internal BarItemLink Add(BarItem item, bool beginGroup)
        {
            var link = new BarItemLink(item, beginGroup);
            InnerList.Add(link);
            Changed?.Invoke(this, EventArgs.Empty);
            return link;
        }

        internal void Clear()
        {
            InnerList.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }

        public LinkPersistInfo(BarItem item, bool beginGroup)
        {
            Item = item;
            BeginGroup = beginGroup;
        }

        public BarItem Item { get; }
        public bool BeginGroup { get; }
    }

    /// <summary>The designer's list of links; each entry becomes a link of the owner at once.</summary>
    public class LinkPersistInfoCollection : BarCollection<LinkPersistInfo>
    {
        internal LinkPersistInfoCollection(BarItemLinkCollection links) : base(info => links.Add(info.Item, info.BeginGroup)) { }
    }

    /// <summary>Turns links into tool strip items and keeps them in step with the links.</summary>
    internal static class LinkViews
    {
        internal static void Clear(ToolStripItemCollection target)
        {
            foreach (ToolStripItem view in target.Cast<ToolStripItem>().ToList())
            {
                (view.Tag as BarItemLink)?.Item.RemoveView(view);
                if (view is ToolStripDropDownItem dropDownItem && dropDownItem.HasDropDownItems)
                    Clear(dropDownItem.DropDownItems);
                target.Remove(view);
                view.Dispose();
            }
        }

        internal static void Fill(ToolStripItemCollection target, BarItemLinkCollection links)
        {
            Clear(target);
            foreach (BarItemLink link in links)
            {
                if (link.BeginGroup && target.Count > 0)
                    target.Add(new ToolStripSeparator());
                target.Add(link.Item.CreateView(link));
            }
        }

        /// <summary>Fills the items now and again whenever the links change, until the owner is disposed.</summary>
        internal static void Bind(ToolStripItemCollection target, BarItemLinkCollection links, Component owner)
        {
            EventHandler refill = (sender, e) => Fill(target, links);
            Fill(target, links);
            links.Changed += refill;
            owner.Disposed += (sender, e) => links.Changed -= refill;
        }
    }

    public class BarItem : Component
    {
        private readonly List<ToolStripItem> m_views = new List<ToolStripItem>();
        private string m_caption = string.Empty;
        private bool m_enabled = true;
        private BarItemVisibility m_visibility = BarItemVisibility.Always;
        private Image m_glyph;
        private BarManager m_manager;

        public event ItemClickEventHandler ItemClick;

        public BarItem() { }

        public BarItem(BarManager manager, string caption)
        {
            Manager = manager;
            m_caption = caption ?? string.Empty;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }

        public BarManager Manager
        {
            get => m_manager;
            set
            {
                if (m_manager == value)
                    return;
                m_manager = value;
                if (value != null && !value.Items.Contains(this))
                    value.Items.Add(this);
            }
        }

        public string Caption
        {
            get => m_caption;
            set { m_caption = value ?? string.Empty; UpdateViews(); }
        }

        public bool Enabled
        {
            get => m_enabled;
            set { m_enabled = value; UpdateViews(); }
        }

        public BarItemVisibility Visibility
        {
            get => m_visibility;
            set { m_visibility = value; UpdateViews(); }
        }

        public Image Glyph
        {
            get => m_glyph;
            set { m_glyph = value; UpdateViews(); }
        }

        internal ToolStripItem CreateView(BarItemLink link)
        {
            ToolStripItem view = CreateViewCore(link);
            view.Tag = link;
            m_views.Add(view);
            UpdateView(view);
            return view;
        }

        internal void RemoveView(ToolStripItem view) => m_views.Remove(view);

        internal virtual ToolStripItem CreateViewCore(BarItemLink link)
        {
            var view = new ToolStripMenuItem();
            view.Click += (sender, e) => OnClick();
            return view;
        }

        internal virtual void UpdateView(ToolStripItem view)
        {
            view.Text = m_caption;
            view.Enabled = m_enabled;
            view.Image = m_glyph;
            view.Available = m_visibility == BarItemVisibility.Always;
        }

        internal void UpdateViews()
        {
            foreach (ToolStripItem view in m_views)
                UpdateView(view);
        }

        internal virtual void OnClick()
        {
            if (m_enabled)
                ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ToolStripItem view in m_views.ToList())
                {
                    view.Owner?.Items.Remove(view);
                    view.Dispose();
                }
                m_views.Clear();
                m_manager?.Items.Remove(this);
                m_manager = null;
            }
            base.Dispose(disposing);
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }

        public BarButtonItem(BarManager manager, string caption) : base(manager, caption) { }
    }

    public class BarCheckItem : BarItem
    {
        private bool m_checked;

        /// <summary>Raised when Checked changes, by a click or by code.</summary>
        public event ItemClickEventHandler CheckedChanged;

        public BarCheckItem() { }

        public bool Checked
        {
            get => m_checked;
            set
            {
                if (m_checked == value)
                    return;
                m_checked = value;
                UpdateViews();
                CheckedChanged?.Invoke(this, new ItemClickEventArgs(this));
            }
        }

        internal override void UpdateView(ToolStripItem view)
        {
            base.UpdateView(view);
            ((ToolStripMenuItem) view).Checked = m_checked;
        }

        internal override void OnClick()
        {
            if (!Enabled)
                return;
            Checked = !m_checked;
            base.OnClick();
        }
    }

    public class BarStaticItem : BarItem
    {
        internal override ToolStripItem CreateViewCore(BarItemLink link) => new ToolStripLabel();
    }

    /// <summary>An item that opens its own links as a sub menu.</summary>
    public class BarSubItem : BarItem
    {
        public BarSubItem()
        {
            LinksPersistInfo = new LinkPersistInfoCollection(ItemLinks);
        }

        public BarSubItem(BarManager manager, string caption) : base(manager, caption)
        {
            LinksPersistInfo = new LinkPersistInfoCollection(ItemLinks);
        }

        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinkPersistInfoCollection LinksPersistInfo { get; }

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item, false);

        public void ClearLinks() => ItemLinks.Clear();

        internal override ToolStripItem CreateViewCore(BarItemLink link)
        {
            var view = new ToolStripMenuItem();
            LinkViews.Bind(view.DropDownItems, ItemLinks, view);
            return view;
        }
    }

    /// <summary>
    /// Every option here is only stored and never read in this stub. In DevExpress these options
    /// change the bar; for example, UseWholeRow stretches it over its whole row and MultiLine wraps
    /// its items onto more lines.
    /// </summary>
    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; } = true;
        public bool AllowCollapse { get; set; }
        public bool DisableClose { get; set; }
        public bool DisableCustomization { get; set; }
        public bool DrawDragBorder { get; set; } = true;
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    /// <summary>A tool bar, the main menu or the status bar of a bar manager's form.</summary>
    public class Bar : Component
    {
        private bool m_visible = true;
        private string m_text = string.Empty;
        private ToolStrip m_strip;

        public Bar()
        {
            LinksPersistInfo = new LinkPersistInfoCollection(ItemLinks);
        }

        public string BarName { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; } = BarDockStyle.Top;
        /// <summary>
        /// CanDockStyle is only stored in this stub. Bars here cannot be dragged, so nothing limits
        /// where they dock, as this setting does in DevExpress.
        /// </summary>
        public BarCanDockStyle CanDockStyle { get; set; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinkPersistInfoCollection LinksPersistInfo { get; }
        internal BarManager Manager { get; set; }

        public bool Visible
        {
            get => m_visible;
            set { m_visible = value; if (m_strip != null) m_strip.Visible = value; }
        }

        public string Text
        {
            get => m_text;
            set { m_text = value ?? string.Empty; if (m_strip != null) m_strip.Text = m_text; }
        }

        /// <summary>The tool strip that shows the bar, or null while the bar is not on a form.</summary>
        public Control GetBarControl() => m_strip;

        internal ToolStrip CreateStrip()
        {
            if (Manager.MainMenu == this)
                m_strip = new MenuStrip();
            else if (Manager.StatusBar == this)
                m_strip = new StatusStrip();
            else
                m_strip = new ToolStrip();

            m_strip.Text = m_text;
            m_strip.Font = AppearanceObject.DefaultMenuFont;
            m_strip.Dock = DockStyle == BarDockStyle.Bottom ? System.Windows.Forms.DockStyle.Bottom : System.Windows.Forms.DockStyle.Top;
            m_strip.Visible = m_visible;
            LinkViews.Bind(m_strip.Items, ItemLinks, m_strip);
            return m_strip;
        }
    }

    /// <summary>Marks where the bars dock on the form; the bars themselves are tool strips on the form.</summary>
    public class BarDockControl : Control
    {
        public BarManager Manager { get; set; }
    }

    /// <summary>
    /// Owns the bars and items of a form. Once initialised with a form it puts the main menu as a
    /// MenuStrip, the status bar as a StatusStrip and every other bar as a ToolStrip onto the form.
    /// </summary>
    public class BarManager : Component, ISupportInitialize
    {
        private Control m_form;
        private bool m_initializing;
        private readonly List<ToolStrip> m_strips = new List<ToolStrip>();

        public BarManager()
        {
            Bars = new BarCollection<Bar>(bar => bar.Manager = this);
            Items = new BarCollection<BarItem>(item => item.Manager = this);
            DockControls = new BarCollection<BarDockControl>(dockControl => dockControl.Manager = this);
        }

        public BarManager(IContainer container) : this() => container?.Add(this);

        public BarCollection<Bar> Bars { get; }
        public BarCollection<BarItem> Items { get; }
        public BarCollection<BarDockControl> DockControls { get; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }
        public int MaxItemId { get; set; }
        /// <summary>
        /// These flags are only stored in this stub, which offers no customization, toolbar popup,
        /// bar moving or docking by drag; DevExpress turns those features on and off with them.
        /// </summary>
        public bool ShowFullMenus { get; set; }
        public bool AllowCustomization { get; set; } = true;
        public bool AllowShowToolbarsPopup { get; set; } = true;
        public bool AllowMoveBarOnToolbar { get; set; } = true;
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DockingEnabled { get; set; } = true;

        public Control Form
        {
            get => m_form;
            set
            {
                m_form = value;
                if (!m_initializing)
                    CreateStrips();
            }
        }

        public void BeginInit() => m_initializing = true;

        public void EndInit()
        {
            m_initializing = false;
            CreateStrips();
        }

        private void CreateStrips()
        {
            foreach (ToolStrip strip in m_strips)
            {
                strip.Parent?.Controls.Remove(strip);
                strip.Dispose();
            }
            m_strips.Clear();

            if (m_form == null)
                return;

            // Docked controls added last dock first, so the rows are added bottom-up: row 0 ends on top.
            foreach (Bar bar in Bars.OrderByDescending(b => b.DockRow).ThenByDescending(b => b.DockCol))
            {
                ToolStrip strip = bar.CreateStrip();
                m_strips.Add(strip);
                m_form.Controls.Add(strip);
                if (bar == MainMenu && m_form is Form form)
                    form.MainMenuStrip = (MenuStrip) strip;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_form = null;
                CreateStrips();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A context menu made of item links. ShowPopup calls OnPopup, builds the menu, asks
    /// CalcLocationInfo where to put it and shows it through ShowDXDropDownControlCore; after the
    /// menu has closed (and a clicked item has raised ItemClick) OnCloseUp is called.
    /// </summary>
    public class PopupMenuBase : Component, ISupportInitialize
    {
        public PopupMenuBase()
        {
            LinksPersistInfo = new LinkPersistInfoCollection(ItemLinks);
        }

        public PopupMenuBase(IContainer container) : this() => container?.Add(this);

        public PopupMenuBase(BarManager manager) : this() => Manager = manager;

        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinkPersistInfoCollection LinksPersistInfo { get; }

        /// <summary>The open menu, or null when the menu is closed.</summary>
        protected CustomPopupBarControl SubControl { get; private set; }

        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item, false);

        public void ClearLinks() => ItemLinks.Clear();

        public void ShowPopup(BarManager manager, Point point)
        {
            Manager = manager;
            ShowPopup(point);
        }

        public void ShowPopup(Point point)
        {
            Hide();
            OnPopup();

            var strip = new ContextMenuStrip { Font = AppearanceObject.DefaultMenuFont };
            LinkViews.Fill(strip.Items, ItemLinks);
            strip.Size = strip.GetPreferredSize(Size.Empty);
            var subControl = new CustomPopupBarControl(strip);
            SubControl = subControl;

            SynchronizationContext context = SynchronizationContext.Current;
            strip.Closed += (sender, e) =>
            {
                // Deferred, so that the click which closed the menu raises ItemClick first.
                if (context != null)
                    context.Post(state => CloseUpCore(subControl), null);
                else
                    CloseUpCore(subControl);
            };

            LocationInfo location = CalcLocationInfo(point);
            ShowDXDropDownControlCore(Manager?.Form, location.Location);
        }

        private void Hide() => SubControl?.PopupForm.Hide();

        /// <summary>Called before the menu is built from the links and shown.</summary>
        protected virtual void OnPopup() { }

        /// <summary>Called after the menu has closed.</summary>
        protected virtual void OnCloseUp(CustomPopupBarControl prevControl) { }

        protected virtual LocationInfo CalcLocationInfo(Point p) => new LocationInfo(p);

        protected virtual void ShowDXDropDownControlCore(Control control, Point pos) =>
            ((ContextMenuStrip) SubControl.PopupForm).Show(pos);

        private void CloseUpCore(CustomPopupBarControl subControl)
        {
            if (SubControl == subControl)
                SubControl = null;
            OnCloseUp(subControl);
            LinkViews.Clear(((ToolStrip) subControl.PopupForm).Items);
            subControl.PopupForm.Dispose();
        }

        public void BeginInit() { }

        public void EndInit() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Hide();
            base.Dispose(disposing);
        }
    }

    public class PopupMenu : PopupMenuBase
    {
        public PopupMenu() { }

        public PopupMenu(IContainer container) : base(container) { }

        public PopupMenu(BarManager manager) : base(manager) { }
    }
}

namespace DevExpress.XtraBars.Controls
{
    /// <summary>The open popup of a menu; PopupForm is the shown drop-down.</summary>
    public class CustomPopupBarControl
    {
        internal CustomPopupBarControl(Control popupForm) => PopupForm = popupForm;

        public Control PopupForm { get; }
    }
}

namespace DevExpress.XtraBars.ViewInfo
{
    public class LocationInfo
    {
        public LocationInfo(Point location) => Location = location;

        public Point Location { get; }
    }
}
