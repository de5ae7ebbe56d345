/*
 * Turns a call list entry into a read-only row: the number to redial, a display name that falls
 * back to that number when the entry has none, and the group-call flag.
 */
using UccWrapper.UccServiceReference;

namespace OutlookConnector.ViewModels
{
    /// <summary>One entry of the call history; clicking it dials CalledNumber again.</summary>
    public class OutlookCallHistoryViewModel : ViewModelBase
    {
        public OutlookCallHistoryViewModel(UccCallListEntry entry)
        {
            CalledNumber = entry.PhoneNumber;
            Name = string.IsNullOrEmpty(entry.Name) ? entry.PhoneNumber : entry.Name;
            IsGroupCall = entry.IsGroupCall;
        }

        public string Name { get; }
        public string CalledNumber { get; }
        public bool IsGroupCall { get; }
    }
}
