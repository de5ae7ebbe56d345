/*
 * Shows and edits one call redirection rule as a single table row: enabled flag, called number,
 * optional group icon, no-answer timeout, and a destination that is either a voicemail mailbox or
 * a typed number. Setting Redirection stores a new UccRedirectSetting and pushes its values into
 * the controls. User edits go through the control handlers into
 * ValidateAndTriggerSaveChangedRedirections, which writes the control values back into that object
 * and raises RedirectionChanged. Each handler first compares its control with the stored setting
 * and returns on a match, so the updates made by ShowRedirectionSettings raise no event.
 */
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UccAPI;

namespace UcClient
{
    public class WidgetRedirectionItem : XtraUserControl
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The setting currently shown. The handlers dereference it, so Redirection must be set
        /// before the user can change any control. ValidateAndTriggerSaveChangedRedirections
        /// changes its fields in place.
        /// </summary>
        private UccRedirectSetting m_redirectSetting;
        /// <summary>
        /// Picks between the even-row and odd-row table formats in ApplySkin.
        /// </summary>
        private bool m_evenRow;
        private UccSkinFormat m_evenRowFormat = UccSkinManager.GetFormat("Tables", "EvenRow");
        private UccSkinFormat m_oddRowFormat = UccSkinManager.GetFormat("Tables", "OddRow");

        private ContactSearchController m_contactSearchController;
        /// <summary>
        /// The error provider that is passed in. It is also handed to the contact search controller
        /// and is used here only for the warning on the number field.
        /// </summary>
        private readonly DXErrorProvider m_dxErrorProvider;

        #region GUI
        private IContainer components;
        private LabelControl labelControlArrow;
        private CheckEdit checkEditEnableRedirection;
        private TextEdit textEditNumber;
        private ComboBoxEdit comboBoxEditVoicemail;
        private LabelControl labelControlCalledNumber;
        private ComboBoxEdit comboBoxEditTimeout;
        private System.Windows.Forms.PictureBox pictureBoxGroup;
        private CheckEdit radioButtonVoicemail;
        private CheckEdit radioButtonNumber;
        #endregion


        /// <summary>
        /// Raised with RedirectionChangedArgs that carry m_redirectSetting itself, after its fields
        /// have been updated from the controls.
        /// </summary>
        internal event EventHandler RedirectionChanged;


        public WidgetRedirectionItem(UccServerConnection serverConnection, BarManager barManager, FormMain formMain, DXErrorProvider errorProvider)
        {
            InitializeComponent();

            // A shared RadioGroupIndex makes the two CheckEdits mutually exclusive. Because of
            // this, radioButtonVoicemail's CheckedChanged fires whenever either one becomes
            // checked, which is why radioButtonNumber has no handler of its own.
            radioButtonVoicemail.Properties.RadioGroupIndex = 1;
            radioButtonNumber.Properties.RadioGroupIndex = 1;

            // The controller works on textEditNumber, and its two events below write a chosen
            // phone number into that field.
            m_contactSearchController = new ContactSearchController(this, textEditNumber, serverConnection, formMain, barManager, errorProvider, ContactSearchUseCase.ContactSearchChoosePhoneNumber);
            m_contactSearchController.FunctionKeyPressEventHandler += new EventHandler(ctrl_FunctionKeyPressed);
            m_contactSearchController.MenuItemClickEventHandler += new EventHandler(ctrl_MenuItemClicked);

            m_dxErrorProvider = errorProvider;
        }

        /// <summary>
        /// Unsubscribing with new delegates works because delegate equality compares target and
        /// method. Since the controller is nulled afterwards, a second call returns at once.
        /// </summary>
        internal void CleanUp()
        {
            if (m_contactSearchController == null)
            {
                return;
            }
            m_contactSearchController.FunctionKeyPressEventHandler -= new EventHandler(ctrl_FunctionKeyPressed);
            m_contactSearchController.MenuItemClickEventHandler -= new EventHandler(ctrl_MenuItemClicked);
            m_contactSearchController.Dispose();
            m_contactSearchController = null;
        }

        internal UccRedirectSetting Redirection
        {
            get
            {
                return m_redirectSetting;
            }
            set
            {
                // Returns early when the value equals the current setting. On the first assignment
                // m_redirectSetting is null, so the setting is always built and shown.
                if (m_redirectSetting != null
                    && m_redirectSetting.IsEqual(value))
                {
                    return;
                }

                m_redirectSetting = new UccRedirectSetting(value);
                ShowRedirectionSettings();
            }
        }

        private void ShowRedirectionSettings()
        {
            checkEditEnableRedirection.ToolTip = UccUtils.GetString(
                m_redirectSetting.IsGroupRedirect ? "TooltipEnableRedirectionGroupNumber" : "TooltipEnableRedirection");

            radioButtonVoicemail.ToolTip = UccUtils.GetString("TooltipRedirectNumberToVoicemail");
            radioButtonNumber.ToolTip = UccUtils.GetString("TooltipRedirectNumberToEnteredNumber");

            // The assignment fires checkEditEnableRedirection_CheckedChanged. It returns at once
            // because the checkbox now equals IsEnabled.
            checkEditEnableRedirection.Checked = m_redirectSetting.IsEnabled;
            labelControlCalledNumber.Text = m_redirectSetting.CalledNumber;
            pictureBoxGroup.Visible = m_redirectSetting.IsGroupRedirect;

            var size = UccSkinManager.UpScaleSize(16, 16);

            if (m_redirectSetting.IsGroupRedirect)
            {                
                pictureBoxGroup.Image = UccSkinManager.RenderSvg("Redirections", "redirect_groupnumber.svg", size, ForeColor);                
            }
            // The timeout is only shown for no-answer redirects.
            comboBoxEditTimeout.Visible = m_redirectSetting.RedirectType == UccRedirectSettingType.UCCRedirectSettingNoAnswer;
            if (!comboBoxEditTimeout.Visible)
            {
                // This moves the following elements into the place of the timeout combobox.
                int horizontalOffset = labelControlArrow.Left - comboBoxEditTimeout.Left;
                var verticalOffset = 0;
                labelControlArrow.Location = new Point(labelControlArrow.Left - horizontalOffset, labelControlArrow.Top - verticalOffset);
                radioButtonVoicemail.Location = new Point(radioButtonVoicemail.Left - horizontalOffset, radioButtonVoicemail.Top - verticalOffset);
                comboBoxEditVoicemail.Location = new Point(comboBoxEditVoicemail.Left - horizontalOffset, comboBoxEditVoicemail.Top - verticalOffset);
                radioButtonNumber.Location = new Point(radioButtonNumber.Left - horizontalOffset, radioButtonNumber.Top - verticalOffset);
                textEditNumber.Location = new Point(textEditNumber.Left - horizontalOffset, textEditNumber.Top - verticalOffset);
            }

            // A stored timeout of 0 shows the default "120". Otherwise the stored number is shown,
            // for example 45 becomes "45".
            comboBoxEditTimeout.Text = (m_redirectSetting.Timeout != 0) ? m_redirectSetting.Timeout.ToString() : "120";

            comboBoxEditVoicemail.Properties.Items.Clear();
            // Maps mailbox ids to the combo items so the last used mailbox can be selected by id
            // below.
            Dictionary<string, UccMailbox> dicMailboxes = new Dictionary<string, UccMailbox>();
            foreach (UccMailbox mailbox in m_redirectSetting.Mailboxes)
            {
                comboBoxEditVoicemail.Properties.Items.Add(mailbox);
                dicMailboxes[mailbox.MailboxId] = mailbox;
            }

            // The typed number is restored even in mailbox mode. Switching the radio back to
            // number then shows the previous number.
            textEditNumber.Text = m_redirectSetting.LastDestinationNumber;
            string lastMailboxId;
            // For a number destination, the combo shows LastDestinationMailbox. For a mailbox
            // destination, Destination holds the mailbox id. An id that matches no listed mailbox
            // leaves the combo without a selection.
            if (m_redirectSetting.DestinationType == UccRedirectSettingDestinationType.UCCRedirectDestinationNumber)
            {
                radioButtonNumber.Checked = true;
                lastMailboxId = m_redirectSetting.LastDestinationMailbox;
            }
            else
            {
                radioButtonVoicemail.Checked = true;
                lastMailboxId = m_redirectSetting.Destination;
            }

            if (!string.IsNullOrEmpty(lastMailboxId))
            {
                UccMailbox mailbox;
                if (dicMailboxes.TryGetValue(lastMailboxId, out mailbox))
                {
                    comboBoxEditVoicemail.SelectedItem = mailbox;
                }
            }

            UpdateButtonStates();
        }

        private void WidgetRedirectionItem_Load(object sender, EventArgs e)
        {
            ApplySkin();
            // Replaces the designer's prompt text with the localized one.
            textEditNumber.Properties.NullValuePrompt = UccUtils.GetString("RedirectionsDestinationNumberNullvaluePrompt");
        }

        internal bool EvenRow
        {
            get
            {
                return m_evenRow;
            }
            set
            {
                m_evenRow = value;
                ApplySkin();
            }
        }

        internal void ApplySkin()
        {
            // The formats are read again on every call, so a skin change is picked up when the
            // widget reloads or EvenRow is set.
            m_evenRowFormat = UccSkinManager.GetFormat("Tables", "EvenRow");
            m_oddRowFormat = UccSkinManager.GetFormat("Tables", "OddRow");

            BackColor = m_evenRow ? m_evenRowFormat.BackColor : m_oddRowFormat.BackColor;

            // The editors take the row colour and lose their borders so they blend into the row.
            comboBoxEditTimeout.BackColor = BackColor;
            comboBoxEditTimeout.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            comboBoxEditVoicemail.BackColor = BackColor;
            comboBoxEditVoicemail.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            textEditNumber.BackColor = BackColor;
            textEditNumber.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
        }

        private void UpdateButtonStates()
        {
            // Voicemail can be chosen only when at least one mailbox exists. Each input is enabled
            // only while its radio button is checked.
            radioButtonVoicemail.Enabled = comboBoxEditVoicemail.Properties.Items.Count > 0;
            comboBoxEditVoicemail.Enabled = radioButtonVoicemail.Checked;
            textEditNumber.Enabled = radioButtonNumber.Checked;
        }

        private void checkEditEnableRedirection_CheckedChanged(object sender, EventArgs e)
        {
            bool isEnabling = checkEditEnableRedirection.Checked;

            if (isEnabling == m_redirectSetting.IsEnabled)
            {
                return;
            }

            if (isEnabling && !IsEnteredDestinationValid())
            {
                checkEditEnableRedirection.Checked = false;
                ShowErrorWhenDestinationPhoneNumberNotGiven();
                return;
            }

            ValidateAndTriggerSaveChangedRedirections();
        }

        private bool IsEnteredDestinationValid()
        {
            // In voicemail mode the selected mailbox id counts; otherwise the typed number text
            // counts.
            return !string.IsNullOrEmpty(radioButtonVoicemail.Checked ? GetSelectedMailboxId() : textEditNumber.Text);           
        }

        private void comboBoxEditTimeout_SelectedValueChanged(object sender, System.EventArgs e)
        {
            // Only a real change from the stored timeout is saved. The combo's text editor is
            // disabled, so values come only from its list.
            if (GetTimeout() == m_redirectSetting.Timeout)
            {
                return;
            }

            ValidateAndTriggerSaveChangedRedirections();
        }

        private int GetTimeout()
        {
            int timeout = 0;
            // Text that fails to parse gives 0, the same value that ShowRedirectionSettings treats
            // as "no timeout stored".
            int.TryParse(comboBoxEditTimeout.Text, out timeout);
            return timeout;
        }

        private void radioButtonVoicemail_CheckedChanged(object sender, EventArgs e)
        {
            UpdateButtonStates();

            // Runs for both radio buttons because they share a group. It returns when the checked
            // radio matches the stored destination type.
            if (GetEnteredDestinationType() == m_redirectSetting.DestinationType)
            {
                return;
            }

            // Switching to an empty number while enabled unchecks the checkbox instead of saving
            // here. That checkbox handler then reaches ValidateAndTriggerSaveChangedRedirections,
            // which disables the rule because the stored type is still mailbox.
            if (radioButtonNumber.Checked
                && !IsDestinationPhoneNumberGiven()
                && checkEditEnableRedirection.Checked)
            {
                checkEditEnableRedirection.Checked = false;
                return;
            }

            ValidateAndTriggerSaveChangedRedirections();
        }

        private void comboBoxEditVoicemail_SelectedIndexChanged(object sender, EventArgs e)
        {
            // While the stored type is number, mailbox choices are not saved. They are picked up
            // when the voicemail radio is checked.
            if (m_redirectSetting.DestinationType != UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox)
            {
                return;
            }

            if (GetSelectedMailboxId() == m_redirectSetting.Destination)
            {
                return;
            }

            ValidateAndTriggerSaveChangedRedirections();
        }

        private string GetSelectedMailboxId()
        {
            // Gives an empty string when nothing is selected, which the callers treat as "no
            // destination".
            var mailboxId = string.Empty;
            var mailbox = comboBoxEditVoicemail.SelectedItem as UccMailbox;
            if (mailbox != null)
            {
                mailboxId = mailbox.MailboxId;
            }
            return mailboxId;
        }

        private void textEditNumber_Enter(object sender, EventArgs e)
        {
            ShowErrorWhenDestinationPhoneNumberNotGiven();
        }

        private void textEditNumber_Leave(object sender, EventArgs e)
        {
            // Leaving the field in voicemail mode saves nothing, because the number is not the
            // active destination.
            if (!radioButtonNumber.Checked)
            {
                return;
            }
            ShowErrorWhenDestinationPhoneNumberNotGiven();
            ValidateAndTriggerSaveChangedRedirections();
        }

        private void ValidateAndTriggerSaveChangedRedirections()
        {
            var timeout = GetTimeout();
            var destinationType = GetEnteredDestinationType();
            // The destination is taken from whichever input matches the checked radio button.
            var destination = destinationType == UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox ? GetSelectedMailboxId() : textEditNumber.Text;

            ShowErrorWhenDestinationPhoneNumberNotGiven();
            // Moving from a mailbox to an empty number saves only IsEnabled=false. The stored type
            // and destination stay on the old mailbox.
            if (destinationType == UccRedirectSettingDestinationType.UCCRedirectDestinationNumber
                && m_redirectSetting.DestinationType == UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox
                && string.IsNullOrEmpty(destination))
            {
                m_redirectSetting.IsEnabled = false;
                TriggerSaveChangedRedirections();
                return;
            }
            // Any other empty destination saves nothing and leaves the stored setting unchanged.
            if (string.IsNullOrEmpty(destination))
            {
                return;
            }

            // All four fields come from the controls, so one save carries every pending edit, for
            // example a timeout changed while the rule was disabled.
            m_redirectSetting.IsEnabled = checkEditEnableRedirection.Checked;
            m_redirectSetting.Timeout = timeout;
            m_redirectSetting.DestinationType = destinationType;
            m_redirectSetting.Destination = destination;
            TriggerSaveChangedRedirections();
        }

        private void TriggerSaveChangedRedirections()
        {
            RedirectionChanged?.Invoke(this, new RedirectionChangedArgs(m_redirectSetting));
        }

        private UccRedirectSettingDestinationType GetEnteredDestinationType()
        {
            if (radioButtonVoicemail.Checked)
            {
                return UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox;
            }

            return UccRedirectSettingDestinationType.UCCRedirectDestinationNumber;
        }

        private void ShowErrorWhenDestinationPhoneNumberNotGiven()
        {
            if (radioButtonNumber.Checked
                && !IsDestinationPhoneNumberGiven())
            {
                // An existing warning is left alone, so repeated calls do not set the same error
                // again.
                if (m_dxErrorProvider.GetErrorType(textEditNumber) == ErrorType.Warning)
                {
                    return;
                }

                m_dxErrorProvider.SetError(
                    textEditNumber, 
                    UccUtils.GetString("MessageRedirectionMissingDestinationNumber"), 
                    ErrorType.Warning);
            }
            else
            {
                // Clears the warning when the number is given or when voicemail mode is active.
                m_dxErrorProvider.SetErrorType(textEditNumber, ErrorType.None);
            }
        }

        private bool IsDestinationPhoneNumberGiven()
        {
            return !string.IsNullOrEmpty(textEditNumber.Text);
        }

        private void textEditNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 27)  // Check for Escape
            {
                textEditNumber.Text = string.Empty;
            }
        }

        void ctrl_MenuItemClicked(object sender, EventArgs e)
        {
            // The number comes from the Tag of the clicked BarButtonItem. Other items or an empty
            // tag leave the field unchanged.
            var number = ((e as ItemClickEventArgs)?.Item as BarButtonItem)?.Tag as string;
            if (string.IsNullOrEmpty(number))
            {
                return;
            }

            textEditNumber.Text = number;
        }

        void ctrl_FunctionKeyPressed(object sender, EventArgs e)
        {
            var busyLampField = sender as WidgetBusyLampField;
            var functionKey = busyLampField?.FunctionKey;
            if (functionKey == null)
            {
                return;
            }

            string phoneNumber;

            // Personal keys use their Id. Other keys use the first non-empty number of
            // InternalPhone, Phone, Phone2, MobilePhone and HomePhone. For example, an empty
            // InternalPhone and a Phone of "123" give "123".
            if (functionKey.KeyType == UccFunctionKeyType.UCCFunctionKeyPersonal)
            {
                phoneNumber = functionKey.Id;
            }
            else
            {
                phoneNumber = functionKey.InternalPhone;
                if (string.IsNullOrEmpty(phoneNumber))
                {
                    phoneNumber = functionKey.Phone;
                    if (string.IsNullOrEmpty(phoneNumber))
                    {
                        phoneNumber = functionKey.Phone2;
                        if (string.IsNullOrEmpty(phoneNumber))
                        {
                            phoneNumber = functionKey.MobilePhone;
                            if (string.IsNullOrEmpty(phoneNumber))
                            {
                                phoneNumber = functionKey.HomePhone;
                                if (string.IsNullOrEmpty(phoneNumber))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // This catches a personal key whose Id is empty.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return;
            }

            textEditNumber.Text = phoneNumber;
        }

        #region GUI
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            labelControlArrow = new LabelControl();
            checkEditEnableRedirection = new CheckEdit();
            textEditNumber = new TextEdit();
            comboBoxEditVoicemail = new ComboBoxEdit();
            labelControlCalledNumber = new LabelControl();
            comboBoxEditTimeout = new ComboBoxEdit();
            pictureBoxGroup = new System.Windows.Forms.PictureBox();
            radioButtonVoicemail = new CheckEdit();
            radioButtonNumber = new CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(checkEditEnableRedirection.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(comboBoxEditVoicemail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(comboBoxEditTimeout.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBoxGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(radioButtonVoicemail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(radioButtonNumber.Properties)).BeginInit();
            SuspendLayout();
            // 
            // labelControlArrow
            // 
            labelControlArrow.Appearance.Font = new Font("Wingdings", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(2)));
            labelControlArrow.Appearance.Options.UseFont = true;
            labelControlArrow.Location = new Point(203, 7);
            labelControlArrow.Name = "labelControlArrow";
            labelControlArrow.Size = new System.Drawing.Size(11, 12);
            labelControlArrow.TabIndex = 1;
            labelControlArrow.Text = "à";
            // 
            // checkEditEnableRedirection
            // 
            checkEditEnableRedirection.Location = new Point(3, 5);
            checkEditEnableRedirection.Name = "checkEditEnableRedirection";
            checkEditEnableRedirection.Properties.Caption = "";
            checkEditEnableRedirection.Size = new System.Drawing.Size(20, 20);
            checkEditEnableRedirection.TabIndex = 1;
            checkEditEnableRedirection.CheckedChanged += new EventHandler(checkEditEnableRedirection_CheckedChanged);
            // 
            // textEditNumber
            // 
            textEditNumber.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            textEditNumber.Location = new Point(390, 4);
            textEditNumber.Name = "textEditNumber";
            textEditNumber.Properties.NullValuePrompt = "Number";
            textEditNumber.Size = new System.Drawing.Size(139, 20);
            textEditNumber.TabIndex = 6;
            textEditNumber.Enter += new EventHandler(textEditNumber_Enter);
            textEditNumber.KeyPress += new KeyPressEventHandler(textEditNumber_KeyPress);
            textEditNumber.Leave += new EventHandler(textEditNumber_Leave);
            // 
            // comboBoxEditVoicemail
            // 
            comboBoxEditVoicemail.Location = new Point(243, 5);
            comboBoxEditVoicemail.Name = "comboBoxEditVoicemail";
            comboBoxEditVoicemail.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            comboBoxEditVoicemail.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            comboBoxEditVoicemail.Size = new System.Drawing.Size(123, 20);
            comboBoxEditVoicemail.TabIndex = 5;
            comboBoxEditVoicemail.SelectedIndexChanged += new EventHandler(comboBoxEditVoicemail_SelectedIndexChanged);
            // 
            // labelControlCalledNumber
            // 
            labelControlCalledNumber.Location = new Point(40, 7);
            labelControlCalledNumber.Name = "labelControlCalledNumber";
            labelControlCalledNumber.Size = new System.Drawing.Size(63, 13);
            labelControlCalledNumber.TabIndex = 6;
            labelControlCalledNumber.Text = "labelControl1";
            // 
            // comboBoxEditTimeout
            // 
            comboBoxEditTimeout.EditValue = "120";
            comboBoxEditTimeout.Location = new Point(150, 5);
            comboBoxEditTimeout.Name = "comboBoxEditTimeout";
            comboBoxEditTimeout.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            comboBoxEditTimeout.Properties.DropDownRows = 10;
            comboBoxEditTimeout.Properties.ImmediatePopup = true;
            comboBoxEditTimeout.Properties.Items.AddRange(new object[] {
            "5",
            "10",
            "15",
            "20",
            "25",
            "30",
            "45",
            "60",
            "90",
            "120"});
            comboBoxEditTimeout.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            comboBoxEditTimeout.Size = new System.Drawing.Size(44, 20);
            comboBoxEditTimeout.TabIndex = 2;
            comboBoxEditTimeout.SelectedValueChanged += new EventHandler(comboBoxEditTimeout_SelectedValueChanged);
            // 
            // pictureBoxGroup
            // 
            pictureBoxGroup.Location = new Point(23, 6);
            pictureBoxGroup.Name = "pictureBoxGroup";
            pictureBoxGroup.Size = new System.Drawing.Size(16, 16);
            pictureBoxGroup.TabIndex = 8;
            pictureBoxGroup.TabStop = false;
            // 
            // radioButtonVoicemail
            // 
            radioButtonVoicemail.Location = new Point(224, 5);
            radioButtonVoicemail.Name = "radioButtonVoicemail";
            radioButtonVoicemail.Properties.Caption = "";
            radioButtonVoicemail.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            radioButtonVoicemail.Size = new System.Drawing.Size(18, 20);
            radioButtonVoicemail.TabIndex = 4;
            radioButtonVoicemail.CheckedChanged += new EventHandler(radioButtonVoicemail_CheckedChanged);
            // 
            // radioButtonNumber
            // 
            radioButtonNumber.Location = new Point(371, 5);
            radioButtonNumber.Name = "radioButtonNumber";
            radioButtonNumber.Properties.Caption = "";
            radioButtonNumber.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            radioButtonNumber.Size = new System.Drawing.Size(18, 20);
            radioButtonNumber.TabIndex = 4;
            // 
            // WidgetRedirectionItem
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(radioButtonNumber);
            Controls.Add(radioButtonVoicemail);
            Controls.Add(pictureBoxGroup);
            Controls.Add(labelControlCalledNumber);
            Controls.Add(comboBoxEditVoicemail);
            Controls.Add(textEditNumber);
            Controls.Add(checkEditEnableRedirection);
            Controls.Add(labelControlArrow);
            Controls.Add(comboBoxEditTimeout);
            Name = "WidgetRedirectionItem";
            Size = new System.Drawing.Size(533, 25);
            Load += new EventHandler(WidgetRedirectionItem_Load);
            ((System.ComponentModel.ISupportInitialize)(checkEditEnableRedirection.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(comboBoxEditVoicemail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(comboBoxEditTimeout.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pictureBoxGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(radioButtonVoicemail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(radioButtonNumber.Properties)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }


    /// <summary>
    /// Carries the changed setting to RedirectionChanged subscribers. The object is the widget's
    /// own instance, not a copy.
    /// </summary>
    public class RedirectionChangedArgs : EventArgs
    {
        public RedirectionChangedArgs(UccRedirectSetting redirection)
        {
            Redirection = redirection;
        }

        public UccRedirectSetting Redirection { get; set; }
    }
}
