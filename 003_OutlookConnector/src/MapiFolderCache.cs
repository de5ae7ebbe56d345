/*
 * Collects the Outlook folders whose contacts feed the phone number cache and turns contact items
 * into Contact objects. Initialize must run first and needs a live AddinModule.CurrentInstance,
 * because it resolves folders through that instance's session. ReadContacts then walks Folders
 * lazily, so Outlook items are only touched while the caller enumerates. The cancelled callback is
 * checked before each folder and before each contact. ToContact is also used on its own for
 * explorer selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    /// <summary>
    /// The Outlook contact folders the phone number cache reads: the folders named in the settings
    /// (by entry id) and the contact folders of the named address lists; without any, the default
    /// contacts folder.
    /// </summary>
    public class MapiFolderCache
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The order must match the values array in ToContact, which pairs the two by index.
        /// </summary>
        internal static readonly string[] NumberTypes =
        {
            "BusinessTelephoneNumber", "Business2TelephoneNumber", "HomeTelephoneNumber", "MobileTelephoneNumber", "OtherTelephoneNumber"
        };

        public List<Office.Folder> Folders { get; } = new List<Office.Folder>();

        public void Initialize(List<string> searchFolders, List<string> searchAddressLists)
        {
            // Clearing first lets Initialize run again with new settings without keeping the old
            // folders.
            Folders.Clear();
            var session = AddinModule.CurrentInstance.OutlookApp.Session;
            foreach (var entryId in searchFolders ?? new List<string>())
            {
                try
                {
                    // An entry id that cannot be resolved is logged and skipped, so one bad
                    // setting does not stop the others.
                    Folders.Add(session.GetFolderFromID(entryId));
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("Contact folder " + entryId, e);
                }
            }

            var names = searchAddressLists ?? new List<string>();
            foreach (Office.AddressList addressList in session.AddressLists)
            {
                // Names must match exactly, case included, because List.Contains uses ordinary
                // string equality.
                if (!names.Contains(addressList.Name))
                    continue;
                var folder = addressList.GetContactsFolder();
                if (folder != null && !Folders.Contains(folder))
                    Folders.Add(folder);
            }

            // The default contacts folder is used only when nothing was added, including when
            // every entry id failed and no list matched.
            if (Folders.Count == 0)
                Folders.Add(session.GetDefaultFolder(Office.OlDefaultFolders.olFolderContacts));
        }

        internal static Contact ToContact(Office.ContactItem item)
        {
            var numbers = new List<ContactPhoneNumber>();
            var values = new[]
            {
                item.BusinessTelephoneNumber, item.Business2TelephoneNumber, item.HomeTelephoneNumber, item.MobileTelephoneNumber, item.OtherTelephoneNumber
            };
            for (var i = 0; i < values.Length; i++)
            {
                // Empty or blank numbers are left out, so a contact with only a mobile number gets
                // a single entry of type MobileTelephoneNumber.
                if (values[i].IsNotNullOrWhitespace())
                    numbers.Add(new ContactPhoneNumber { NumberType = NumberTypes[i], NumberValue = values[i] });
            }

            return new Contact
            {
                FirstName = item.FirstName,
                LastName = item.LastName,
                CompanyName = item.CompanyName,
                FullName = item.FullName,
                Numbers = numbers,
                MapiEntryId = item.EntryID,
                MapiStoreId = item.Parent?.StoreID,
            };
        }

        /// <summary>The contacts of all folders; items that are not contacts are skipped.</summary>
        internal IEnumerable<Contact> ReadContacts(Func<bool> cancelled, Action<Office.Folder> folderStarted)
        {
            foreach (var folder in Folders)
            {
                if (cancelled())
                    yield break;
                folderStarted(folder);
                foreach (var item in folder.Items.OfType<Office.ContactItem>())
                {
                    if (cancelled())
                        yield break;
                    yield return ToContact(item);
                }
            }
        }
    }
}
