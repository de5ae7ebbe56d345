namespace OutlookConnector.ViewModels
{
    /// <summary>A number found in the selected e-mail. CallCommand dials it.</summary>
    public class SimplePhoneNumberViewModel : ViewModelBase
    {
        private RelayCommand m_callCommand;

        public MainControlViewModel MainControlViewModel { get; set; }
        public string Number { get; set; }

        public RelayCommand CallCommand
        {
            get { return m_callCommand ?? (m_callCommand = new RelayCommand(_ => MainControlViewModel.PlaceCall(Number))); }
        }
    }
}
