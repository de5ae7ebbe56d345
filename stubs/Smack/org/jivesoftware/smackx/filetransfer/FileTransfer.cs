// Stand-in for Smack's org.jivesoftware.smackx.filetransfer.FileTransfer: the state of one file transfer by stream
// initiation (XEP-0095, XEP-0096) over an in-band bytestream (XEP-0047). Status keeps Smack's order: 002 casts its
// ordinal() onto UccFileTransferResult.
using System;
using System.Threading;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.filetransfer
{
    public abstract class FileTransfer
    {
        public sealed class Status : java.lang.Enum
        {
            private Status(string name, int ordinal) : base(name, ordinal)
            {
            }

            public static readonly Status error = new Status("error", 0);
            public static readonly Status initial = new Status("initial", 1);
            public static readonly Status negotiating_transfer = new Status("negotiating_transfer", 2);
            public static readonly Status refused = new Status("refused", 3);
            public static readonly Status negotiating_stream = new Status("negotiating_stream", 4);
            public static readonly Status negotiated = new Status("negotiated", 5);
            public static readonly Status in_progress = new Status("in_progress", 6);
            public static readonly Status complete = new Status("complete", 7);
            public static readonly Status cancelled = new Status("cancelled", 8);
        }

        /// <summary>Milliseconds to wait for the peer's answer to an offer and between bytestream packets.</summary>
        internal const int ResponseTimeout = 60000;

        internal const int BlockSize = 4096;

        internal static readonly XNamespace SI = Namespaces.SI, FileNs = Namespaces.FileTransferProfile, FeatureNs = Namespaces.FeatureNeg,
                                            FormNs = Form.Ns, IBB = Namespaces.IBB;

        private volatile Status m_status = Status.initial;
        private long m_amount;

        internal readonly Connection Connection;
        internal readonly string Peer;
        internal readonly string StreamID;
        internal long Size;

        internal FileTransfer(Connection connection, string peer, string streamID, long size)
        {
            Connection = connection;
            Peer = peer;
            StreamID = streamID;
            Size = size;
        }

        internal long Amount
        {
            get => Interlocked.Read(ref m_amount);
            set => Interlocked.Exchange(ref m_amount, value);
        }

        public Status getStatus() => m_status;

        public bool isDone() => m_status == Status.error || m_status == Status.refused || m_status == Status.complete || m_status == Status.cancelled;

        /// <summary>Share of the file transferred, 0 to 1.</summary>
        public double getProgress() => Size > 0 ? Amount / (double)Size : 0;

        internal void SetStatus(Status status) => m_status = status;

        /// <summary>Runs the transfer on its own thread; a failure ends it with status error.</summary>
        internal void Start(Action work)
        {
            new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception)
                {
                    if (!isDone()) SetStatus(Status.error);
                }
            }) { IsBackground = true, Name = "File transfer " + StreamID }.Start();
        }
    }
}
