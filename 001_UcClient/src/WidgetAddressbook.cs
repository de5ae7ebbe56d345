/*
 * Shows the server address book's contacts for the search box's text and lets the user call, open,
 * create or delete them. ReloadAddressbook stores the trimmed text in m_searchTerm and starts an
 * asynchronous summary request. OnSummaryReceived posts the answer to the control's thread, and
 * ShowContacts fills the list only if the answer's term still equals m_searchTerm. A reload starts
 * on handle creation, on each text change, when the connection goes Online, after a card saves,
 * and after a delete. The event handler added in the constructor is removed again on Disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;
using Attribute = IO.Swagger.Model.Attribute;

namespace UcClient
{
    /// <summary>
    /// The address book panel: the contacts the server's address book finds for the search box's
    /// text (all of them when it is empty), as first name, last name and the summary's other
    /// value. A double click opens a contact's card; the context menu calls its number, opens
    /// its card, creates a private contact or deletes a contact.
    /// </summary>
    public class WidgetAddressbook : XtraUserControl, InterfaceWidget
    {
        /// <summary>
        /// Upper bound passed with the search term to the summary request, so one answer fills at
        /// most this many rows.
        /// </summary>
        private const int MaxContacts = 500;

        /// <summary>
        /// ShowContacts makes the first summary attribute whose DisplayKey is in this set the
        /// first-name column, and does the same with the next set for the last name.
        /// </summary>
        private static readonly Attribute.DisplayKeyEnum[] m_firstNameKeys = { Attribute.DisplayKeyEnum.NAME, Attribute.DisplayKeyEnum.FIRSTNAME, Attribute.DisplayKeyEnum.FirstName };
        private static readonly Attribute.DisplayKeyEnum[] m_lastNameKeys = { Attribute.DisplayKeyEnum.SURNAME, Attribute.DisplayKeyEnum.LASTNAME, Attribute.DisplayKeyEnum.LastName };

        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        private readonly TextBox m_textBoxSearch = new TextBox { Dock = DockStyle.Top };
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly ContextMenuStrip m_contextMenu = new ContextMenuStrip();
        private readonly ToolStripMenuItem m_menuItemCall;
        private readonly ToolStripMenuItem m_menuItemOpen;
        private readonly ToolStripMenuItem m_menuItemDelete;
        /// <summary>
        /// Trimmed text of the latest request; answers carrying any other term are dropped, so an
        /// earlier, slower answer cannot overwrite a newer one.
        /// </summary>
        private string m_searchTerm = string.Empty;

        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        public WidgetAddressbook(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
            // The column order here must match the indexes 0 to 2 that GetColumnWidths reads.
            m_listView.Columns.Add(UccUtils.GetString("ColumnAddressbookFirstName"), ColumnWidth(Settings.Default.ColumnWidthAddressbookFirstName));
            m_listView.Columns.Add(UccUtils.GetString("ColumnAddressbookLastName"), ColumnWidth(Settings.Default.ColumnWidthAddressbookLastName));
            m_listView.Columns.Add(UccUtils.GetString("ColumnAddressbookThirdColumn"), ColumnWidth(Settings.Default.ColumnWidthAddressbookThirdColumn));
            m_listView.DoubleClick += (sender, e) => OpenContact(SelectedContact);

            m_menuItemCall = new ToolStripMenuItem(UccUtils.GetString("MenuBusyLampFieldPlaceCall"), null, (sender, e) => CallContact(SelectedContact));
            m_menuItemOpen = new ToolStripMenuItem(UccUtils.GetString("AddressbookMenuOpenContact"), null, (sender, e) => OpenContact(SelectedContact));
            m_menuItemDelete = new ToolStripMenuItem(UccUtils.GetString("AddressbookMenuDeleteContact"), null, (sender, e) => DeleteContact(SelectedContact));
            m_contextMenu.Items.Add(m_menuItemCall);
            m_contextMenu.Items.Add(m_menuItemOpen);
            m_contextMenu.Items.Add(new ToolStripMenuItem(UccUtils.GetString("AddressbookMenuNewContact"), null, (sender, e) => CreatePrivateContact()));
            m_contextMenu.Items.Add(m_menuItemDelete);
            // Enabled states are worked out each time the menu opens, because the selection and
            // the telephony connection change in between; the new-contact item stays enabled even
            // with nothing selected.
            m_contextMenu.Opening += (sender, e) =>
            {
                UccAddressbookEntrySummary contact = SelectedContact;
                m_menuItemCall.Enabled = !string.IsNullOrEmpty(contact?.PrimaryPhoneNumber) && m_mainForm.TelephonyConnected;
                m_menuItemOpen.Enabled = contact != null;
                m_menuItemDelete.Enabled = contact != null;
            };
            m_listView.ContextMenuStrip = m_contextMenu;

            // Each keystroke sends a new request; the term check in ShowContacts keeps only the
            // answer for the current text.
            m_textBoxSearch.TextChanged += (sender, e) => ReloadAddressbook();

            // The list is added before the text box, so the text box docks to the top first and
            // the list fills the rest.
            Controls.Add(m_listView);
            Controls.Add(m_textBoxSearch);

            // Only System events are delivered; the Disposed handler below unregisters, so the
            // queue does not call a disposed control.
            m_serverConnection.EventQueue.AddEventHandler(OnUccEvent, UccEventTypeFilter.System);
            // The first load waits for the handle, because the answer is marshalled with
            // BeginInvoke, which needs one.
            HandleCreated += (sender, e) => ReloadAddressbook();
            Disposed += (sender, e) => m_serverConnection.EventQueue.RemoveEventHandler(OnUccEvent);
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetAddressbook;

        /// <summary>A width never kept (the settings' 0) gets a default one.</summary>
        private static int ColumnWidth(int width)
        {
            // A saved 0 gives UpScale(150); a saved 200 stays 200.
            return width > 0 ? width : UccSkinManager.UpScale(150);
        }

        /// <summary>The search box; the list shows the contacts its text finds.</summary>
        internal TextBox SearchBox => m_textBoxSearch;

        /// <summary>The list as shown, one row a contact.</summary>
        internal ListView ContactList => m_listView;

        /// <summary>
        /// The row's Tag is the summary that ShowContacts attached; with no selection this is null,
        /// and every action checks for null.
        /// </summary>
        private UccAddressbookEntrySummary SelectedContact =>
            m_listView.SelectedItems.Count > 0 ? m_listView.SelectedItems[0].Tag as UccAddressbookEntrySummary : null;

        /// <summary>Once the connection is online again the contacts are read anew.</summary>
        private void OnUccEvent(UccEventBase uccEvent)
        {
            var stateEvent = uccEvent as UccServerConnectionStateEvent;
            if (stateEvent == null || stateEvent.ConnectionState != UccServerConnectionState.Online)
            {
                return;
            }
            // BeginInvoke throws without a handle, so events arriving before creation or after
            // disposal are ignored.
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(ReloadAddressbook));
        }

        /// <summary>Asks the address book for the contacts the search box's text finds.</summary>
        public void ReloadAddressbook()
        {
            // "  ann " becomes "ann"; whitespace alone becomes the empty term.
            m_searchTerm = m_textBoxSearch.Text.Trim();
            try
            {
                // The call returns at once and the result arrives in OnSummaryReceived; an
                // exception thrown while starting is only logged, and the list stays as it was.
                m_serverConnection.RestApiWrapper.GetSummaryTableAsync(string.Empty, m_searchTerm, 0, MaxContacts, string.Empty, true, OnSummaryReceived);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>Comes on the REST thread; the list is filled on the UI thread if the answer is for the current text.</summary>
        private void OnSummaryReceived(string tagId, string searchTerm, List<UccAddressbookAttribute> summaryAttributes, List<UccAddressbookAttribute> phoneNumberAttributes,
            List<UccAddressbookEntrySummary> contactSummaries, Exception ex, int errorCode, string errorMessage)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            // A failure is only logged; the lists that came with it are still posted to
            // ShowContacts.
            if (ex != null)
            {
                m_logger.Warn("Address book not read: {0} {1}", errorCode, errorMessage);
            }
            BeginInvoke(new MethodInvoker(() => ShowContacts(searchTerm, summaryAttributes, contactSummaries)));
        }

        private void ShowContacts(string searchTerm, List<UccAddressbookAttribute> summaryAttributes, List<UccAddressbookEntrySummary> contactSummaries)
        {
            // Typing "a" then "an" sends two requests; if the answer for "a" arrives after
            // m_searchTerm became "an", it is dropped here.
            if (searchTerm != m_searchTerm)
            {
                return;
            }

            // FindIndex gives -1 when no attribute matches, and SummaryValue turns -1 into an
            // empty cell. For attributes [LASTNAME, FIRSTNAME, X], the first name is 1, the last
            // name 0 and the third column 2.
            int firstNameIndex = summaryAttributes.FindIndex(a => m_firstNameKeys.Contains(a.DisplayKey));
            int lastNameIndex = summaryAttributes.FindIndex(a => m_lastNameKeys.Contains(a.DisplayKey));
            int thirdColumnIndex = summaryAttributes.FindIndex(a => !m_firstNameKeys.Contains(a.DisplayKey) && !m_lastNameKeys.Contains(a.DisplayKey));

            // Redrawing is held off while the list is cleared and refilled.
            m_listView.BeginUpdate();
            m_listView.Items.Clear();
            foreach (UccAddressbookEntrySummary contact in contactSummaries)
            {
                var item = new ListViewItem(new[] { SummaryValue(contact, firstNameIndex), SummaryValue(contact, lastNameIndex), SummaryValue(contact, thirdColumnIndex) }) { Tag = contact };
                m_listView.Items.Add(item);
            }
            m_listView.EndUpdate();
        }

        private static string SummaryValue(UccAddressbookEntrySummary contact, int index)
        {
            // An index of -1, one beyond the contact's values, or a null value all give an empty
            // cell.
            return index >= 0 && index < contact.SummaryValues.Count ? contact.SummaryValues[index] ?? string.Empty : string.Empty;
        }

        /// <summary>Calls the contact's first number, as the card's call menu does.</summary>
        internal void CallContact(UccAddressbookEntrySummary contact)
        {
            if (string.IsNullOrEmpty(contact?.PrimaryPhoneNumber))
            {
                return;
            }
            m_logger.Info("Place call to: {0}", contact.PrimaryPhoneNumber);
            m_serverConnection.PlaceCallEx(contact.PrimaryPhoneNumber, UccPhoneNumberSource.ContactListDirectory, true);
        }

        /// <summary>Opens the contact's card; a saved change reloads the list.</summary>
        internal VisualAddressbookEntry OpenContact(UccAddressbookEntrySummary contact)
        {
            if (contact == null)
            {
                return null;
            }
            return ShowCard(new VisualAddressbookEntry(contact, null, m_serverConnection, m_mainForm));
        }

        private VisualAddressbookEntry ShowCard(VisualAddressbookEntry card)
        {
            // The handler is attached before the card is shown, so a save made in the card reloads
            // this list; the card is returned to the caller.
            card.AdressBookEntryWriten += (sender, e) => ReloadAddressbook();
            card.Show();
            return card;
        }

        /// <summary>
        /// A new contact in the user's private folder (the first folder named "folder/private…"),
        /// created and edited in its card.
        /// </summary>
        internal void CreatePrivateContact()
        {
            // The tags come asynchronously and are requested with the UI's language code.
            m_serverConnection.RestApiWrapper.GetTagsAsync((tags, ex, errorCode, errorMessage) =>
            {
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                // The first tag in the returned order whose name starts with "folder/private" is
                // used; if there is none, the id is empty.
                string tagId = tags.FirstOrDefault(t => t.Name.StartsWith("folder/private"))?.ID ?? string.Empty;
                // The card is built on the control's thread, because this callback runs wherever
                // the wrapper calls it.
                BeginInvoke(new MethodInvoker(() =>
                {
                    var card = new VisualAddressbookEntry(null, null, m_serverConnection, m_mainForm);
                    // The card is opened for a new contact (no summary given), with placeholder
                    // values and the folder's tag id.
                    card.SetNewContactParameters("---", "---", string.Empty, tagId);
                    ShowCard(card);
                }));
            }, Settings.Default.LanguageCodeUI);
        }

        /// <summary>Deletes the contact on the server and reloads the list; a refusal is shown.</summary>
        internal void DeleteContact(UccAddressbookEntrySummary contact)
        {
            if (contact == null)
            {
                return;
            }
            // One contact's ID is sent as a one-element list.
            m_serverConnection.RestApiWrapper.DeleteContactsAsync(new List<string> { contact.ID }, (requested, deleted, ex, errorCode, errorMessage) =>
            {
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }
                BeginInvoke(new MethodInvoker(() =>
                {
                    if (ex != null)
                    {
                        // Literal "\n" sequences in the resource text become real line breaks
                        // before the server's error message fills the format slot.
                        XtraMessageBox.Show(m_mainForm, string.Format(UccUtils.GetString("MessageAddressbookEntryDeleteFailed").Replace("\\n", Environment.NewLine), errorMessage),
                            UccUtils.GetString("ApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    // The list is reloaded even after a failure, so it shows what the server now
                    // holds.
                    ReloadAddressbook();
                }));
            });
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            // Indexes follow the order in which the constructor added the columns.
            Settings.Default.ColumnWidthAddressbookFirstName = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthAddressbookLastName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthAddressbookThirdColumn = m_listView.Columns[2].Width;
        }

        public void ClearAddressbook()
        {
            // Only the rows are removed; m_searchTerm and the search box keep their values.
            m_listView.Items.Clear();
        }
    }
}
