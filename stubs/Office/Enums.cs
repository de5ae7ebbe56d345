// Stands in for the enums of Microsoft.Office.Interop.Outlook that the Outlook connector uses
// (values as Outlook's object model numbers them).
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
        olWorkingElsewhere = 4,
    }

    public enum OlDefaultFolders
    {
        olFolderInbox = 6,
        olFolderCalendar = 9,
        olFolderContacts = 10,
    }

    public enum OlItemType
    {
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
    }
}
