/*
 * Lays out a row of panel buttons followed by a counter label for new chat messages and
 * voicemails. The constructor places only the counter label. Initialize, given the main form,
 * fills m_buttons with one entry per panel, each pairing a localised caption id and a skin image
 * name with a handler that calls the form's toggle for that panel. It then creates an image button
 * and a clickable label for each entry. Setting either counter property rewrites the label text at
 * once.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The window part of the quick access bar: one button a panel, which opens or closes it, and
    /// the counters of unseen chat messages and new voicemails.
    /// </summary>
    public class QabWindowsWidget : XtraUserControl
    {
        /// <summary>
        /// The rendered skin image and the picture button both take this size.
        /// </summary>
        private static readonly Size ButtonImageSize = new Size(20, 20);
        private readonly FlowLayoutPanel m_panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
        private readonly LabelControl m_labelCounters = new LabelControl { AutoSize = true };
        /// <summary>
        /// Filled once; a non-empty list marks the widget as initialised.
        /// </summary>
        private readonly List<QabPanelButtonInfo> m_buttons = new List<QabPanelButtonInfo>();
        private int m_countNewChatMessages;
        private int m_countNewVoicemails;

        public QabWindowsWidget()
        {
            m_panel.Controls.Add(m_labelCounters);
            Controls.Add(m_panel);
            Size = new Size(160, 32);
            // Gives the label its text, with both counters at zero, before any property is set.
            ShowCounters();
        }

        public int CountNewChatMessages { get => m_countNewChatMessages; set { m_countNewChatMessages = value; ShowCounters(); } }

        public int CountNewVoicemails { get => m_countNewVoicemails; set { m_countNewVoicemails = value; ShowCounters(); } }

        /// <summary>The buttons call the main window's toggles of the panels.</summary>
        internal void Initialize(FormMain mainForm)
        {
            // Returning when buttons already exist keeps a second call from adding a second set of
            // controls and handlers.
            if (mainForm == null || m_buttons.Count != 0)
            {
                return;
            }
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.CallManager, "WidgetCallManager", "QabButtonCallManager", "icon_callmanager.svg", (s, e) => mainForm.OnShowCallManagerToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.Addressbook, "WidgetAddressbook", "QabButtonAddressbook", "icon_addressbook.svg", (s, e) => mainForm.OnShowAddressbookToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.Chat, "WidgetChatManager", "QabButtonChat", "icon_chat.svg", (s, e) => mainForm.OnShowChatToggle(), true));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.ChatHistory, "WidgetChatHistory", "QabButtonChatHistory", "icon_chathistory.svg", (s, e) => mainForm.OnShowChatHistoryToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.FunctionKeys, "WidgetFunctionKeys", "QabButtonFunctionKeys", "icon_functionkeys.svg", (s, e) => mainForm.OnShowFunctionKeysToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.Redirections, "WidgetRedirections", "QabButtonRedirections", "icon_redirections.svg", (s, e) => mainForm.OnShowRedirectionsToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.IFmc, "WidgetIFmc", "QabButtonIFmc", "icon_fmc.svg", (s, e) => mainForm.OnShowIFmcToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.CallList, "WidgetCallList", "QabButtonCallList", "icon_calllist.svg", (s, e) => mainForm.OnShowCallListToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.Voicemails, "WidgetVoicemailList", "QabButtonVoicemails", "icon_voicemail.svg", (s, e) => mainForm.OnShowVoicemailListToggle(), true));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.FaxList, "WidgetFaxList", "QabButtonFaxList", "icon_fax.svg", (s, e) => mainForm.OnShowFaxListToggle(), false));
            m_buttons.Add(new QabPanelButtonInfo(QabWindowsButtons.Conferences, "WidgetConferences", "QabButtonConferences", "icon_conferences.svg", (s, e) => mainForm.OnShowConferenceListToggle(), false));

            // The skin's image when it has one, the caption beside it; both open the panel.
            m_panel.SuspendLayout();
            foreach (QabPanelButtonInfo button in m_buttons)
            {
                Bitmap image = UccSkinManager.RenderSvg("QuickAccessBar", button.ImageName, ButtonImageSize, false);
                // When the skin yields no image, the picture button is created hidden and the
                // caption label is the only control left for that panel. The same image serves for
                // both the normal and the mouse-over state.
                button.PictBoxButtonControl = new PictBoxButton { Size = ButtonImageSize, RegularImage = image, MouseOverImage = image, Visible = image != null };
                button.PictBoxButtonControl.SetTooltipText(UccUtils.GetString(button.CaptionId));
                button.PictBoxButtonControl.PictBoxButtonClicked += button.ClickEventHandler;
                // Name carries the panel id, so the label for a panel can be found by name among
                // the row's controls.
                button.LabelControl = new LabelControl { AutoSize = true, Text = UccUtils.GetString(button.CaptionId), Cursor = Cursors.Hand, Name = button.PanelNameId };
                button.LabelControl.Click += button.ClickEventHandler;
                m_panel.Controls.Add(button.PictBoxButtonControl);
                m_panel.Controls.Add(button.LabelControl);
            }
            // The counter label was added first, in the constructor; moving it to the last index
            // puts it after every button.
            m_panel.Controls.SetChildIndex(m_labelCounters, m_panel.Controls.Count - 1);
            m_panel.ResumeLayout();
            // Sized to the laid-out row so all buttons show without wrapping.
            Width = m_panel.PreferredSize.Width;
        }

        private void ShowCounters()
        {
            // The localised format receives the chat count as argument 0 and the voicemail count
            // as argument 1.
            m_labelCounters.Text = string.Format(UccUtils.GetString("QabCounters"), m_countNewChatMessages, m_countNewVoicemails);
        }
    }
}
