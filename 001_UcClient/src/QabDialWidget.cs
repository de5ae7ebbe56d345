using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The dial field of the quick access bar: a number or name typed in is dialled with Enter or
    /// the dial button.
    /// </summary>
    public class QabDialWidget : XtraUserControl
    {
        private readonly ComboBox m_comboBoxDial = new ComboBox { Width = 160 };
        private readonly Button m_buttonDial = new Button { AutoSize = true };

        public QabDialWidget()
        {
            m_buttonDial.Text = UccUtils.GetString("ButtonDial");
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            panel.Controls.AddRange(new Control[] { m_comboBoxDial, m_buttonDial });
            Controls.Add(panel);
            Size = new Size(260, 32);
            m_buttonDial.Click += (sender, e) => Dial();
            m_comboBoxDial.KeyDown += (sender, e) =>
            {
                if (e.KeyCode == Keys.Enter)
                {
                    Dial();
                }
            };
        }

        internal UccServerConnection ServerConnection { get; set; }

        private void Dial()
        {
            string number = m_comboBoxDial.Text.Trim();
            if (number.Length == 0 || ServerConnection == null)
            {
                return;
            }
            ServerConnection.PlaceCallEx(number, UccPhoneNumberSource.IsUserInput, true);
            m_comboBoxDial.Text = string.Empty;
        }

        public void SetFocusToEditField()
        {
            m_comboBoxDial.Focus();
        }

        internal void CloseDropDownList()
        {
            m_comboBoxDial.DroppedDown = false;
        }
    }
}
