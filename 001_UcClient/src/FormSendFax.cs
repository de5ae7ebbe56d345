/*
 * Shows the files to be faxed and asks for the number, starting with the called address. OK closes
 * the dialog only when the trimmed number is not empty, and FaxNumber hands that trimmed number to
 * the caller afterwards.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// Asks for the fax number of the PDF files (and the optional text file) to be sent; OK is
    /// taken only with a number.
    /// </summary>
    public class FormSendFax : XtraForm
    {
        private readonly TextEdit m_textEditNumber = new TextEdit { Width = 240 };

        public FormSendFax(string calledAddress, string textFile, List<string> pdfFiles)
        {
            Text = UccUtils.GetString("SendFaxTitle");
            m_textEditNumber.Text = calledAddress;
            Button buttonOk = new Button { Text = UccUtils.GetString("ButtonOk"), AutoSize = true };
            Button buttonCancel = new Button { Text = UccUtils.GetString("ButtonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            // The OK button carries no DialogResult of its own. A click, or Enter through
            // AcceptButton, closes the dialog only when this handler sets OK, so with a blank
            // number the dialog stays open.
            buttonOk.Click += (sender, e) =>
            {
                if (FaxNumber.Length != 0)
                {
                    DialogResult = DialogResult.OK;
                }
            };
            // The PDF list is copied so that adding the text file does not change the caller's
            // list. The text file, if given, comes last, and the label shows one file per line.
            List<string> files = new List<string>(pdfFiles);
            if (!string.IsNullOrEmpty(textFile))
            {
                files.Add(textFile);
            }
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            table.Controls.Add(new Label { Text = UccUtils.GetString("SendFaxFiles"), AutoSize = true }, 0, 0);
            table.Controls.Add(new Label { Text = string.Join("\n", files), AutoSize = true }, 1, 0);
            table.Controls.Add(new Label { Text = UccUtils.GetString("SendFaxNumber"), AutoSize = true }, 0, 1);
            table.Controls.Add(m_textEditNumber, 1, 1);
            table.Controls.Add(buttonOk, 0, 2);
            table.Controls.Add(buttonCancel, 1, 2);
            Controls.Add(table);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
        }

        public string FaxNumber
        {
            // Trimmed on every read, so a number of spaces alone counts as empty and keeps OK from
            // closing the dialog.
            get => m_textEditNumber.Text.Trim();
            set => m_textEditNumber.Text = value;
        }
    }
}
