namespace OutlookConnector.ViewModels
{
    /// <summary>A number of the selected contact; NumberName is Outlook's number type. CallCommand dials it.</summary>
    public class PhoneNumberViewModel : SimplePhoneNumberViewModel
    {
        public ContactViewModel ContactViewModel { get; set; }
        public string NumberName { get; set; }
    }
}
