// Stand-in for Smack's org.jivesoftware.smackx.filetransfer.FileTransferRequest: a received file offer (XEP-0096)
// to accept or reject.
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx.filetransfer
{
    public class FileTransferRequest
    {
        private readonly XElement m_file;

        internal readonly Connection Connection;
        internal readonly UnparsedIQ Offer;
        internal readonly long Size;

        internal FileTransferRequest(Connection connection, UnparsedIQ offer)
        {
            Connection = connection;
            Offer = offer;
            m_file = offer.Child.Element(FileTransfer.FileNs + "file");
            long.TryParse((string)m_file?.Attribute("size"), out Size);
        }

        public string getFileName() => (string)m_file?.Attribute("name");

        public string getDescription() => (string)m_file?.Element(FileTransfer.FileNs + "desc");

        public string getStreamID() => (string)Offer.Child.Attribute("id");

        public string getRequestor() => Offer.getFrom();

        public IncomingFileTransfer accept() => new IncomingFileTransfer(this);

        public void reject() => Connection.sendPacket(UnparsedIQ.Reply(Offer, null, new XMPPError("cancel", "forbidden", "Offer Declined")));
    }
}
