// Stand-in for the Sennheiser SDK process (SenncomSDK.exe) that the client's SennheiserDeviceWrapper
// finds and talks to: XML messages over a loopback TCP socket.
// On start it listens on a free loopback port, writes that port as <PortNumber> into
// <LocalApplicationData>/Sennheiser/SDKCore/Config.dat and sets HKLM\SOFTWARE\CYTEREN\UC_CLIENT
// InstalledSennheiserSDK to 1 (Mono's file registry); "quit" removes the file and sets the value to 0.
// The client finds the SDK by its process name, which under Mono is the runtime's file name: so the
// program first runs itself again, in the same process, under a link to the runtime named SenncomSDK.
// One headset is plugged in at start ("--no-headset" starts without). Lines on standard input act as
// the user on the headset: plug, unplug, accept, reject, end, offhook, onhook, quit.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Microsoft.Win32;

namespace SennheiserSdk
{
    /// <summary>
    /// A listener thread accepts loopback connections and starts a reader thread for each, but only
    /// the newest socket is served: Serve closes the previous one, and messages still arriving on
    /// an older socket are parsed but not answered. Requests (through Answer) and console actions
    /// (through Press) both run under s_lock and share the soft phone id and call ids, so replies
    /// and events leave through SendText in one order. Events reach the client only after
    /// ReqEstablishConnection has handed out an SFID.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Every headset event carries this fixed name, type and path, whereas a real SDK reports
        /// the device that is actually plugged in.
        /// </summary>
        private const string HeadsetName = "Headset";
        private const string HeadsetType = "USB";
        private const string HeadsetPath = @"\\?\usb#vid_1395&pid_0001#standin";
        private static readonly object s_lock = new object();
        private static readonly Regex s_document = new Regex(@"<\?xml[^>]*\?>\s*<(\w+)[\s\S]*?</\1\s*>");
        private static Socket s_client;
        private static string s_softPhoneId = string.Empty;
        private static int s_nextSoftPhone = 1;
        private static int s_nextOffHookId = 1;
        private static bool s_headsetPlugged = true;
        private static string s_ringingCallId = string.Empty;
        private static string s_outgoingCallId = string.Empty;
        private static string s_activeCallId = string.Empty;

        [DllImport("libc", SetLastError = true)]
        private static extern int link(string oldPath, string newPath);

        [DllImport("libc", SetLastError = true)]
        private static extern int execv(string path, string[] argv);

        private static int Main(string[] args)
        {
            var sdkCoreFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sennheiser", "SDKCore");
            Directory.CreateDirectory(sdkCoreFolder);
            var runtime = Process.GetCurrentProcess().MainModule.FileName;
            if (Type.GetType("Mono.Runtime") != null && !Path.GetFileName(runtime).ToLowerInvariant().Contains("senncomsdk"))
            {
                var host = Path.Combine(sdkCoreFolder, "SenncomSDK");
                File.Delete(host);
                if (link(runtime, host) != 0)
                    File.Copy(runtime, host);
                var argv = new string[args.Length + 3];
                argv[0] = host;
                argv[1] = typeof(Program).Assembly.Location;
                args.CopyTo(argv, 2);
                execv(host, argv);
                Console.WriteLine($"Could not run under {host}: error {Marshal.GetLastWin32Error()}");
                return 1;
            }

            s_headsetPlugged = Array.IndexOf(args, "--no-headset") < 0;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var configFile = Path.Combine(sdkCoreFolder, "Config.dat");
            File.WriteAllText(configFile, $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<SDKCore>\n<PortNumber>{port}</PortNumber>\n</SDKCore>\n");
            SetInstalled(1);
            Console.WriteLine($"Listening on 127.0.0.1:{port}, port written to {configFile}");

            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptSocket();
                    client.NoDelay = true;
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();

            string line;
            // Without a console (started by the client) standard input ends at once; the SDK then runs on.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                lock (s_lock)
                    Press(line.Trim());
            if (line == null)
                Thread.Sleep(Timeout.Infinite);
            File.Delete(configFile);
            SetInstalled(0);
            return 0;
        }

        private static void SetInstalled(int value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT"))
                key.SetValue("InstalledSennheiserSDK", value, RegistryValueKind.DWord);
        }

        /// <summary>One soft phone connection: greets it, then answers its requests.</summary>
        private static void Serve(Socket client)
        {
            lock (s_lock)
            {
                s_client?.Close();
                s_client = client;
                s_softPhoneId = string.Empty;
                Send("EvtSocketConnected", "<ReturnCode>0</ReturnCode>");
            }
            var buffer = new byte[4096];
            var pending = new StringBuilder();
            try
            {
                int read;
                while ((read = client.Receive(buffer)) > 0)
                {
                    pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    Match match;
                    // The client may send two messages in one go; each is one XML document.
                    while ((match = s_document.Match(pending.ToString())).Success)
                    {
                        pending.Remove(0, match.Index + match.Length);
                        var doc = new XmlDocument { XmlResolver = null };
                        doc.LoadXml(match.Value);
                        lock (s_lock)
                            if (s_client == client)
                                Answer(doc);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Connection ended: {e.Message}");
            }
            lock (s_lock)
                if (s_client == client)
                    s_client = null;
        }

        private static string Value(XmlDocument doc, string tag)
        {
            var nodes = doc.GetElementsByTagName(tag);
            return nodes.Count == 1 ? nodes[0].InnerText : string.Empty;
        }

        /// <summary>Answers a request as Ack..., return code 0 when it fits the state, 1 otherwise.</summary>
        private static void Answer(XmlDocument doc)
        {
            string request = doc.DocumentElement.Name;
            string reqId = Value(doc, "ReqID");
            string callId = Value(doc, "CallID");
            Console.WriteLine($"<- {request} {callId}");
            bool ok = request == "ReqEstablishConnection" || (s_softPhoneId.Length > 0 && Value(doc, "SFID") == s_softPhoneId);
            if (ok)
            {
                switch (request)
                {
                    case "ReqEstablishConnection":
                        s_softPhoneId = "SF" + s_nextSoftPhone++;
                        break;
                    case "ReqTerminateConnection":
                        break;
                    case "ReqSFLoggedIn":
                    case "ReqSFLoggedOut":
                        break;
                    case "ReqIncomingCall":
                        s_ringingCallId = callId;
                        break;
                    case "ReqInCallAccepted":
                        ok = callId == s_ringingCallId;
                        if (ok)
                        {
                            s_activeCallId = callId;
                            s_ringingCallId = string.Empty;
                        }
                        break;
                    case "ReqInCallRejected":
                        ok = callId == s_ringingCallId;
                        if (ok)
                            s_ringingCallId = string.Empty;
                        break;
                    case "ReqOutgoingCall":
                        s_outgoingCallId = callId;
                        break;
                    case "ReqOutCallAccepted":
                        ok = callId == s_outgoingCallId;
                        if (ok)
                        {
                            s_activeCallId = callId;
                            s_outgoingCallId = string.Empty;
                        }
                        break;
                    case "ReqOutCallRejected":
                    case "ReqCallFailed":
                        ok = callId == s_outgoingCallId;
                        if (ok)
                            s_outgoingCallId = string.Empty;
                        break;
                    case "ReqCallEnded":
                        ok = callId == s_activeCallId;
                        if (ok)
                            s_activeCallId = string.Empty;
                        break;
                    case "RespOffHook":
                        return;
                    default:
                        ok = false;
                        break;
                }
            }
            if (!request.StartsWith("Req"))
                return;
            string ack = "Ack" + request.Substring(3);
            string answer = Message(ack, $"<ReqID>{reqId}</ReqID>", $"<SFID>{s_softPhoneId}</SFID>", $"<ReturnCode>{(ok ? 0 : 1)}</ReturnCode>");
            if (ok && request == "ReqTerminateConnection")
                s_softPhoneId = string.Empty;
            // The headset that is plugged in follows the log-in's answer in the same write.
            if (ok && request == "ReqSFLoggedIn" && s_headsetPlugged)
                answer += HeadsetMessage(true);
            SendText(answer);
        }

        /// <summary>The user's action on the headset, sent to the logged-in soft phone.</summary>
        private static void Press(string action)
        {
            switch (action)
            {
                case "plug":
                case "unplug":
                    s_headsetPlugged = action == "plug";
                    SendHeadset(s_headsetPlugged);
                    return;
                case "accept":
                    if (s_ringingCallId.Length > 0)
                        SendEvent("EvtInCallAccepted", s_ringingCallId);
                    return;
                case "reject":
                    if (s_ringingCallId.Length > 0)
                        SendEvent("EvtInCallRejected", s_ringingCallId);
                    return;
                case "end":
                    if (s_activeCallId.Length > 0)
                        SendEvent("EvtCallEnded", s_activeCallId);
                    return;
                case "offhook":
                    if (s_ringingCallId.Length > 0)
                        SendEvent("EvtInCallAcceptedOnOffhook", s_ringingCallId);
                    else if (s_softPhoneId.Length > 0)
                        Send("EvtOffHook", $"<SFID>{s_softPhoneId}</SFID>", $"<IDForResponse>{s_nextOffHookId++}</IDForResponse>");
                    return;
                case "onhook":
                    if (s_activeCallId.Length > 0)
                        SendEvent("EvtCallEnded", s_activeCallId);
                    else if (s_softPhoneId.Length > 0)
                        Send("EvtOnHook", $"<SFID>{s_softPhoneId}</SFID>");
                    return;
                default:
                    Console.WriteLine("Commands: plug, unplug, accept, reject, end, offhook, onhook, quit");
                    return;
            }
        }

        private static void SendEvent(string name, string callId)
        {
            if (s_softPhoneId.Length > 0)
                Send(name, $"<SFID>{s_softPhoneId}</SFID>", $"<CallID>{SecurityElement.Escape(callId)}</CallID>");
        }

        private static void SendHeadset(bool connected)
        {
            if (s_softPhoneId.Length > 0)
                SendText(HeadsetMessage(connected));
        }

        private static string HeadsetMessage(bool connected)
        {
            return Message(connected ? "EvtHeadsetConnected" : "EvtHeadsetDisconnected", $"<SFID>{s_softPhoneId}</SFID>",
                $"<HeadsetName>{HeadsetName}</HeadsetName>", $"<HeadsetType>{HeadsetType}</HeadsetType>", $"<HeadsetPath>{SecurityElement.Escape(HeadsetPath)}</HeadsetPath>");
        }

        /// <summary>One message as one XML document, without a delimiter: the client finds where each ends.</summary>
        private static string Message(string name, params string[] elements)
        {
            return $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<{name}>\n{string.Join("\n", elements)}\n</{name}>\n";
        }

        private static void Send(string name, params string[] elements)
        {
            SendText(Message(name, elements));
        }

        /// <summary>Sends one or more messages in one write, and prints the name of each.</summary>
        private static void SendText(string text)
        {
            if (s_client == null)
                return;
            try
            {
                s_client.Send(Encoding.UTF8.GetBytes(text));
                foreach (Match message in s_document.Matches(text))
                    Console.WriteLine($"-> {message.Groups[1].Value}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Send failed: {e.Message}");
            }
        }
    }
}
