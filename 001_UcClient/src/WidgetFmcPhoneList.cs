/*
 * Shows the user's FMC phones and sends add, change and delete requests for them through the
 * connection's FmcPhoneRequests. The list starts from the cached phones and is refilled only by
 * ShowFmcPhones; the buttons never edit it directly. Selecting a row copies its values into the
 * editor, and ReadEditor copies them back onto a phone object for the add and save requests.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The FMC phones panel: one row a mobile phone of the user, and below the list the selected
    /// phone's number, delay, active and confirm flags with buttons to add, change and delete.
    /// Every action goes to the server at once; the list shows what the server reports back.
    /// </summary>
    public class WidgetFmcPhoneList : XtraUserControl, InterfaceWidget
    {
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Name = "listViewFmcPhones", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private readonly TextEdit textEditNumber = new TextEdit { Name = "textEditNumber", Width = 140 };
        /// <summary>
        /// Starts at 0, the value ReadEditor also falls back to.
        /// </summary>
        private readonly TextEdit textEditDelay = new TextEdit { Name = "textEditDelay", Width = 40, Text = "0" };
        private readonly CheckEdit checkEditActive = new CheckEdit { Name = "checkEditActive", AutoSize = true, Checked = true };
        private readonly CheckEdit checkEditConfirm = new CheckEdit { Name = "checkEditConfirm", AutoSize = true };
        private readonly SimpleButton simpleButtonAdd = new SimpleButton { Name = "simpleButtonAdd", AutoSize = true };
        private readonly SimpleButton simpleButtonSave = new SimpleButton { Name = "simpleButtonSave", AutoSize = true };
        private readonly SimpleButton simpleButtonDelete = new SimpleButton { Name = "simpleButtonDelete", AutoSize = true };

        public WidgetFmcPhoneList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnFmcPhoneNumber"), 160);
            m_listView.Columns.Add(UccUtils.GetString("ColumnFmcPhoneDelay"), 80);
            m_listView.Columns.Add(UccUtils.GetString("ColumnFmcPhoneActive"), 60);
            m_listView.Columns.Add(UccUtils.GetString("ColumnFmcPhoneConfirm"), 100);
            m_listView.SelectedIndexChanged += listView_SelectedIndexChanged;

            textEditNumber.Properties.NullValuePrompt = UccUtils.GetString("ColumnFmcPhoneNumber");
            checkEditActive.Properties.Caption = UccUtils.GetString("ColumnFmcPhoneActive");
            checkEditConfirm.Properties.Caption = UccUtils.GetString("ColumnFmcPhoneConfirm");
            simpleButtonAdd.Text = UccUtils.GetString("ButtonFmcPhoneAdd");
            simpleButtonSave.Text = UccUtils.GetString("ButtonFmcPhoneSave");
            simpleButtonDelete.Text = UccUtils.GetString("ButtonFmcPhoneDelete");
            // Add builds a fresh phone carrying only the primary phone's id besides the editor's
            // values, so it adds a new entry even while a row is selected.
            simpleButtonAdd.Click += (sender, e) => m_serverConnection.FmcPhoneRequests.SaveFmcPhone(ReadEditor(new UccFmcPhone { TelephoneId = m_serverConnection.PhoneClient.PrimaryPhoneId }));
            simpleButtonSave.Click += simpleButtonSave_Click;
            simpleButtonDelete.Click += simpleButtonDelete_Click;

            var editor = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, WrapContents = true };
            editor.Controls.AddRange(new Control[] { textEditNumber, new LabelControl { Text = UccUtils.GetString("ColumnFmcPhoneDelay") }, textEditDelay,
                checkEditActive, checkEditConfirm, simpleButtonAdd, simpleButtonSave, simpleButtonDelete });
            Controls.Add(m_listView);
            // The list is added first with Fill, so docking places the editor at the bottom and
            // the list fills the rest.
            Controls.Add(editor);
            // Filled at once from the cached phones; later updates come through ShowFmcPhones.
            ShowFmcPhones(m_serverConnection.FmcPhoneRequests.GetCachedFmcPhones());
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetIFmc;

        public void ShowFmcPhones(List<UccFmcPhone> fmcPhones)
        {
            m_listView.Items.Clear();
            // A null list shows as empty.
            foreach (UccFmcPhone fmcPhone in fmcPhones ?? new List<UccFmcPhone>())
            {
                // Delay is shown as its integer, the flags as a check mark or nothing; the Tag
                // holds the phone object that SelectedFmcPhone reads back.
                var item = new ListViewItem(new[] { fmcPhone.Number, fmcPhone.Delay.ToString(), fmcPhone.Active ? "✓" : string.Empty, fmcPhone.ConfirmByDtmf ? "✓" : string.Empty })
                {
                    Tag = fmcPhone
                };
                m_listView.Items.Add(item);
            }
        }

        /// <summary>
        /// Null unless exactly one row is selected, and MultiSelect being off keeps it to at most
        /// one.
        /// </summary>
        private UccFmcPhone SelectedFmcPhone => m_listView.SelectedItems.Count == 1 ? (UccFmcPhone)m_listView.SelectedItems[0].Tag : null;

        private void listView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A deselection returns early, so the editor keeps the last values and Add can reuse
            // them.
            UccFmcPhone fmcPhone = SelectedFmcPhone;
            if (fmcPhone == null)
            {
                return;
            }
            textEditNumber.Text = fmcPhone.Number;
            textEditDelay.Text = fmcPhone.Delay.ToString();
            checkEditActive.Checked = fmcPhone.Active;
            checkEditConfirm.Checked = fmcPhone.ConfirmByDtmf;
        }

        /// <summary>The editor's values on the phone given; a delay that is no number is 0.</summary>
        private UccFmcPhone ReadEditor(UccFmcPhone fmcPhone)
        {
            int delay;
            // The parse result is ignored: text that is no integer, such as "5s", leaves delay at
            // 0, while "15" gives 15.
            int.TryParse(textEditDelay.Text, out delay);
            fmcPhone.Number = textEditNumber.Text;
            fmcPhone.Delay = delay;
            fmcPhone.Active = checkEditActive.Checked;
            fmcPhone.ConfirmByDtmf = checkEditConfirm.Checked;
            return fmcPhone;
        }

        private void simpleButtonSave_Click(object sender, System.EventArgs e)
        {
            UccFmcPhone fmcPhone = SelectedFmcPhone;
            if (fmcPhone == null)
            {
                return;
            }
            // A new object is sent rather than the selected one, so the listed phone stays
            // unchanged until the server reports back; FmcId, TelephoneId and Schedules are
            // carried over because the editor has no fields for them.
            m_serverConnection.FmcPhoneRequests.SaveFmcPhone(ReadEditor(new UccFmcPhone
            {
                FmcId = fmcPhone.FmcId,
                TelephoneId = fmcPhone.TelephoneId,
                Schedules = fmcPhone.Schedules
            }));
        }

        private void simpleButtonDelete_Click(object sender, System.EventArgs e)
        {
            UccFmcPhone fmcPhone = SelectedFmcPhone;
            if (fmcPhone == null)
            {
                return;
            }
            // The selected phone object goes to the request as listed; edits in the editor play no
            // part in a delete.
            m_serverConnection.FmcPhoneRequests.DeleteFmcPhone(fmcPhone);
        }

        /// <summary>Changes are saved as they are made; nothing waits.</summary>
        public void ForceSavingOfDelayedFmcPhoneChanges()
        {
        }

        /// <summary>
        /// Only the view is cleared; nothing is sent to the server and the editor keeps its values.
        /// </summary>
        public void ClearDisplayedFmcPhones()
        {
            m_listView.Items.Clear();
        }
    }
}
