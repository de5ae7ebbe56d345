/*
 * Gets each new selection from ExplorerSelectionObserver, turns every selected contact item into a
 * Contact through MapiFolderCache.ToContact, and hands the list to ContactsSelected subscribers.
 * Nothing arrives until the base class's StartObserving has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    /// <summary>Raises ContactsSelected with the selected Outlook contacts, or null when none is selected.</summary>
    public class ContactController : ExplorerSelectionObserver
    {
        public ContactController(Office.Application application) : base(application)
        {
        }

        public event Action<List<Contact>> ContactsSelected;

        protected override void OnSelectionChanged(List<object> selectedItems)
        {
            var contacts = selectedItems.OfType<Office.ContactItem>().Select(MapiFolderCache.ToContact).ToList();
            // An empty list becomes null, as with a selection of mails only.
            ContactsSelected?.Invoke(contacts.Count == 0 ? null : contacts);
        }
    }
}
