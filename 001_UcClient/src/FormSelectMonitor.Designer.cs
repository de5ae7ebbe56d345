namespace UcClient
{
	partial class FormSelectMonitor
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSelectMonitor));
			this.flowLayoutPanelScreens = new System.Windows.Forms.FlowLayoutPanel();
			this.labelControlMonitorSelectionHint = new DevExpress.XtraEditors.LabelControl();
			this.checkEditAlwaysShareSelectedScreen = new DevExpress.XtraEditors.CheckEdit();
			this.simpleButtonCancel = new DevExpress.XtraEditors.SimpleButton();
			((System.ComponentModel.ISupportInitialize)(this.checkEditAlwaysShareSelectedScreen.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// flowLayoutPanelScreens
			// 
			resources.ApplyResources(this.flowLayoutPanelScreens, "flowLayoutPanelScreens");
			this.flowLayoutPanelScreens.Name = "flowLayoutPanelScreens";
			// 
			// labelControlMonitorSelectionHint
			// 
			resources.ApplyResources(this.labelControlMonitorSelectionHint, "labelControlMonitorSelectionHint");
			this.labelControlMonitorSelectionHint.Name = "labelControlMonitorSelectionHint";
			// 
			// checkEditAlwaysShareSelectedScreen
			// 
			resources.ApplyResources(this.checkEditAlwaysShareSelectedScreen, "checkEditAlwaysShareSelectedScreen");
			this.checkEditAlwaysShareSelectedScreen.Name = "checkEditAlwaysShareSelectedScreen";
			this.checkEditAlwaysShareSelectedScreen.Properties.Caption = resources.GetString("checkEditAlwaysShareSelectedScreen.Properties.Caption");
			// 
			// simpleButtonCancel
			// 
			resources.ApplyResources(this.simpleButtonCancel, "simpleButtonCancel");
			this.simpleButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.simpleButtonCancel.Name = "simpleButtonCancel";
			// 
			// FormSelectMonitor
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.simpleButtonCancel;
			this.Controls.Add(this.simpleButtonCancel);
			this.Controls.Add(this.checkEditAlwaysShareSelectedScreen);
			this.Controls.Add(this.labelControlMonitorSelectionHint);
			this.Controls.Add(this.flowLayoutPanelScreens);
			this.Name = "FormSelectMonitor";
			this.Load += new System.EventHandler(this.FormSelectMonitor_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSelectMonitor_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.checkEditAlwaysShareSelectedScreen.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	
		#endregion

		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelScreens;
		private DevExpress.XtraEditors.LabelControl labelControlMonitorSelectionHint;
		private DevExpress.XtraEditors.CheckEdit checkEditAlwaysShareSelectedScreen;
		private DevExpress.XtraEditors.SimpleButton simpleButtonCancel;
	}
}
