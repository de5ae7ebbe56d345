/*
 * Drives the main connector panel: it tracks whether the telephony client is connected, shows the
 * live calls and the call protocol, offers numbers from the selected contact or email, and runs a
 * contact search for autocomplete. CallController, PhoneNumberCache and the contact and email
 * controllers raise events, often on worker threads. The handlers either marshal view-model
 * changes through Dispatcher or do the work on Task.Factory tasks and post only the final
 * assignment back. The call protocol lives in m_callListEntries, which is locked on every access;
 * the view gets a fresh CallHistory copy after each change. The constructor wires every handler,
 * and Cleanup detaches them again.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using NLog;
using UccAPI;
using UccWrapper.UccServiceReference;

#endregion

namespace OutlookConnector.ViewModels
{
    public class MainControlViewModel : ViewModelBase
    {
        /// <summary>
        /// One logger is shared by all instances; most handlers log and swallow their exceptions
        /// here instead of letting them reach the event source.
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly PhoneNumberCache m_phoneNumberCache;
        private readonly ContactController m_contactController;
        private readonly EmailController m_emailController;

        /// <summary>
        /// The three sync strings start empty rather than null, so bindings have text before the
        /// cache sends its first status message.
        /// </summary>
        private string m_syncStatusText = "";
        private string m_syncStatusTooltip = "";
        private string m_syncButtonText = "";

        private AutoCompleteContactItemViewModel m_selectedItem;
        private ObservableCollection<OutlookCallHistoryViewModel> m_callHistory;
        private ObservableCollection<CallViewModel> m_calls;

        private RelayCommand m_showSettingsCommand;
        private RelayCommand m_syncStartStopCommand;

        /// <summary>
        /// Backing field for IsCyterenClientConnected; its setter compares against it to ignore
        /// repeated values.
        /// </summary>
        private bool m_isCyterenClientConnected;

        public CallController CallController { get; set; }

        /// <summary>
        /// The UI-thread dispatcher passed to the constructor. Every change to Calls, CallHistory
        /// and the call and popup view models goes through it, because the controller events arrive
        /// on other threads.
        /// </summary>
        private Dispatcher Dispatcher { get; set; }
        /// <summary>
        /// Static, so it is shared by all instances of this class. It maps a call id to the popup
        /// opened for that call, which suppresses a second popup for the same call. It is locked on
        /// itself because both dispatcher code and worker tasks touch it.
        /// </summary>
        private static Dictionary<string, CallPopupViewModel> m_callPopUpViewModelsDictionary = new Dictionary<string,CallPopupViewModel>();

        /// <summary>
        /// The call protocol, newest entry first. Worker tasks change it, so every read or write
        /// locks on this list, and readers work on copies taken inside the lock.
        /// </summary>
        private readonly List<UccCallListEntry> m_callListEntries = new List<UccCallListEntry>();
        /// <summary>
        /// Concurrent because name resolution runs on parallel tasks. Within this class entries are
        /// only added, never removed, so a number resolved once keeps its contact for the lifetime
        /// of this view model.
        /// </summary>
        private readonly ConcurrentDictionary<string, UccResolvedContact> m_cachedResolvedContactInfos = new ConcurrentDictionary<string,UccResolvedContact>();
        private ContactViewModel m_selectedContact;
        private UccPhoneNumberConverter m_phoneNumberConverter;
        private ObservableCollection<SimplePhoneNumberViewModel> m_emailPhoneNumbers;

        /// <summary>
        /// The constructor catches and logs any exception. A failure in one Init step therefore
        /// skips the steps after it, and their events stay unsubscribed.
        /// </summary>
        public MainControlViewModel(PhoneNumberCache phoneNumberCache, CallController callController, ContactController contactController, EmailController emailController, Dispatcher dispatcher)
        {
            logger.Trace("()");
            try
            {
                // Starts with an invisible placeholder instead of null, so bindings to
                // SelectedContact always have an object.
                SelectedContact = new ContactViewModel {IsVisible = false};
                m_phoneNumberCache = phoneNumberCache;
                m_contactController = contactController;
                m_emailController = emailController;

                // Must be assigned before InitCyterenClientConnectedCheck, which throws when
                // CallController is null, and before InitCalls and InitRedials, which subscribe to
                // its events.
                CallController = callController;
                Dispatcher = dispatcher;
                Calls = new ObservableCollection<CallViewModel>();
                m_phoneNumberConverter = AddinModule.CurrentInstance.PhoneNumberConverter;

                ContactSyncButtonText = OutlookConnectorStrings.CaptionSyncButtonStart;
                // Reads the initial connection state first. If the client is already connected,
                // this triggers the line-config sync and a call protocol refresh before the call
                // and CDR handlers are attached.
                InitCyterenClientConnectedCheck();
                InitCalls();
                InitRedials();
                InitContacts();
                InitEmails();
            }
            catch(Exception ex)
            {
                logger.ErrorException("", ex);    
            }
            logger.Trace("Done");
        }

        public bool HasEmailPhoneNumbers
        {
            // True only for a non-null, non-empty list. The EmailPhoneNumbers setter raises the
            // change for this property.
            get { return EmailPhoneNumbers != null && EmailPhoneNumbers.Any(); }
        }

        public ObservableCollection<SimplePhoneNumberViewModel> EmailPhoneNumbers
        {
            get { return m_emailPhoneNumbers; }
            // The value must not be null, because the setter attaches a CollectionChanged handler
            // to it. That handler keeps HasEmailPhoneNumbers current when items are added to or
            // removed from the collection later.
            set
            {
                m_emailPhoneNumbers = value;
                m_emailPhoneNumbers.CollectionChanged += (sender, args) => NotifyPropertyChanged(() => HasEmailPhoneNumbers);
                NotifyPropertyChanged(() => EmailPhoneNumbers);
                NotifyPropertyChanged(() => HasEmailPhoneNumbers);
            }
        }

        public ContactViewModel SelectedContact
        {
            get
            {
                return m_selectedContact;
            }
            set
            {
                m_selectedContact = value;
                NotifyPropertyChanged(() => SelectedContact);
            }
        }

        public string ContactSyncStatus
        {
            get { return m_syncStatusText; }
            set
            {
                m_syncStatusText = value;
                NotifyPropertyChanged(() => ContactSyncStatus);
            }
        }

        public string ContactSyncStatusTooltip
        {
            get { return m_syncStatusTooltip; }
            set
            {
                m_syncStatusTooltip = value;
                NotifyPropertyChanged(() => ContactSyncStatusTooltip);
            }
        }

        public string ContactSyncButtonText
        {
            get { return m_syncButtonText; }
            set
            {
                m_syncButtonText = value;
                NotifyPropertyChanged(() => ContactSyncButtonText);
            }
        }

        public bool IsCyterenClientConnected
        {
            get { return m_isCyterenClientConnected; }
            // Setting the same value again does nothing, so neither the line-config sync nor the
            // refresh or removal of calls runs twice.
            set
            {
                if (value == m_isCyterenClientConnected)
                    return;

                logger.Trace("Set IsCyterenClientConnected: {0}", value);
                m_isCyterenClientConnected = value;
                // On connect, the line configuration is copied into the settings before listeners
                // see the change, so number handling already uses the current codes.
                if (m_isCyterenClientConnected)
                {
                    CallController_LineConfigChanged();
                }
                NotifyPropertyChanged(() => IsCyterenClientConnected);

                // On connect the call protocol is requested again. On disconnect every live call
                // is hidden and removed, because the client can no longer report their ends.
                if (value)
                {
                    logger.Trace("Client is connected -> refresh call protocol");
                    RefreshCallProtocol();
                }
                else
                {
                    logger.Trace("Client is disconnected");
                    RemoveAllCalls();
                }
            }
        }

        public RelayCommand ShowSettingsCommand
        {
            get
            {
                // Created once and then cached. The command opens the settings dialog modally,
                // centred on its parent.
                return m_showSettingsCommand ?? (m_showSettingsCommand = new RelayCommand(_ =>
                {
                    // The group-call flag is read before the dialog opens. It is compared
                    // afterwards, so the call protocol is requested again only when the user
                    // toggled that option.
                    var showGroupCallsInProtocol = AddinModule.CurrentInstance.Settings.ShowGroupCallsInProtocol;

                    var settingsView = new FormSettings(AddinModule.CurrentInstance.Settings, m_phoneNumberCache)
                    {
                        StartPosition = FormStartPosition.CenterParent
                    };
                    settingsView.ShowDialog();

                    if (showGroupCallsInProtocol != AddinModule.CurrentInstance.Settings.ShowGroupCallsInProtocol)
                        RefreshCallProtocol();
                }));
            }
        }

        public RelayCommand SyncStartStopCommand
        {
            get
            {
                // Acts as a toggle. While the cache is synchronizing it cancels. Otherwise it
                // builds a new MAPI folder cache from the configured search folders and address
                // lists and starts a new synchronization with it.
                return m_syncStartStopCommand ?? (m_syncStartStopCommand = new RelayCommand(_ =>
                {
                    try
                    {
                        if(m_phoneNumberCache.IsSynchronizing)
                        {
                            logger.Info("User pressed sync button. Cancel synchronization.");
                            // Passes false to CancelInitialization, the same flag value the start
                            // branch passes to InitializePhoneNumberCache; its meaning is defined
                            // by PhoneNumberCache.
                            m_phoneNumberCache.CancelInitialization(false);
                        }
                        else
                        {
                            logger.Info("User pressed sync button. Start synchronization");

                            var cache = new MapiFolderCache();
                            cache.Initialize(AddinModule.CurrentInstance.Settings.SearchFolders, AddinModule.CurrentInstance.Settings.SearchAddressLists);

                            // The button caption is not set here. It changes through the cache's
                            // status-message and initialized events, which switch it to the cancel
                            // caption and back to the start caption.
                            m_phoneNumberCache.InitializePhoneNumberCache(cache, false, true);
                        }
                    }
                    catch(Exception)
                    {
                    }
                }));
            }
        }

        public ObservableCollection<CallViewModel> Calls
        {
            get
            {
                return m_calls;
            }
            set
            {
                m_calls = value;
                NotifyPropertyChanged(() => Calls);
            }
        }

        public AutoCompleteContactItemViewModel SelectedItem
        {
            get
            {
                return m_selectedItem;
            }
            set
            {
                // A null selection is ignored. The setter raises no property change and dials at
                // once, so choosing an autocomplete entry immediately places a call to its number.
                if (value != null)
                {
                    m_selectedItem = value;
                    PlaceCall(SelectedItem.Number);
                }
            }
        }

        /// <summary>
        /// Replaced as a whole collection rather than edited in place, so a list built on a worker
        /// thread can be handed to the UI in one assignment.
        /// </summary>
        public ObservableCollection<OutlookCallHistoryViewModel> CallHistory
        {
            get
            {
                return m_callHistory;
            }
            set
            {
                m_callHistory = value;
                NotifyPropertyChanged(() => CallHistory);
            }
        }

        /// <summary>
        /// Detaches every handler attached by the Init methods: the two cache events, the contact
        /// and email selections and the eight CallController events. It then stops both selection
        /// observers. Errors are logged only at trace level.
        /// </summary>
        internal void Cleanup()
        {
            try
            {
                m_phoneNumberCache.PhoneNumberCacheInitialized -=
                    _phoneNumberCache_PhoneNumberCacheInitialized;
                m_phoneNumberCache.PhoneNumberCacheStatusMessage -=
                    _phoneNumberCache_PhoneNumberCacheStatusMessage;
                m_contactController.ContactsSelected -= _contactController_ContactsSelected;
                m_emailController.EmailsSelected -= _emailController_EmailsSelected;

                CallController.ConnectionStateChanged -= CallController_ConnectionStateChanged;
                CallController.LineConfigChanged -= CallController_LineConfigChanged;
                CallController.NewCdrEntry -= CallController_NewCdrEntry;
                CallController.NewCdrEntries -= CallController_NewCdrEntries;
                CallController.NewCall -= CallController_NewCall;
                CallController.CallIdChanged -= CallController_CallIdChanged;
                CallController.CallStateChanged -= CallController_CallStateChanged;
                CallController.CallRemoved -= CallController_CallRemoved;

                m_emailController.StopObserving();
                m_contactController.StopObserving();
            }
            catch (Exception ex)
            {
                logger.Trace("", ex);
            }
        }

        internal bool ListenForExplorerSelectionChangeEvents()
        {
            // The && short-circuits, so contact observation is only started when email observation
            // reports success. A false result means at least one observer is not running.
            return m_emailController.StartObserving() && m_contactController.StartObserving();
        }

        private void InitEmails()
        {
            // Assigns an empty collection before subscribing, so HasEmailPhoneNumbers is false
            // until an email is selected.
            EmailPhoneNumbers = new ObservableCollection<SimplePhoneNumberViewModel>();
            m_emailController.EmailsSelected += _emailController_EmailsSelected;
            m_emailController.StartObserving();
        }

        private void _emailController_EmailsSelected(Email email)
        {
            try
            {
                // A null email, meaning no usable selection, yields an empty list, so the panel
                // clears its numbers instead of keeping those of the previous email.
                var numbers = email == null ? new List<string>() : email.GetPhoneNumbersFromBody();
                // Only the first 10 numbers found in the body are shown; for example, 14 numbers
                // give 10 entries. Each entry gets a back reference to this view model, and the
                // new collection replaces the old one through the setter.
                EmailPhoneNumbers = new ObservableCollection<SimplePhoneNumberViewModel>(numbers
                    .Take(10)
                    .Select(x => new SimplePhoneNumberViewModel
                                     {
                                         MainControlViewModel = this, 
                                         Number = x
                                     }).ToList());
            }
            catch (Exception ex)
            {
                logger.ErrorException("Cannot show phone numbers of email", ex);
            }
        }

        private void InitContacts()
        {
            m_contactController.ContactsSelected += _contactController_ContactsSelected;
            m_contactController.StartObserving();
        }

        private void _contactController_ContactsSelected(List<Contact> contacts)
        {
            try
            {
                // With no selection, the placeholder is replaced only when a visible contact is
                // shown, which avoids a needless change notification when the panel is already
                // hidden.
                if (contacts == null)
                {
                    if (SelectedContact != null && SelectedContact.IsVisible)
                        SelectedContact = new ContactViewModel { IsVisible = false };
                    return;
                }
                // Only the first selected contact that has at least one phone number is shown.
                // Contacts without numbers are skipped, and if none has numbers the panel is
                // hidden.
                var contact = contacts.FirstOrDefault(c => c.Numbers.Any());
                if (contact == null)
                {
                    if (SelectedContact != null && SelectedContact.IsVisible)
                        SelectedContact = new ContactViewModel { IsVisible = false };
                    return;
                }
                SelectedContact = new ContactViewModel
                {
                    FullName = contact.FullName,
                    IsVisible = true,
                    MainControlViewModel = this
                };
                // Numbers are attached after SelectedContact is assigned, so each
                // PhoneNumberViewModel can point at the new contact view model rather than the one
                // it replaces.
                SelectedContact.Numbers =
                    new ObservableCollection<PhoneNumberViewModel>(
                        contact.Numbers.Select(n => new PhoneNumberViewModel
                                                        {
                                                            MainControlViewModel = this,
                                                            ContactViewModel = SelectedContact,
                                                            Number = n.NumberValue,
                                                            NumberName = n.NumberType
                                                        }));
            }
            catch (Exception ex)
            {
                logger.ErrorException("Error showing contact", ex);
            }
        }

        private void InitCyterenClientConnectedCheck()
        {
            try
            {
                // The null check gives a clear logged message instead of a failure at the first
                // member access.
                if (CallController == null)
                {
                    throw new NullReferenceException("CallController not assigned");
                }

                logger.Trace("Get initial connection state");
                // Assigned through the property setter, so a connected client immediately triggers
                // the line-config sync and the call protocol refresh.
                IsCyterenClientConnected = CallController.IsConnected();
                logger.Trace("Assigned initial connection state");

                CallController.ConnectionStateChanged += CallController_ConnectionStateChanged;
                CallController.LineConfigChanged += CallController_LineConfigChanged;
            }
            catch (Exception ex)
            {
                logger.ErrorException("Initial connection state", ex);
            }
        }

        private void CallController_LineConfigChanged()
        {
            try
            {
                logger.Trace("LineConfigChanged");
                var settings = AddinModule.CurrentInstance.Settings;
                var lineConfigurationChanged = false;
                // An empty CountryCode from the controller is treated as not yet known. The whole
                // sync is skipped, and the stored settings and converter values stay unchanged.
                if (!string.IsNullOrEmpty(CallController.CountryCode))
                {
                    // Each of the three values is compared separately, and any difference sets the
                    // flag. For example, a new AreaCode with the same CountryCode and
                    // InternalNumberLength still sets it.
                    if (settings.CountryCode != CallController.CountryCode)
                    {
                        lineConfigurationChanged = true;
                        settings.CountryCode = CallController.CountryCode;
                    }
                    if (settings.AreaCode != CallController.AreaCode)
                    {
                        lineConfigurationChanged = true;
                        settings.AreaCode = CallController.AreaCode;
                    }
                    if (settings.InternalNumberLength != CallController.InternalNumberLength)
                    {
                        lineConfigurationChanged = true;
                        settings.InternalNumberLength = CallController.InternalNumberLength;
                    }

                    var ranges = CallController.NumberRanges;
                    // Internal number ranges are rebuilt on every call where the controller
                    // supplies a list, whether or not the three codes changed. Clearing first
                    // prevents ranges from a previous configuration from surviving.
                    if(ranges != null)
                    {
                        AddinModule.CurrentInstance.PhoneNumberConverter.ClearInternalNumberRanges();
                        foreach (var range in ranges)
                        {
                            AddinModule.CurrentInstance.PhoneNumberConverter.AddInternalNumberRange(range.Prefix, range.StartRange, range.EndRange, range.IsFederation);
                        }
                    }

                    // Only a real change is persisted and pushed to the converter. The phone
                    // number cache is then told, so numbers normalized under the old codes can be
                    // handled again.
                    if (lineConfigurationChanged)
                    {
                        var settingsStore = new SettingsStore();
                        settingsStore.Store(AddinModule.CurrentInstance.Settings);
                        AddinModule.CurrentInstance.PhoneNumberConverter.CountryCode = settings.CountryCode;
                        AddinModule.CurrentInstance.PhoneNumberConverter.AreaCode = settings.AreaCode;
                        AddinModule.CurrentInstance.PhoneNumberConverter.InternalNumberLength = settings.InternalNumberLength;
                        m_phoneNumberCache.OnLineConfigurationChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.ErrorException("", ex);
            }
        }

        private void CallController_ConnectionStateChanged(bool isConnected)
        {
            try
            {
                // BeginInvoke queues the update on the UI thread without blocking the controller's
                // thread. The setter's call removal and refresh then run in UI context.
                Dispatcher.BeginInvoke(() => IsCyterenClientConnected = isConnected);
            }
            catch (Exception ex)
            {
                logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Despite its name, this wires the call protocol: the two CDR events from the controller,
        /// plus the cache events that drive the sync status and re-resolution of names.
        /// </summary>
        private void InitRedials()
        {
            logger.Trace("Initialize call protocol");
            CallController.NewCdrEntry += CallController_NewCdrEntry;
            CallController.NewCdrEntries += CallController_NewCdrEntries;
            m_phoneNumberCache.PhoneNumberCacheInitialized += _phoneNumberCache_PhoneNumberCacheInitialized;
            m_phoneNumberCache.PhoneNumberCacheStatusMessage += _phoneNumberCache_PhoneNumberCacheStatusMessage;
        }

        /// <summary>
        /// Status messages arrive only while a synchronization is running, so the button shows the
        /// cancel caption for as long as they keep coming.
        /// </summary>
        private void _phoneNumberCache_PhoneNumberCacheStatusMessage(string statusText, string tooltip)
        {
            ContactSyncStatus = statusText;
            ContactSyncStatusTooltip = tooltip;
            ContactSyncButtonText = OutlookConnectorStrings.CaptionSyncButtonCancel;
        }

        /// <summary>
        /// Sent when a synchronization finishes or stops. The button goes back to the start
        /// caption, and names in the protocol are resolved again only if the cache actually
        /// initialized.
        /// </summary>
        private void _phoneNumberCache_PhoneNumberCacheInitialized(bool initialized, bool synchronized, string statusText, string tooltip)
        {
            ContactSyncStatus = statusText;
            ContactSyncStatusTooltip = tooltip;
            ContactSyncButtonText = OutlookConnectorStrings.CaptionSyncButtonStart;
            if (!initialized) return;
            // if cache is initialized, we need to update name resolution in call protocol
            logger.Trace("Phone number cache initialized -> refresh call protocol");
            Task.Factory.StartNew(() =>
                              {
                                  try
                                  {
                                      UpdateNameResolutionInCallList();
                                  }
                                  catch (Exception ex)
                                  {
                                      logger.ErrorException("", ex);
                                  }
                              });
        }

        /// <summary>
        /// Reprocesses the current protocol as if the controller had sent it again. The copy is
        /// taken under the lock, and the slow name lookups run outside it.
        /// </summary>
        private void UpdateNameResolutionInCallList()
        {
            logger.Trace("Fake CDR event -> refresh call protocol");
            List<UccCallListEntry> callListEntries;
            lock (m_callListEntries)
            {
                callListEntries = new List<UccCallListEntry>(m_callListEntries);
            }
            HandleNewCdrEntries(callListEntries);
        }

        private void CallController_NewCdrEntry(UccCallListEntry newCallListEntry)
        {
            try
            {
                logger.Trace("New CDR entry");
                // The handler returns at once. Name resolution and list editing run on a worker
                // task so the controller's event thread is not held up.
                Task.Factory.StartNew(() =>
                                          {
                                              try
                                              {
                                                  HandleNewCdrEntry(newCallListEntry);
                                              }
                                              catch (Exception ex)
                                              {
                                                  logger.ErrorException("", ex);
                                              }
                                          });
                
            }
            catch (Exception ex)
            {
                logger.ErrorException("", ex);
            }
        }

        private void HandleNewCdrEntry(UccCallListEntry newCallListEntry)
        {
            try
            {
                // Group calls are dropped when the setting hides them. The bulk path in
                // HandleNewCdrEntries does no such filtering and keeps whatever it receives.
                if (!AddinModule.CurrentInstance.Settings.ShowGroupCallsInProtocol && newCallListEntry.IsGroupCall)
                {
                    logger.Trace("Ignore group call for call protocol");
                    return;
                }

                logger.Trace("Add new entry to call protocol");
                // The name is resolved before the lock is taken, so lookups in the phone number
                // cache never block other readers of the list.
                ResolveNameInCallListEntry(newCallListEntry);

                lock (m_callListEntries)
                {
                    // existing entries with the same phone number are replaced by the new one,
                    // as it will be the most up to date one
                    var duplicateEntries = new List<UccCallListEntry>();
                    foreach (var existingCallListEntry in m_callListEntries)
                    {
                        // Duplicates are found by exact string equality of PhoneNumber, not by
                        // normalized number. The same number written in another format stays as a
                        // separate entry.
                        if (newCallListEntry.PhoneNumber == existingCallListEntry.PhoneNumber)
                        {
                            duplicateEntries.Add(existingCallListEntry);
                        }
                    }
                    foreach (var entry in duplicateEntries)
                    {
                        m_callListEntries.Remove(entry);
                    }

                    // add latest entry
                    m_callListEntries.Insert(0, newCallListEntry);

                    // remove entries exceeding max list size
                    var entriesCount = m_callListEntries.Count;
                    // Keeps at most MaxCallLogEntries entries. For example, with a limit of 50 and
                    // 51 entries after the insert, countToRemove is 1 and RemoveRange drops the
                    // single entry at index 50, the oldest.
                    if (entriesCount > AddinModule.CurrentInstance.Settings.MaxCallLogEntries)
                    {
                        var countToRemove = entriesCount - AddinModule.CurrentInstance.Settings.MaxCallLogEntries;
                        m_callListEntries.RemoveRange(AddinModule.CurrentInstance.Settings.MaxCallLogEntries, countToRemove);
                    }
                }

                ShowCallListAsync();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Cannot update call history", ex);
            }
        }

        private void CallController_NewCdrEntries(List<UccCallListEntry> callListEntries)
        {
            try
            {
                logger.Trace("New CDR entries");
                // Runs on a worker task because each entry may need a lookup in the phone number
                // cache.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        HandleNewCdrEntries(callListEntries);
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorException("", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// Replaces the whole protocol with the given list, in the given order. It does no
        /// duplicate removal and no trimming to MaxCallLogEntries.
        /// </summary>
        private void HandleNewCdrEntries(List<UccCallListEntry> callListEntries)
        {
            try
            {
                logger.Trace("Refresh call protocol");

                // resolve names from phone number cache
                foreach (var callListEntry in callListEntries)
                {
                    ResolveNameInCallListEntry(callListEntry);
                }

                // store new call log
                lock (m_callListEntries)
                {
                    // Clear and AddRange happen under one lock, so a reader copying the list never
                    // sees it half replaced.
                    m_callListEntries.Clear();
                    m_callListEntries.AddRange(callListEntries);
                }

                ShowCallListAsync();
            }
            catch (Exception ex)
            {
                logger.ErrorException("Cannot update call history", ex);
            }
        }

        private void ResolveNameInCallListEntry(UccCallListEntry callListEntry)
        {
            // Entries without a phone number cannot be looked up and keep their name.
            if(string.IsNullOrEmpty(callListEntry.PhoneNumber))
            {
                return;
            }

            // Only placeholder names are replaced: an empty name, "---", or a name equal to the
            // number itself. Any other name is kept as it is.
            if(!string.IsNullOrEmpty(callListEntry.Name) && callListEntry.Name != "---" && callListEntry.Name != callListEntry.PhoneNumber)
            {
                return;
            }

            UccResolvedContact contactInfo = null;
            // The local dictionary is checked first. A number resolved earlier is reused even
            // after the phone number cache changes.
            if(m_cachedResolvedContactInfos.TryGetValue(callListEntry.PhoneNumber, out contactInfo))
            {
                logger.Info("Resolved from local cache in view");
            }
            else
            {
                // Without an initialized cache nothing is resolved, and nothing is stored, so a
                // later attempt after initialization can still succeed.
                if(!m_phoneNumberCache.IsInitialized)
                {
                    return;
                }
                string resolvedName;
                // The synchronous overload: no callback and false as last argument. A false result
                // leaves the entry unchanged, and nothing is cached for that number.
                if (!m_phoneNumberCache.GetContactForNumber(callListEntry.PhoneNumber, null, out resolvedName, out contactInfo, false))
                {
                    return;
                }

                logger.Info("Resolved from phone number cache");
                // TryAdd keeps the first stored result when two tasks resolve the same number at
                // the same time.
                m_cachedResolvedContactInfos.TryAdd(callListEntry.PhoneNumber, contactInfo);
            }

            if(contactInfo == null)
            {
                return;
            }

            logger.Info(string.Format("Resolved : {0} -> {1} / {2}", callListEntry.PhoneNumber, contactInfo.Name, contactInfo.Company));
            // The contact name is preferred; when it is empty the company name is used. For
            // example, a contact with no name and company "ACME" gives the entry the name "ACME".
            callListEntry.Name = !string.IsNullOrEmpty(contactInfo.Name) ? contactInfo.Name : contactInfo.Company;
        }

        private void ShowCallListAsync()
        {
            logger.Info("Show call protocol async");
            List<UccCallListEntry> callListEntries;
            // The list is copied under the lock, so building view models on the worker task cannot
            // collide with later edits of m_callListEntries.
            lock (m_callListEntries)
            {
                callListEntries = new List<UccCallListEntry>(m_callListEntries);
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ShowCallListWithResolvedNames(callListEntries);
                }
                catch (Exception ex)
                {
                    logger.ErrorException("", ex);
                }
            });
        }

        /// <summary>
        /// The history view models are built on the calling worker thread. Only the final
        /// assignment is posted to the UI thread, so the bound collection is replaced there in one
        /// step.
        /// </summary>
        private void ShowCallListWithResolvedNames(List<UccCallListEntry> cdrs)
        {
            logger.Info("Show call protocol");
            var newCallHistory = new ObservableCollection<OutlookCallHistoryViewModel>();
            foreach (var cdr in cdrs)
            {
                var callVm = new OutlookCallHistoryViewModel(cdr);
                newCallHistory.Add(callVm);
            }

            // BeginInvoke does not wait. Two refreshes in quick succession are assigned in the
            // order they were queued.
            Dispatcher.BeginInvoke(() => AssignResolvedCallListToView(newCallHistory));
        }

        private void AssignResolvedCallListToView(ObservableCollection<OutlookCallHistoryViewModel> newCallHistory)
        {
            logger.Info("Assign call protocol to view in UI context");
            CallHistory = newCallHistory;
        }

        private void InitCalls()
        {
            // The four live-call events all marshal their work onto the dispatcher with Invoke, so
            // Calls is only changed on the UI thread.
            CallController.NewCall += CallController_NewCall;
            CallController.CallRemoved += CallController_CallRemoved;
            CallController.CallIdChanged += CallController_CallIdChanged;
            CallController.CallStateChanged += CallController_CallStateChanged;
        }

        private void CallController_CallStateChanged(UccCall call)
        {
            // Invoke blocks the controller's thread until the UI thread has applied the state, so
            // state changes for a call are applied in the order they arrive.
            Dispatcher.Invoke(() =>
                                           {
                                               try
                                               {
                                                   // States for calls that NewCall did not add are
                                                   // ignored. SingleOrDefault expects at most one view
                                                   // model per call id.
                                                   var callVm = Calls.SingleOrDefault(c => c.CallId == call.UciCallId);
                                                   if (callVm == null)
                                                       return;

                                                   CallPopupViewModel callPopupVm = null;
                                                   // Only the offered state can open a popup.
                                                   // CreateCallPopupWhenFirstSeen returns null when
                                                   // popups are disabled for this kind of number or
                                                   // when one already exists for the call.
                                                   if (call.CallState == UccCallState.CsOffered)
                                                   {
                                                       callPopupVm = CreateCallPopupWhenFirstSeen(callVm.Number, callVm.FullName, callVm.CallId);
                                                   }

                                                   // The change is measured before Number is
                                                   // overwritten below; it decides whether the new
                                                   // number needs its own lookup.
                                                   var numberChanged = call.PeerNumberWithoutPublicAccessPrefix != callVm.Number;

                                                   callVm.IsIncoming = !call.IsCaller;
                                                   callVm.Number = call.PeerNumberWithoutPublicAccessPrefix;
                                                   callVm.FullName = call.PeerName;

                                                   // A lookup runs the first time, when the peer number
                                                   // changed, or when a new popup needs contact data.
                                                   // For example, a transfer that changes the number
                                                   // from 100 to 200 triggers a new lookup for 200.
                                                   if(!callVm.TriedResolve || numberChanged || callPopupVm != null)
                                                   {
                                                       if (!string.IsNullOrEmpty(callVm.Number))
                                                       {
                                                           callVm.TriedResolve = true;
                                                           string resolvedName;
                                                           UccResolvedContact contactInfo = null;
                                                           // The callback form with true as last argument. The
                                                           // callback may run on another thread, so it marshals
                                                           // back to the dispatcher before touching either view
                                                           // model.
                                                           m_phoneNumberCache.GetContactForNumber(callVm.Number, (contact) =>
                                                           {
                                                               Dispatcher.Invoke(() =>
                                                               {
                                                                   logger.Info("Update name from contact. Number: {0}. Name: {1}, Company name: {2}", callVm.Number, contact.FullName, contact.CompanyName);
                                                                   // Unlike NewCall, this overwrites the call's name
                                                                   // with the contact name. The preference for the
                                                                   // server-provided name applies only to the popup.
                                                                   callVm.FullName = contact.FullName;
                                                                   callVm.MapiEntryId = contact.MapiEntryId;
                                                                   callVm.MapiStoreId = contact.MapiStoreId;
                                                                   callVm.AddressbookEntryId = contact.AddressbookEntryId;
                                                                   callVm.CompanyName = contact.CompanyName;

                                                                   // Also update Call popup
                                                                   if(callPopupVm != null)
                                                                   {
                                                                       logger.Info("Pop Up: Update name from contact. Number: {0}. Name: {1}, Company name: {2}", callPopupVm.Number, contact.FullName, contact.CompanyName);
                                                                       // we give preference to the name provided by the UccLiveObserver!
                                                                       if (string.IsNullOrEmpty(callPopupVm.FullName) || callPopupVm.FullName == "---")
                                                                           callPopupVm.FullName = contact.FullName;
                                                                       else
                                                                           logger.Info("Keep name as provided by server: {0}", callPopupVm.FullName);
                                                                       callPopupVm.MapiEntryId = contact.MapiEntryId;
                                                                       callPopupVm.MapiStoreId = contact.MapiStoreId;
                                                                       callPopupVm.AddressbookEntryId = contact.AddressbookEntryId;
                                                                       callPopupVm.CompanyName = contact.CompanyName;
                                                                       if (contact.PicturePath.IsNotNullOrWhitespace())
                                                                       {
                                                                           callPopupVm.PicturePath = contact.PicturePath;
                                                                           logger.Info("Picture: {0}", contact.PicturePath);
                                                                       }
                                                                   }
                                                               });
                                                           }, out resolvedName, out contactInfo, true);
                                                       }
                                                   }

                                                   // Every state outside the four active ones,
                                                   // including Cls, stops the call timer and marks the
                                                   // call inactive.
                                                   callVm.State = call.CallState;
                                                   callVm.ConnectedTimestamp = call.ConnectedTimestamp;
                                                   switch (call.CallState)
                                                   {
                                                       case UccCallState.CsConnected:
                                                       case UccCallState.CsConnecting:
                                                       case UccCallState.CsAlerting:
                                                       case UccCallState.CsOriginated:
                                                       {
                                                           callVm.IsActive = true;
                                                           callVm.StartTimer();
                                                           break;
                                                       }
                                                       default:
                                                       {
                                                           callVm.IsActive = false;
                                                           callVm.StopTimer();
                                                           break;
                                                       }
                                                   }
                                               }
                                               catch (Exception ex)
                                               {
                                                   logger.ErrorException("Error updating call", ex);
                                               }
                                           });
        }

        private void CallController_CallIdChanged(string oldId, string newId)
        {
            Dispatcher.Invoke(() =>
                                           {
                                               try
                                               {
                                                   // The popup is re-keyed under the new id, so the
                                                   // duplicate check and the removal in CallRemoved
                                                   // still find it after the call id changes.
                                                   lock (m_callPopUpViewModelsDictionary)
                                                   {
                                                       CallPopupViewModel popup = null;
                                                       if (m_callPopUpViewModelsDictionary.TryGetValue(oldId, out popup))
                                                       {
                                                           m_callPopUpViewModelsDictionary[newId] = popup;
                                                           m_callPopUpViewModelsDictionary.Remove(oldId);
                                                       }
                                                   }

                                                   // The call view model is updated after the popup, so
                                                   // both end up keyed by the new id.
                                                   var callVm = Calls.SingleOrDefault(c => c.CallId == oldId);
                                                   if (callVm == null)
                                                       return;

                                                   callVm.CallId = newId;
                                               }
                                               catch (Exception ex)
                                               {
                                                   logger.ErrorException("Error updating call", ex);
                                               }
                                           });
        }

        private void CallController_CallRemoved(string callId)
        {
            Dispatcher.Invoke(() =>
                                           {
                                               try
                                               {
                                                   // callId is the id of the removed call
                                                   var callVm = Calls.SingleOrDefault(c => c.CallId == callId);
                                                   if (callVm == null)
                                                       return;

                                                   // The state is set to Cls before removal, so
                                                   // bindings show the call as ended during the short
                                                   // delay before it disappears.
                                                   callVm.State = UccCallState.Cls;
                                                   CallRemoved(callVm);
                                               }
                                               catch (Exception ex)
                                               {
                                                   logger.ErrorException("Error updating call", ex);
                                               }
                                           });
        }

        private void CallController_NewCall(UccCall call)
        {
            Dispatcher.Invoke(() =>
                                           {
                                               try
                                               {
                                                   // not really New when already added
                                                   var vm = Calls.SingleOrDefault(c => c.CallId == call.UciCallId);
                                                   if (vm != null)
                                                       return;

                                                   vm = new CallViewModel(call,
                                                                          this);

                                                   // This already runs on the UI thread. Invoke from
                                                   // the dispatcher's own thread executes the delegate
                                                   // directly, so the call is in Calls before the
                                                   // lookup starts.
                                                   Dispatcher.Invoke(() => AddCall(vm));

                                                   if(string.IsNullOrEmpty(vm.Number))
                                                   {
                                                       return;
                                                   }
                                                   string resolvedName;
                                                   UccResolvedContact contactInfo = null;
                                                   // TriedResolve is set only inside the callback.
                                                   // CallStateChanged therefore still tries its own
                                                   // lookup when no contact callback has arrived.
                                                   m_phoneNumberCache.GetContactForNumber(vm.Number, (contact) =>
                                                                                                         {
                                                                                                             Dispatcher.Invoke(() =>
                                                                                                             {
                                                                                                                 vm.TriedResolve = true;
                                                                                                                 logger.Info("Update name from contact. Number: {0}. Name: {1}, Company name: {2}", vm.Number, contact.FullName, contact.CompanyName);
                                                                                                                 // we give preference to the name provided by the UccLiveObserver!
                                                                                                                 if (string.IsNullOrEmpty(vm.FullName) || vm.FullName == "---")
                                                                                                                     vm.FullName = contact.FullName;
                                                                                                                 else
                                                                                                                     logger.Info("Keep name as provided by server: {0}", vm.FullName);
                                                                                                                 vm.MapiEntryId = contact.MapiEntryId;
                                                                                                                 vm.MapiStoreId = contact.MapiStoreId;
                                                                                                                 vm.AddressbookEntryId = contact.AddressbookEntryId;
                                                                                                                 vm.CompanyName = contact.CompanyName;
                                                                                                             });
                                                                                                         }, out resolvedName, out contactInfo, true);
                                               }
                                               catch (Exception ex)
                                               {
                                                   logger.ErrorException("Error adding new call", ex);
                                               }
                                           });
        }

        /// <summary>
        /// The call view model is hidden at once, but it stays in Calls for 0.6 seconds before the
        /// worker task removes it on the UI thread and drops its popup entry.
        /// </summary>
        private void CallRemoved(CallViewModel callVm)
        {
            callVm.IsVisible = false;
            callVm.StopTimer();

            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              Thread.Sleep(TimeSpan.FromSeconds(0.6));
                                              Dispatcher.Invoke(() => Calls.Remove(callVm));
                                              lock (m_callPopUpViewModelsDictionary)
                                              {
                                                  m_callPopUpViewModelsDictionary.Remove(callVm.CallId);
                                              }
                                          }
                                          catch (Exception ex)
                                          {
                                              logger.ErrorException("Cannot remove call", ex);
                                          }
                                      });
        }

        /// <summary>
        /// Captures the current Calls collection and calls CallRemoved for each call on a worker
        /// task. An exception for one call does not stop the others.
        /// </summary>
        private void RemoveAllCalls()
        {
            var calls = Calls;
            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              foreach (var call in calls)
                                              {
                                                  try
                                                  {
                                                      CallRemoved(call);
                                                  }
                                                  catch(Exception)
                                                  {
                                                  }
                                              }
                                          }
                                          catch (Exception)
                                          {
                                          }
                                      });
        }

        /// <summary>
        /// Requests up to MaxCallLogEntries entries, with or without group calls as set. The
        /// request does not wait, and nothing is returned here.
        /// </summary>
        private void RefreshCallProtocol()
        {
            CallController.GetCallListAsync(AddinModule.CurrentInstance.Settings.MaxCallLogEntries, AddinModule.CurrentInstance.Settings.ShowGroupCallsInProtocol);
        }

        private CallPopupViewModel CreateCallPopupWhenFirstSeen(string number, string name, string callId)
        {
            // Popup settings are separate for internal and external callers. For example, with
            // only the internal option enabled, an internal number opens a popup and an external
            // one returns null.
            var isInternalNumber = AddinModule.CurrentInstance.PhoneNumberConverter.IsInternalNumber(number);
            var showCallPopup = (AddinModule.CurrentInstance.Settings.IsCallPopupEnabledForInternalIncomingCalls && isInternalNumber)
                || (AddinModule.CurrentInstance.Settings.IsCallPopupEnabledForExternalIncomingCalls && !isInternalNumber);
            if(!showCallPopup)
            {
                return null;
            }
            CallPopupViewModel callPopupVm = null;

            // The check and the insert happen under one lock, so two state events for the same
            // call cannot both open a popup.
            lock (m_callPopUpViewModelsDictionary)
            {
                if (m_callPopUpViewModelsDictionary.ContainsKey(callId))
                {
                    logger.Trace(string.Format("Suppress duplicate pop up for call {0}", callId));
                    return null;
                }
                callPopupVm = new CallPopupViewModel
                {
                    FullName = name,
                    Number = number
                };
                m_callPopUpViewModelsDictionary[callId] = callPopupVm;
            }
            logger.Info(string.Format("Show pop up for call {0}, number: {1}, name: {2}", callId, number, name));

            CallPopup popup = null;

            // The window is created and shown on the UI thread without being activated, so it does
            // not take focus from the user's current window.
            Dispatcher.Invoke(() =>
            {
                popup = new CallPopup { DataContext = callPopupVm, Topmost = true, ShowActivated = false };
                popup.Show();
            });

            // Closes the popup on the first Cls or CsConnected state for this call id.
            // FirstOrDefaultAsync completes after that match, which detaches the event handler.
            // ObserveOn runs the Close on the UI thread.
            Observable.FromEvent<UccCall>(x => CallController.CallStateChanged += x,
                                          x => CallController.CallStateChanged -= x)
                .Where(x => (x.UciCallId == callId))
                .Where(x => x.CallState == UccCallState.Cls || x.CallState == UccCallState.CsConnected)
                .FirstOrDefaultAsync()
                .ObserveOn(Dispatcher)
                .Subscribe(x => popup.Close());

            // The popup view model is returned so a contact lookup that finishes later can fill in
            // its name, company and picture.
            return callPopupVm;
        }

        /// <summary>
        /// Inserts a new call at the top of the list. For a call id already present it merges the
        /// fields instead; a null FullName or Number in the new view model keeps the existing
        /// value.
        /// </summary>
        private void AddCall(CallViewModel callVm)
        {
            var existingCallVm = Calls.SingleOrDefault(x => x.CallId == callVm.CallId);
            if (existingCallVm == null)
            {
                Calls.Insert(0, callVm);
            }
            else
            {
                existingCallVm.FullName = callVm.FullName ?? existingCallVm.FullName;
                existingCallVm.IsActive = callVm.IsActive;
                existingCallVm.IsIncoming = callVm.IsIncoming;
                existingCallVm.Number = callVm.Number ?? existingCallVm.Number;
                existingCallVm.State = callVm.State;
                existingCallVm.Time = callVm.Time;
                existingCallVm.ConnectedTimestamp = callVm.ConnectedTimestamp;
            }
        }

        /// <summary>
        /// Returns Search as a delegate, which a consumer calls with a search term to get the
        /// observable stream of suggestions.
        /// </summary>
        public Func<string, IObservable<AutoCompleteContactItemViewModel>> SearchResultGenerator
        {
            get { return Search; }
        }

        /// <summary>
        /// Adds one suggestion unless the number or name is empty, either collection is null, or
        /// the normalized number is already in foundNumbers. Returns whether an entry was added.
        /// </summary>
        private bool AddNumberIfNoDoublette(string number, string numberName, string name, HashSet<string> foundNumbers, List<AutoCompleteContactItemViewModel> sortedResult)
        {
            if (string.IsNullOrEmpty(number))
                return false;

            if (string.IsNullOrEmpty(name))
                return false;

            if (foundNumbers == null)
                return false;

            if (sortedResult == null)
                return false;

            // Duplicates are detected on the normalized form, so the same number written
            // differently in two sources yields one suggestion.
            var normalizedNumber = m_phoneNumberConverter.NormalizeNumber(number, UccPhoneNumberSource.IsFromUnknownSource);
            if (foundNumbers.Contains(normalizedNumber))
                return false;

            foundNumbers.Add(normalizedNumber);
            sortedResult.Add(new AutoCompleteContactItemViewModel
                                 {
                                     FullName = name,
                                     Number = number,
                                     NumberName = numberName
                                 });

            return true;
        }

        /// <summary>
        /// Checks the five number fields of a function key in a fixed order, with fixed labels, and
        /// returns how many were added. For example, a key whose InternalPhone and MobilePhone are
        /// set and new returns 2.
        /// </summary>
        private int AddNumbersIfNoDoublette(UccFunctionKey functionKey, HashSet<string> foundNumbers, List<AutoCompleteContactItemViewModel> sortedResult)
        {
            if (foundNumbers == null)
                return 0;

            if (sortedResult == null)
                return 0;

            var addedCount = 0;
            if (AddNumberIfNoDoublette(functionKey.InternalPhone, "BusinessTelephoneNumber", functionKey.Name, foundNumbers, sortedResult))
                addedCount++;

            if (AddNumberIfNoDoublette(functionKey.Phone, "Business2TelephoneNumber", functionKey.Name, foundNumbers, sortedResult))
                addedCount++;

            if (AddNumberIfNoDoublette(functionKey.HomePhone, "HomeTelephoneNumber", functionKey.Name, foundNumbers, sortedResult))
                addedCount++;

            if (AddNumberIfNoDoublette(functionKey.MobilePhone, "MobileTelephoneNumber", functionKey.Name, foundNumbers, sortedResult))
                addedCount++;

            if (AddNumberIfNoDoublette(functionKey.Phone2, "OtherTelephoneNumber", functionKey.Name, foundNumbers, sortedResult))
                addedCount++;

            return addedCount;
        }

        /// <summary>
        /// Returns a hot Subject at once and fills it from a worker task. Matches come from three
        /// sources in order: local contacts, BLF function keys, and the controller's address book.
        /// Because foundNumbers is shared across all three, the first source to provide a
        /// normalized number wins. The results are sorted and emitted only after all three sources
        /// have been searched, and the stream then completes.
        /// </summary>
        public IObservable<AutoCompleteContactItemViewModel> Search(string term)
        {
            logger.Info("Searching for " + term);
            var searchResultSubject = new Subject<AutoCompleteContactItemViewModel>();
            var sortedResult = new List<AutoCompleteContactItemViewModel>();
            Task.Factory.StartNew(() =>
                                      {
                                          try
                                          {
                                              var foundNumbers = new HashSet<string>();

                                              const int maxLoops = 100;
                                              var loops = 0;

                                              // Waits for a subscriber, because items pushed to a
                                              // Subject before anyone subscribes are lost. The
                                              // counter is checked after each 25 ms sleep, so the
                                              // loop ends after at most 101 sleeps, about 2.5
                                              // seconds, and then continues even without a
                                              // subscriber.
                                              while (!searchResultSubject.HasObservers)
                                              {
                                                  Thread.Sleep(25);
                                                  // prevent endless waiting
                                                  if (loops++ == maxLoops)
                                                  {
                                                      break;
                                                  }
                                              }

                                              logger.Info("Search for {0} in contacts and addressbooks", term);
                                              Contact[] contactMatches;
                                              // The local contact search runs only when the cache
                                              // reports success. A false result skips this source,
                                              // and the other two still run.
                                              if (m_phoneNumberCache.GetContactsForSearchString(out contactMatches, term))
                                              {
                                                  var countContactMatches = 0;
                                                  foreach (var contact in contactMatches)
                                                  {
                                                      // we can have multiple numbers, e.g. private, mobile etc. for one person
                                                      foreach (var number in contact.Numbers.Where(x => !string.IsNullOrWhiteSpace(x.NumberValue)))
                                                      {
                                                          var normalizedNumber = m_phoneNumberConverter.NormalizeNumber(number.NumberValue, UccPhoneNumberSource.IsFromUnknownSource);
                                                          if (!foundNumbers.Contains(normalizedNumber))
                                                          {
                                                              foundNumbers.Add(normalizedNumber);
                                                              foundNumbers.Add(normalizedNumber);
                                                              sortedResult.Add(new AutoCompleteContactItemViewModel
                                                                                   {
                                                                                       FullName = contact.FullName,
                                                                                       Number = number.NumberValue,
                                                                                       NumberName = number.NumberType
                                                                                   });
                                                              countContactMatches++;
                                                          }
                                                      }
                                                  }
                                                  logger.Info("Search for {0} produced {1} results in contacts and addressbooks", term, countContactMatches);
                                              }
                                              var blfMatches = CallController.SearchInBusyLampFieldsFunctionKeys(term);
                                              if (blfMatches != null)
                                              {
                                                  var countBlfMatches = 0;
                                                  foreach (var fkey in blfMatches)
                                                  {
                                                      // Only keys of type Blf give suggestions; other
                                                      // function key types returned by the search are
                                                      // skipped.
                                                      if (fkey.KeyType == UccFunctionKeyType.Blf)
                                                          countBlfMatches += AddNumbersIfNoDoublette(fkey, foundNumbers, sortedResult);
                                                  }
                                                  logger.Info("Search for {0} produced {1} results in BLFs", term, countBlfMatches);
                                              }
                                              logger.Info("Search for {0} in CYTEREN addressbooks", term);
                                              var abMatches = CallController.SearchInAddressbook(term);
                                              if (abMatches != null)
                                              {
                                                  var countAbMatches = 0;
                                                  foreach (var contact in abMatches)
                                                  {
                                                      // we can have multiple numbers, e.g. private, mobile etc. for one person
                                                      foreach (var number in contact.Numbers.Where(x => !string.IsNullOrWhiteSpace(x.NumberValue)))
                                                      {
                                                          var normalizedNumber = m_phoneNumberConverter.NormalizeNumber(number.NumberValue, UccPhoneNumberSource.IsFromUnknownSource);
                                                          if (!foundNumbers.Contains(normalizedNumber))
                                                          {
                                                              foundNumbers.Add(normalizedNumber);
                                                              sortedResult.Add(new AutoCompleteContactItemViewModel
                                                                                   {
                                                                                       FullName = contact.FullName,
                                                                                       Number = number.NumberValue,
                                                                                       NumberName = number.NumberType
                                                                                   });
                                                              countAbMatches++;
                                                          }
                                                      }
                                                  }
                                                  logger.Info("Search for {0} produced {1} results in contacts and addressbooks", term, countAbMatches);
                                              }

                                              // The combined list is ordered by
                                              // AutoCompleteContactItemViewModel's own comparison,
                                              // so the final order does not depend on which source
                                              // matched first.
                                              sortedResult.Sort();
                                              foreach (var autoCompleteContactItemViewModel in sortedResult)
                                              {
                                                  searchResultSubject.OnNext(autoCompleteContactItemViewModel);
                                              }
                                              searchResultSubject.OnCompleted();
                                              return;
                                          }
                                          catch (Exception ex)
                                          {
                                              logger.ErrorException("Searching for: " + term, ex);
                                          }
                                      }
                );
            return searchResultSubject;
        }

        public void CallLogEntryClicked(OutlookCallHistoryViewModel selectedItem)
        {
            // A null selection is ignored; otherwise the entry's CalledNumber is dialed.
            if (selectedItem != null)
                PlaceCall(selectedItem.CalledNumber);
        }

        public void PlaceCall(string number)
        {
            // Dialing is handed to the controller without waiting. Both the autocomplete selection
            // and the call log use this method.
            CallController.PlaceCallAsync(number);
        }
    }
}
