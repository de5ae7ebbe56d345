namespace UccAPI
{
    /// <summary>
    /// A file waiting in the chat client's send queue.
    /// </summary>
    internal class UccFileTransmitInfo
    {
        internal UccFileTransmitInfo(string recipient, string localFileFullPath, string description, bool deleteTempFile)
        {
            Recipient = recipient;
            LocalFileFullPath = localFileFullPath;
            Description = description;
            DeleteTempFile = deleteTempFile;
        }

        /// <summary>Full JabberID (with resource) of the receiver.</summary>
        internal string Recipient { get; }
        internal string LocalFileFullPath { get; }
        internal string Description { get; }
        /// <summary>Delete the file once it was sent.</summary>
        internal bool DeleteTempFile { get; }
    }
}
