// Stand-in for Smack's org.jivesoftware.smackx.filetransfer.FileTransferManager, FileTransferListener and
// FileTransferNegotiator: creates outgoing transfers and hands received file offers (XEP-0096) to the listeners.
// Only in-band bytestreams are implemented, so offers name IBB alone whatever IBB_ONLY says.
using System.Collections.Generic;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.filetransfer
{
    public interface FileTransferListener
    {
        void fileTransferRequest(FileTransferRequest request);
    }

    public class FileTransferNegotiator
    {
        public static bool IBB_ONLY;

        /// <summary>While disabled, file offers are answered with service-unavailable.</summary>
        public static void setServiceEnabled(Connection connection, bool enabled) => connection.FileTransferServiceEnabled = enabled;
    }

    public class FileTransferManager
    {
        private readonly Connection m_connection;
        private readonly List<FileTransferListener> m_listeners = new List<FileTransferListener>();

        public FileTransferManager(Connection connection)
        {
            m_connection = connection;
            connection.AddHandler(this, p => p is UnparsedIQ iq && iq.getType() == IQ.Type.SET && iq.Child?.Name == FileTransfer.SI + "si"
                                             && (string)iq.Child.Attribute("profile") == Namespaces.FileTransferProfile, p => OnOffer((UnparsedIQ)p));
        }

        public void addFileTransferListener(FileTransferListener listener) => ListenerList.Add(m_listeners, listener);

        public void removeFileTransferListener(FileTransferListener listener) => ListenerList.Remove(m_listeners, listener);

        public OutgoingFileTransfer createOutgoingFileTransfer(string userID)
        {
            // Rejects only null and empty IDs, while Smack also throws when the ID is not a full
            // JID with a resource part.
            if (string.IsNullOrEmpty(userID)) throw new System.ArgumentException("userID was null");
            return new OutgoingFileTransfer(m_connection, userID);
        }

        private void OnOffer(UnparsedIQ offer)
        {
            var listeners = ListenerList.Snapshot(m_listeners);
            if (!m_connection.FileTransferServiceEnabled || listeners.Count == 0)
            {
                m_connection.sendPacket(UnparsedIQ.Reply(offer, null, new XMPPError("cancel", "service-unavailable", null)));
                return;
            }
            var request = new FileTransferRequest(m_connection, offer);
            foreach (var listener in listeners) listener.fileTransferRequest(request);
        }
    }
}
