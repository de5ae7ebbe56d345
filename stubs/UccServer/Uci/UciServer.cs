// Stand-in for the UC server's UCI endpoint: accepts the stubs/Uci client library's connections on loopback (protocol in
// stubs/Uci/client/Wire.cs), one UciSession per connection, and pushes events to the sessions of a user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.v30.client;
using Newtonsoft.Json.Linq;

namespace UccServer
{
    public class UciServer
    {
        private readonly ServerState m_state;
        private readonly TcpListener m_listener;
        private readonly List<UciSession> m_sessions = new List<UciSession>();

        public UciServer(ServerState state, int port)
        {
            m_state = state;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            state.Pbx = new Pbx(state, this);
            state.Changed += OnStateChanged;
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    UciSession session = new UciSession(m_state, this, client);
                    lock (m_sessions)
                        m_sessions.Add(session);
                    session.Start();
                }
            }) { IsBackground = true, Name = "UCI accept" }.Start();
        }

        internal void Remove(UciSession session)
        {
            lock (m_sessions)
                m_sessions.Remove(session);
        }

        /// <summary>An object of event interface T whose calls go to every session of user that subscribed to T
        /// (except the session given).</summary>
        internal T Events<T>(User user, UciSession except = null)
        {
            return (T)new Broadcaster(this, typeof(T), user, except).GetTransparentProxy();
        }

        private void OnStateChanged(User user, string topic)
        {
            lock (m_state.Sync)
            {
                foreach (User u in user != null ? new List<User> { user } : m_state.Users)
                {
                    switch (topic)
                    {
                        case Topics.FmcPhones:
                            Events<UciFmcPhoneEvents>(u).fmcPhonesChangedEvent(UciSession.FmcPhones(u));
                            break;
                        case Topics.Groups:
                            Events<UciGroupEvents>(u).groupSettingsChanged(UciSession.GroupSettings(m_state, u));
                            break;
                        case Topics.Phones:
                            Events<UciPhoneEvents>(u).phonesChangedEvent(UciSession.JList(u.Phones.Select(p => p.Id)));
                            Events<UciPhoneEvents>(u).primaryPhoneChangedEvent(u.PrimaryPhoneId);
                            break;
                    }
                }
            }
        }

        private class Broadcaster : RealProxy
        {
            private readonly UciServer m_server;
            private readonly Type m_iface;
            private readonly User m_user;
            private readonly UciSession m_except;

            public Broadcaster(UciServer server, Type iface, User user, UciSession except) : base(iface)
            {
                m_server = server;
                m_iface = iface;
                m_user = user;
                m_except = except;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                System.Reflection.MethodInfo method = (System.Reflection.MethodInfo)call.MethodBase;
                JObject message = null;
                List<UciSession> sessions;
                lock (m_server.m_sessions)
                    sessions = m_server.m_sessions.Where(s => s.User == m_user && s != m_except && s.Subscribed(m_iface.Name)).ToList();
                foreach (UciSession session in sessions)
                {
                    message = message ?? new JObject { ["ev"] = m_iface.Name, ["method"] = method.Name, ["args"] = Wire.ToArgs(method, call.Args) };
                    session.Send(message);
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
