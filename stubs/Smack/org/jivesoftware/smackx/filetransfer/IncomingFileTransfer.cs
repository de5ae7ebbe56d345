// Stand-in for Smack's org.jivesoftware.smackx.filetransfer.IncomingFileTransfer: accepts an offered file with an
// in-band bytestream (XEP-0047) and writes the received data packets into a file.
using System;
using System.IO;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.filetransfer
{
    public class IncomingFileTransfer : FileTransfer
    {
        private readonly FileTransferRequest m_request;

        internal IncomingFileTransfer(FileTransferRequest request)
            : base(request.Connection, request.getRequestor(), request.getStreamID(), request.Size)
        {
            m_request = request;
        }

        public long getFileSize() => Size;

        public void recieveFile(java.io.File file)
        {
            if (getStatus() != Status.initial) throw new InvalidOperationException("Transfer already in progress");
            var path = file.getAbsolutePath();
            SetStatus(Status.negotiating_transfer);
            Start(() => Receive(path));
        }

        private static UnparsedIQ Next(Connection.Collector collector) =>
            collector.Next(ResponseTimeout) as UnparsedIQ ?? throw new java.lang.Exception("The in-band bytestream timed out.");

        private void Receive(string path)
        {
            using (var bytestream = Connection.CreateCollector(p => p is UnparsedIQ iq && iq.getType() == IQ.Type.SET && iq.Child?.Name.Namespace == IBB
                                                                     && (string)iq.Child.Attribute("sid") == StreamID && Jid.Bare(iq.getFrom()) == Jid.Bare(Peer)))
            {
                // Only in-band bytestreams are accepted here, unlike Smack, which can also take
                // SOCKS5 bytestreams (XEP-0065).
                var streamMethod = new XElement(FormNs + "field", new XAttribute("var", "stream-method"), new XElement(FormNs + "value", Namespaces.IBB));
                var accept = new XElement(SI + "si", new XElement(FeatureNs + "feature", new XElement(FormNs + "x", new XAttribute("type", "submit"), streamMethod)));
                Connection.sendPacket(UnparsedIQ.Reply(m_request.Offer, accept));
                SetStatus(Status.negotiating_stream);
                var open = Next(bytestream);
                if (open.Child.Name.LocalName != "open") throw new java.lang.Exception("The in-band bytestream was not opened.");
                Connection.sendPacket(UnparsedIQ.Reply(open));
                SetStatus(Status.negotiated);
                SetStatus(Status.in_progress);
                UnparsedIQ iq;
                using (var stream = File.Create(path))
                {
                    ushort expected = 0;
                    while ((iq = Next(bytestream)).Child.Name.LocalName != "close")
                    {
                        if (iq.Child.Name.LocalName != "data" || (string)iq.Child.Attribute("seq") != expected.ToString())
                        {
                            Connection.sendPacket(UnparsedIQ.Reply(iq, null, new XMPPError("cancel", "unexpected-request", null)));
                            throw new java.lang.Exception("In-band bytestream packet out of sequence.");
                        }
                        var data = Convert.FromBase64String(iq.Child.Value);
                        stream.Write(data, 0, data.Length);
                        Amount += data.Length;
                        expected++;
                        Connection.sendPacket(UnparsedIQ.Reply(iq));
                    }
                }
                Connection.sendPacket(UnparsedIQ.Reply(iq));
                SetStatus(Status.complete);
            }
        }
    }
}
