namespace UccAPI
{
    /// <summary>
    /// Where a phone number came from; decides how much the converter may change it.
    /// </summary>
    public enum UccPhoneNumberSource
    {
        IsFromUnknownSource,
        IsUserInput,
        IsUciCallerId,
        IsFromTapi,
        Clipboard,
        DragDrop,
        ClickToDial,
        CallToLink,
        CalltoUri,
        ContactListDirectory
    }
}
