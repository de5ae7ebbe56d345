/*
 * Draws one function key as a skinned rectangle showing the key's name, and toggles a selection
 * highlight on each left click. Holding the left button and moving far enough starts a
 * drag-and-drop that carries the control itself. Releasing the right button opens a menu whose
 * single Edit item shows a properties dialog for the key. Brushes are built once in the
 * constructor from two skin formats, and painting picks one by IsSelected. Position writes through
 * to the key model and sets IsChanged when the stored value differs.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using System.Linq;
using DevExpress.XtraBars;
using UccAPI;
using UccSipPhone;
using UccWrapper;
using IO.Swagger.Model;
namespace UcClient
{
    public class VisualFunctionKeyTemplate : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Load applies these sizes, replacing the 210x25 size set in InitializeComponent.
        /// </summary>
        internal static int DefaultWidth = 220;
        internal static int DefaultHeight = 30;
        private readonly System.Drawing.Point m_labelLocation = new System.Drawing.Point(10, 2);

        private UccAPI.UccServerConnection m_serverConnection;
        private FormMain m_mainForm;
        private readonly IO.Swagger.Model.FunctionKey m_functionKey;
        private readonly System.Drawing.Font m_keyLabelFont;
        private readonly System.Drawing.Brush m_keyLabelBrush;
        private readonly System.Drawing.Brush m_keyBackgroundBrushRegular;
        private readonly System.Drawing.Brush m_keyBackgroundBrushSelected;

        /// <summary>
        /// Compared with the squared distance, so the threshold is about 6.3 pixels: moving 5 and 4
        /// gives 25+16=41 and starts a drag, while 4 and 4 gives 32 and does not.
        /// </summary>
        private const int DragDropRadius = 40;
        private int m_mouseDownX;
        private int m_mouseDownY;
        /// <summary>
        /// Set only by the Position setter; nothing in this class clears it.
        /// </summary>
        internal bool IsChanged;
        private readonly DevExpress.XtraBars.BarManager m_barManager;

        /// <summary>
        /// Field initializers run before the constructor body, so both formats are ready when the
        /// constructor builds its brushes.
        /// </summary>
        private readonly UccAPI.UccSkinFormat m_formatKeyRegular = UccAPI.UccSkinManager.GetFormat("FunctionKeysEditor", "FunctionKeyRegular");
        private readonly UccAPI.UccSkinFormat m_formatKeySelected = UccAPI.UccSkinManager.GetFormat("FunctionKeysEditor", "FunctionKeySelected");

        #region Properties

        internal IO.Swagger.Model.FunctionKey FunctionKeyModel
        {
            get { return m_functionKey; }
        }

        internal bool IsSelected { get; private set; }
        internal bool IsDragging { get; private set; }

        #endregion

        /// <summary>
        /// With this constructor the model and brushes stay null, so Paint draws nothing and
        /// Position reads 0.
        /// </summary>
        public VisualFunctionKeyTemplate()
        {
            InitializeComponent();
        }

        public VisualFunctionKeyTemplate(UccAPI.UccServerConnection serverConnection, FormMain formMain, IO.Swagger.Model.FunctionKey functionKey,
            System.Drawing.Font keyLabelFont, DevExpress.XtraBars.BarManager barManager)
        {
            InitializeComponent();

            m_serverConnection = serverConnection;
            m_mainForm = formMain;
            m_barManager = barManager;

            m_functionKey = functionKey;
            m_keyLabelFont = keyLabelFont;
            m_keyLabelBrush = UccAPI.UccSkinManager.GetSolidColorBrush(m_formatKeyRegular.ForeColor);

            m_keyBackgroundBrushRegular = UccAPI.UccSkinManager.GetSolidColorBrush(m_formatKeyRegular.BackColor);
            m_keyBackgroundBrushSelected = UccAPI.UccSkinManager.GetSolidColorBrush(m_formatKeySelected.BackColor);
        }

        private void VisualFunctionKeyTemplate_Load(object sender, EventArgs e)
        {
            Width = DefaultWidth;
            Height = DefaultHeight;
        }

        private void VisualFunctionKeyTemplate_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (m_functionKey == null)
            {
                return;
            }

            // Fills only the area being repainted, using the selected or regular background brush.
            e.Graphics.FillRectangle(IsSelected ? m_keyBackgroundBrushSelected : m_keyBackgroundBrushRegular, e.ClipRectangle);
            e.Graphics.DrawString(m_functionKey.Name, m_keyLabelFont, m_keyLabelBrush, m_labelLocation);
        }

        protected override void OnClick(EventArgs e)
        {
            Focus();
            base.OnClick(e);
        }

        private void VisualFunctionKeyTemplate_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }

            // Every left click flips the selection, and Invalidate repaints the control with the
            // other background brush.
            IsSelected = !IsSelected;
            base.Invalidate();
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);

            // The press point, in control coordinates, is the origin for the drag distance checked
            // in OnMouseMove.
            m_mouseDownX = e.X;
            m_mouseDownY = e.Y;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            // DoDragDrop runs its own loop until the drop ends, so this flag makes any move
            // handled during that loop return without starting a second drag.
            if (IsDragging)
            {
                return;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                var xDiff = m_mouseDownX - e.X;
                var yDiff = m_mouseDownY - e.Y;
                if (xDiff * xDiff + yDiff * yDiff > DragDropRadius)
                {
                    IsDragging = true;
                    DoDragDrop(this, System.Windows.Forms.DragDropEffects.All);
                    IsDragging = false;
                    // Once a drag has run, base.OnMouseMove is skipped for this move.
                    return;
                }
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != System.Windows.Forms.MouseButtons.Right)
            {
                return;
            }

            // A new menu is built on every right-button release.
            var menu = new PopUpMenuEx(m_barManager);
            DevExpress.XtraBars.BarButtonItem itemEdit = new DevExpress.XtraBars.BarButtonItem(m_barManager, UccAPI.UccUtils.GetString("MenuFunctionKeyEdit"));
            itemEdit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ItemEdit_ItemClick);
            menu.AddItem(itemEdit);
            menu.ShowPopup(m_barManager, this.PointToScreen(e.Location));
        }

        private void ItemEdit_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The dialog receives the same model object this control paints, and ShowDialog blocks
            // until it closes.
            var dialogForm = new FormFunctionKeyProperties(m_serverConnection, m_mainForm, m_functionKey);
            dialogForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            dialogForm.ShowDialog();
        }

        internal int Position
        {
            // A missing model or an unset Position both read as 0.
            get { return m_functionKey == null ? 0 : m_functionKey.Position ?? 0; }
            set 
            {
                if (m_functionKey == null)
                {
                    return;
                }

                // A first assignment, even of 0, counts as a change because the stored value was
                // null; assigning an equal value leaves IsChanged as it was. The value is stored
                // in both cases.
                if (m_functionKey.Position == null || m_functionKey.Position != value)
                {
                    IsChanged = true;
                }

                m_functionKey.Position = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the brushes built in the constructor
            // are not released by this method.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.DoubleBuffered = true;
            this.Name = "VisualFunctionKeyTemplate";
            this.Size = new System.Drawing.Size(210, 25);
            this.Load += new System.EventHandler(this.VisualFunctionKeyTemplate_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.VisualFunctionKeyTemplate_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.VisualFunctionKeyTemplate_MouseClick);
            this.ResumeLayout(false);
        }
    }
}
