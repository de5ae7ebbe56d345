namespace UcClient
{
    partial class VisualAddressbookEntry
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualAddressbookEntry));
            this.xtraTabControl = new DevExpress.XtraTab.XtraTabControl();
            this.flowLayoutPanelAttributes = new System.Windows.Forms.FlowLayoutPanel();
            this.labelControlName = new DevExpress.XtraEditors.LabelControl();
            this.labelControlChatState = new DevExpress.XtraEditors.LabelControl();
            this.panelButtonbar = new System.Windows.Forms.Panel();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.pictBoxButtonEdit = new PictBoxButton();
            this.pictBoxButtonConfirmEdit = new PictBoxButton();
            this.pictBoxButtonCancelEdit = new PictBoxButton();
            this.comboBoxEditFolder = new DevExpress.XtraEditors.ComboBoxEdit();
            this.defaultToolTipController = new DevExpress.Utils.DefaultToolTipController(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxButtonEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxButtonConfirmEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxButtonCancelEdit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditFolder.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // xtraTabControl
            // 
            this.xtraTabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.xtraTabControl.Appearance.Options.UseTextOptions = true;
            this.xtraTabControl.Appearance.TextOptions.HotkeyPrefix = DevExpress.Utils.HKeyPrefix.None;
            this.xtraTabControl.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.xtraTabControl.AppearancePage.Header.Options.UseTextOptions = true;
            this.xtraTabControl.AppearancePage.Header.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.xtraTabControl.HeaderAutoFill = DevExpress.Utils.DefaultBoolean.False;
            this.xtraTabControl.HeaderButtons = ((DevExpress.XtraTab.TabButtons)((DevExpress.XtraTab.TabButtons.Prev | DevExpress.XtraTab.TabButtons.Next)));
            this.xtraTabControl.HeaderButtonsShowMode = DevExpress.XtraTab.TabButtonShowMode.WhenNeeded;
            this.xtraTabControl.Location = new System.Drawing.Point(0, 75);
            this.xtraTabControl.Name = "xtraTabControl";
            this.xtraTabControl.Size = new System.Drawing.Size(290, 29);
            this.xtraTabControl.TabIndex = 0;
            this.xtraTabControl.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.xtraTabControl_SelectedPageChanged);
            this.xtraTabControl.SelectedPageChanging += new DevExpress.XtraTab.TabPageChangingEventHandler(this.xtraTabControl_SelectedPageChanging);
            // 
            // flowLayoutPanelAttributes
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.flowLayoutPanelAttributes, DevExpress.Utils.DefaultBoolean.Default);
            this.flowLayoutPanelAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanelAttributes.Location = new System.Drawing.Point(18, 121);
            this.flowLayoutPanelAttributes.Name = "flowLayoutPanelAttributes";
            this.flowLayoutPanelAttributes.Size = new System.Drawing.Size(260, 132);
            this.flowLayoutPanelAttributes.TabIndex = 6;
            // 
            // labelControlName
            // 
            this.labelControlName.Location = new System.Drawing.Point(82, 18);
            this.labelControlName.Name = "labelControlName";
            this.labelControlName.Size = new System.Drawing.Size(63, 13);
            this.labelControlName.TabIndex = 7;
            this.labelControlName.Text = "labelControl1";
            // 
            // labelControlChatState
            // 
            this.labelControlChatState.Location = new System.Drawing.Point(82, 38);
            this.labelControlChatState.Name = "labelControlChatState";
            this.labelControlChatState.Size = new System.Drawing.Size(63, 13);
            this.labelControlChatState.TabIndex = 8;
            this.labelControlChatState.Text = "labelControl1";
            // 
            // panelButtonbar
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.panelButtonbar, DevExpress.Utils.DefaultBoolean.Default);
            this.panelButtonbar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelButtonbar.Location = new System.Drawing.Point(0, 256);
            this.panelButtonbar.Margin = new System.Windows.Forms.Padding(0);
            this.panelButtonbar.Name = "panelButtonbar";
            this.panelButtonbar.Size = new System.Drawing.Size(290, 29);
            this.panelButtonbar.TabIndex = 9;
            // 
            // barManager
            // 
            this.barManager.AllowCustomization = false;
            this.barManager.AllowMoveBarOnToolbar = false;
            this.barManager.AllowQuickCustomization = false;
            this.barManager.AllowShowToolbarsPopup = false;
            this.barManager.DockingEnabled = false;
            this.barManager.Form = this;
            this.barManager.MaxItemId = 0;
            this.barManager.ShowFullMenus = true;
            // 
            // pictBoxButtonEdit
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.pictBoxButtonEdit, DevExpress.Utils.DefaultBoolean.Default);
            this.pictBoxButtonEdit.Location = new System.Drawing.Point(183, 18);
            this.pictBoxButtonEdit.Name = "pictBoxButtonEdit";
            this.pictBoxButtonEdit.Size = new System.Drawing.Size(16, 16);
            this.pictBoxButtonEdit.TabIndex = 10;
            this.pictBoxButtonEdit.TabStop = false;
            this.pictBoxButtonEdit.Visible = false;
            // 
            // pictBoxButtonConfirmEdit
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.pictBoxButtonConfirmEdit, DevExpress.Utils.DefaultBoolean.Default);
            this.pictBoxButtonConfirmEdit.Location = new System.Drawing.Point(205, 18);
            this.pictBoxButtonConfirmEdit.Name = "pictBoxButtonConfirmEdit";
            this.pictBoxButtonConfirmEdit.Size = new System.Drawing.Size(16, 16);
            this.pictBoxButtonConfirmEdit.TabIndex = 11;
            this.pictBoxButtonConfirmEdit.TabStop = false;
            this.pictBoxButtonConfirmEdit.Visible = false;
            // 
            // pictBoxButtonCancelEdit
            // 
            this.defaultToolTipController.SetAllowHtmlText(this.pictBoxButtonCancelEdit, DevExpress.Utils.DefaultBoolean.Default);
            this.pictBoxButtonCancelEdit.Location = new System.Drawing.Point(227, 18);
            this.pictBoxButtonCancelEdit.Name = "pictBoxButtonCancelEdit";
            this.pictBoxButtonCancelEdit.Size = new System.Drawing.Size(16, 16);
            this.pictBoxButtonCancelEdit.TabIndex = 12;
            this.pictBoxButtonCancelEdit.TabStop = false;
            this.pictBoxButtonCancelEdit.Visible = false;
            // 
            // comboBoxEditFolder
            // 
            this.comboBoxEditFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxEditFolder.Location = new System.Drawing.Point(79, 40);
            this.comboBoxEditFolder.MenuManager = this.barManager;
            this.comboBoxEditFolder.Name = "comboBoxEditFolder";
            this.comboBoxEditFolder.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.comboBoxEditFolder.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEditFolder.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.comboBoxEditFolder.Size = new System.Drawing.Size(164, 18);
            this.comboBoxEditFolder.TabIndex = 13;
            this.comboBoxEditFolder.Closed += new DevExpress.XtraEditors.Controls.ClosedEventHandler(this.comboBoxEditFolder_Closed);
            // 
            // VisualAddressbookEntry
            // 
            this.defaultToolTipController.SetAllowHtmlText(this, DevExpress.Utils.DefaultBoolean.Default);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 285);
            this.Controls.Add(this.comboBoxEditFolder);
            this.Controls.Add(this.pictBoxButtonCancelEdit);
            this.Controls.Add(this.pictBoxButtonConfirmEdit);
            this.Controls.Add(this.pictBoxButtonEdit);
            this.Controls.Add(this.panelButtonbar);
            this.Controls.Add(this.labelControlChatState);
            this.Controls.Add(this.labelControlName);
            this.Controls.Add(this.flowLayoutPanelAttributes);
            this.Controls.Add(this.xtraTabControl);
            this.FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Shadow;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "VisualAddressbookEntry";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Contact";
            this.Deactivate += new System.EventHandler(this.VisualAddressbookEntry_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VisualAddressbookEntry_FormClosing);
            this.Load += new System.EventHandler(this.VisualAddressbookEntry_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.VisualAddressbookEntry_KeyPress);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.VisualAddressbookEntry_MouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxButtonEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxButtonConfirmEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxButtonCancelEdit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditFolder.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraTab.XtraTabControl xtraTabControl;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelAttributes;
        private DevExpress.XtraEditors.LabelControl labelControlName;
        private DevExpress.XtraEditors.LabelControl labelControlChatState;
        private System.Windows.Forms.Panel panelButtonbar;
        private DevExpress.XtraBars.BarManager barManager;
        private PictBoxButton pictBoxButtonCancelEdit;
        private PictBoxButton pictBoxButtonConfirmEdit;
        private PictBoxButton pictBoxButtonEdit;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditFolder;
        private DevExpress.Utils.DefaultToolTipController defaultToolTipController;
    }
}
