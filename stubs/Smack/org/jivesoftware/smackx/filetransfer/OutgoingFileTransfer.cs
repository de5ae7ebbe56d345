// Stand-in for Smack's org.jivesoftware.smackx.filetransfer.OutgoingFileTransfer: offers a file (XEP-0096) with
// in-band bytestreams as the only stream method, then sends it in IQ data packets (XEP-0047).
using System;
using System.IO;
using System.Xml.Linq;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.filetransfer
{
    public class OutgoingFileTransfer : FileTransfer
    {
        internal OutgoingFileTransfer(smack.Connection connection, string userID) : base(connection, userID, "jsi_" + Packet.NextID(), 0)
        {
        }

        public long getAmountWritten() => Amount;

        public void sendFile(java.io.File file, string description)
        {
            if (getStatus() != Status.initial) throw new InvalidOperationException("Transfer already in progress");
            var info = new FileInfo(file.getAbsolutePath());
            if (!info.Exists) throw new ArgumentException("Could not read file " + info.FullName);
            Size = info.Length;
            SetStatus(Status.negotiating_transfer);
            Start(() => Send(info, description));
        }

        private void Send(FileInfo info, string description)
        {
            // Unlike Smack, which also offers SOCKS5 bytestreams (XEP-0065), this stub offers no
            // other stream method.
            var streamMethod = new XElement(FormNs + "field", new XAttribute("var", "stream-method"), new XAttribute("type", "list-single"),
                                            new XElement(FormNs + "option", new XElement(FormNs + "value", Namespaces.IBB)));
            var si = new XElement(SI + "si", new XAttribute("id", StreamID), new XAttribute("mime-type", "application/octet-stream"),
                                  new XAttribute("profile", Namespaces.FileTransferProfile),
                                  new XElement(FileNs + "file", new XAttribute("name", info.Name), new XAttribute("size", Size),
                                               description == null ? null : new XElement(FileNs + "desc", description)),
                                  new XElement(FeatureNs + "feature", new XElement(FormNs + "x", new XAttribute("type", "form"), streamMethod)));
            var answer = Connection.AwaitReply(new UnparsedIQ(si, IQ.Type.SET, Peer), ResponseTimeout);
            if (answer == null || answer.getType() == IQ.Type.ERROR)
            {
                SetStatus(answer?.getError()?.getCode() == 403 ? Status.refused : Status.error);
                return;
            }
            SetStatus(Status.negotiating_stream);
            Connection.Request(new UnparsedIQ(new XElement(IBB + "open", new XAttribute("block-size", BlockSize), new XAttribute("sid", StreamID),
                                                           new XAttribute("stanza", "iq")), IQ.Type.SET, Peer), ResponseTimeout);
            SetStatus(Status.negotiated);
            SetStatus(Status.in_progress);
            using (var stream = info.OpenRead())
            {
                var block = new byte[BlockSize];
                ushort sequence = 0;
                int read;
                while ((read = stream.Read(block, 0, block.Length)) > 0)
                {
                    var data = new XElement(IBB + "data", new XAttribute("seq", sequence++), new XAttribute("sid", StreamID), Convert.ToBase64String(block, 0, read));
                    Connection.Request(new UnparsedIQ(data, IQ.Type.SET, Peer), ResponseTimeout);
                    Amount += read;
                }
            }
            Connection.Request(new UnparsedIQ(new XElement(IBB + "close", new XAttribute("sid", StreamID)), IQ.Type.SET, Peer), ResponseTimeout);
            SetStatus(Status.complete);
        }
    }
}
