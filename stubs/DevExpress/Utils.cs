// Stands in for DevExpress (DevExpress.Utils and its drawing, snap and behaviour parts), built on
// System.Windows.Forms and System.Drawing. Only what the client calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    public enum HKeyPrefix { Default, None }

    public enum Trimming { Default, EllipsisCharacter }

    public enum HorzAlignment { Default, Center }

    public enum WordWrap { Default, Wrap }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseBackColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public HKeyPrefix HotkeyPrefix { get; set; }
        public Trimming Trimming { get; set; }
        public HorzAlignment HAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    /// <summary>
    /// Font and colours of a control part. The owning control listens to Changed and applies
    /// what was set; an unset font falls back to DefaultFont.
    /// </summary>
    public class AppearanceObject
    {
        private Font m_font;
        private Color m_foreColor = Color.Empty;
        private Color m_backColor = Color.Empty;

        public static Font DefaultFont { get; set; } = Control.DefaultFont;
        public static Font DefaultMenuFont { get; set; } = Control.DefaultFont;

        public event EventHandler Changed;

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public Font Font
        {
            get => m_font ?? DefaultFont;
            set { m_font = value; Options.UseFont = value != null; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Color ForeColor
        {
            get => m_foreColor;
            set { m_foreColor = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Color BackColor
        {
            get => m_backColor;
            set { m_backColor = value; Options.UseBackColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>Applies the set values to a control; used by the controls that own an appearance.</summary>
        internal void ApplyTo(Control control)
        {
            if (m_font != null)
                control.Font = m_font;
            if (!m_foreColor.IsEmpty)
                control.ForeColor = m_foreColor;
            if (!m_backColor.IsEmpty)
                control.BackColor = m_backColor;
        }

        internal void Bind(Control control)
        {
            Changed += (sender, e) => ApplyTo(control);
        }
    }

    public class HyperlinkClickEventArgs : EventArgs
    {
        public string Link { get; set; }
        public MouseEventArgs MouseArgs { get; set; }
    }

    /// <summary>Tool tips of the controls on a form. WinForms tool tips show plain text only.</summary>
    public class DefaultToolTipController : Component
    {
        public DefaultToolTipController() { }

        public DefaultToolTipController(IContainer container) => container?.Add(this);

        /// <summary>WinForms tool tips never render HTML, so there is nothing to switch.</summary>
        public void SetAllowHtmlText(Control control, DefaultBoolean value) { }
    }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>Hands out a Graphics for measuring: the caller's own, or a screen-compatible one.</summary>
    public class GraphicsInfo
    {
        private readonly Stack<Graphics> m_created = new Stack<Graphics>();
        private Bitmap m_bitmap;

        public static GraphicsInfo Default { get; } = new GraphicsInfo();

        public Graphics AddGraphics(Graphics graphics)
        {
            if (graphics == null)
            {
                m_bitmap = m_bitmap ?? new Bitmap(1, 1);
                graphics = Graphics.FromImage(m_bitmap);
                m_created.Push(graphics);
            }
            else
            {
                m_created.Push(null);
            }

            return graphics;
        }

        public void ReleaseGraphics()
        {
            if (m_created.Count > 0)
                m_created.Pop()?.Dispose();
        }
    }

    /// <summary>Base of the painters a look and feel creates.</summary>
    public class ObjectPainter
    {
    }
}

namespace DevExpress.Utils.Controls
{
    public class SnapOptions
    {
        public DefaultBoolean SnapOnMoving { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean SnapOnResizing { get; set; } = DefaultBoolean.Default;
        public int SnapThreshold { get; set; } = 10;
        public DefaultBoolean SnapToGrid { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean SnapToScreen { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean SnapToSnapForms { get; set; } = DefaultBoolean.Default;
    }
}

namespace DevExpress.Utils.BehaviorSource
{
    /// <summary>Marks a snap behaviour as one that acts on a form.</summary>
    public class SnapWindowBehaviorSourceForForm
    {
    }
}

namespace DevExpress.Utils.Behaviors
{
    public abstract class Behavior
    {
        internal abstract void Attach(Control control);
    }

    public class BehaviorManager : Component, ISupportInitialize
    {
        public BehaviorManager() { }

        public BehaviorManager(IContainer container) => container?.Add(this);

        public void SetBehaviors(Control control, Behavior[] behaviors)
        {
            foreach (Behavior behavior in behaviors)
                behavior.Attach(control);
        }

        public void BeginInit() { }

        public void EndInit() { }
    }
}

namespace DevExpress.Utils.Behaviors.Common
{
    using DevExpress.Utils.Controls;

    /// <summary>
    /// Moves a form onto the nearest screen edge when it is moved within SnapThreshold pixels of
    /// it, if SnapOnMoving and SnapToScreen are both True.
    /// </summary>
    public class SnapWindowBehavior : Behavior
    {
        private readonly SnapOptions m_options;

        private SnapWindowBehavior(SnapOptions options) => m_options = options;

        public static SnapWindowBehavior Create(Type sourceType, SnapOptions options) => new SnapWindowBehavior(options);

        internal override void Attach(Control control)
        {
            if (m_options.SnapOnMoving != DefaultBoolean.True || m_options.SnapToScreen != DefaultBoolean.True || !(control is Form form))
                return;

            form.Move += (sender, e) =>
            {
                Rectangle area = Screen.FromControl(form).WorkingArea;
                Rectangle bounds = form.Bounds;
                int threshold = m_options.SnapThreshold;
                int x = Math.Abs(bounds.Left - area.Left) <= threshold ? area.Left
                    : Math.Abs(bounds.Right - area.Right) <= threshold ? area.Right - bounds.Width : bounds.X;
                int y = Math.Abs(bounds.Top - area.Top) <= threshold ? area.Top
                    : Math.Abs(bounds.Bottom - area.Bottom) <= threshold ? area.Bottom - bounds.Height : bounds.Y;
                if (x != bounds.X || y != bounds.Y)
                    form.Location = new Point(x, y);
            };
        }
    }
}
