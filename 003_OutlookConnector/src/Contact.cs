using System.Collections.Generic;

namespace OutlookConnector
{
    /// <summary>
    /// A person with phone numbers, read from an Outlook contact or from the client's address book.
    /// MapiEntryId/MapiStoreId name the Outlook item, AddressbookEntryId the address-book entry.
    /// </summary>
    public class Contact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string FullName { get; set; }
        public List<ContactPhoneNumber> Numbers { get; set; } = new List<ContactPhoneNumber>();
        public string MapiEntryId { get; set; }
        public string MapiStoreId { get; set; }
        public string AddressbookEntryId { get; set; }
        public string PicturePath { get; set; }
    }

    /// <summary>NumberType is the name of Outlook's number property, e.g. "MobileTelephoneNumber".</summary>
    public class ContactPhoneNumber
    {
        public string NumberValue { get; set; }
        public string NumberType { get; set; }
    }
}
