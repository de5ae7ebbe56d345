using System;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using IO.Swagger.Model;

using UccAPI;

namespace UcClient
{
   /// <summary>
   /// Edits name, type and number of one function key and saves them on the server with OK; Delete
   /// removes the key from the server.
   /// The types offered are the ones the server allows for the key.
   /// </summary>
   public partial class FormFunctionKeyProperties
   {
      private readonly UccServerConnection m_serverConnection;
      private readonly FunctionKey m_functionKey;
      private readonly FormMain m_mainForm;

      public FormFunctionKeyProperties(UccServerConnection serverConnection, FormMain mainForm, FunctionKey functionKey)
      {
         InitializeComponent();

         m_serverConnection = serverConnection;
         m_functionKey = functionKey;
         m_mainForm = mainForm;
         Owner = mainForm;

         textEditName.Text = functionKey.Name;
         textEditNumber.Text = functionKey.Number;
         if (!string.IsNullOrEmpty(functionKey.Type))
         {
            comboBoxEditType.Properties.Items.Add(functionKey.Type);
            comboBoxEditType.EditValue = functionKey.Type;
         }
      }

      private void FormFunctionKeyProperties_Load(object sender, EventArgs e)
      {
         try
         {
            m_serverConnection.RestApiWrapper.GetEditFunctionKeyAsync(m_functionKey.Id, OnEditFunctionKeyReceived);
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("", ex);
         }
      }

      /// <summary>
      /// Comes on the REST thread; the allowed types are put into the combo box on the UI thread.
      /// </summary>
      private void OnEditFunctionKeyReceived(string functionKeyId, EditFunctionKey editFunctionKey, Exception ex, int errorCode, string errorMessage)
      {
         // A new key is not on the server yet (404): the types come with the defaults of a new key.
         if (errorCode == 404)
         {
            m_serverConnection.RestApiWrapper.GetEditFunctionKeyDefaultsAsync((defaults, defaultsEx, defaultsErrorCode, defaultsErrorMessage) =>
               OnEditFunctionKeyReceived(functionKeyId, defaults, defaultsEx, defaultsErrorCode, defaultsErrorMessage));
            return;
         }
         if (ex != null || editFunctionKey?.Types == null || IsDisposed || !IsHandleCreated)
         {
            return;
         }

         BeginInvoke(new MethodInvoker(() =>
         {
            object selected = comboBoxEditType.EditValue;
            comboBoxEditType.Properties.Items.Clear();
            foreach (string type in editFunctionKey.Types)
            {
               comboBoxEditType.Properties.Items.Add(type);
            }
            comboBoxEditType.EditValue = selected;
         }));
      }

      private void simpleButtonOk_Click(object sender, EventArgs e)
      {
         // Every key type calls or watches a number: a key without one is not saved.
         if (string.IsNullOrEmpty(textEditNumber.Text.Trim()))
         {
            XtraMessageBox.Show(this, UccUtils.GetString("MessageFunctionKeyMissingNumber"), UccUtils.GetString("ApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
         }
         m_functionKey.Name = textEditName.Text.Trim();
         m_functionKey.Number = textEditNumber.Text.Trim();
         if (comboBoxEditType.SelectedItem is string type)
         {
            m_functionKey.Type = type;
         }

         try
         {
            m_serverConnection.RestApiWrapper.UpdateFunctionKeyAsync(m_functionKey);
            m_mainForm?.FunctionKeysWidget?.LoadFunctionKeys();
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("", ex);
         }

         DialogResult = DialogResult.OK;
         Close();
      }

      private void simpleButtonDelete_Click(object sender, EventArgs e)
      {
         try
         {
            m_serverConnection.RestApiWrapper.DeleteFunctionKeyAsync(m_functionKey.Id);
            m_mainForm?.FunctionKeysWidget?.LoadFunctionKeys();
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("", ex);
         }

         DialogResult = DialogResult.OK;
         Close();
      }
   }
}
