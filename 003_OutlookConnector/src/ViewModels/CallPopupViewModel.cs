/*
 * Holds the caller data that the popup binds to. Each of the four shown properties calls
 * ViewModelBase's NotifyPropertyChanged on every set, even when the value is the same, so a lookup
 * that finishes after the popup opens still updates its text.
 */
namespace OutlookConnector.ViewModels
{
    /// <summary>What the incoming-call popup shows; the contact lookup fills it in after it is opened.</summary>
    public class CallPopupViewModel : ViewModelBase
    {
        private string m_fullName;
        private string m_number;
        private string m_companyName;
        private string m_picturePath;

        public string FullName { get { return m_fullName; } set { m_fullName = value; NotifyPropertyChanged(() => FullName); } }
        public string Number { get { return m_number; } set { m_number = value; NotifyPropertyChanged(() => Number); } }
        public string CompanyName { get { return m_companyName; } set { m_companyName = value; NotifyPropertyChanged(() => CompanyName); } }
        public string PicturePath { get { return m_picturePath; } set { m_picturePath = value; NotifyPropertyChanged(() => PicturePath); } }

        /// <summary>
        /// These ids identify the contact that was found and send no notification, so bindings do
        /// not follow later changes to them.
        /// </summary>
        public string MapiEntryId { get; set; }
        public string MapiStoreId { get; set; }
        public string AddressbookEntryId { get; set; }
    }
}
