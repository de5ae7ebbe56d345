/*
 * Each item gets a fresh GUID EntryID when it is created, before any Save, whereas Outlook assigns
 * an EntryID only once the item is saved; Save and Delete hand the item to the Items that created
 * it.
 */
using System;

// Stands in for Microsoft.Office.Interop.Outlook's ContactItem, AppointmentItem and MailItem: the
// properties the Outlook connector reads, kept in memory; Save and Delete act on the item's folder.
namespace Microsoft.Office.Interop.Outlook
{
    public abstract class OutlookItem
    {
        private readonly Items m_items;

        internal OutlookItem(Items items)
        {
            m_items = items;
            EntryID = Guid.NewGuid().ToString("N");
        }

        public string EntryID { get; }

        public Folder Parent => m_items.Folder;

        public void Save()
        {
            m_items.Save(this);
        }

        public void Delete()
        {
            m_items.Delete(this);
        }
    }

    public class ContactItem : OutlookItem
    {
        internal ContactItem(Items items) : base(items)
        {
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }

        /// <summary>As Outlook: "First Last" unless set.</summary>
        public string FullName
        {
            get { return m_fullName ?? (FirstName + " " + LastName).Trim(); }
            set { m_fullName = value; }
        }
        private string m_fullName;

        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
    }

    public class AppointmentItem : OutlookItem
    {
        internal AppointmentItem(Items items) : base(items)
        {
        }

        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public OlBusyStatus BusyStatus { get; set; } = OlBusyStatus.olBusy;
    }

    public class MailItem : OutlookItem
    {
        internal MailItem(Items items) : base(items)
        {
        }

        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
