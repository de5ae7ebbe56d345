// Stand-in for the UC server's SIP registrar and the SIP side of its calls, for the soft phones (the stubs/UccSipPhone
// engine): one TCP connection per registered account on loopback (--sip-port), one message a line, fields split by tabs
// (the formats are listed at the top of stubs/UccSipPhone/UccSipUserAgent.cs).
//
// REGISTER user realm password: user is the soft phone's SIP user id (its phone id without "SIP/"), password the
// owner's soft-phone password (the one registerSipPhone set, else the owner's password from data.json); an owner
// without the soft phone licence (ServerState.SoftPhoneLicensed) gets 403 as for a wrong password. While
// registered, the Pbx (Uci/Pbx.cs) realises the calls of that phone here:
//  - a leg ringing on the soft phone is an INVITE to the agent (alerting); its ANSWER answers the leg as the device
//    message "answer" does, its BYE hangs the leg up as the UCI hangupCall does;
//  - a call placed with the soft phone first calls the soft phone (INVITE with auto answer) and dials the number once
//    the agent has answered; a switch to the soft phone alerts it with the call's id as uciCallIdSwitchPhone;
//  - a bound leg hung up, held (PARKED: the server keeps the call, the phone is free) or moved to another phone at the
//    server is a BYE to the agent; a talking leg without SIP call (resumed, joined to a room) calls the phone again
//    with auto answer; the held party's phone gets HOLD and RESUME; the agent's DTMF is played into the leg as UCI
//    playDtmf; its VIDEO goes on to the SIP call of the leg's peer, if that peer is on a soft phone too.
// Calls placed by the agent itself (agent INVITE) are not routed: they get BYE 501.
// Everything runs under state.Sync, as the Pbx does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using de.cyteren.integration.uci.java.v30.values;

namespace UccServer
{
    public partial class ServerState
    {
        /// <summary>The SIP registrar of the soft phones; null when not started.</summary>
        public SipRegistrar Sip;
    }

    public class SipRegistrar
    {
        private const int NormalClearing = 16;     // hangup cause sent with BYE

        private class Agent
        {
            public TcpClient Tcp;
            public readonly BlockingCollection<string> Out = new BlockingCollection<string>();
            public User User;
            public string PhoneId, Realm;

            public void Send(params string[] fields)
            {
                if (!Out.IsAddingCompleted)
                    Out.Add(string.Join("\t", fields.Select(f => (f ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '))));
            }
        }

        /// <summary>The SIP call of an agent that realises a leg.</summary>
        private class Binding
        {
            public string SipCallId;
            public Agent Agent;
            public Leg Leg;
            public bool Answered, Held;
            public Action Then;                // originate: what to do once the agent has answered
        }

        private readonly ServerState m_state;
        private readonly TcpListener m_listener;
        private readonly Dictionary<string, Agent> m_registered = new Dictionary<string, Agent>();
        private readonly Dictionary<string, Binding> m_calls = new Dictionary<string, Binding>();

        public SipRegistrar(ServerState state, int port)
        {
            m_state = state;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            state.Sip = this;
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Agent agent = new Agent { Tcp = m_listener.AcceptTcpClient() };
                    new Thread(() => Run(agent)) { IsBackground = true, Name = "SIP agent" }.Start();
                }
            }) { IsBackground = true, Name = "SIP accept" }.Start();
        }

        private void Run(Agent agent)
        {
            NetworkStream stream = agent.Tcp.GetStream();
            new Thread(() =>
            {
                try
                {
                    StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    foreach (string line in agent.Out.GetConsumingEnumerable())
                        writer.WriteLine(line);
                }
                catch (Exception)
                {
                    agent.Tcp.Close();
                }
            }) { IsBackground = true, Name = "SIP agent writer" }.Start();
            try
            {
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (m_state.Sync)
                    {
                        try
                        {
                            Handle(agent, line.Split('\t'));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("SIP {0} {1}: {2}", agent.PhoneId, line, e.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            lock (m_state.Sync)
                Unregister(agent);
            agent.Out.CompleteAdding();
            agent.Tcp.Close();
        }

        private void Handle(Agent agent, string[] f)
        {
            string Field(int i) => f.Length > i ? f[i] : "";
            if (f[0] == "REGISTER")
            {
                Unregister(agent);
                string phoneId = "SIP/" + Field(1);
                User user = m_state.Users.FirstOrDefault(u => u.Phones.Any(p => p.Soft && p.Id == phoneId));
                if (user == null)
                {
                    agent.Send("REGISTERED", "404", "Not Found");
                    return;
                }
                if (!m_state.SoftPhoneLicensed.Contains(user) || (user.SoftPhonePassword ?? user.Password) != Field(3))
                {
                    agent.Send("REGISTERED", "403", "Forbidden");
                    return;
                }
                Agent old;
                if (m_registered.TryGetValue(phoneId, out old))
                    Unregister(old);
                agent.User = user;
                agent.PhoneId = phoneId;
                agent.Realm = Field(2);
                m_registered[phoneId] = agent;
                agent.Send("REGISTERED", "200", "OK");
                Console.WriteLine("SIP registered {0} ({1})", phoneId, user.Login);
                return;
            }
            if (agent.User == null)
                return;
            if (f[0] == "UNREGISTER")
            {
                Unregister(agent);
                return;
            }
            if (f[0] == "INVITE")
            {
                agent.Send("BYE", Field(1), "501");
                return;
            }
            Binding b;
            if (!m_calls.TryGetValue(Field(1), out b) || b.Agent != agent)
                return;
            Pbx pbx = m_state.Pbx;
            switch (f[0])
            {
                case "ANSWER":
                    if (b.Answered)
                        break;
                    b.Answered = true;
                    if (b.Then != null)
                    {
                        Action then = b.Then;
                        b.Then = null;
                        try
                        {
                            then();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("SIP {0}: call {1} cannot go on: {2}", agent.PhoneId, b.Leg.Id, e.Message);
                            pbx.End(b.Leg);
                        }
                    }
                    else if (b.Leg.State == CallState.RINGING)
                    {
                        pbx.Answer(agent.User, b.Leg.Id);
                    }
                    break;
                case "BYE":
                    Drop(b);
                    pbx.End(b.Leg);
                    break;
                case "DTMF":
                    pbx.PlayDtmf(agent.User, b.Leg.Id, Field(2));
                    break;
                case "VIDEO":
                    Binding peer;
                    if (b.Leg.Peer?.SipCallId != null && m_calls.TryGetValue(b.Leg.Peer.SipCallId, out peer))
                        peer.Agent.Send("VIDEO", peer.SipCallId, Field(2), Field(3), Field(4));
                    break;
                // RINGING: the leg is already alerting at the server
            }
        }

        private void Unregister(Agent agent)
        {
            if (agent.PhoneId == null)
                return;
            Agent current;
            if (m_registered.TryGetValue(agent.PhoneId, out current) && current == agent)
                m_registered.Remove(agent.PhoneId);
            Console.WriteLine("SIP unregistered {0}", agent.PhoneId);
            agent.User = null;
            agent.PhoneId = null;
            // calls the phone left without BYE end with it
            foreach (Binding b in m_calls.Values.Where(c => c.Agent == agent).ToList())
            {
                Drop(b);
                m_state.Pbx.End(b.Leg);
            }
        }

        private void Drop(Binding b)
        {
            m_calls.Remove(b.SipCallId);
            if (b.Leg.SipCallId == b.SipCallId)
                b.Leg.SipCallId = null;
        }

        /// <summary>Calls the soft phone l is on, if it is registered and l has no SIP call yet; true when sent.</summary>
        private bool Invite(Leg l, bool autoAnswer, string switchPhoneId, Action then)
        {
            Agent agent;
            if (l.Owner == null || l.PhoneId == null || l.SipCallId != null || !m_registered.TryGetValue(l.PhoneId, out agent) || agent.User != l.Owner)
                return false;
            Binding b = new Binding { SipCallId = Guid.NewGuid().ToString("N") + "@" + agent.Realm, Agent = agent, Leg = l, Then = then };
            m_calls[b.SipCallId] = b;
            l.SipCallId = b.SipCallId;
            string from = string.Format("\"{0}\" <sip:{1}@{2}>", l.PeerName, l.PeerNumber, agent.Realm);
            agent.Send("INVITE", b.SipCallId, from, l.Id, switchPhoneId ?? "", autoAnswer ? "1" : "0", "");
            return true;
        }

        /// <summary>A call placed with a soft phone: the phone is called first (auto answer) and then goes on with
        /// dial. False when the leg's phone is no registered soft phone (the caller dials at once).</summary>
        internal bool Originate(Leg l, Action dial)
        {
            return Invite(l, true, null, dial);
        }

        /// <summary>The leg was switched to another phone: a registered soft phone is alerted for it.</summary>
        internal void SwitchPhone(Leg l)
        {
            Invite(l, false, l.Id, null);
        }

        /// <summary>Called by the Pbx on every change of a leg it pushes.</summary>
        internal void Follow(Leg l)
        {
            Binding b;
            if (l.SipCallId == null || !m_calls.TryGetValue(l.SipCallId, out b))
            {
                if (l.State == CallState.RINGING || Pbx.IsTalking(l))
                    Invite(l, l.State != CallState.RINGING, null, null);
            }
            else if (l.State == CallState.HANGUP || l.State == CallState.PARKED || l.PhoneId != b.Agent.PhoneId)
            {
                Drop(b);
                b.Agent.Send("BYE", b.SipCallId, b.Answered ? "200" : "487", NormalClearing.ToString());
            }
            if (l.State == CallState.HANGUP)
                return;
            foreach (Leg x in new[] { l, l.Peer })
            {
                if (x?.SipCallId == null || !m_calls.TryGetValue(x.SipCallId, out b) || !b.Answered)
                    continue;
                bool held = x.State == CallState.PARKED || x.Peer?.State == CallState.PARKED;
                if (held != b.Held)
                {
                    b.Held = held;
                    b.Agent.Send(held ? "HOLD" : "RESUME", b.SipCallId);
                }
            }
        }
    }
}
