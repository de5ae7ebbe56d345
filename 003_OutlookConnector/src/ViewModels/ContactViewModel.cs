using System.Collections.ObjectModel;

namespace OutlookConnector.ViewModels
{
    /// <summary>The contact selected in Outlook with its numbers; hidden when nothing with numbers is selected.</summary>
    public class ContactViewModel : ViewModelBase
    {
        private ObservableCollection<PhoneNumberViewModel> m_numbers = new ObservableCollection<PhoneNumberViewModel>();

        public string FullName { get; set; }
        public bool IsVisible { get; set; }
        public MainControlViewModel MainControlViewModel { get; set; }

        public ObservableCollection<PhoneNumberViewModel> Numbers
        {
            get { return m_numbers; }
            set { m_numbers = value; NotifyPropertyChanged(() => Numbers); }
        }
    }
}
