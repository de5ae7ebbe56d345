/*
 * Collects the old password and the new one twice, and closes with OK only when the new entry is
 * non-empty and equal to the confirmation; otherwise it shows a warning and stays open. The dialog
 * never checks the old password itself: a caller reads OldPassword and NewPassword after
 * ShowDialog returns OK.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// Asks for the old password and, twice, the new one; OK is taken only when both new entries
    /// match and are not empty.
    /// </summary>
    public class FormChangePassword : XtraForm
    {
        /// <summary>
        /// All three boxes mask input, and the properties below return their Text untrimmed, so
        /// leading or trailing spaces are part of the password.
        /// </summary>
        private readonly TextBox m_textBoxOldPassword = new TextBox { Width = 200, UseSystemPasswordChar = true };
        private readonly TextBox m_textBoxNewPassword = new TextBox { Width = 200, UseSystemPasswordChar = true };
        private readonly TextBox m_textBoxConfirmPassword = new TextBox { Width = 200, UseSystemPasswordChar = true };

        public FormChangePassword()
        {
            Text = UccUtils.GetString("ApplicationName");
            Button buttonOk = new Button { Text = UccUtils.GetString("ButtonOk"), AutoSize = true };
            // Cancel closes through its DialogResult; OK has none, so its click handler alone
            // decides whether the dialog closes.
            Button buttonCancel = new Button { Text = UccUtils.GetString("ButtonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            buttonOk.Click += (sender, e) =>
            {
                // The comparison is ordinal and case-sensitive on untrimmed text: "abc" against
                // "abc " fails. An empty new password is refused even when the confirmation is
                // empty too.
                if (NewPassword.Length == 0 || NewPassword != m_textBoxConfirmPassword.Text)
                {
                    XtraMessageBox.Show(this, UccUtils.GetString("MessagePasswordsDoNotMatch"), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // Setting DialogResult on a modal form closes it, so this line is the only way OK
                // ends the dialog.
                DialogResult = DialogResult.OK;
            };
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            table.Controls.Add(new Label { Text = UccUtils.GetString("PasswordOld"), AutoSize = true }, 0, 0);
            table.Controls.Add(m_textBoxOldPassword, 1, 0);
            table.Controls.Add(new Label { Text = UccUtils.GetString("PasswordNew"), AutoSize = true }, 0, 1);
            table.Controls.Add(m_textBoxNewPassword, 1, 1);
            table.Controls.Add(new Label { Text = UccUtils.GetString("PasswordConfirm"), AutoSize = true }, 0, 2);
            table.Controls.Add(m_textBoxConfirmPassword, 1, 2);
            table.Controls.Add(buttonOk, 0, 3);
            table.Controls.Add(buttonCancel, 1, 3);
            Controls.Add(table);
            // Enter runs the same check through the OK button, and Escape cancels.
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            // GrowAndShrink lets the table's preferred size set the window size.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        public string OldPassword => m_textBoxOldPassword.Text;

        public string NewPassword => m_textBoxNewPassword.Text;
    }
}
