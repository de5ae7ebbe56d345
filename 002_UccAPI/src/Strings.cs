namespace UccAPI
{
    /// <summary>
    /// Fixed texts of the API.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Version the API reports, e.g. in the auto-provisioning request; the same as in the chat
        /// client's XMPP resource.
        /// </summary>
        internal const string UccApiVersion = "6.6.0.232";
    }
}
