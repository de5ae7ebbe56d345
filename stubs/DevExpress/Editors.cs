// Stands in for DevExpress (DevExpress.XtraEditors: forms, user controls, editors, message box,
// error provider), built on the matching System.Windows.Forms controls. Only what the client calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum FormBorderEffect { Default, Shadow }

    public class FormIconOptions
    {
        private readonly Form m_form;

        internal FormIconOptions(Form form) => m_form = form;

        public Icon Icon
        {
            get => m_form.Icon;
            set => m_form.Icon = value;
        }
    }

    /// <summary>A Form whose default font is AppearanceObject.DefaultFont.</summary>
    public class XtraForm : Form
    {
        public XtraForm()
        {
            Font = AppearanceObject.DefaultFont;
            IconOptions = new FormIconOptions(this);
        }

        public FormIconOptions IconOptions { get; }

        /// <summary>
        /// The form's DPI. Mono's Control lacks DeviceDpi (a .NET 4.7 member), so it is read from
        /// the form's graphics.
        /// </summary>
        public new int DeviceDpi
        {
            get
            {
                using (var graphics = CreateGraphics())
                {
                    return (int)graphics.DpiX;
                }
            }
        }

        /// <summary>WinForms draws the border itself; the chosen effect is kept.</summary>
        public FormBorderEffect FormBorderEffect { get; set; }
    }

    /// <summary>A UserControl whose Appearance values are applied to it.</summary>
    public class XtraUserControl : UserControl
    {
        public XtraUserControl()
        {
            Font = AppearanceObject.DefaultFont;
            Appearance.Bind(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            AutoSize = true;
            Appearance.Bind(this);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class SimpleButton : Button
    {
    }

    /// <summary>
    /// This is a plain Button; DevExpress's DropDownButton also has an arrow part that opens a
    /// drop-down, which this stub lacks.
    /// </summary>
    public class DropDownButton : Button
    {
    }

    /// <summary>A CheckBox; with Properties.RadioGroupIndex set it behaves as a radio button of that group.</summary>
    public class CheckEdit : CheckBox
    {
        private static readonly ToolTip s_toolTip = new ToolTip();
        private string m_toolTip;

        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit(this);
        }

        public RepositoryItemCheckEdit Properties { get; }

        public string ToolTip
        {
            get => m_toolTip;
            set { m_toolTip = value; s_toolTip.SetToolTip(this, value); }
        }

        protected override void OnClick(EventArgs e)
        {
            // A radio button is only ever checked by a click; it is unchecked by its group.
            if (Properties.RadioGroupIndex >= 0)
                Checked = true;
            base.OnClick(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && Properties.RadioGroupIndex >= 0 && Parent != null)
            {
                foreach (CheckEdit other in Parent.Controls.OfType<CheckEdit>())
                {
                    if (other != this && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex)
                        other.Checked = false;
                }
            }
            base.OnCheckedChanged(e);
        }
    }

    /// <summary>A TextBox that shows Properties.NullValuePrompt in grey while it is empty and not focused.</summary>
    public class TextEdit : TextBox
    {
        private readonly Label m_prompt;

        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit(this);
            m_prompt = new Label { ForeColor = SystemColors.GrayText, BackColor = Color.Transparent, AutoSize = true, Location = new Point(1, 1) };
            m_prompt.Click += (sender, e) => Focus();
            Controls.Add(m_prompt);
            UpdatePrompt();
        }

        public RepositoryItemTextEdit Properties { get; }

        public new BorderStyles BorderStyle
        {
            get => Properties.BorderStyle;
            set => Properties.BorderStyle = value;
        }

        internal void ApplyBorderStyle(BorderStyles value) =>
            base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D;

        internal void UpdatePrompt()
        {
            m_prompt.Text = Properties.NullValuePrompt;
            m_prompt.Visible = !Focused && TextLength == 0 && !string.IsNullOrEmpty(Properties.NullValuePrompt);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            UpdatePrompt();
            base.OnTextChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            UpdatePrompt();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            UpdatePrompt();
            base.OnLostFocus(e);
        }
    }

    /// <summary>
    /// A ComboBox. Its text may be a value that is not in the list, as EditValue allows; with a
    /// disabled or hidden text editor the user can only pick from the list.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        public event ClosedEventHandler Closed;

        public ComboBoxEdit()
        {
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; }

        public BarManager MenuManager { get; set; }

        public object EditValue
        {
            get => SelectedItem ?? Text;
            set
            {
                int index = value == null ? -1 : Items.IndexOf(value);
                if (index >= 0)
                    SelectedIndex = index;
                else
                    Text = value?.ToString() ?? string.Empty;
            }
        }

        public BorderStyles BorderStyle
        {
            get => Properties.BorderStyle;
            set => Properties.BorderStyle = value;
        }

        /// <summary>The width that shows the longest entry (or the current text) and the drop-down button.</summary>
        public Size CalcBestSize()
        {
            int width = Items.Cast<object>().Select(GetItemText).Append(Text)
                .Max(text => TextRenderer.MeasureText(text ?? string.Empty, Font).Width);
            return new Size(width + SystemInformation.VerticalScrollBarWidth + 8, Height);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (Properties.TextEditStyle != TextEditStyles.Standard)
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            Closed?.Invoke(this, new ClosedEventArgs());
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// These show the standard WinForms MessageBox, while DevExpress's XtraMessageBox draws its
        /// own skinned dialog.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            MessageBox.Show(text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) =>
            MessageBox.Show(owner, text, caption, buttons, icon);

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) =>
            MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
    }

    /// <summary>Process-wide settings of the editors, kept as given.</summary>
    public static class WindowsFormsSettings
    {
        public static bool FormThickBorder { get; set; }
        public static bool MdiFormThickBorder { get; set; }

        /// <summary>WinForms on Mono scales by itself; nothing to do.</summary>
        public static void SetDPIAware() { }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo }

    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum BorderStyles { Default, NoBorder }

    public enum CheckStyles { Standard, Radio }

    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    public class ClosedEventArgs : EventArgs
    {
    }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) => Kind = kind;

        public ButtonPredefines Kind { get; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons)
        {
            foreach (EditorButton button in buttons)
                Add(button);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings object of an editor; changes take effect on the editor at once.</summary>
    public abstract class RepositoryItem : ISupportInitialize
    {
        private readonly Control m_owner;

        protected RepositoryItem(Control owner) => m_owner = owner;

        /// <summary>False keeps the editor out of the tab order.</summary>
        public bool AllowFocused
        {
            get => m_owner.TabStop;
            set => m_owner.TabStop = value;
        }

        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private readonly CheckEdit m_owner;
        private int m_radioGroupIndex = -1;

        internal RepositoryItemCheckEdit(CheckEdit owner) : base(owner) => m_owner = owner;

        public string Caption
        {
            get => m_owner.Text;
            set => m_owner.Text = value;
        }

        public CheckStyles CheckStyle { get; set; }

        /// <summary>Check edits of one parent with the same index >= 0 form a radio group.</summary>
        public int RadioGroupIndex
        {
            get => m_radioGroupIndex;
            set { m_radioGroupIndex = value; m_owner.AutoCheck = value < 0; }
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private readonly TextEdit m_owner;
        private string m_nullValuePrompt = string.Empty;
        private BorderStyles m_borderStyle;

        internal RepositoryItemTextEdit(TextEdit owner) : base(owner) => m_owner = owner;

        public string NullValuePrompt
        {
            get => m_nullValuePrompt;
            set { m_nullValuePrompt = value ?? string.Empty; m_owner.UpdatePrompt(); }
        }

        public BorderStyles BorderStyle
        {
            get => m_borderStyle;
            set { m_borderStyle = value; m_owner.ApplyBorderStyle(value); }
        }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        private readonly ComboBoxEdit m_owner;
        private BorderStyles m_borderStyle;

        internal RepositoryItemComboBox(ComboBoxEdit owner) : base(owner) => m_owner = owner;

        public ComboBox.ObjectCollection Items => m_owner.Items;

        /// <summary>
        /// Buttons added here are kept but never shown, and the drop-down arrow is the ComboBox's
        /// own; DevExpress draws the buttons of this collection in the editor.
        /// </summary>
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();

        public TextEditStyles TextEditStyle { get; set; }

        public int DropDownRows
        {
            get => m_owner.MaxDropDownItems;
            set => m_owner.MaxDropDownItems = value;
        }

        /// <summary>Typing opens the list at once; with the text editor disabled there is no typing.</summary>
        public bool ImmediatePopup { get; set; }

        public BorderStyles BorderStyle
        {
            get => m_borderStyle;
            set { m_borderStyle = value; m_owner.FlatStyle = value == BorderStyles.NoBorder ? FlatStyle.Flat : FlatStyle.Standard; }
        }
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>
    /// DevExpress's ErrorType has more values, such as Information and Critical; this stub knows
    /// only these two.
    /// </summary>
    public enum ErrorType { None, Warning }

    /// <summary>A WinForms ErrorProvider that also keeps each control's error type.</summary>
    public class DXErrorProvider : Component
    {
        private readonly ErrorProvider m_errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
        private readonly Dictionary<Control, ErrorType> m_errorTypes = new Dictionary<Control, ErrorType>();

        public DXErrorProvider() { }

        public DXErrorProvider(IContainer container) => container?.Add(this);

        /// <summary>
        /// Every type other than None shows the same ErrorProvider icon here, while DevExpress
        /// picks an icon by type. An empty text stores None and clears the error.
        /// </summary>
        public void SetError(Control control, string errorText, ErrorType errorType)
        {
            m_errorTypes[control] = string.IsNullOrEmpty(errorText) ? ErrorType.None : errorType;
            m_errorProvider.SetError(control, m_errorTypes[control] == ErrorType.None ? string.Empty : errorText);
        }

        public ErrorType GetErrorType(Control control) =>
            m_errorTypes.TryGetValue(control, out ErrorType errorType) ? errorType : ErrorType.None;

        /// <summary>ErrorType.None removes the error from the control.</summary>
        public void SetErrorType(Control control, ErrorType errorType)
        {
            m_errorTypes[control] = errorType;
            if (errorType == ErrorType.None)
                m_errorProvider.SetError(control, string.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_errorProvider.Dispose();
            base.Dispose(disposing);
        }
    }
}
