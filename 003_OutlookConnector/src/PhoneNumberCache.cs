/*
 * Keeps Outlook contacts that have phone numbers and finds them by number or by name.
 * InitializePhoneNumberCache cancels and waits for any running read, then starts Synchronize on a
 * long-running task. Synchronize reads the folders through MapiFolderCache, then swaps in the new
 * contact list and number index together under m_lock, and then reruns the lookups that were
 * queued before the first load. m_lock guards the list, the index, the queued lookups, the token
 * source and the task. BuildIndex and GetContactForNumber need AddinModule.CurrentInstance and its
 * PhoneNumberConverter to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using UccAPI;

namespace OutlookConnector
{
    /// <summary>
    /// The Outlook contacts with phone numbers, read from the MapiFolderCache's folders in the
    /// background, indexed by the normalized number (UccPhoneNumberConverter, so "0721 123456"
    /// and "+49721123456" meet). Answers caller-name lookups, the client's resolver and the search.
    /// </summary>
    public class PhoneNumberCache
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private readonly object m_lock = new object();
        /// <summary>
        /// Replaced as a whole by each completed synchronization and never changed in place, so
        /// readers under m_lock always see one consistent list.
        /// </summary>
        private List<Contact> m_contacts = new List<Contact>();
        /// <summary>
        /// Key is the number as normalized by BuildIndex; when several contacts share a number,
        /// only one of them is kept under that key.
        /// </summary>
        private Dictionary<string, Contact> m_contactsByNumber = new Dictionary<string, Contact>();
        /// <summary>
        /// Raw number and callback of lookups made before the first completed read; they are rerun
        /// and cleared when a read completes.
        /// </summary>
        private readonly List<Tuple<string, Action<Contact>>> m_pendingLookups = new List<Tuple<string, Action<Contact>>>();
        /// <summary>
        /// Source and task of the latest synchronization; each InitializePhoneNumberCache replaces
        /// both.
        /// </summary>
        private CancellationTokenSource m_cancellation;
        private Task m_task;

        /// <summary>(initialized, synchronized: all folders were read, status text, tooltip)</summary>
        public event Action<bool, bool, string, string> PhoneNumberCacheInitialized;

        /// <summary>Progress of a running synchronization: (status text, tooltip)</summary>
        public event Action<string, string> PhoneNumberCacheStatusMessage;

        /// <summary>
        /// Set true by the first completed read and never reset here, so a later cancelled or
        /// failed read keeps the older contacts searchable.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public int ContactCount
        {
            get
            {
                lock (m_lock)
                {
                    return m_contacts.Count;
                }
            }
        }

        public bool IsSynchronizing
        {
            get
            {
                lock (m_lock)
                {
                    return m_task != null && !m_task.IsCompleted;
                }
            }
        }

        /// <summary>
        /// Reads the folders' contacts on a worker thread, replacing the cache when done; a running
        /// synchronization is cancelled first. reportProgress raises PhoneNumberCacheStatusMessage
        /// for each folder; waitUntilDone returns only when the contacts are read.
        /// </summary>
        public void InitializePhoneNumberCache(MapiFolderCache folderCache, bool waitUntilDone, bool reportProgress)
        {
            // Waiting first keeps two workers from both writing m_contacts and m_contactsByNumber.
            CancelInitialization(true);
            Task task;
            lock (m_lock)
            {
                // The lambda captures this local source, so the task keeps its own token even
                // after a later call replaces m_cancellation.
                var cancellation = m_cancellation = new CancellationTokenSource();
                task = m_task = Task.Factory.StartNew(() => Synchronize(folderCache, reportProgress, cancellation.Token), TaskCreationOptions.LongRunning);
            }
            if (waitUntilDone)
                task.Wait();
        }

        /// <summary>Stops a running synchronization; the contacts read before stay.</summary>
        public void CancelInitialization(bool waitUntilStopped)
        {
            Task task;
            lock (m_lock)
            {
                // Cancel only sets the token; the read stops when ReadContacts next polls the
                // delegate it was given.
                m_cancellation?.Cancel();
                task = m_task;
            }
            // The wait happens outside the lock because the finishing task takes m_lock itself;
            // waiting inside it would deadlock.
            if (waitUntilStopped && task != null)
                task.Wait();
        }

        private void Synchronize(MapiFolderCache folderCache, bool reportProgress, CancellationToken cancellation)
        {
            try
            {
                // The first delegate is polled for cancellation, and the second runs once per
                // folder read; contacts without numbers are dropped.
                var contacts = folderCache.ReadContacts(() => cancellation.IsCancellationRequested, folder =>
                {
                    m_logger.Info("Read contacts of folder {0}", folder.Name);
                    if (reportProgress)
                        PhoneNumberCacheStatusMessage?.Invoke(string.Format(OutlookConnectorStrings.SyncStatusReading, folder.Name),
                            string.Format(OutlookConnectorStrings.SyncStatusReadingTooltip, folder.Name));
                }).Where(c => c.Numbers.Any()).ToList();

                // A cancelled read throws away its partial result, and the old cache stays; the
                // event reports the unchanged IsInitialized value and false for synchronized.
                if (cancellation.IsCancellationRequested)
                {
                    m_logger.Info("Contact synchronization cancelled");
                    PhoneNumberCacheInitialized?.Invoke(IsInitialized, false, OutlookConnectorStrings.SyncStatusCancelled, string.Empty);
                    return;
                }

                List<Tuple<string, Action<Contact>>> pending;
                // Copying and clearing the queue in the same lock that sets IsInitialized means a
                // concurrent lookup either joins the queue in time or already sees the new index,
                // never neither.
                lock (m_lock)
                {
                    m_contacts = contacts;
                    m_contactsByNumber = BuildIndex(contacts);
                    IsInitialized = true;
                    pending = new List<Tuple<string, Action<Contact>>>(m_pendingLookups);
                    m_pendingLookups.Clear();
                }
                var numberCount = contacts.Sum(c => c.Numbers.Count);
                m_logger.Info("Phone number cache: {0} contacts, {1} numbers", contacts.Count, numberCount);
                PhoneNumberCacheInitialized?.Invoke(true, true, string.Format(OutlookConnectorStrings.SyncStatusDone, contacts.Count, numberCount),
                    string.Format(OutlookConnectorStrings.SyncStatusDoneTooltip, DateTime.Now));

                // These are rerun with notifyWhenInitialized false so they cannot queue again;
                // their callbacks run on this worker thread.
                foreach (var lookup in pending)
                {
                    string name;
                    UccWrapper.UccServiceReference.UccResolvedContact resolved;
                    GetContactForNumber(lookup.Item1, lookup.Item2, out name, out resolved, false);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing CurrentInstance in BuildIndex, lands here; the
                // earlier cache and IsInitialized stay as they were.
                m_logger.ErrorException("Contact synchronization failed", e);
                PhoneNumberCacheInitialized?.Invoke(false, false, OutlookConnectorStrings.SyncStatusFailed, e.Message);
            }
        }

        /// <summary>
        /// Index keys are normalized with the ContactReader source. Example: if two contacts both
        /// list "0721 123456", the one earlier in the list keeps the key, and numbers that
        /// normalize to "" are skipped.
        /// </summary>
        private static Dictionary<string, Contact> BuildIndex(List<Contact> contacts)
        {
            var converter = AddinModule.CurrentInstance.PhoneNumberConverter;
            var index = new Dictionary<string, Contact>();
            foreach (var contact in contacts)
            {
                foreach (var number in contact.Numbers)
                {
                    var normalized = converter.NormalizeNumber(number.NumberValue, UccPhoneNumberSource.ContactReader);
                    if (normalized.Length != 0 && !index.ContainsKey(normalized))
                        index[normalized] = contact;
                }
            }
            return index;
        }

        /// <summary>Country, area code or internal number length changed: the numbers are normalized anew.</summary>
        public void OnLineConfigurationChanged()
        {
            lock (m_lock)
            {
                // The index is rebuilt from the same contact list under the lock, so lookups never
                // see a half-built index.
                m_contactsByNumber = BuildIndex(m_contacts);
            }
        }

        /// <summary>
        /// The contact with this number: true with its name (or company) and the client's form of
        /// it; onFound is called with the contact too. With notifyWhenInitialized, a lookup made
        /// before the contacts are read is made again once they are, and onFound called on a hit.
        /// </summary>
        public bool GetContactForNumber(string number, Action<Contact> onFound, out string resolvedName, out UccResolvedContact resolvedContact,
            bool notifyWhenInitialized)
        {
            resolvedName = string.Empty;
            resolvedContact = null;
            // A null or empty number is neither looked up nor queued.
            if (string.IsNullOrEmpty(number))
                return false;

            // The queue stores the raw number, so a rerun normalizes it with the converter as it
            // is at that later time.
            var normalized = AddinModule.CurrentInstance.PhoneNumberConverter.NormalizeNumber(number, UccPhoneNumberSource.IsFromUnknownSource);
            Contact contact;
            lock (m_lock)
            {
                if (!IsInitialized)
                {
                    if (notifyWhenInitialized && onFound != null)
                        m_pendingLookups.Add(Tuple.Create(number, onFound));
                    return false;
                }
                // Only an exact match of the normalized key counts; there is no partial or suffix
                // match.
                if (!m_contactsByNumber.TryGetValue(normalized, out contact))
                    return false;
            }

            // When FullName is blank, the shown name falls back to the company, while
            // resolvedContact carries both fields as they are.
            resolvedName = contact.FullName.IsNotNullOrWhitespace() ? contact.FullName : contact.CompanyName;
            resolvedContact = new UccResolvedContact { Name = contact.FullName, Company = contact.CompanyName };
            onFound?.Invoke(contact);
            return true;
        }

        /// <summary>Contacts whose name or company contains the search string (ignoring case).</summary>
        public bool GetContactsForSearchString(out Contact[] contacts, string searchString)
        {
            lock (m_lock)
            {
                // A blank search string yields no contacts. Otherwise, for example, " mei "
                // matches "Meier" because Contains trims the part and ignores case in the current
                // culture.
                contacts = string.IsNullOrWhiteSpace(searchString)
                    ? new Contact[0]
                    : m_contacts.Where(c => Contains(c.FullName, searchString) || Contains(c.CompanyName, searchString)).ToArray();
            }
            return contacts.Length > 0;
        }

        public bool GetContactsForSearchString(out UccResolvedContact[] resolvedContacts, string searchString)
        {
            Contact[] contacts;
            var found = GetContactsForSearchString(out contacts, searchString);
            // Only name and company are carried over; numbers and Outlook IDs are not.
            resolvedContacts = contacts.Select(c => new UccResolvedContact { Name = c.FullName, Company = c.CompanyName }).ToArray();
            return found;
        }

        private static bool Contains(string text, string part)
        {
            // A null name or company never matches.
            return text != null && text.IndexOf(part.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
