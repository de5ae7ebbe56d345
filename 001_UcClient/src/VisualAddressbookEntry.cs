/*
 * Shows one address-book contact in a small form and lets the user call, chat, e-mail, edit, save
 * or create it. Load requests the tag list; HandleOnTagsReceived fills the folder combo and then
 * either creates a new contact or fetches the details of the given summary. Every REST reply
 * reaches a thin On… callback that marshals to a Handle… method on the main form's UI thread.
 * HandleOnAddressbookEntryReceived rebuilds one tab per block and the attribute controls of the
 * selected tab. It also starts a one-time function-key search whose events are queued and drained
 * on the UI thread to show presence.
 */
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using IO.Swagger.Model;
using System.Windows.Forms;
using Attribute = IO.Swagger.Model.Attribute;

namespace UcClient
{
    public partial class VisualAddressbookEntry : XtraForm
    {
        /// <summary>
        /// Set once in the constructor and used for REST calls, the event-queue subscription,
        /// placing calls, starting chats and the function-key search.
        /// </summary>
        private UccAPI.UccServerConnection m_serverConnection;
        /// <summary>
        /// Its BeginInvoke marshals every asynchronous callback onto the UI thread; when it is
        /// null, Load returns before any request is sent, so the form stays empty.
        /// </summary>
        private FormMain m_mainForm;
        /// <summary>
        /// Supplies the contact ID for GetContactDetailsAsync and the internal and external numbers
        /// shown first in the call menu; null together with m_creatingNewContact makes
        /// HandleOnTagsReceived create a contact instead.
        /// </summary>
        private UccAPI.UccAddressbookEntrySummary m_addressbookEntrySummary;
        /// <summary>
        /// Replaced by every HandleOnAddressbookEntryReceived, including the restore in
        /// CancelEditMode; stays null until the first reply and becomes null if a reply carries no
        /// contact.
        /// </summary>
        private UccAPI.UccAddressbookEntry m_addressbookEntry;
        /// <summary>
        /// FunctionKeyState events are applied only when their key ID equals this key's ID; the
        /// first key of a matching search result replaces it.
        /// </summary>
        private UccAPI.UccFunctionKey m_functionKey;

        /// <summary>
        /// An empty login ID makes the folder combo visible and lets the confirm handler write the
        /// selected tag into the contact before saving.
        /// </summary>
        private string m_addressbookEntryLoginId = string.Empty;
        /// <summary>
        /// A non-empty Jabber ID enables the chat button (if IM is allowed), shows the chat-state
        /// label and starts the function-key search.
        /// </summary>
        private string m_addressbookEntryJabberId = string.Empty;
        
        /// <summary>
        /// True while a drain of m_uccEventQueue is scheduled or running on the UI thread; read and
        /// written only under m_uccEventQueueHandlerLock.
        /// </summary>
        private bool m_isAsyncEventHandlerRunning;
        /// <summary>
        /// Guards the enqueue-and-schedule step in OnUccEvent against the final empty check in
        /// HandleUccEventsAsyncOnMainThread, so no queued event is left without a drain.
        /// </summary>
        private object m_uccEventQueueHandlerLock = new object();
        /// <summary>
        /// Filled by OnUccEvent on the event thread and emptied by HandleUccEventsAsyncOnMainThread
        /// on the UI thread.
        /// </summary>
        private ConcurrentQueue<UccAPI.UccEventBase> m_uccEventQueue = new ConcurrentQueue<UccAPI.UccEventBase>();

        /// <summary>
        /// A GUID string, set once when the search is started. It matches search-result events to
        /// this form, and FormClosing terminates the search with it and then clears it.
        /// </summary>
        private string m_functionKeySearchId = string.Empty;

        /// <summary>
        /// Tags from the server; a failed or unexpected reply leaves an empty list rather than
        /// null.
        /// </summary>
        private List<UccAPI.UccAddressbookTag> m_availableTags;

        /// <summary>
        /// Set while blocks are scanned; when several blocks hold a first or last name, the last
        /// one found wins, and these two are not cleared between replies.
        /// </summary>
        private UccAPI.UccAddressbookAttribute attributeFirstName;
        private UccAPI.UccAddressbookAttribute attributeLastName;
        /// <summary>
        /// Reset to null on each new reply and then set to the first non-empty e-mail attribute;
        /// the e-mail button depends on it.
        /// </summary>
        private UccAPI.UccAddressbookAttribute attributeEMail;

        /// <summary>
        /// Read through EditMode by the button states, the attribute controls, tab-change
        /// validation, Deactivate and Escape handling.
        /// </summary>
        private bool m_editMode;
        /// <summary>
        /// True from the confirm click until the save reply arrives; while set, confirm and cancel
        /// are disabled.
        /// </summary>
        private bool m_writingData;
        /// <summary>
        /// Set by SetNewContactParameters and cleared only after a successful save. While set, the
        /// cancel button is hidden and Deactivate does not close the form.
        /// </summary>
        private bool m_creatingNewContact;

        /// <summary>
        /// Kept for the create request and for a repeat of it after the user confirms the "already
        /// exists" question.
        /// </summary>
        private string m_newContactFirstName = string.Empty;
        private string m_newContactLastName = string.Empty;
        private string m_newContactPhoneNumber = string.Empty;
        private string m_newContactTagId = string.Empty;
        /// <summary>
        /// Clone taken when editing starts; CancelEditMode rebuilds the view from it.
        /// </summary>
        private UccAPI.UccAddressbookEntry m_addressbookEntryBackup;

        /// <summary>
        /// Skin formats are looked up once per form instance from the "Addressbook" section.
        /// </summary>
        private UccAPI.UccSkinFormat m_nameFormat = UccAPI.UccSkinManager.GetFormat( "Addressbook", "NameLabel" );
        private UccAPI.UccSkinFormat m_overlayFormat = UccAPI.UccSkinManager.GetFormat( "Addressbook", "ContactButtonBar" );
        private VisualAvatarWithOverlays m_avatarWithOverlays;
        private Size m_menuIconSize = new Size( 16, 16 );
        private UccAPI.UccSkinFormat m_formatEditButton = UccAPI.UccSkinManager.GetFormat( "Addressbook", "EditButton" );
        private UccAPI.UccSkinFormat m_formatAbortButton = UccAPI.UccSkinManager.GetFormat( "Addressbook", "AbortEditButton" );
        private UccAPI.UccSkinFormat m_formatAcceptButton = UccAPI.UccSkinManager.GetFormat( "Addressbook", "AcceptEditButton" );

        /// <summary>
        /// Fixed order: index 0 call, 1 chat, 2 unused, 3 e-mail; UpdateButtonStatesAndLayout
        /// addresses them by index.
        /// </summary>
        private List<VisualCallButton> m_buttonBar;
        /// <summary>
        /// Both the loop in the constructor and the width division in CalculateButtonbarLayout
        /// depend on this count.
        /// </summary>
        private const int m_buttonBarCount = 4;

        /// <summary>
        /// Stored in each bar button's Tag and unboxed in btn_MouseUp to choose the action; the
        /// None value has no case there, so its button does nothing.
        /// </summary>
        public enum AddressbookEntryButtonAction
        {
            AddressbookEntryButtonCall,
            AddressbookEntryButtonChat,
            AddressbookEntryButtonNoneEmail,
            AddressbookEntryButtonNone,
        }

        /// <summary>
        /// Raised only after a successful save, once the form shows the contact returned by the
        /// server.
        /// </summary>
        internal event EventHandler AdressBookEntryWriten;

        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Builds the form's controls before any data exists: the avatar with placeholder state,
        /// four bar buttons, and the three edit icons in their regular, hover and disabled
        /// renderings. It then subscribes to the server event queue, and FormClosing removes that
        /// subscription. Data arrives later, starting in Load.
        /// </summary>
        public VisualAddressbookEntry( UccAPI.UccAddressbookEntrySummary contactSummary,
            UccAPI.UccFunctionKey functionKey,
            UccAPI.UccServerConnection serverConnection,
            FormMain mainWindow )
        {
            InitializeComponent();

            m_addressbookEntrySummary = contactSummary;
            m_functionKey = functionKey;
            m_serverConnection = serverConnection;
            m_mainForm = mainWindow;

            // Placeholder presence state, shown until HandleUccEvent applies a real function key.
            m_avatarWithOverlays = new VisualAvatarWithOverlays( m_serverConnection, barManager )
            {
                MainForm = mainWindow,
                Location = UccAPI.UccSkinManager.UpScalePoint( 9, 9 ),
                DoNotDisturb = false,
                RedirectAlways = false,
                OwnPresenceState = UccAPI.UccXmppPresenceState.AppearOffline,
                OwnTelephonyState = UccAPI.UccTelephonyUserState.OffHook,
                AvatarHash = string.Empty,
            };
            this.Controls.Add( m_avatarWithOverlays );

            // The name label takes font and colour from the skin; its text stays empty until a
            // contact arrives.
            labelControlName.Appearance.Font = new Font( m_nameFormat.Font, m_nameFormat.FontSize, m_nameFormat.FontUnit );
            labelControlName.Appearance.ForeColor = m_nameFormat.ForeColor;
            labelControlName.Text = string.Empty;

            labelControlChatState.Text = string.Empty;
            labelControlChatState.Visible = false;

            // The folder combo is drawn borderless in the form colour; AllowFocused false keeps it
            // from taking focus.
            this.comboBoxEditFolder.BackColor = this.BackColor;
            this.comboBoxEditFolder.ForeColor = m_nameFormat.ForeColor;
            this.comboBoxEditFolder.Properties.AllowFocused = false;

            panelButtonbar.BackColor = m_overlayFormat.BackColor;

            // Make 4 buttons
            m_buttonBar = new List<VisualCallButton>();
            // Every button shares btn_MouseUp; the action is told apart through the Tag set below.
            for( int i = 0; i < m_buttonBarCount; i++ )
            {
                VisualCallButton btn = new VisualCallButton
                {
                    Size = UccAPI.UccSkinManager.UpScaleSize(72, 31, true),
                    Margin = new Padding( 0 ),
                    Padding = new Padding( 0 ),
                    Anchor = ( AnchorStyles.Left | AnchorStyles.Top )
                };

                btn.MouseUp += btn_MouseUp;
                m_buttonBar.Add( btn );
                panelButtonbar.Controls.Add( btn );
            }

            // Positions and widths are set before the captions, so each caption rectangle matches
            // its button width.
            CalculateButtonbarLayout();

            Size iconSize = UccAPI.UccSkinManager.UpScaleSize(16, 16, true);

            // Only the call button starts enabled; chat and e-mail wait for
            // UpdateButtonStatesAndLayout once contact data is known.
            m_buttonBar[0].OverlayBitmap = UccAPI.UccSkinManager.RenderSvg( "Addressbook", "icon_call.svg", iconSize, UccAPI.UccColors.White );
            m_buttonBar[0].Caption = UccAPI.UccUtils.GetString( "AddressbookEntryPopUpButtonPlaceCall" );
            m_buttonBar[0].ButtonEnabled = true;
            m_buttonBar[0].Tag = AddressbookEntryButtonAction.AddressbookEntryButtonCall;

            m_buttonBar[1].OverlayBitmap = UccAPI.UccSkinManager.RenderSvg( "Addressbook", "button_chat.svg", iconSize, UccAPI.UccColors.White );
            m_buttonBar[1].Caption = UccAPI.UccUtils.GetString( "AddressbookEntryPopUpButtonStartChat" );
            m_buttonBar[1].ButtonEnabled = false;
            m_buttonBar[1].Tag = AddressbookEntryButtonAction.AddressbookEntryButtonChat;

            // Slot 2 has no icon, caption or action.
            m_buttonBar[2].OverlayBitmap = null;
            m_buttonBar[2].Caption = "";
            m_buttonBar[2].ButtonEnabled = false;
            m_buttonBar[2].Tag = AddressbookEntryButtonAction.AddressbookEntryButtonNone;

            m_buttonBar[3].OverlayBitmap =  UccAPI.UccSkinManager.RenderSvg( "Addressbook", "button_email.svg", iconSize, UccAPI.UccColors.White );
            m_buttonBar[3].Caption = UccAPI.UccUtils.GetString( "AddressbookEntryPopUpButtonSendEMail" );
            m_buttonBar[3].ButtonEnabled = false;
            m_buttonBar[3].Tag = AddressbookEntryButtonAction.AddressbookEntryButtonNoneEmail;

            // The edit, confirm and cancel icons stay hidden (set by the designer) until
            // UpdateButtonStatesAndLayout decides which to show.
            pictBoxButtonEdit.PictBoxButtonClicked += pictBoxButtonEdit_PictBoxButtonClicked;
            pictBoxButtonConfirmEdit.PictBoxButtonClicked += pictBoxButtonConfirmEdit_PictBoxButtonClicked;
            pictBoxButtonCancelEdit.PictBoxButtonClicked += pictBoxButtonCancelEdit_PictBoxButtonClicked;

            pictBoxButtonEdit.SetTooltipText( UccAPI.UccUtils.GetString( "TooltipAddressbookEditContact" ) );
            pictBoxButtonConfirmEdit.SetTooltipText( UccAPI.UccUtils.GetString( "TooltipAddressbookSaveChanged" ) );
            pictBoxButtonCancelEdit.SetTooltipText( UccAPI.UccUtils.GetString( "TooltipAddressbookCancelChanges" ) );

            // Each icon is rendered three times so the button can switch images for hover and
            // disabled without rendering again.
            pictBoxButtonEdit.RegularImage = UccAPI.UccSkinManager.RenderSvg("Common", "icon_edit.svg", iconSize, m_formatEditButton.ForeColor );
            pictBoxButtonEdit.MouseOverImage = UccAPI.UccSkinManager.RenderSvg("Common", "icon_edit.svg", iconSize, m_formatEditButton.HighLightColor);
            pictBoxButtonEdit.DisabledImage = UccAPI.UccSkinManager.RenderSvg("Common", "icon_edit.svg", iconSize, m_formatEditButton.DisabledColor );

            pictBoxButtonConfirmEdit.RegularImage = UccAPI.UccSkinManager.RenderSvg("Addressbook", "icon_accept.svg", iconSize, m_formatAcceptButton.ForeColor );
            pictBoxButtonConfirmEdit.MouseOverImage = UccAPI.UccSkinManager.RenderSvg("Addressbook", "icon_accept.svg", iconSize, m_formatAcceptButton.HighLightColor);
            pictBoxButtonConfirmEdit.DisabledImage = UccAPI.UccSkinManager.RenderSvg("Addressbook", "icon_accept.svg", iconSize, m_formatAcceptButton.DisabledColor);

            pictBoxButtonCancelEdit.RegularImage = UccAPI.UccSkinManager.RenderSvg("Addressbook", "icon_abort.svg", iconSize, m_formatAbortButton.ForeColor);
            pictBoxButtonCancelEdit.MouseOverImage = UccAPI.UccSkinManager.RenderSvg("Addressbook", "icon_abort.svg", iconSize, m_formatAbortButton.HighLightColor);
            pictBoxButtonCancelEdit.DisabledImage = UccAPI.UccSkinManager.RenderSvg("Addressbook", "icon_abort.svg", iconSize, m_formatAbortButton.DisabledColor);

            // From here on OnUccEvent may be called on the event queue's thread; FormClosing
            // removes the handler.
            m_serverConnection.EventQueue.AddEventHandler( OnUccEvent );

            // Key presses go to the focused child control, so Escape handling is attached to every
            // direct child; attribute controls created later are linked in ShowBlockAttributes.
            foreach( var elem in this.Controls )
            {
                var control = elem as Control;
                if( control != null )
                {
                    control.KeyPress += VisualAddressbookEntry_KeyPress;
                }
            }
        }

        /// <summary>
        /// Starts the loading chain: the tag reply is handled first, and only then is the contact
        /// created or fetched.
        /// </summary>
        private void VisualAddressbookEntry_Load( object sender, EventArgs e )
        {
            // Without a main form no callback can be marshalled, so nothing is requested.
            if( m_mainForm == null )
            {
                return;
            }

            xtraTabControl.PaintStyleName = "MyCustomHiddenTabPages";

            // Get tags
            m_serverConnection.RestApiWrapper.GetTagsAsync( OnTagsReceived, UcClient.Properties.Settings.Default.LanguageCodeUI );
        }

        /// <summary>
        /// Has to be called before the tag reply is handled, because HandleOnTagsReceived reads
        /// m_creatingNewContact to decide between creating and fetching.
        /// </summary>
        internal void SetNewContactParameters( string firstName, string lastName, string phoneNumber, string tagId )
        {
            m_creatingNewContact = true;
            // "---" counts as no value: the stored name then stays empty.
            if( firstName != "---" )
            {
                m_newContactFirstName = firstName;
            }
            if( lastName != "---" )
            {
                m_newContactLastName = lastName;
            }
            // The number is normalised by the phone client as a click-to-dial string before it is
            // sent to the server.
            m_newContactPhoneNumber = m_serverConnection.PhoneClient.CleanAndFixDialstring( phoneNumber, UccAPI.UccPhoneNumberSource.ClickToDial );
            m_newContactTagId=tagId;
        }

        /// <summary>
        /// Setting true also makes the form topmost while editing; the setter never sets TopMost
        /// back to false.
        /// </summary>
        internal bool EditMode
        {
            get { return m_editMode; }
            set
            {
                m_editMode = value;
                if( m_editMode )
                {
                    this.TopMost = true;
                }
            }
        }

        /// <summary>
        /// Runs when the create request completes, possibly off the UI thread; all work is
        /// forwarded to HandleOnAddressbookEntryCreated through the main form.
        /// </summary>
        private void OnAddressbookEntryCreated( UccAPI.RestApiResult result )
        {
            try
            {
                // Checked first because a closed form must not queue work on the main form.
                if( this.IsDisposed )
                {
                    return;
                }

                // BeginInvoke only queues the call, so the form can be disposed before it runs;
                // the handler checks IsDisposed again.
                m_mainForm.BeginInvoke( new Action( () =>
                {
                    HandleOnAddressbookEntryCreated( result );
                } ) );
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Shows a newly created contact in edit mode. If the server reports that the number
        /// already belongs to a contact, the user is asked what to do. Yes repeats the create
        /// request with the boolean argument false instead of true, No keeps the existing contact
        /// in view mode, and Cancel closes the form.
        /// </summary>
        private void HandleOnAddressbookEntryCreated( UccAPI.RestApiResult result )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }

                var addressBookEntryResult = result as UccAPI.RestApiResultAddressBookEntry;
                if( addressBookEntryResult == null )
                {
                    return;
                }

                var contactId = addressBookEntryResult.ContactId;
                var backendContact = addressBookEntryResult.Contact;
                var isExistingContact = addressBookEntryResult.IsExistingContact;

                // Edit mode is set before the rebuild because ShowBlockAttributes creates the
                // attribute controls with the current m_editMode.
                EditMode = true;
                m_writingData = false;

                HandleOnAddressbookEntryReceived( result );
                UpdateButtonStatesAndLayout();

                // For an existing contact edit mode is switched off again, so the contact is shown
                // read-only unless the user picks Yes.
                if( isExistingContact )
                {
                    EditMode = false;
                    string question = string.Format( UccAPI.UccUtils.GetString( "MessageCreateContactAlreadyExists" ), m_newContactPhoneNumber );

                    // Button2 makes No the default answer.
                    switch( XtraMessageBox.Show(
                            this,
                            question,
                            UccAPI.UccUtils.GetString( "ApplicationName" ),
                            MessageBoxButtons.YesNoCancel,
                            MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button2 ) )
                    {
                        // The repeated request returns to OnAddressbookEntryCreated, so this flow
                        // runs again with its reply.
                        case DialogResult.Yes:
                            {
                                m_serverConnection.RestApiWrapper.CreateContactAsync( string.Empty, m_newContactFirstName, m_newContactLastName, m_newContactPhoneNumber, false, m_newContactTagId, OnAddressbookEntryCreated, UcClient.Properties.Settings.Default.LanguageCodeUI );
                                break;
                            }

                        case DialogResult.Cancel:
                            {
                                CloseAddressbookEntry();
                                break;
                            }
                    }
                }
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Does nothing before a contact has loaded. The clone is taken before editing starts, so
        /// CancelEditMode can restore the contact as it was.
        /// </summary>
        private void pictBoxButtonEdit_PictBoxButtonClicked( object sender, EventArgs e )
        {
            if( m_addressbookEntry == null )
            {
                return;
            }

            EditMode = true;
            m_writingData = false;
            m_addressbookEntryBackup = m_addressbookEntry.Clone();

            UpdateButtonStatesAndLayout();
        }

        /// <summary>
        /// Only the attribute controls of the visible tab are validated here; other tabs were
        /// validated when the user left them, since SelectedPageChanging cancels a switch away from
        /// an invalid page.
        /// </summary>
        private void pictBoxButtonConfirmEdit_PictBoxButtonClicked( object sender, EventArgs e )
        {
            if( !ValidateCurrentTabPage() )
            {
                return;
            }

            // Only contacts without a login ID can change folder; the chosen tag replaces every
            // existing tag.
            if( string.IsNullOrEmpty( m_addressbookEntryLoginId ) && ( comboBoxEditFolder.SelectedItem != null ) )
            {
                var tag = comboBoxEditFolder.SelectedItem as UccAPI.UccAddressbookTag;
                if( tag != null )
                {
                    m_addressbookEntry.Tags.Clear();
                    m_addressbookEntry.Tags.Add( tag );
                }
            }

            // Set before the request so confirm and cancel are disabled until
            // OnAddressbookEntryWritten clears the flag.
            m_writingData = true;
            UpdateButtonStatesAndLayout();

            try
            {
                // m_creatingNewContact is passed so the server can tell a first save of a new
                // contact from an update.
                m_serverConnection.RestApiWrapper.PutContactDetailsAsync( m_addressbookEntry, m_creatingNewContact, OnAddressbookEntryWritten );
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        private void pictBoxButtonCancelEdit_PictBoxButtonClicked( object sender, EventArgs e )
        {
            CancelEditMode();
        }

        /// <summary>
        /// Leaves edit mode and rebuilds the view from the backup by wrapping it in a result
        /// object, so it goes through the same path as a server reply. With no backup, the wrapped
        /// contact is null and the view is emptied.
        /// </summary>
        private void CancelEditMode()
        {
            EditMode = false;
            m_writingData = false;
            string originalContactId = string.Empty;
            if( m_addressbookEntryBackup != null )
            {
                originalContactId = m_addressbookEntryBackup.ID;
            }
            UccAPI.RestApiResultAddressBookEntry backup = new UccAPI.RestApiResultAddressBookEntry( originalContactId, m_addressbookEntryBackup );
            HandleOnAddressbookEntryReceived( backup );
            UpdateButtonStatesAndLayout();
        }

        /// <summary>
        /// Works out which edit icons are visible and enabled, places them next to the name, widens
        /// the form if they don't fit, and then sets the bar buttons and the attribute controls for
        /// the current mode. It reads m_editMode, m_writingData, m_creatingNewContact and the
        /// loaded contact, and is called after each change to any of them.
        /// </summary>
        private void UpdateButtonStatesAndLayout()
        {
            // With no contact loaded, editing counts as allowed and changing folder as not
            // allowed.
            bool canToggleEditMode = true;
            bool canChangeFolder = false;
            if( m_addressbookEntry != null )
            {
                if( !m_addressbookEntry.Editable )
                {
                    canToggleEditMode = false;
                }
                // A contact whose first tag is "folder/users" cannot be moved to another folder;
                // that tag is also left out of the combo.
                if( (m_addressbookEntry.Tags != null) && (m_addressbookEntry.Tags.Count > 0 ) )
                {
                    var tag = m_addressbookEntry.Tags[0];
                    if( tag.Name != "folder/users" )
                    {
                        canChangeFolder = true;
                    }
                }
            }

            // The edit icon is shown only in view mode and only for editable contacts.
            pictBoxButtonEdit.EnableButton( !m_editMode && canToggleEditMode );
            pictBoxButtonEdit.Visible = !m_editMode && canToggleEditMode;

            // Confirm is visible in edit mode but disabled while a save is pending.
            pictBoxButtonConfirmEdit.EnableButton( m_editMode && !m_writingData );
            pictBoxButtonConfirmEdit.Visible = m_editMode;
            
            // A new contact cannot be cancelled back to a backup, so cancel stays hidden until it
            // has been saved once; Escape closes the form instead.
            pictBoxButtonCancelEdit.EnableButton( m_editMode && !m_writingData && !m_creatingNewContact );
            pictBoxButtonCancelEdit.Visible = m_editMode && !m_creatingNewContact;

            // Edit and confirm share one spot, 10 scaled pixels right of the name label, and
            // cancel sits 24 further right. For example, with the label at X 82, width 100 and a
            // scale of 1, both are at X 192 and cancel at X 216.
            pictBoxButtonEdit.Location = new Point( labelControlName.Location.X + labelControlName.Width + UccAPI.UccSkinManager.UpScale(10, true), labelControlName.Location.Y );
            pictBoxButtonConfirmEdit.Location = pictBoxButtonEdit.Location;
            pictBoxButtonCancelEdit.Location = new Point( pictBoxButtonConfirmEdit.Location.X + UccAPI.UccSkinManager.UpScale(24, true), pictBoxButtonConfirmEdit.Location.Y );

            // Keeps a 55-pixel (scaled) margin right of the edit icon. With the edit icon at X
            // 252, 252 + 16 + 55 = 323 > 290, so the form grows to 323 and the anchored bar is
            // laid out again for the new width.
            if( pictBoxButtonEdit.Location.X + pictBoxButtonEdit.Width + UccAPI.UccSkinManager.UpScale(55, true) > this.Width )
            {
                this.Width = pictBoxButtonEdit.Location.X + pictBoxButtonEdit.Width + UccAPI.UccSkinManager.UpScale(55, true);
                CalculateButtonbarLayout();
            }

            // The folder combo is usable only while editing a contact that may change folder.
            comboBoxEditFolder.Enabled = m_editMode && canChangeFolder;
            
            if( m_buttonBar == null )
            {
                return;
            }

            // Calls can be started only in view mode; slot 2 is never changed.
            m_buttonBar[0].ButtonEnabled = !m_editMode;

            // Chat needs view mode, a Jabber ID and permission for instant messaging on the
            // connection.
            m_buttonBar[1].ButtonEnabled = false;
            if( !m_editMode )
            {
                if( !string.IsNullOrEmpty( m_addressbookEntryJabberId ) )
                {
                    m_buttonBar[1].ButtonEnabled = m_serverConnection.IsInstantMessagingAllowed;
                }
            }

            // E-mail needs view mode and a non-empty e-mail attribute from the last reply.
            m_buttonBar[3].ButtonEnabled = !m_editMode && ( attributeEMail != null ) && !string.IsNullOrEmpty( attributeEMail.Value );

            // Only the current tab's attribute controls are in the panel; controls for other tabs
            // are created later by ShowBlockAttributes with the mode already set.
            foreach( var elem in this.flowLayoutPanelAttributes.Controls )
            {
                VisualAddressBookEntryAttribute attr = elem as VisualAddressBookEntryAttribute;
                if( attr != null )
                {
                    attr.EditMode = m_editMode;
                }
            }
        }

        /// <summary>
        /// Places the buttons from left to right with 2-pixel gaps, each of width (panel width − 6)
        /// / count + 1, and lets the last button fill the rest. For a 290-pixel panel each width is
        /// 284 / 4 + 1 = 72, the buttons start at X 0, 74, 148 and 222, and the last is 290 − 222 =
        /// 68 wide.
        /// </summary>
        public void CalculateButtonbarLayout()
        {
            int buttonWidth = ( panelButtonbar.Width - 6 ) / m_buttonBarCount + 1;
            var curPoint = new Point( 0, 1 );

            foreach( var btn in m_buttonBar )
            {
                btn.Location = curPoint;
                // Last() is checked by reference on each pass, so only the final button takes the
                // remaining width.
                if( btn == m_buttonBar.Last() )
                {
                    btn.Width = panelButtonbar.Width - curPoint.X;
                }
                else
                {
                    btn.Width = buttonWidth;
                }
                // The caption uses the full button width and the top 26 scaled pixels.
                btn.CaptionRect = new Rectangle( 0, 0, btn.Width, UccAPI.UccSkinManager.UpScale(26, true) );

                curPoint = new Point( curPoint.X + btn.Width + 2, curPoint.Y );
            }
        }

        /// <summary>
        /// Acts only on a left-button release over an enabled bar button, and chooses the action
        /// from the enum in the button's Tag.
        /// </summary>
        private void btn_MouseUp( object sender, MouseEventArgs e )
        {
            if( e == null )
            {
                return;
            }

            if( e.Button != MouseButtons.Left )
            {
                return;
            }

            VisualCallButton btn = sender as VisualCallButton;
            if( btn == null )
            {
                return;
            }

            if( !btn.ButtonEnabled )
            {
                return;
            }

            // The unboxing cast depends on every bar button having been given an
            // AddressbookEntryButtonAction Tag in the constructor.
            var action = (AddressbookEntryButtonAction)btn.Tag;
            switch( action )
            {
                case AddressbookEntryButtonAction.AddressbookEntryButtonCall:
                    {
                        // The call menu opens at the click point converted to screen coordinates.
                        DoShowMenu( btn.PointToScreen( e.Location ) );
                        break;
                    }
                case AddressbookEntryButtonAction.AddressbookEntryButtonChat:
                    {
                        if( string.IsNullOrEmpty( m_addressbookEntryJabberId ) )
                        {
                            return;
                        }

                        m_serverConnection.CreateChatSession( m_addressbookEntryJabberId, true );
                        break;
                    }
                case AddressbookEntryButtonAction.AddressbookEntryButtonNoneEmail:
                    {
                        if( attributeEMail != null )
                        {
                            string mail = attributeEMail.Value;
                            if( string.IsNullOrEmpty( mail ) )
                            {
                                return;
                            }
                            // After the mail client is asked to send with an empty subject and
                            // body, the form closes.
                            m_serverConnection.PhoneClient.SendEMail( mail, "", "" );
                            CloseAddressbookEntry();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds one submenu for a number, with one item per phone device; each item's Tag carries
        /// the number and device ID for popUpMenu_PlaceCallWithPhoneClick.
        /// </summary>
        private void AddPhoneNumberToSubMenu(
            BarSubItem subMenu,
            string phoneNumber,
            string bitmapName,
            bool menuIsEnabled,
            List<string> phoneIds,
            string softPhoneId)
        {
            BarSubItem subItem = new BarSubItem( barManager, phoneNumber );
            subItem.Glyph =  UccAPI.UccSkinManager.RenderSvg( "BusyLampFields", bitmapName, m_menuIconSize, UccAPI.UccColors.HighContrast );
            subMenu.AddItem( subItem );
            
            foreach( var phoneId in phoneIds )
            {
                string menuCaption = phoneId;
                // The soft phone is labelled with a friendly name followed by its ID in brackets;
                // other devices show the bare ID.
                if( phoneId == softPhoneId )
                {
                    menuCaption = UccAPI.UccUtils.GetString( "FriendlyNameSoftPhone" ) + " (" + phoneId + ")";
                }

                BarButtonItem item = new BarButtonItem( barManager, menuCaption );
                item.Tag = new PaceCallMenuItemData( phoneNumber, phoneId );
                item.ItemClick += popUpMenu_PlaceCallWithPhoneClick;
                item.Enabled = menuIsEnabled;
                subItem.AddItem( item );
            }
        }

        /// <summary>
        /// With more than one phone device the number gets a device submenu; with one or none it
        /// becomes a single item whose Tag is the number string. Either way the items are enabled
        /// only while telephony is connected.
        /// </summary>
        private void AddPhoneNumberToMenu(
            BarSubItem subMenu,
            string phoneNumber,
            string bitmapName,
            List<string> phoneIds,
            string softPhoneId)
        {
            if( phoneIds.Count > 1 )
            {
                AddPhoneNumberToSubMenu( subMenu, phoneNumber, bitmapName, m_mainForm.TelephonyConnected, phoneIds, softPhoneId );
                return;
            }

            BarButtonItem item = new BarButtonItem( barManager, phoneNumber );
            item.Glyph = UccAPI.UccSkinManager.RenderSvg( "BusyLampFields", bitmapName, m_menuIconSize, UccAPI.UccColors.HighContrast );
            item.Tag = phoneNumber;
            item.ItemClick += popUpMenu_PlaceCallClick;
            // The menu is still built while telephony is down, but its items are disabled.
            item.Enabled = m_mainForm.TelephonyConnected;
            subMenu.AddItem( item );
        }

        /// <summary>
        /// Places a call through the default device to the number stored in the item's Tag and
        /// closes the form; an empty Tag does nothing.
        /// </summary>
        private void popUpMenu_PlaceCallClick( object sender, ItemClickEventArgs e )
        {
            BarButtonItem item = e.Item as BarButtonItem;
            if( item == null )
            {
                return;
            }

            string phoneNumber = item.Tag as string;
            if( string.IsNullOrEmpty( phoneNumber ) )
            {
                return;
            }

            m_logger.Info( "Place call to: {0}", phoneNumber );
            m_serverConnection.PlaceCallEx( phoneNumber, UccAPI.UccPhoneNumberSource.ContactListDirectory, true );
            CloseAddressbookEntry();
        }

        /// <summary>
        /// Like popUpMenu_PlaceCallClick, but calls through the device chosen in the submenu.
        /// </summary>
        private void popUpMenu_PlaceCallWithPhoneClick( object sender, ItemClickEventArgs e )
        {
            BarButtonItem item = e.Item as BarButtonItem;
            if( item == null )
            {
                return;
            }

            PaceCallMenuItemData callData = item.Tag as PaceCallMenuItemData;
            if( callData == null )
            {
                return;
            }

            m_logger.Info( "Place call to: {0}", callData.PhoneNumber );
            m_serverConnection.PlaceCallWithPhoneEx( callData.PhoneNumber, callData.PhoneId, UccAPI.UccPhoneNumberSource.ContactListDirectory, true );
            CloseAddressbookEntry();
        }

        /// <summary>
        /// Builds and shows the call menu. The summary's internal and external numbers come first,
        /// then each phone-type attribute of every block in block order. Nothing is shown until the
        /// contact and its block list exist.
        /// </summary>
        private void DoShowMenu( Point pt )
        {
            if( m_addressbookEntry == null )
            {
                return;
            }

            if( m_addressbookEntry.Blocks == null )
            {
                return;
            }

            PopUpMenuEx popupMenu = new PopUpMenuEx( this.barManager, true );

            BarSubItem subMenuCall = new BarSubItem( barManager, UccAPI.UccUtils.GetString( "MenuBusyLampFieldPlaceCall" ) );
            popupMenu.AddItem( subMenuCall );

            // Read once per menu, so a device added while the menu is open does not appear until
            // it is built again.
            List<string> phoneIds = m_serverConnection.PhoneClient.GetPhoneIds();
            string softPhoneId = m_serverConnection.PhoneClient.SipDeviceNameWithPrefix;

            m_logger.Trace( "Add phone numbers" );
            if( m_addressbookEntrySummary != null )
            {                    
                if( !string.IsNullOrEmpty( m_addressbookEntrySummary.InternalNumber ) )
                {
                    AddPhoneNumberToMenu( subMenuCall, m_addressbookEntrySummary.InternalNumber, "menu_phonenumber_internal.svg", phoneIds, softPhoneId );
                }
                if( !string.IsNullOrEmpty(m_addressbookEntrySummary.ExternalNumber) )
                {
                    AddPhoneNumberToMenu( subMenuCall, m_addressbookEntrySummary.ExternalNumber, "menu_phonenumber_internal.svg", phoneIds, softPhoneId );
                }
            }
                
            // Each block is wrapped in its own try, so an exception in one block drops only that
            // block's numbers.
            foreach( var block in m_addressbookEntry.Blocks )
            {
                try
                {
                    foreach( var attr in block.BlockAttributes )
                    {
                        string phoneNumber = string.Empty;
                        string bitmapName = "menu_phonenumber_generic.svg";
                        // Phone, home, work and mobile numbers each get their own icon; any other
                        // display key leaves phoneNumber empty and is skipped.
                        if( attr.DisplayKey == Attribute.DisplayKeyEnum.PhoneNumber )
                        {
                            phoneNumber = attr.Value;
                        }
                        else if( attr.DisplayKey == Attribute.DisplayKeyEnum.HomeNumber )
                        {
                            phoneNumber = attr.Value;
                            bitmapName = "menu_phonenumber_home.svg";
                        }
                        else if( attr.DisplayKey == Attribute.DisplayKeyEnum.WorkNumber )
                        {
                            phoneNumber = attr.Value;
                            bitmapName = "menu_phonenumber_company.svg";
                        }
                        else if( attr.DisplayKey == Attribute.DisplayKeyEnum.MobileNumber )
                        {
                            phoneNumber = attr.Value;
                            bitmapName = "menu_phonenumber_mobile.svg";
                        }
                        if( !string.IsNullOrEmpty( phoneNumber ) )
                        {
                            AddPhoneNumberToMenu(
                                subMenuCall,
                                phoneNumber,
                                bitmapName,
                                phoneIds,
                                softPhoneId);
                        }
                    }
                }
                catch( Exception )
                {
                }
            }

            if( popupMenu.ItemLinks.Count == 0 )
            {
                return;
            }
            popupMenu.ShowPopup( barManager, pt );
        }

        /// <summary>
        /// Runs when the save request completes, possibly off the UI thread; the work is marshalled
        /// through the main form.
        /// </summary>
        private void OnAddressbookEntryWritten( UccAPI.RestApiResult result )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }
                m_mainForm.BeginInvoke( new Action( () =>
                {
                    HandleOnAddressbookEntryWritten( result );
                } ) );
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Handles the save reply on the UI thread. On failure it shows a message and stays in edit
        /// mode so the user can retry or cancel. On success it leaves edit mode, ends new-contact
        /// mode, shows the contact returned by the server and raises AdressBookEntryWriten.
        /// </summary>
        private void HandleOnAddressbookEntryWritten( UccAPI.RestApiResult result )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }
                if( result.Ex != null )
                {
                    string message;
                    // HTTP 401 to 403 give the access-denied text; any other code, 404 for
                    // example, gives the generic failure text.
                    if( (result.ErrorCode >= 401) && (result.ErrorCode <= 403) )
                    {
                        message = UccAPI.UccUtils.GetString( "MessageAddressbookEntryPutFailedAccessDenied" );
                    }
                    else
                    {
                        message = UccAPI.UccUtils.GetString( "MessageAddressbookEntryPutFailed" );
                    }

                    // The resource text holds a literal backslash-n that is turned into a real
                    // line break, and {0} receives the server's error message.
                    message = string.Format( message.Replace( "\\n", Environment.NewLine ), result.ErrorMessage );

                    XtraMessageBox.Show( this, message, UccAPI.UccUtils.GetString( "ApplicationName" ),
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation );

                    // Clearing the flag enables confirm and cancel again; edit mode and the edited
                    // data stay as they were.
                    m_writingData = false;
                }
                else
                {
                    // The contact returned by the server is shown, not the locally edited copy.
                    EditMode = false;
                    m_writingData = false;
                    m_creatingNewContact = false;
                    HandleOnAddressbookEntryReceived( result );
                    if( this.AdressBookEntryWriten != null )
                    {
                        this.AdressBookEntryWriten( this, new EventArgs() );
                    }
                }
                // Runs for both outcomes so the icons reflect the new flags.
                UpdateButtonStatesAndLayout();
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Runs when the details request completes, possibly off the UI thread; the work is
        /// marshalled through the main form.
        /// </summary>
        private void OnAddressbookEntryReceived( UccAPI.RestApiResult result )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }
                m_mainForm.BeginInvoke( new Action( () =>
                {
                    HandleOnAddressbookEntryReceived( result );
                } ) );
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Rebuilds the whole view from one contact result. It is used for fetched, created and
        /// saved contacts and for the restore in CancelEditMode. It keeps the selected tab index,
        /// makes one tab per block, picks out the name and e-mail attributes, sets the labels and
        /// caption, and shows the selected block's attributes.
        /// </summary>
        private void HandleOnAddressbookEntryReceived( UccAPI.RestApiResult result )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }

                var addressBookEntryResult = result as UccAPI.RestApiResultAddressBookEntry;
                if( addressBookEntryResult == null )
                {
                    return;
                }

                var contactId = addressBookEntryResult.ContactId;
                var backendContact = addressBookEntryResult.Contact;
                var isExistingContact = addressBookEntryResult.IsExistingContact;

                // Saved before the pages are cleared so the user stays on the same block after a
                // reload.
                int selectedIndex = xtraTabControl.SelectedTabPageIndex;
                xtraTabControl.TabPages.Clear();
                m_addressbookEntry = backendContact;
                // Tabs, contact and e-mail are reset before the null checks, so a result without a
                // contact or blocks leaves an empty tab control and a null or block-less contact.
                attributeEMail = null;

                if( backendContact == null )
                {
                    return;
                }

                if( backendContact.Blocks == null )
                {
                    return;
                }

                // Tab order equals block order, so a tab index is also an index into Blocks in
                // ShowBlockAttributes.
                foreach( var block in backendContact.Blocks )
                {
                    string blockName = block.BlockName;
                    // A block with no name gets the title "--".
                    if( string.IsNullOrEmpty( block.BlockName ) )
                    {
                        blockName = "--";
                    }
                    // The dotted resource key is rewritten with underscores to form the lookup key
                    // for the localised strings.
                    if( !string.IsNullOrEmpty( block.BlockResourceKey ) )
                    {
                        var key = block.BlockResourceKey.Replace(
                            "de.fensavex.cyteren.addressbook.block.",
                            "de_fensavex_cyteren_addressbook_block_" );

                        var translatedKeyname = UccAPI.UccUtils.GetString( key );
                        // A lookup that returns the key unchanged counts as having no translation,
                        // and the block name is kept.
                        if( translatedKeyname != key )
                        {
                            blockName = translatedKeyname;
                        }
                    }
                    xtraTabControl.TabPages.Add( blockName );
                    // Scanning a block's attributes may throw (for instance with no attribute
                    // list); the exception is swallowed, so the tab is still added.
                    try
                    {
                        foreach( var attr in block.BlockAttributes )
                        {
                            if( attr.DisplayKey == Attribute.DisplayKeyEnum.LastName )
                            {
                                attributeLastName = attr;
                            }
                            else if( attr.DisplayKey == Attribute.DisplayKeyEnum.FirstName )
                            {
                                attributeFirstName = attr;
                            }
                            else if( ( attributeEMail == null ) && ( attr.DisplayKey == Attribute.DisplayKeyEnum.EmailAddress ) && !string.IsNullOrEmpty( attr.Value ) )
                            {
                                // Only the first non-empty e-mail address is kept, even if later
                                // blocks hold others.
                                attributeEMail = attr;
                            }
                        }
                    }
                    catch( Exception )
                    {
                    }
                }

                // -1 means there was no selected page before; any other index is restored as it
                // was.
                if( selectedIndex != -1 )
                {
                    xtraTabControl.SelectedTabPageIndex = selectedIndex;
                }

                m_addressbookEntryLoginId = backendContact.LoginId;
                m_addressbookEntryJabberId = backendContact.JabberId;

                // Only contacts without a login ID show the folder combo.
                comboBoxEditFolder.Visible = string.IsNullOrEmpty( m_addressbookEntryLoginId );
                labelControlChatState.Visible = !string.IsNullOrEmpty( m_addressbookEntryJabberId );

                // The first tag's alias becomes the combo text, and the width is adjusted to fit
                // it.
                if( ( backendContact.Tags != null ) && ( backendContact.Tags.Count > 0 ) )
                {
                    comboBoxEditFolder.Text = backendContact.Tags[0].Alias;
                    AdjustComboboxWidth();
                }

                // The caption is "first last" when both names exist and neither is "---",
                // otherwise the last name, otherwise the first name. For example, first "Jo" with
                // last "---" gives "Jo", and "---" for both gives an empty caption.
                string usercaption = string.Empty;
                if( ( attributeLastName != null ) && ( attributeFirstName != null ) && ( attributeFirstName.Value != "---" ) && ( attributeLastName.Value != "---" ) )
                {
                    usercaption = string.Format( "{0} {1}", attributeFirstName.Value, attributeLastName.Value );
                }
                else if( ( attributeLastName != null ) && ( attributeLastName.Value != "---" ) )
                {
                    usercaption = attributeLastName.Value;
                }
                else if( ( attributeFirstName != null ) && ( attributeFirstName.Value != "---" ) )
                {
                    usercaption = attributeFirstName.Value;
                }
                labelControlName.Text = usercaption;
                // The window title keeps its previous text when no name is available.
                if( !string.IsNullOrEmpty( usercaption ) )
                {
                    this.Text = usercaption;
                }

                // Button states are updated before the attributes are built, so the attribute
                // controls use the current m_editMode.
                UpdateButtonStatesAndLayout();
                ShowBlockAttributes( xtraTabControl.SelectedTabPageIndex );

                // The function-key search runs at most once per form, and only for contacts with a
                // Jabber ID.
                if( string.IsNullOrEmpty( m_addressbookEntryJabberId ) )
                {
                    return;
                }
                if( !string.IsNullOrEmpty( m_functionKeySearchId ) )
                {
                    return;
                }

                // A fresh GUID identifies this search, so HandleUccEvent accepts only results for
                // it among the events on the shared queue.
                m_functionKeySearchId = Guid.NewGuid().ToString();
                m_serverConnection.SearchFunctionKeysByJabberIdAsync( m_addressbookEntryJabberId, m_functionKeySearchId, true );
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Runs when the tag request from Load completes, possibly off the UI thread; the work is
        /// marshalled through the main form.
        /// </summary>
        private void OnTagsReceived( UccAPI.RestApiResult restApiResult )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }
                m_mainForm.BeginInvoke( new Action( () =>
                {
                    HandleOnTagsReceived( restApiResult );
                } ) );
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Fills the folder combo from the tag reply and then starts the contact request. The
        /// request is sent after the try block, so it goes out even when filling the combo throws.
        /// </summary>
        private void HandleOnTagsReceived( UccAPI.RestApiResult restApiResult )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }

                // A failed or unexpected reply gives a null list, which is replaced by an empty
                // one so the loop below is safe.
                m_availableTags = ( restApiResult is UccAPI.RestApiResultGetTags ) ? ( restApiResult as UccAPI.RestApiResultGetTags ).Result : null;

                if( m_availableTags == null )
                {
                    m_availableTags = new List<UccAPI.UccAddressbookTag>();
                }

                // The items are cleared first so a repeated reply does not add duplicates.
                comboBoxEditFolder.Properties.Items.Clear();

                foreach( var tag in m_availableTags )
                {
                    // The "folder/users" tag is never offered as a folder choice.
                    if( tag.Name == "folder/users" )
                    {
                        continue;
                    }

                    comboBoxEditFolder.Properties.Items.Add( tag );

                    // While nothing is selected, each added tag sets the combo text.
                    if( comboBoxEditFolder.SelectedItem == null )
                    { 
                        comboBoxEditFolder.Text = tag.Alias;
                    }
                }

                // Resizes the combo to the width its current text needs.
                AdjustComboboxWidth();
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }

            // A new contact is created only when no summary was given and SetNewContactParameters
            // ran; the boolean argument here is true. Otherwise the details of the summary's
            // contact are fetched.
            if( ( m_addressbookEntrySummary == null ) && m_creatingNewContact )
            {
                m_serverConnection.RestApiWrapper.CreateContactAsync( string.Empty, m_newContactFirstName, m_newContactLastName, m_newContactPhoneNumber, true, m_newContactTagId, OnAddressbookEntryCreated, UcClient.Properties.Settings.Default.LanguageCodeUI );
            }
            else
            {
                m_serverConnection.RestApiWrapper.GetContactDetailsAsync( m_addressbookEntrySummary.ID, OnAddressbookEntryReceived );
            }
        }

        /// <summary>
        /// Filters events on the calling thread and hands the matching function-key events to the
        /// UI thread. Events are dropped unless the form is alive, a search has started for a
        /// Jabber contact and the event is in the function-key category.
        /// </summary>
        private void OnUccEvent( UccAPI.UccEventBase uccEvent )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }

                if( uccEvent.EventFilter != UccAPI.UccEventFilter.FunctionKeys )
                {
                    return;
                }

                if( string.IsNullOrEmpty( m_addressbookEntryJabberId ) )
                {
                    return;
                }
                if( string.IsNullOrEmpty( m_functionKeySearchId ) )
                {
                    return;
                }

                switch( uccEvent.EventType )
                {
                    case UccAPI.UccEventType.FunctionKeyState:
                    case UccAPI.UccEventType.UserWithFunctionKeyChanged:
                        {
                            // Enqueue and the flag check share the lock with the drain's final
                            // empty check, so each event is either seen by the running drain or
                            // triggers a new one.
                            lock( m_uccEventQueueHandlerLock )
                            {
                                m_uccEventQueue.Enqueue( uccEvent );
                                // A drain is already scheduled or running and will pick up this
                                // event.
                                if( true == m_isAsyncEventHandlerRunning )
                                {
                                    return;
                                }

                                m_isAsyncEventHandlerRunning = true;

                                // Only one drain is scheduled at a time, however many events
                                // arrive before it runs.
                                m_mainForm.BeginInvoke( (MethodInvoker)this.HandleUccEventsAsyncOnMainThread );
                            }
                            break;
                        }
                }
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Runs on the UI thread and handles queued events until the queue is empty. The running
        /// flag is cleared only inside the lock after the queue is seen to be empty.
        /// </summary>
        private void HandleUccEventsAsyncOnMainThread()
        {
            while( true )
            {
                UccAPI.UccEventBase uccEvent;
                // Events are handled outside the lock so OnUccEvent can keep enqueueing during the
                // drain.
                while ( m_uccEventQueue.TryDequeue( out uccEvent ) )
                {
                    HandleUccEvent( uccEvent );
                }

                lock( m_uccEventQueueHandlerLock )
                {
                    // An event enqueued after the last TryDequeue but before this lock sends the
                    // loop round again instead of being stranded.
                    if( !m_uccEventQueue.IsEmpty )
                    {
                        continue;
                    }
                    // Cleared under the lock, so the next OnUccEvent schedules a new drain.
                    m_isAsyncEventHandlerRunning = false;
                }
                break;
            }
        }

        /// <summary>
        /// Finds the function key an event refers to and shows its presence on the avatar and the
        /// chat-state label.
        /// </summary>
        private void HandleUccEvent( UccAPI.UccEventBase uccEvent )
        {
            try
            {
                if( this.IsDisposed )
                {
                    return;
                }

                UccAPI.UccFunctionKey functionKey = null;

                switch( uccEvent.EventType )
                {
                    case UccAPI.UccEventType.FunctionKeyState:
                        {
                            // State updates are ignored until a function key is known, either from
                            // the constructor or from a search result.
                            if( m_functionKey == null )
                            {
                                break;
                            }
                            var fnKeyEvent = uccEvent as UccAPI.UccFunctionKeyStateEvent;
                            if( fnKeyEvent == null )
                            {
                                break;
                            }
                            // Only state changes for this contact's key are applied; events for
                            // other keys are skipped.
                            if( m_functionKey.Id != fnKeyEvent.FunctionKey.Id )
                            {
                                break;
                            }
                            functionKey = fnKeyEvent.FunctionKey;
                            break;
                        }
                    case UccAPI.UccEventType.UserWithFunctionKeyChanged:
                        {
                            var fnSearchResultEvent = uccEvent as UccAPI.UccSearchFunctionKeyAsyncEvent;
                            // If the event is not a search result, the left side is null and
                            // cannot equal a non-empty search ID, so the event is ignored.
                            if( !string.Equals( fnSearchResultEvent?.SearchResult.SearchId, m_functionKeySearchId ) )
                            {
                                break;
                            }
                            if( fnSearchResultEvent?.SearchResult?.FunctionKeys == null )
                            {
                                break;
                            }
                            if( fnSearchResultEvent.SearchResult.FunctionKeys.Count == 0 )
                            {
                                break;
                            }
                            // The first key found is taken and stored, so later FunctionKeyState
                            // events for it pass the ID check above.
                            functionKey = fnSearchResultEvent.SearchResult.FunctionKeys[0];
                            m_functionKey = functionKey;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

                // Nothing is updated when no matching key came out of the event.
                if( functionKey == null )
                {
                    return;
                }

                // The chat-state label is shown here whenever a key arrives, even if its message
                // is empty.
                m_avatarWithOverlays.AvatarHash = functionKey.ImageHash;
                m_avatarWithOverlays.OwnTelephonyState = functionKey.UserState.TelephonyState;
                m_avatarWithOverlays.OwnPresenceState = functionKey.UserState.ChatPresence;
                labelControlChatState.Text = functionKey.UserState.ChatPresenceMessage;
                labelControlChatState.Visible = true;
                m_avatarWithOverlays.DoNotDisturb = functionKey.UserState.DoNotDisturb;
                m_avatarWithOverlays.RedirectAlways = functionKey.UserState.RedirectAlways;
            }
            catch( Exception ex )
            {
                m_logger.ErrorException( "", ex );
            }
        }

        /// <summary>
        /// Returning false means the form is activated when shown, which lets Deactivate close it
        /// once focus moves elsewhere.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return false; }
        }

        private void buttonClose_Click( object sender, EventArgs e )
        {
            CloseAddressbookEntry();
        }

        /// <summary>
        /// Setting DialogResult before Close lets a caller that opened the form modally read OK;
        /// FormClosing then does the cleanup.
        /// </summary>
        private void CloseAddressbookEntry()
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Lets the user drag the form by pressing the left button anywhere on its surface.
        /// </summary>
        private void VisualAddressbookEntry_MouseDown( object sender, MouseEventArgs e )
        {
            if( e.Button == MouseButtons.Left )
            {
                // Releasing the mouse capture and sending a non-client left-button-down on the
                // caption makes Windows start a normal title-bar move.
                InteropUtils.ReleaseCapture();
                InteropUtils.SendMessage( this.Handle, InteropUtils.WM_NCLBUTTONDOWN, InteropUtils.HT_CAPTION, 0 );
            }
        }

        /// <summary>
        /// Each tab change rebuilds the attribute controls for the newly selected block.
        /// </summary>
        private void xtraTabControl_SelectedPageChanged( object sender, DevExpress.XtraTab.TabPageChangedEventArgs e )
        {
            ShowBlockAttributes( xtraTabControl.SelectedTabPageIndex );
        }

        /// <summary>
        /// Replaces the attribute panel's content with one control per attribute of the block at
        /// blockIndex. It lines up the value column and grows the panel and the form if the content
        /// is taller. If the index or data is missing, the panel is left empty.
        /// </summary>
        private void ShowBlockAttributes( int blockIndex )
        {
            // The controls are collected before Clear, because Clear only removes them from the
            // panel and they still have to be disposed.
            List<Control> deleteList = new List<Control>();

            foreach( var elem in flowLayoutPanelAttributes.Controls )
            {
                Control control = elem as Control;
                if( control == null )
                {
                    continue;
                }
                deleteList.Add( control );
            }

            this.flowLayoutPanelAttributes.Controls.Clear();

            foreach( var elem in deleteList )
            {
                try
                {
                    // Each old control is disposed in its own try, so one failure does not stop
                    // the others from being released.
                    if( elem.IsDisposed )
                    {
                        continue;
                    }
                    elem.Dispose();
                }
                catch( Exception )
                {
                }
            }
            deleteList.Clear();

            // A negative index, which the tab control gives when it has no pages, leaves the panel
            // empty.
            if( blockIndex < 0 )
            {
                return;
            }
            if( m_addressbookEntry == null )
            {
                return;
            }
            if( m_addressbookEntry.Blocks == null )
            {
                return;
            }
            if( blockIndex >= m_addressbookEntry.Blocks.Count )
            {
                return;
            }

            var block = m_addressbookEntry.Blocks[blockIndex];
            if( block == null )
            {
                return;
            }

            if( block.BlockAttributes == null )
            {
                return;
            }

            int maxLabelWidth = 0;
            int currValueOffset = 0;
            int totalHeight = 0;
            foreach( var attr in block.BlockAttributes )
            {
                // New controls start in the current edit mode and fill the panel width, so
                // UpdateButtonStatesAndLayout does not have to run again.
                var contactAttribute = new VisualAddressBookEntryAttribute( attr, m_editMode, m_serverConnection )
                {
                    Anchor = ( AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right ),
                    Width = flowLayoutPanelAttributes.Width,
                    BackColor = this.BackColor
                };

                flowLayoutPanelAttributes.Controls.Add( contactAttribute );

                // Escape pressed inside an attribute control reaches the form's key handler too.
                contactAttribute.LinkKeyPressEvent( VisualAddressbookEntry_KeyPress );

                maxLabelWidth = Math.Max( maxLabelWidth, contactAttribute.LabelWidth );
                totalHeight += contactAttribute.Height + contactAttribute.Margin.Top + contactAttribute.Margin.Bottom;

                // The first control's value offset is the reference the widest label is compared
                // against.
                if( currValueOffset == 0 )
                {
                    currValueOffset = contactAttribute.ValueOffset;
                }

            }

            // If the widest label plus 5 scaled pixels reaches that offset, every value column
            // moves to the widest label plus 15. For example, a 90-pixel label with an 80-pixel
            // offset gives 95 ≥ 80, so the offset becomes 105.
            if( maxLabelWidth + UccAPI.UccSkinManager.UpScale(5, true) >= currValueOffset )
            {
                currValueOffset = maxLabelWidth + UccAPI.UccSkinManager.UpScale(15, true);
                foreach( var elem in flowLayoutPanelAttributes.Controls )
                {
                    VisualAddressBookEntryAttribute attr = elem as VisualAddressBookEntryAttribute;
                    if( attr != null )
                    {
                        attr.ValueOffset = currValueOffset;
                    }
                }
            }

            // The panel and form only grow here, never shrink. For example, 200 pixels of content
            // in a 132-pixel panel adds 68, and the form height becomes the panel bottom plus the
            // bar height plus 50 scaled pixels.
            int deltaY = totalHeight - flowLayoutPanelAttributes.Height;
            if( deltaY > 0 )
            {
                flowLayoutPanelAttributes.Height += deltaY;
                this.Height = flowLayoutPanelAttributes.Bottom + panelButtonbar.Height + UccAPI.UccSkinManager.UpScale(50, true);
            }
        }

        /// <summary>
        /// In edit mode, leaving a page with invalid input is cancelled, since switching would
        /// rebuild the controls and lose that input.
        /// </summary>
        private void xtraTabControl_SelectedPageChanging( object sender, DevExpress.XtraTab.TabPageChangingEventArgs e )
        { 
            if( !m_editMode )
            {
                return;
            }

            // In view mode the earlier return allows every switch without validation.
            e.Cancel = !ValidateCurrentTabPage();
        }

        /// <summary>
        /// Calls ValidateAndGetValue on every attribute control of the current page without
        /// stopping at the first failure, and returns true only if all of them pass; an empty page
        /// passes.
        /// </summary>
        private bool ValidateCurrentTabPage()
        {
            bool success = true;
            foreach( var elem in flowLayoutPanelAttributes.Controls )
            {
                VisualAddressBookEntryAttribute attr = elem as VisualAddressBookEntryAttribute;
                if( attr != null )
                {
                    if( !attr.ValidateAndGetValue() )
                    {
                        success = false;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Runs on every close path. It stops the server-side search and removes the event handler
        /// so no more events reach this form.
        /// </summary>
        private void VisualAddressbookEntry_FormClosing( object sender, FormClosingEventArgs e )
        {
            if( !string.IsNullOrEmpty( m_functionKeySearchId ) )
            {
                // Clearing the ID also makes OnUccEvent drop any event that is still arriving.
                m_serverConnection.TerminateSearchRequest( m_functionKeySearchId );
                m_functionKeySearchId = string.Empty;
            }
            m_serverConnection.EventQueue.RemoveEventHandler( OnUccEvent );
        }

        /// <summary>
        /// In view mode the form works like a popup and closes as soon as it loses activation.
        /// Editing or creating a contact keeps it open so the user's input is not lost.
        /// </summary>
        private void VisualAddressbookEntry_Deactivate( object sender, EventArgs e )
        {
            if( m_editMode )
            {
                return;
            }
            if( m_creatingNewContact )
            {
                return;
            }

           CloseAddressbookEntry();
        }

        /// <summary>
        /// Escape closes a new contact without saving, cancels an ongoing edit back to the backup,
        /// and otherwise closes the form; other keys are ignored.
        /// </summary>
        private void VisualAddressbookEntry_KeyPress( object sender, KeyPressEventArgs e )
        {
            if( e.KeyChar != (char)Keys.Escape )
            {
                return;
            }

            // Checked before edit mode because a new contact has no backup to restore.
            if( m_creatingNewContact )
            {
                CloseAddressbookEntry();
                return;
            }

            if( m_editMode )
            {
                CancelEditMode();
                return;
            }

            CloseAddressbookEntry();
        }

        /// <summary>
        /// Resizes the combo after its drop-down closes, when the selected text may have changed.
        /// </summary>
        private void comboBoxEditFolder_Closed( object sender, DevExpress.XtraEditors.Controls.ClosedEventArgs e )
        {
            AdjustComboboxWidth();
        }

        /// <summary>
        /// Sets only the width, taken from the editor's own best-size calculation for its current
        /// text; the height and position stay as they were.
        /// </summary>
        private void AdjustComboboxWidth()
        {
            Size sz = comboBoxEditFolder.CalcBestSize();
            comboBoxEditFolder.Width = sz.Width;
        }
    }
}
