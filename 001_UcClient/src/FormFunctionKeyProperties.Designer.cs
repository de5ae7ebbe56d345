namespace UcClient
{
   partial class FormFunctionKeyProperties
   {
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Windows Form Designer generated code

      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.labelControlName = new DevExpress.XtraEditors.LabelControl();
         this.textEditName = new DevExpress.XtraEditors.TextEdit();
         this.labelControlType = new DevExpress.XtraEditors.LabelControl();
         this.comboBoxEditType = new DevExpress.XtraEditors.ComboBoxEdit();
         this.labelControlNumber = new DevExpress.XtraEditors.LabelControl();
         this.textEditNumber = new DevExpress.XtraEditors.TextEdit();
         this.simpleButtonOk = new DevExpress.XtraEditors.SimpleButton();
         this.simpleButtonCancel = new DevExpress.XtraEditors.SimpleButton();
         this.simpleButtonDelete = new DevExpress.XtraEditors.SimpleButton();
         this.SuspendLayout();
         // 
         // labelControlName
         // 
         this.labelControlName.Location = new System.Drawing.Point(12, 15);
         this.labelControlName.Name = "labelControlName";
         this.labelControlName.Text = "Name";
         // 
         // textEditName
         // 
         this.textEditName.Location = new System.Drawing.Point(90, 12);
         this.textEditName.Name = "textEditName";
         this.textEditName.Size = new System.Drawing.Size(220, 20);
         this.textEditName.TabIndex = 0;
         // 
         // labelControlType
         // 
         this.labelControlType.Location = new System.Drawing.Point(12, 43);
         this.labelControlType.Name = "labelControlType";
         this.labelControlType.Text = "Type";
         // 
         // comboBoxEditType
         // 
         this.comboBoxEditType.Location = new System.Drawing.Point(90, 40);
         this.comboBoxEditType.Name = "comboBoxEditType";
         this.comboBoxEditType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
         this.comboBoxEditType.Size = new System.Drawing.Size(220, 20);
         this.comboBoxEditType.TabIndex = 1;
         // 
         // labelControlNumber
         // 
         this.labelControlNumber.Location = new System.Drawing.Point(12, 71);
         this.labelControlNumber.Name = "labelControlNumber";
         this.labelControlNumber.Text = "Number";
         // 
         // textEditNumber
         // 
         this.textEditNumber.Location = new System.Drawing.Point(90, 68);
         this.textEditNumber.Name = "textEditNumber";
         this.textEditNumber.Size = new System.Drawing.Size(220, 20);
         this.textEditNumber.TabIndex = 2;
         // 
         // simpleButtonOk
         // 
         this.simpleButtonOk.Location = new System.Drawing.Point(154, 104);
         this.simpleButtonOk.Name = "simpleButtonOk";
         this.simpleButtonOk.Size = new System.Drawing.Size(75, 23);
         this.simpleButtonOk.TabIndex = 3;
         this.simpleButtonOk.Text = "OK";
         this.simpleButtonOk.Click += new System.EventHandler(this.simpleButtonOk_Click);
         // 
         // simpleButtonCancel
         // 
         this.simpleButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.simpleButtonCancel.Location = new System.Drawing.Point(235, 104);
         this.simpleButtonCancel.Name = "simpleButtonCancel";
         this.simpleButtonCancel.Size = new System.Drawing.Size(75, 23);
         this.simpleButtonCancel.TabIndex = 4;
         this.simpleButtonCancel.Text = "Cancel";
         // 
         // simpleButtonDelete
         // 
         this.simpleButtonDelete.Location = new System.Drawing.Point(12, 104);
         this.simpleButtonDelete.Name = "simpleButtonDelete";
         this.simpleButtonDelete.Size = new System.Drawing.Size(75, 23);
         this.simpleButtonDelete.TabIndex = 5;
         this.simpleButtonDelete.Text = "Delete";
         this.simpleButtonDelete.Click += new System.EventHandler(this.simpleButtonDelete_Click);
         // 
         // FormFunctionKeyProperties
         // 
         this.AcceptButton = this.simpleButtonOk;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.simpleButtonCancel;
         this.ClientSize = new System.Drawing.Size(322, 139);
         this.Controls.Add(this.simpleButtonDelete);
         this.Controls.Add(this.simpleButtonCancel);
         this.Controls.Add(this.simpleButtonOk);
         this.Controls.Add(this.textEditNumber);
         this.Controls.Add(this.labelControlNumber);
         this.Controls.Add(this.comboBoxEditType);
         this.Controls.Add(this.labelControlType);
         this.Controls.Add(this.textEditName);
         this.Controls.Add(this.labelControlName);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "FormFunctionKeyProperties";
         this.ShowInTaskbar = false;
         this.Text = "Function key";
         this.Load += new System.EventHandler(this.FormFunctionKeyProperties_Load);
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion

      private DevExpress.XtraEditors.LabelControl labelControlName;
      private DevExpress.XtraEditors.TextEdit textEditName;
      private DevExpress.XtraEditors.LabelControl labelControlType;
      private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditType;
      private DevExpress.XtraEditors.LabelControl labelControlNumber;
      private DevExpress.XtraEditors.TextEdit textEditNumber;
      private DevExpress.XtraEditors.SimpleButton simpleButtonOk;
      private DevExpress.XtraEditors.SimpleButton simpleButtonCancel;
      private DevExpress.XtraEditors.SimpleButton simpleButtonDelete;
   }
}
