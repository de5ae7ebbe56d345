// Stand-in for the UCI library's client proxy (de.cyteren.integration.uci.v30.client.UciProxy): connects over TCP to
// the UC server's UCI port (stubs/UccServer), logs the user in, forwards request interface calls and hands pushed
// events to the subscribed objects on one event thread, in the order the server sent them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using de.cyteren.integration.uci.java.v30.exceptions;
using Newtonsoft.Json.Linq;

namespace de.cyteren.integration.uci.v30.client
{
    public class UciProxy
    {
        private const int RequestTimeoutMs = 30000;

        private readonly TcpClient m_tcp;
        private readonly StreamReader m_reader;
        private readonly StreamWriter m_writer;
        private readonly ConcurrentDictionary<long, Pending> m_pending = new ConcurrentDictionary<long, Pending>();
        private readonly BlockingCollection<JObject> m_events = new BlockingCollection<JObject>();
        private readonly Dictionary<string, List<object>> m_subscribers = new Dictionary<string, List<object>>();
        private readonly Dictionary<Type, object> m_requests = new Dictionary<Type, object>();
        private long m_nextId;
        private volatile bool m_connected;
        private string m_serverVersion;

        /// <summary>Raised once when the connection to the server is lost or closed.</summary>
        public event EventHandler ConnectionClosed;

        /// <summary>Connects to host:port and logs in; throws UciIllegalAccessException on wrong credentials and
        /// SocketException when the server cannot be reached.</summary>
        public UciProxy(string host, int port, string loginId, string password)
        {
            m_tcp = new TcpClient(host, port);
            m_tcp.NoDelay = true;
            NetworkStream stream = m_tcp.GetStream();
            m_reader = new StreamReader(stream, new UTF8Encoding(false));
            m_writer = new StreamWriter(stream, new UTF8Encoding(false));
            m_connected = true;
            new Thread(ReadLoop) { IsBackground = true, Name = "UciProxy reader" }.Start();
            new Thread(EventLoop) { IsBackground = true, Name = "UciProxy events" }.Start();
            try
            {
                m_serverVersion = (string)Send(new JObject { ["op"] = "login", ["args"] = new JArray(loginId, password) }, true);
            }
            catch
            {
                close();
                throw;
            }
        }

        public bool isConnected() { return m_connected; }

        /// <summary>The version the server reported at login.</summary>
        public string getServerVersion() { return m_serverVersion; }

        public void close()
        {
            m_tcp.Close();
        }

        public bool providesRequests(Type requestInterface)
        {
            return (bool)Send(new JObject { ["op"] = "providesRequests", ["iface"] = requestInterface.Name }, true);
        }

        public bool providesEvents(Type eventInterface)
        {
            return (bool)Send(new JObject { ["op"] = "providesEvents", ["iface"] = eventInterface.Name }, true);
        }

        public object getRequests(Type requestInterface)
        {
            lock (m_requests)
            {
                object requests;
                if (!m_requests.TryGetValue(requestInterface, out requests))
                {
                    requests = new RequestForwarder(this, requestInterface).GetTransparentProxy();
                    m_requests[requestInterface] = requests;
                }
                return requests;
            }
        }

        public void subscribeEventsAsync(object subscriber, Type eventInterface)
        {
            lock (m_subscribers)
            {
                List<object> list;
                if (!m_subscribers.TryGetValue(eventInterface.Name, out list))
                    m_subscribers[eventInterface.Name] = list = new List<object>();
                if (!list.Contains(subscriber))
                    list.Add(subscriber);
            }
            Send(new JObject { ["op"] = "subscribe", ["iface"] = eventInterface.Name }, false);
        }

        public void unsubscibeEvents(object subscriber, Type eventInterface)
        {
            bool last = false;
            lock (m_subscribers)
            {
                List<object> list;
                if (m_subscribers.TryGetValue(eventInterface.Name, out list) && list.Remove(subscriber) && list.Count == 0)
                {
                    m_subscribers.Remove(eventInterface.Name);
                    last = true;
                }
            }
            if (last && m_connected)
                Send(new JObject { ["op"] = "unsubscribe", ["iface"] = eventInterface.Name }, false);
        }

        internal object Invoke(Type iface, MethodInfo method, object[] args)
        {
            JToken result = Send(new JObject { ["op"] = "call", ["iface"] = iface.Name, ["method"] = method.Name, ["args"] = Wire.ToArgs(method, args) }, true);
            return method.ReturnType == typeof(void) || result == null ? null : result.ToObject(method.ReturnType, Wire.Serializer);
        }

        private JToken Send(JObject message, bool wait)
        {
            if (!m_connected)
                throw new IOException("UCI connection closed");
            long id = Interlocked.Increment(ref m_nextId);
            message["id"] = id;
            Pending pending = wait ? new Pending() : null;
            if (wait)
                m_pending[id] = pending;
            try
            {
                Wire.Write(m_writer, message);
                if (!wait)
                    return null;
                if (!pending.Done.Wait(RequestTimeoutMs))
                    throw new TimeoutException("UCI request " + message["op"] + " " + message["method"] + " got no answer");
            }
            catch (Exception)
            {
                m_pending.TryRemove(id, out _);
                throw;
            }
            m_pending.TryRemove(id, out _);
            JObject reply = pending.Reply;
            if (reply == null)
                throw new IOException("UCI connection closed");
            if (reply["error"] != null)
            {
                if ((string)reply["type"] == nameof(UciIllegalAccessException))
                    throw new UciIllegalAccessException((string)reply["error"], (int?)reply["code"] ?? 0);
                throw new InvalidOperationException((string)reply["error"]);
            }
            return reply["result"];
        }

        private void ReadLoop()
        {
            try
            {
                JObject message;
                while ((message = Wire.Read(m_reader)) != null)
                {
                    if (message["ev"] != null)
                    {
                        m_events.Add(message);
                    }
                    else
                    {
                        Pending pending;
                        if (m_pending.TryGetValue((long)message["re"], out pending))
                        {
                            pending.Reply = message;
                            pending.Done.Set();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            m_connected = false;
            m_tcp.Close();
            foreach (Pending pending in m_pending.Values)
                pending.Done.Set();
            m_events.CompleteAdding();
            ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        private void EventLoop()
        {
            foreach (JObject message in m_events.GetConsumingEnumerable())
            {
                Type iface = Wire.Interface(Wire.EventsNamespace, (string)message["ev"]);
                MethodInfo method = Wire.Method(iface, (string)message["method"]);
                if (method == null)
                    continue;
                object[] args = Wire.FromArgs(method, (JArray)message["args"]);
                object[] subscribers;
                lock (m_subscribers)
                {
                    List<object> list;
                    subscribers = m_subscribers.TryGetValue(iface.Name, out list) ? list.ToArray() : new object[0];
                }
                foreach (object subscriber in subscribers)
                {
                    try
                    {
                        method.Invoke(subscriber, args);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private class Pending
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public JObject Reply;
        }

        /// <summary>The object getRequests hands out: every interface call becomes a server request.</summary>
        private class RequestForwarder : RealProxy
        {
            private readonly UciProxy m_proxy;
            private readonly Type m_iface;

            public RequestForwarder(UciProxy proxy, Type iface) : base(iface)
            {
                m_proxy = proxy;
                m_iface = iface;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                try
                {
                    object result = m_proxy.Invoke(m_iface, (MethodInfo)call.MethodBase, call.Args);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }
    }
}
