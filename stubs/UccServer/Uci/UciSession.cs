// Stand-in for the UC server's side of one UCI connection: login, subscriptions, and the request interfaces of the
// stubs/Uci client library, each answered from ServerState (the requests themselves are in *Requests.cs).
// UciSoftPhoneLicenseRequests is offered only to users holding the soft phone licence, which no user has until the
// message {"op":"softPhoneLicense","args":[true]} on a UCI connection of that user grants it ([false] takes it back).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using de.cyteren.integration.uci.java.v30.exceptions;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using de.cyteren.integration.uci.v30.client;
using Newtonsoft.Json.Linq;

namespace UccServer
{
    public partial class UciSession : UciCallRequests, UciCcbsCallRequests, UciConferenceCallRequests, UciVoicemailListRequests,
        UciFaxListRequests, UciFaxRequests, UciMonitorListRequests, UciCallListRequests, UciPhoneRequests, UciGroupRequests,
        UciFmcPhoneRequests, UciRedirectRequests
    {
        private readonly ServerState m_state;
        private readonly UciServer m_server;
        private readonly TcpClient m_client;
        private readonly StreamWriter m_writer;
        private readonly StreamReader m_reader;
        private readonly BlockingCollection<JObject> m_out = new BlockingCollection<JObject>();
        private readonly HashSet<string> m_subscribed = new HashSet<string>();

        internal User User { get; private set; }

        private Pbx Pbx { get { return m_state.Pbx; } }

        internal UciSession(ServerState state, UciServer server, TcpClient client)
        {
            m_state = state;
            m_server = server;
            m_client = client;
            m_reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            m_writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
        }

        internal void Start()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = "UCI session" }.Start();
            new Thread(() =>
            {
                try
                {
                    foreach (JObject message in m_out.GetConsumingEnumerable())
                        Wire.Write(m_writer, message);
                }
                catch (Exception)
                {
                    m_client.Close();
                }
            }) { IsBackground = true, Name = "UCI session writer" }.Start();
        }

        internal bool Subscribed(string iface)
        {
            lock (m_subscribed)
                return m_subscribed.Contains(iface);
        }

        internal void Send(JObject message)
        {
            if (!m_out.IsAddingCompleted)
                m_out.Add(message);
        }

        private void ReadLoop()
        {
            try
            {
                JObject message;
                while ((message = Wire.Read(m_reader)) != null)
                {
                    JObject reply = new JObject { ["re"] = message["id"] };
                    try
                    {
                        lock (m_state.Sync)
                            reply["result"] = Handle(message);
                    }
                    catch (Exception e)
                    {
                        Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        reply["error"] = inner.Message;
                        reply["type"] = inner.GetType().Name;
                        if (inner is UciIllegalAccessException refused && refused.Code != 0)
                            reply["code"] = refused.Code;
                        Console.WriteLine("UCI {0} {1}.{2}: {3}", User?.Login, message["iface"], message["method"] ?? message["op"], inner.Message);
                    }
                    Send(reply);
                }
            }
            catch (Exception)
            {
            }
            m_server.Remove(this);
            m_out.CompleteAdding();
            m_client.Close();
        }

        private JToken Handle(JObject message)
        {
            string op = (string)message["op"];
            string iface = (string)message["iface"];
            if (op == "login")
            {
                User user = m_state.CheckPassword((string)message["args"][0], (string)message["args"][1]);
                if (user == null)
                    throw new UciIllegalAccessException("wrong login or password");
                if (user.PasswordExpired)
                    throw new UciIllegalAccessException("The password has expired and must be changed.", 10006);
                User = user;
                Console.WriteLine("UCI login {0}", User.Login);
                // The login answer reports the server's version (the update server offers clients for it).
                return typeof(UciSession).Assembly.GetName().Version.ToString();
            }
            if (User == null)
                throw new UciIllegalAccessException("not logged in");
            switch (op)
            {
                case "providesRequests":
                    if (iface == nameof(UciSoftPhoneLicenseRequests))
                        return m_state.SoftPhoneLicensed.Contains(User);
                    return GetType().GetInterfaces().Any(i => i.Name == iface);
                case "providesEvents":
                    return Wire.Interface(Wire.EventsNamespace, iface) != null;
                case "subscribe":
                case "unsubscribe":
                    lock (m_subscribed)
                    {
                        if (op == "subscribe")
                            m_subscribed.Add(iface);
                        else
                            m_subscribed.Remove(iface);
                    }
                    return true;
                case "device":
                    if ((string)message["method"] != "answer")
                        throw new InvalidOperationException("unknown device action " + message["method"]);
                    Pbx.Answer(User, (string)message["args"][0]);
                    return true;
                case "softPhoneLicense":
                    if ((bool)message["args"][0])
                        m_state.SoftPhoneLicensed.Add(User);
                    else
                        m_state.SoftPhoneLicensed.Remove(User);
                    return true;
                case "call":
                    Type type = Wire.Interface(Wire.RequestsNamespace, iface);
                    MethodInfo method = Wire.Method(type, (string)message["method"]);
                    if (method == null || !type.IsAssignableFrom(GetType()))
                        throw new InvalidOperationException("unknown request " + iface + "." + message["method"]);
                    object result = method.Invoke(this, Wire.FromArgs(method, (JArray)message["args"]));
                    return result == null ? JValue.CreateNull() : JToken.FromObject(result, Wire.Serializer);
            }
            throw new InvalidOperationException("unknown operation " + op);
        }

        // ---- conversions from the server's records to UCI objects ----

        internal static java.util.ArrayList JList<T>(IEnumerable<T> items)
        {
            java.util.ArrayList list = new java.util.ArrayList();
            foreach (T item in items)
                list.add(item);
            return list;
        }

        internal static List<string> Strings(java.util.List list)
        {
            List<string> result = new List<string>();
            for (int i = 0; list != null && i < list.size(); i++)
                result.Add((string)list.get(i));
            return result;
        }

        internal static java.util.Date Date(DateTime utc) { return new java.util.Date(Pbx.ToMillis(utc)); }

        private static bool InRange(DateTime t, java.util.Date start, java.util.Date end)
        {
            long ms = Pbx.ToMillis(t);
            long from = start?.getTime() ?? long.MinValue, to = end?.getTime() ?? long.MaxValue;
            return from <= to ? ms >= from && ms <= to : ms >= to && ms <= from;
        }

        /// <summary>Sorts by key, then returns count entries from offset (count &lt;= 0: all) and the number matching.</summary>
        private static java.util.ArrayList Page<T>(List<T> items, Func<T, object> key, OrderDirection direction, int offset, int count, Func<T, object> convert)
        {
            IEnumerable<T> sorted = direction == OrderDirection.ASCENDING ? items.OrderBy(key) : items.OrderByDescending(key);
            sorted = sorted.Skip(Math.Max(0, offset));
            if (count > 0)
                sorted = sorted.Take(count);
            return JList(sorted.Select(convert));
        }

        internal static CallListEntry ToEntry(User u, CallListItem i)
        {
            return new CallListEntry(i.Id, Date(i.Start), i.Duration, i.Outgoing ? CallListEntryDirection.OUTBOUND : CallListEntryDirection.INBOUND,
                i.Connected ? CallListEntryResult.ANSWERED : CallListEntryResult.MISSED, i.Outgoing ? u.Number : i.Number,
                i.Outgoing ? i.Number : u.Number, i.Name ?? "", i.GroupId, null);
        }

        internal static VoicemailListEntry ToVoicemailEntry(User u, ListItem i)
        {
            Mailbox box = u.Mailboxes.FirstOrDefault(b => b.Id == i.MailboxId);
            return new VoicemailListEntry(i.Id, Date(i.Time), i.Duration, VoicemailFolder(i.Folder), i.Number, box?.Number ?? u.Number,
                i.Name ?? "", i.GroupId, i.MailboxId, box?.Name);
        }

        internal static FaxListEntry ToFaxEntry(User u, ListItem i)
        {
            return new FaxListEntry(i.Id, Date(i.Time), FaxFolder(i.Folder), i.Outgoing ? u.Number : i.Number, i.Outgoing ? i.Number : u.Number,
                i.Name ?? "", i.GroupId, i.Duration, false);
        }

        internal static MonitorListEntry ToMonitorEntry(User u, ListItem i)
        {
            return new MonitorListEntry(i.Id, Date(i.Time), Date(i.Time.AddSeconds(i.Duration)), i.Duration, i.Outgoing ? u.Number : i.Number,
                i.Outgoing ? i.Number : u.Number, i.Number, i.File);
        }

        internal static VoicemailListEntryFolder VoicemailFolder(string name)
        {
            return (VoicemailListEntryFolder)JavaEnumConverter.EnumConstant(typeof(VoicemailListEntryFolder), name ?? "INBOX") ?? VoicemailListEntryFolder.INBOX;
        }

        internal static FaxListEntryFolder FaxFolder(string name)
        {
            return (FaxListEntryFolder)JavaEnumConverter.EnumConstant(typeof(FaxListEntryFolder), name ?? "NEW") ?? FaxListEntryFolder.NEW;
        }
    }
}
