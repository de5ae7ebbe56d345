/*
 * The login dialog: the caller sets the server, login id, password, check boxes and the last error
 * before showing it, and reads them back afterwards. OK and Cancel close through their own
 * DialogResult, so the form checks no input. OnLoad turns the error code and message into the
 * label at the top, which spans both columns and is blank when there was no error. The server
 * address and login id are trimmed when read; the password is not.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The login dialog: server, login id, password, whether to save it and to use the soft
    /// phone; shows the error of the last login attempt.
    /// </summary>
    public class FormEnterPassword : XtraForm
    {
        private readonly TextBox m_textBoxServerAddress = new TextBox { Width = 220 };
        private readonly TextBox m_textBoxLoginId = new TextBox { Width = 220 };
        private readonly TextBox m_textBoxPassword = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly CheckBox m_checkBoxSavePassword = new CheckBox { AutoSize = true };
        private readonly CheckBox m_checkBoxUseSoftPhone = new CheckBox { AutoSize = true };
        /// <summary>
        /// A zero height in MaximumSize leaves the height free, so a long error wraps at 400 pixels
        /// and grows downwards.
        /// </summary>
        private readonly Label m_labelError = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(400, 0) };

        public FormEnterPassword()
        {
            Text = UccUtils.GetString("ApplicationName");
            m_checkBoxSavePassword.Text = UccUtils.GetString("LoginSavePassword");
            m_checkBoxUseSoftPhone.Text = UccUtils.GetString("LoginUseSoftPhone");
            // OK carries DialogResult.OK directly: the dialog closes even with empty fields, and
            // any check is the caller's job.
            Button buttonOk = new Button { Text = UccUtils.GetString("ButtonLogin"), DialogResult = DialogResult.OK, AutoSize = true };
            Button buttonCancel = new Button { Text = UccUtils.GetString("ButtonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            table.Controls.Add(m_labelError, 0, 0);
            table.SetColumnSpan(m_labelError, 2);
            table.Controls.Add(new Label { Text = UccUtils.GetString("LoginServerAddress"), AutoSize = true }, 0, 1);
            table.Controls.Add(m_textBoxServerAddress, 1, 1);
            table.Controls.Add(new Label { Text = UccUtils.GetString("LoginLoginId"), AutoSize = true }, 0, 2);
            table.Controls.Add(m_textBoxLoginId, 1, 2);
            table.Controls.Add(new Label { Text = UccUtils.GetString("LoginPassword"), AutoSize = true }, 0, 3);
            table.Controls.Add(m_textBoxPassword, 1, 3);
            // The check boxes sit in the second column under the text boxes, and column 0 stays
            // empty in those rows.
            table.Controls.Add(m_checkBoxSavePassword, 1, 4);
            table.Controls.Add(m_checkBoxUseSoftPhone, 1, 5);
            table.Controls.Add(buttonOk, 0, 6);
            table.Controls.Add(buttonCancel, 1, 6);
            Controls.Add(table);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
        }

        /// <summary>
        /// Trimmed on read only: after the user types "  host ", the getter gives "host". The
        /// setter stores the value as given.
        /// </summary>
        public string ServerAddress { get => m_textBoxServerAddress.Text.Trim(); set => m_textBoxServerAddress.Text = value; }

        public string LoginId { get => m_textBoxLoginId.Text.Trim(); set => m_textBoxLoginId.Text = value; }

        /// <summary>
        /// Not trimmed, because spaces count as part of the password.
        /// </summary>
        public string Password { get => m_textBoxPassword.Text; set => m_textBoxPassword.Text = value; }

        public bool SavePassword { get => m_checkBoxSavePassword.Checked; set => m_checkBoxSavePassword.Checked = value; }

        public bool UseSoftPhone { get => m_checkBoxUseSoftPhone.Checked; set => m_checkBoxUseSoftPhone.Checked = value; }

        /// <summary>The UCI port an auto provisioning gave; 0 when there was none.</summary>
        public int UciPortFromAutoProv { get; private set; }

        /// <summary>
        /// Together with LoginErrorMessage, this must be set before the form loads. OnLoad reads
        /// them once, and later changes do not update the label.
        /// </summary>
        public int LoginErrorCode { get; set; }

        public string LoginErrorMessage { get; set; }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The label shows text when either part is present. For example, code 0 with message
            // "timeout" is still shown, with 0 as the first format argument. A zero code with a
            // null or empty message clears the label.
            m_labelError.Text = LoginErrorCode != 0 || !string.IsNullOrEmpty(LoginErrorMessage)
                ? string.Format(UccUtils.GetString("LoginError"), LoginErrorCode, LoginErrorMessage)
                : string.Empty;
        }
    }
}
