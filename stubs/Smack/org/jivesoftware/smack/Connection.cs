// Stand-in for Smack's org.jivesoftware.smack.Connection: one XMPP client connection over TCP (RFC 6120): the XML
// stream, authentication (SASL PLAIN, or XEP-0078 when SASL is switched off), resource binding, session, sending
// stanzas, and handing received packets to collectors (waiting requests) and listeners (in arrival order, on one
// dispatch thread).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using org.jivesoftware.smack.filter;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smack
{
    public abstract class Connection
    {
        private const string StreamOpen = "<stream:stream xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'>";
        private const string SaslNs = "urn:ietf:params:xml:ns:xmpp-sasl";

        private sealed class Registration
        {
            public object Key;
            public Func<Packet, bool> Filter;
            public Action<Packet> Handler;
        }

        internal sealed class Collector : IDisposable
        {
            internal Func<Packet, bool> Filter;
            internal Connection Owner;
            /// <summary>
            /// This queue is unbounded. Smack's packet collectors hold a limited number of packets
            /// and drop the oldest one when full.
            /// </summary>
            internal readonly BlockingCollection<Packet> Queue = new BlockingCollection<Packet>();

            internal Packet Next(int timeout) => Queue.TryTake(out var packet, timeout) ? packet : null;

            public void Dispose()
            {
                lock (Owner.m_collectors) Owner.m_collectors.Remove(this);
            }
        }

        private readonly ConnectionConfiguration m_config;
        private readonly List<Registration> m_listeners = new List<Registration>();
        private readonly List<Collector> m_collectors = new List<Collector>();
        private readonly List<ConnectionListener> m_connectionListeners = new List<ConnectionListener>();
        private readonly BlockingCollection<XElement> m_streamElements = new BlockingCollection<XElement>();
        private readonly object m_writeLock = new object();
        private BlockingCollection<Packet> m_incoming;
        private TcpClient m_client;
        private Stream m_stream;
        private Timer m_keepAlive;
        private volatile bool m_connected;
        private volatile bool m_authenticated;
        private volatile bool m_closing;
        private string m_serviceName;
        private ChatManager m_chatManager;

        // Per-connection state of the smackx managers.
        internal smackx.ChatStateManager ChatStateManager;
        internal smackx.receipts.DeliveryReceiptManager DeliveryReceiptManager;
        internal bool FileTransferServiceEnabled;
        internal readonly List<smackx.muc.InvitationListener> InvitationListeners = new List<smackx.muc.InvitationListener>();

        /// <summary>The full JID bound at login.</summary>
        internal string User { get; private set; }

        protected Connection(ConnectionConfiguration config)
        {
            m_config = config;
            m_serviceName = config.Host;
        }

        public bool isConnected() => m_connected;

        public bool isAuthenticated() => m_authenticated;

        public string getServiceName() => m_serviceName;

        public ChatManager getChatManager()
        {
            lock (m_listeners) return m_chatManager ?? (m_chatManager = new ChatManager(this));
        }

        public void connect()
        {
            if (m_connected) return;
            // No STARTTLS negotiation happens here, so required security always fails and enabled
            // security connects in plain text. Smack negotiates TLS whenever the server offers it
            // and the mode is not disabled.
            if (m_config.Security == ConnectionConfiguration.SecurityMode.required) throw new java.lang.Exception("TLS is required but this client does not negotiate TLS.");
            try
            {
                m_client = new TcpClient(m_config.Host, m_config.Port);
                m_stream = m_client.GetStream();
            }
            catch (Exception ex)
            {
                throw new java.lang.Exception("Could not connect to " + m_config.Host + ":" + m_config.Port + ": " + ex.Message);
            }
            m_closing = false;
            m_connected = true;
            while (m_streamElements.TryTake(out _)) { }
            m_incoming = new BlockingCollection<Packet>();
            new Thread(ReadLoop) { IsBackground = true, Name = "XMPP reader" }.Start();
            var incoming = m_incoming;
            new Thread(() => DispatchLoop(incoming)) { IsBackground = true, Name = "XMPP listeners" }.Start();
            // connect returns as soon as its stream header is written, without waiting for the
            // server's reply, so a server that never answers shows up only as a timeout in login.
            // Smack's connect waits for the server's stream header and fails by itself when none
            // arrives.
            OpenStream();
        }

        private void OpenStream() =>
            Write("<stream:stream to='" + Packet.Escape(m_serviceName) + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");

        private XElement NextStreamElement(string name)
        {
            if (!m_streamElements.TryTake(out var element, SmackConfiguration.PacketReplyTimeout))
                throw new java.lang.Exception("No response from the server.");
            if (element.Name.LocalName == "error") throw new java.lang.Exception("Stream error: " + element.Elements().FirstOrDefault()?.Name.LocalName);
            if (name != null && element.Name.LocalName != name) throw new java.lang.Exception("Expected " + name + " but got " + element.Name.LocalName);
            return element;
        }

        public void login(string username, string password, string resource)
        {
            if (!m_connected) throw new InvalidOperationException("Not connected to server.");
            if (m_authenticated) throw new InvalidOperationException("Already logged in to server.");
            var features = NextStreamElement("features");
            if (m_config.SaslEnabled)
            {
                var mechanisms = features.Element(XName.Get("mechanisms", SaslNs))?.Elements().Select(e => e.Value) ?? Enumerable.Empty<string>();
                // PLAIN is the only SASL mechanism tried, and a server without it makes login
                // throw. Smack chooses among several mechanisms and falls back to jabber:iq:auth
                // when the server offers no usable SASL mechanism.
                if (!mechanisms.Contains("PLAIN")) throw new java.lang.Exception("SASL authentication failed: the server does not offer PLAIN.");
                var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + username + "\0" + password));
                Write("<auth xmlns='" + SaslNs + "' mechanism='PLAIN'>" + credentials + "</auth>");
                var outcome = NextStreamElement(null);
                if (outcome.Name.LocalName != "success")
                    throw new java.lang.Exception("SASL authentication PLAIN failed: " + outcome.Elements().FirstOrDefault()?.Name.LocalName);
                OpenStream();
                features = NextStreamElement("features");
                const string bindNs = "urn:ietf:params:xml:ns:xmpp-bind";
                var bind = new XElement(XName.Get("bind", bindNs), new XElement(XName.Get("resource", bindNs), resource));
                var bound = (UnparsedIQ)Request(new UnparsedIQ(bind, IQ.Type.SET));
                User = (string)bound.Child?.Element(XName.Get("jid", bindNs)) ?? username + "@" + m_serviceName + "/" + resource;
                const string sessionNs = "urn:ietf:params:xml:ns:xmpp-session";
                if (features.Element(XName.Get("session", sessionNs)) != null)
                {
                    Request(new UnparsedIQ(new XElement(XName.Get("session", sessionNs)), IQ.Type.SET));
                }
            }
            else
            {
                const string authNs = "jabber:iq:auth";
                var query = new XElement(XName.Get("query", authNs), new XElement(XName.Get("username", authNs), username),
                                         new XElement(XName.Get("password", authNs), password), new XElement(XName.Get("resource", authNs), resource));
                Request(new UnparsedIQ(query, IQ.Type.SET));
                User = username + "@" + m_serviceName + "/" + resource;
            }
            m_authenticated = true;
            // Initial presence is always sent and no roster is requested. Smack sends it only
            // while the configuration's send-presence flag is on, which is the default, and loads
            // the roster at login by default.
            sendPacket(new Presence(Presence.Type.available));
            var interval = SmackConfiguration.KeepAliveInterval;
            if (interval > 0) m_keepAlive = new Timer(_ => { try { Write(" "); } catch (Exception) { } }, null, interval, interval);
        }

        public void disconnect()
        {
            disconnect(new Presence(Presence.Type.unavailable));
        }

        /// <summary>Closes the stream after the given unavailable presence.</summary>
        public void disconnect(Presence unavailablePresence)
        {
            if (!m_connected) return;
            m_closing = true;
            try
            {
                Write(unavailablePresence.toXML() + "</stream:stream>");
            }
            catch (Exception)
            {
            }
            Shutdown();
            foreach (var listener in ListenerList.Snapshot(m_connectionListeners)) listener.connectionClosed();
        }

        private void Shutdown()
        {
            m_connected = false;
            m_authenticated = false;
            m_keepAlive?.Dispose();
            m_keepAlive = null;
            m_incoming?.CompleteAdding();
            try { m_client?.Close(); } catch (Exception) { }
        }

        public void sendPacket(Packet packet)
        {
            if (!m_connected) throw new InvalidOperationException("Not connected to server.");
            Write(packet.toXML());
        }

        private void Write(string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            lock (m_writeLock)
            {
                m_stream.Write(bytes, 0, bytes.Length);
                m_stream.Flush();
            }
        }

        public void addConnectionListener(ConnectionListener listener) => ListenerList.Add(m_connectionListeners, listener);

        public void removeConnectionListener(ConnectionListener listener) => ListenerList.Remove(m_connectionListeners, listener);

        public void addPacketListener(PacketListener listener, PacketFilter filter) =>
            AddHandler(listener, p => filter == null || filter.accept(p), listener.processPacket);

        public void removePacketListener(PacketListener listener) => RemoveHandler(listener);

        /// <summary>Registers a handler run on the dispatch thread for every received packet the filter accepts.</summary>
        internal void AddHandler(object key, Func<Packet, bool> filter, Action<Packet> handler)
        {
            lock (m_listeners) m_listeners.Add(new Registration { Key = key, Filter = filter, Handler = handler });
        }

        internal void RemoveHandler(object key)
        {
            lock (m_listeners) m_listeners.RemoveAll(r => r.Key == key);
        }

        /// <summary>Collects received packets the filter accepts, on the reader thread, for a waiting request.</summary>
        internal Collector CreateCollector(Func<Packet, bool> filter)
        {
            var collector = new Collector { Filter = filter, Owner = this };
            lock (m_collectors) m_collectors.Add(collector);
            return collector;
        }

        internal Packet SendAndWait(Packet packet, Func<Packet, bool> filter, int timeout)
        {
            using (var collector = CreateCollector(filter))
            {
                sendPacket(packet);
                return collector.Next(timeout);
            }
        }

        /// <summary>Sends an IQ and returns its result or error reply, or null when none comes in time.</summary>
        internal IQ AwaitReply(IQ iq, int timeout)
        {
            var id = iq.getPacketID();
            return (IQ)SendAndWait(iq, p => p is IQ r && r.getPacketID() == id && (r.getType() == IQ.Type.RESULT || r.getType() == IQ.Type.ERROR), timeout);
        }

        /// <summary>Sends an IQ and returns its result; throws on an error reply or when none comes in time.</summary>
        internal IQ Request(IQ iq, int timeout = SmackConfiguration.PacketReplyTimeout)
        {
            var reply = AwaitReply(iq, timeout);
            if (reply == null) throw new java.lang.Exception("No response from the server.");
            if (reply.getType() == IQ.Type.ERROR) throw new java.lang.Exception("Error reply: " + reply.getError());
            return reply;
        }

        private void DispatchLoop(BlockingCollection<Packet> incoming)
        {
            foreach (var packet in incoming.GetConsumingEnumerable())
            {
                List<Registration> registrations;
                lock (m_listeners) registrations = m_listeners.ToList();
                foreach (var registration in registrations)
                {
                    try
                    {
                        if (registration.Filter(packet)) registration.Handler(packet);
                    }
                    catch (Exception)
                    {
                        // A failing listener must not stop the others.
                    }
                }
            }
        }

        private void OnStanza(string xml)
        {
            var element = XElement.Parse(StreamOpen + xml + "</stream:stream>").Elements().First();
            if (element.Name.NamespaceName != "jabber:client")
            {
                m_streamElements.Add(element);
                return;
            }
            Packet packet;
            try
            {
                packet = PacketParser.Parse(element);
            }
            catch (Exception)
            {
                return;
            }
            if (packet == null) return;
            lock (m_collectors)
            {
                foreach (var collector in m_collectors.Where(c => c.Filter(packet))) collector.Queue.Add(packet);
            }
            try { m_incoming.Add(packet); } catch (InvalidOperationException) { }
        }

        /// <summary>Splits the incoming byte stream into stream headers and top-level elements.</summary>
        private void ReadLoop()
        {
            var decoder = new UTF8Encoding(false).GetDecoder();
            var bytes = new byte[8192];
            var chars = new char[8192];
            var buffer = new StringBuilder();
            int scan = 0, depth = 0, start = -1;
            string error = null;
            try
            {
                while (true)
                {
                    var read = m_stream.Read(bytes, 0, bytes.Length);
                    if (read <= 0) break;
                    buffer.Append(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0));
                    while (true)
                    {
                        var open = IndexOf(buffer, '<', scan);
                        if (open < 0 || open + 1 >= buffer.Length) break;
                        var close = TagEnd(buffer, open);
                        if (close < 0) break;
                        scan = close + 1;
                        var kind = buffer[open + 1];
                        if (kind == '?' || kind == '!') continue;
                        var isEnd = kind == '/';
                        var isEmpty = buffer[close - 1] == '/';
                        var name = TagName(buffer, open + (isEnd ? 2 : 1));
                        if (name == "stream:stream")
                        {
                            if (isEnd) throw new EndOfStreamException("The server closed the stream.");
                            var header = XElement.Parse(buffer.ToString(open, scan - open) + "</stream:stream>");
                            m_serviceName = (string)header.Attribute("from") ?? m_serviceName;
                            depth = 1;
                        }
                        else
                        {
                            if (depth == 1 && !isEnd) start = open;
                            if (isEnd) depth--;
                            else if (!isEmpty) depth++;
                            if (depth != 1 || start < 0) continue;
                            var xml = buffer.ToString(start, scan - start);
                            start = -1;
                            OnStanza(xml);
                        }
                        buffer.Remove(0, scan);
                        scan = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            if (m_closing) return;
            var wasConnected = m_connected;
            Shutdown();
            m_streamElements.Add(new XElement("error"));
            if (!wasConnected) return;
            var exception = new java.lang.Exception(error ?? "The server closed the connection.");
            // Only connectionClosedOnError is raised here. Nothing in this stub reconnects or
            // calls reconnectingIn, reconnectionSuccessful or reconnectionFailed. In Smack, the
            // ReconnectionManager is active while reconnection is allowed, which is the default;
            // it retries and reports through those methods.
            foreach (var listener in ListenerList.Snapshot(m_connectionListeners)) listener.connectionClosedOnError(exception);
        }

        private static int IndexOf(StringBuilder buffer, char c, int from)
        {
            for (var i = from; i < buffer.Length; i++) if (buffer[i] == c) return i;
            return -1;
        }

        private static int TagEnd(StringBuilder buffer, int open)
        {
            var quote = '\0';
            for (var i = open + 1; i < buffer.Length; i++)
            {
                var c = buffer[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '"' || c == '\'') quote = c;
                else if (c == '>') return i;
            }
            return -1;
        }

        private static string TagName(StringBuilder buffer, int from)
        {
            var end = from;
            while (end < buffer.Length && !char.IsWhiteSpace(buffer[end]) && buffer[end] != '>' && buffer[end] != '/') end++;
            return buffer.ToString(from, end - from);
        }
    }
}
