namespace UcClient
{
   partial class WidgetChatManager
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

      #region Component Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         this.xtraTabControlChatSessions = new DevExpress.XtraTab.XtraTabControl();
         this.alertControl = new UcClient.CustomAlertControl(this.components);
         ((System.ComponentModel.ISupportInitialize)(this.xtraTabControlChatSessions)).BeginInit();
         this.SuspendLayout();
         // 
         // xtraTabControlChatSessions
         // 
         this.xtraTabControlChatSessions.HeaderAutoFill = DevExpress.Utils.DefaultBoolean.False;
         this.xtraTabControlChatSessions.Location = new System.Drawing.Point(0, 0);
         this.xtraTabControlChatSessions.Margin = new System.Windows.Forms.Padding(0);
         this.xtraTabControlChatSessions.MultiLine = DevExpress.Utils.DefaultBoolean.True;
         this.xtraTabControlChatSessions.Name = "xtraTabControlChatSessions";
         this.xtraTabControlChatSessions.Size = new System.Drawing.Size(360, 348);
         this.xtraTabControlChatSessions.TabIndex = 0;
         this.xtraTabControlChatSessions.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.xtraTabControlChatSessions_SelectedPageChanged);
         this.xtraTabControlChatSessions.CloseButtonClick += new System.EventHandler(this.xtraTabControlChatSessions_CloseButtonClick);
         // 
         // WidgetChatManager
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Controls.Add(this.xtraTabControlChatSessions);
         this.Name = "WidgetChatManager";
         this.Size = new System.Drawing.Size(400, 400);
         this.Load += new System.EventHandler(this.WidgetChatmanager_Load);
         this.ClientSizeChanged += new System.EventHandler(this.WidgetChatmanager_ClientSizeChanged);
         ((System.ComponentModel.ISupportInitialize)(this.xtraTabControlChatSessions)).EndInit();
         this.ResumeLayout(false);

      }

      #endregion

      private DevExpress.XtraTab.XtraTabControl xtraTabControlChatSessions;
      private CustomAlertControl alertControl;
   }
}
