/*
 * Each folder's list is guarded by a lock, and events are raised only after the lock is released.
 * Contains decides whether a save counts as an add or a change, deleting an item that is not in
 * the list raises nothing, and enumeration walks a copy of the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// Stands in for Microsoft.Office.Interop.Outlook's Folder (MAPIFolder) and Items: a folder's items
// in memory. Items.Add makes an unsaved item of the folder; its Save puts it in (ItemAdd) or tells
// a change (ItemChange); its Delete takes it out (ItemRemove), as Outlook raises these events.
namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();

    public class Folder
    {
        internal Folder(string name, string entryId, string storeId)
        {
            Name = name;
            EntryID = entryId;
            StoreID = storeId;
            Items = new Items(this);
        }

        public string Name { get; }

        public string EntryID { get; }

        public string StoreID { get; }

        public Items Items { get; }
    }

    public class Items : IEnumerable
    {
        private readonly Folder m_folder;
        private readonly List<OutlookItem> m_items = new List<OutlookItem>();

        internal Items(Folder folder)
        {
            m_folder = folder;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;
        public event ItemsEvents_ItemChangeEventHandler ItemChange;
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        public int Count
        {
            get
            {
                lock (m_items)
                {
                    return m_items.Count;
                }
            }
        }

        public object Add(object type)
        {
            switch ((OlItemType)type)
            {
                case OlItemType.olContactItem:
                    return new ContactItem(this);
                case OlItemType.olAppointmentItem:
                    return new AppointmentItem(this);
                default:
                    return new MailItem(this);
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (m_items)
            {
                return new List<OutlookItem>(m_items).GetEnumerator();
            }
        }

        internal void Save(OutlookItem item)
        {
            bool added;
            lock (m_items)
            {
                added = !m_items.Contains(item);
                if (added)
                {
                    m_items.Add(item);
                }
            }
            if (added)
            {
                ItemAdd?.Invoke(item);
            }
            else
            {
                ItemChange?.Invoke(item);
            }
        }

        internal void Delete(OutlookItem item)
        {
            bool removed;
            lock (m_items)
            {
                removed = m_items.Remove(item);
            }
            if (removed)
            {
                ItemRemove?.Invoke();
            }
        }

        internal Folder Folder => m_folder;
    }
}
