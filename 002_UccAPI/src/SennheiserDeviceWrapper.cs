/*
 * Connects the application's call handling to a headset SDK process on the same machine, using XML
 * messages over a loopback TCP socket. Initialization points a file watcher at the SDK's config
 * file and starts a watchdog timer. The watchdog starts the SDK executable when neither known
 * process is running, and both the watchdog and config-file changes read the listener port and
 * queue a connect. After connecting, a receive loop cuts the byte stream into whole XML messages
 * and queues each one for dispatch. The handshake runs socket-connected event, establish request,
 * acknowledgement with a soft-phone ID, then logged-in request; only after that do the call
 * requests go out. Hook-button events are raised as IncomingCallAccepted, IncomingCallRejected and
 * CallEnded, and the SetHeadset methods push the application's call state back to the headset.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using System.Threading;

namespace UccAPI
{
    /// <summary>
    /// Fields are touched from timer threads, socket callbacks and queued actions. The connect and
    /// the handling of each received message go through EnqueueSequentialAction rather than running
    /// on the thread that triggered them.
    /// </summary>
    public class SennheiserDeviceWrapper : UccSequentialActionProcessor
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// GetRequestIdTag post-increments this, so the first request carries ReqID 1 and the next
        /// 2. It is never reset, so numbering continues across reconnects.
        /// </summary>
        private int m_requestId = 1;
        private string m_softPhoneId = string.Empty;
        /// <summary>
        /// Together with m_connectedCallId, this tracks at most one ringing call and one connected
        /// call; an empty string means none. Only the SetHeadset methods change them; headset
        /// events do not.
        /// </summary>
        private string m_ringingCallId = string.Empty;
        private string m_connectedCallId = string.Empty;
        private string m_callerName = string.Empty;
        private readonly FileSystemWatcher m_sdkFileSystemWatcher = new FileSystemWatcher();
        /// <summary>
        /// Paths of headsets reported as connected. A path that is already present is not added
        /// again, and IsHeadsetConnected is derived from the count.
        /// </summary>
        private readonly HashSet<string> m_connectedHeadsets = new HashSet<string>();
        /// <summary>
        /// Each config-file event pushes this timer's due time back to 5 s, so a burst of events
        /// ends in a single read of the port.
        /// </summary>
        private Timer m_timerDelayFilesystemChanged;
        /// <summary>
        /// First fires 2 s after initialization. LaunchSdkAndConnect then sets it to every 30 s
        /// once the SDK is running, or to 60 s first and every 30 s after that following a launch.
        /// </summary>
        private Timer m_timerSecommConnectionWatchDog;
        /// <summary>
        /// Port of the current socket, or 0 when there is none. It is compared with the configured
        /// port to skip a reconnect that would change nothing.
        /// </summary>
        private int m_connectedTcpListenerPort = 0;
        /// <summary>
        /// This flag and m_loggedListenerPort only stop the same info line from being logged on
        /// every watchdog tick.
        /// </summary>
        private bool m_loggedRunningSdk;
        private int m_loggedListenerPort;
        /// <summary>
        /// True while at least one headset path is in m_connectedHeadsets.
        /// </summary>
        internal bool IsHeadsetConnected { get; private set; }
        internal delegate void SennheiserHookbuttonHandler(string callId);
        /// <summary>
        /// Raised with the CallID taken from the SDK message, on the thread that runs queued
        /// message handling.
        /// </summary>
        internal event SennheiserHookbuttonHandler IncomingCallAccepted;
        internal event SennheiserHookbuttonHandler IncomingCallRejected;
        internal event SennheiserHookbuttonHandler CallEnded;
        private Socket m_tcpSocket;
        /// <summary>
        /// Set by TerminateSdkConnection and never cleared. After that, timers, socket callbacks,
        /// queued actions and sends all return early, so the instance cannot be restarted.
        /// </summary>
        private bool m_isDisposed = false;
        /// <summary>
        /// A message longer than this arrives over several reads and is joined again in
        /// m_unparsedReceivedData.
        /// </summary>
        private const int MaxReceiveBuffer = 2048;
        private const string XmlHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        private const string NamespaceSuffix = " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"";
        /// <summary>
        /// Sent as SFName in the establish-connection request.
        /// </summary>
        private const string SoftPhoneNameForSennheiserSdk = "Cyteren UCC";
        /// <summary>
        /// Set only by an EvtSocketConnected message with ReturnCode 0. Until then SendXmlString
        /// drops every request.
        /// </summary>
        private bool m_socketConnectionEstablished = false;
        /// <summary>
        /// One buffer serves every read. Only one receive is outstanding at a time, because the
        /// next one is started only after the previous data has been decoded.
        /// </summary>
        private readonly byte[] m_receiveBuffer = new byte[MaxReceiveBuffer];
        // One message: the XML declaration and the root element up to its end tag.
        private static readonly Regex m_xmlMessage = new Regex(@"<\?xml version[^>]*\?>\s*<(\w+)[\s\S]*?</\1\s*>");
        /// <summary>
        /// Received text not yet matched as a whole message. CleanUpSocket clears it, so a new
        /// connection never starts with an old fragment.
        /// </summary>
        private string m_unparsedReceivedData = string.Empty;
        /// <summary>
        /// Set when an acknowledgement brings a non-empty SFID. Every request except
        /// establish-connection checks it and is skipped while it is false.
        /// </summary>
        private bool m_softPhoneRegistered = false;
        private string xmlFilePath;
        private string sdkCoreFolder;
        private string sennheiserSdkPath;
        private string headSetupProPath;
        /// <summary>
        /// With headSetupProInstalled, this decides which executable LaunchSdkAndConnect starts;
        /// the SDK executable wins when both exist.
        /// </summary>
        private bool sennheiserSdkInstalled;
        private bool headSetupProInstalled;

        /// <summary>
        /// Does nothing; no watcher, timer or socket is active until InitializeSennheiserSdk runs.
        /// </summary>
        internal SennheiserDeviceWrapper()
        {
        }

        /// <summary>
        /// Returns true only when the registry value InstalledSennheiserSDK under the application's
        /// HKLM key equals 1 and the SDK executable exists under the application folder. A missing
        /// key or value counts as 0. A value that cannot be cast to int throws, is caught, and also
        /// gives false.
        /// </summary>
        internal static bool IsSennheiserSdkInstalled()
        {
            RegistryKey localKey = null;
            try
            {
                // Tries the 64-bit registry view first. If opening it throws, the default view is
                // tried next.
                localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            catch (Exception)
            {
                // System.Security.SecurityException, ObjectDisposedException, ArgumentException
            }
            if (localKey is null)
            {
                try
                {
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                }
                catch (Exception)
                {
                    // System.Security.SecurityException, ObjectDisposedException, ArgumentException
                }
            }
            if (localKey != null)
            {
                try
                {
                    // The first ?? covers a missing subkey, and GetValue's default of 0 covers a
                    // missing value.
                    int installedCallCenterConsole = (int) (localKey.OpenSubKey("SOFTWARE\\CYTEREN\\UC_CLIENT")?.GetValue("InstalledSennheiserSDK", 0) ?? 0);
                    if (installedCallCenterConsole == 1 && File.Exists(Path.Combine(UccUtils.ApplicationPath(), "Sennheiser", "SenncomSDK.exe")))
                    {
                        m_logger.Trace("Installed");
                        return true;
                    }
                }
                catch (Exception)
                {
                    // no permission
                }
            }
            m_logger.Trace("Not installed");
            return false;
        }

        /// <summary>
        /// Sets up paths and install flags, then the config watcher and the watchdog. When neither
        /// executable exists it returns before creating the timers, so nothing ever connects and
        /// every send is dropped.
        /// </summary>
        internal void InitializeSennheiserSdk()
        {
            var localAppDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The SDK writes Config.dat, which holds its listener port, into this folder.
            sdkCoreFolder = Path.Combine(localAppDataFolderPath, "Sennheiser", "SDKCore");
            sennheiserSdkPath = Path.Combine(UccUtils.ApplicationPath(), "Sennheiser", "SenncomSDK.exe");
            headSetupProPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Sennheiser", "HeadSetup Pro", "HeadSetupPro.exe");
            xmlFilePath = Path.Combine(sdkCoreFolder, "Config.dat");
            sennheiserSdkInstalled = File.Exists(sennheiserSdkPath);
            headSetupProInstalled = File.Exists(headSetupProPath);
            if (!sennheiserSdkInstalled && !headSetupProInstalled)
            {
                m_logger.Info($"Sennheiser SDK or HeadSetup Pro not installed: {sennheiserSdkPath} / {headSetupProPath}.");
                return;
            }
            try
            {
                // The folder has to exist before the watcher's Path is set to it, because that
                // setter rejects a directory that does not exist.
                if (!Directory.Exists(sdkCoreFolder))
                {
                    Directory.CreateDirectory(sdkCoreFolder);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            try
            {
                // Created with no due time, so neither timer fires until Change is called.
                m_timerDelayFilesystemChanged = new Timer(HandleSennheiserConfigFileChanged);
                m_timerSecommConnectionWatchDog = new Timer(HandleSennheiserConnectionWatchDog);
                m_sdkFileSystemWatcher.Path = sdkCoreFolder;
                m_sdkFileSystemWatcher.Filter = "config.dat";
                m_sdkFileSystemWatcher.Created += OnSdkConfigFileCreated;
                m_sdkFileSystemWatcher.Changed += OnSdkConfigFileChanged;
                // Only last-write changes raise Changed; creating the file is still reported
                // through the Created handler.
                m_sdkFileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
                ListenForConfigFileChanges(true);
                // One-shot first tick after 2 s; LaunchSdkAndConnect sets the later period.
                m_timerSecommConnectionWatchDog?.Change(2000, Timeout.Infinite);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Stopping both timers and the watcher first keeps a tick from reconnecting during
        /// shutdown. Logout goes before terminate because the terminate request clears
        /// m_softPhoneRegistered, and the logout request checks that flag.
        /// </summary>
        internal void TerminateSdkConnection()
        {
            try
            {
                m_timerDelayFilesystemChanged?.Change(Timeout.Infinite, Timeout.Infinite);
                m_timerSecommConnectionWatchDog?.Change(Timeout.Infinite, Timeout.Infinite);
                ListenForConfigFileChanges(false);
                SendReqSFLoggedOutRequest();
                SendTerminateConnectionRequest();
                // Set after the requests, because SendXmlString drops everything once it is set,
                // and before the socket closes so that callbacks already in flight return early.
                m_isDisposed = true;
                CleanUpSocket(true);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Resets the connection flags so the watchdog sees the link as down and reconnects. The
        /// finally block also runs on the early return, so m_tcpSocket becomes null either way;
        /// with closeSocket false the socket is just not closed here.
        /// </summary>
        private void CleanUpSocket(bool closeSocket)
        {
            try
            {
                m_connectedTcpListenerPort = 0;
                m_socketConnectionEstablished = false;
                m_softPhoneRegistered = false;
                m_unparsedReceivedData = string.Empty;
                if (!closeSocket)
                {
                    return;
                }
                m_tcpSocket?.Close();
                m_tcpSocket?.Dispose();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            finally
            {
                m_tcpSocket = null;
            }
        }

        private void ListenForConfigFileChanges(bool listen)
        {
            if (m_sdkFileSystemWatcher is null)
            {
                return;
            }
            // Turns the watcher's Created and Changed events on or off.
            m_sdkFileSystemWatcher.EnableRaisingEvents = listen;
        }

        /// <summary>
        /// Both Created and Changed go through the same debounce, so creating the file and then
        /// writing it leads to one port read.
        /// </summary>
        private void OnSdkConfigFileCreated(object sender, FileSystemEventArgs eventArgs)
        {
            m_logger.Trace("");
            TriggerDelayedHandlingOfConfigFileChange();
        }

        private void OnSdkConfigFileChanged(object sender, FileSystemEventArgs eventArgs)
        {
            m_logger.Trace("");
            TriggerDelayedHandlingOfConfigFileChange();
        }

        private void TriggerDelayedHandlingOfConfigFileChange()
        {
            // Also keeps the debounce timer from being re-armed after shutdown, because file
            // events can still arrive.
            if (m_isDisposed)
            {
                return;
            }
            // This process can call multiple callbacks of the filesystemwatcher. We want to handle the change only once.
            m_timerDelayFilesystemChanged?.Change(5000, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread 5 s after the last config-file event.
        /// </summary>
        private void HandleSennheiserConfigFileChanged(object state)
        {
            if (m_isDisposed)
            {
                return;
            }
            m_logger.Trace("");
            ReadTcpListeningPortFromXmlFileAndConnect();
        }

        /// <summary>
        /// Runs on the watchdog's schedule. Whenever the socket is not both established and
        /// registered, it tries to start the SDK or connect again.
        /// </summary>
        private void HandleSennheiserConnectionWatchDog(object state)
        {
            if (m_isDisposed)
            {
                return;
            }
            if (m_socketConnectionEstablished && m_softPhoneRegistered)
            {
                // Connected. Do nothing.
                return;
            }
            LaunchSdkAndConnect();
        }

        /// <summary>
        /// Looks for a running process whose lowercased name contains either SDK process name. If
        /// one is found, it reads the port, connects, and sets the watchdog to every 30 s. If none
        /// is found, it starts the chosen executable and waits 60 s before the next tick. It does
        /// not connect right after a launch; the config-file event or a later tick does that.
        /// </summary>
        private void LaunchSdkAndConnect()
        {
            try
            {
                var processes = Process.GetProcesses();
                foreach (var process in processes)
                {
                    string processName = process.ProcessName.ToLowerInvariant();
                    if (processName.Contains("headsetuppro") || processName.Contains("senncomsdk"))
                    {
                        // The SDK or HeadSetupPro is running. 
                        if (!m_loggedRunningSdk)
                        {
                            m_logger.Info($"Is running: {process.ProcessName}");
                        }
                        m_loggedRunningSdk = true;
                        // Check if it has opened its listener port. Otherwise, it will be handle later when it has written the port to the config file.
                        ReadTcpListeningPortFromXmlFileAndConnect();
                        m_timerSecommConnectionWatchDog?.Change(30000, 30000);
                        return;
                    }
                }
                // Reset so the next time the process is found running, that is logged again.
                m_loggedRunningSdk = false;
                // The SDK is not running, so start it.
                string appFolder = sennheiserSdkInstalled ? sennheiserSdkPath : headSetupProPath;
                try
                {
                    m_logger.Info($"Launch {appFolder}");
                    Process.Start($"\"{appFolder}\"");
                    m_timerSecommConnectionWatchDog?.Change(60000, 30000);
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("", e);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }
        /// <summary>
        /// Does nothing if Config.dat is missing, and logs and gives up if the file cannot be read
        /// or parsed. Without a PortNumber element it uses 8001. A PortNumber that cannot be parsed
        /// leaves port as 0, because TryParse writes 0 on failure. Example: registered on 8001
        /// while the file now says 8002, so it reconnects to 8002.
        /// </summary>
        private void ReadTcpListeningPortFromXmlFileAndConnect()
        {
            try
            {
                int port = 8001;
                try
                {
                    if(!File.Exists(xmlFilePath))
                    {
                        return;
                    }
                    using (FileStream fs = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
                    {
                        XmlDocument document = new XmlDocument();
                        // With no resolver, DTDs and external entities referenced by the file are
                        // not fetched.
                        document.XmlResolver = null;
                        document.Load(fs);

                        XmlNodeList portNumbers = document.GetElementsByTagName("PortNumber");
                        if (portNumbers.Count != 0)
                            int.TryParse(portNumbers[0].InnerText, out port);
                    }
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("", e);
                    return;
                }
                if (m_loggedListenerPort != port)
                {
                    m_logger.Info($"Listening port: {port}");
                }
                m_loggedListenerPort = port;
                // Skips the reconnect only when the handshake is complete on this same port;
                // otherwise the queued connect replaces the current socket.
                if (m_socketConnectionEstablished && m_softPhoneRegistered && port == m_connectedTcpListenerPort)
                {
                    return;
                }
                ConnectToSdkPortAsync(port);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Queues the connect, so several calls run one after another, each closing the socket made
        /// by the one before.
        /// </summary>
        internal void ConnectToSdkPortAsync(int port)
        {
            if (m_isDisposed)
            {
                return;
            }
            EnqueueSequentialAction(() => { ConnectToSdkPort(port); }, "ConnectToSdkPort", true);
        }

        /// <summary>
        /// Opens a blocking connection to the loopback port and starts the first receive. The
        /// handshake flags stay false until EvtSocketConnected arrives. On failure the state is
        /// reset and the next watchdog tick tries again.
        /// </summary>
        internal void ConnectToSdkPort(int port)
        {
            try
            {
                if (m_isDisposed)
                {
                    return;
                }
                m_logger.Info($"{port}");
                // Closes any previous socket first, so its pending receive ends and only one
                // connection is in use.
                CleanUpSocket(true);
                m_socketConnectionEstablished = false;
                m_softPhoneRegistered = false;
                m_tcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                {
                    DontFragment = false,  // Packets can be fragmented on transmission if too large
                    NoDelay = true         // Disable Nagel'e algorithm. Send full packets instead of waiting for the buffer to be filled with more data
                };
                // Loopback over IPv4 only; the SDK is expected on the same machine.
                m_tcpSocket.Connect("127.0.0.1", port);
                m_connectedTcpListenerPort = port;
                m_logger.Info($"Connected to TCP port {port}");
                // Get update from remote
                m_tcpSocket.BeginReceive(m_receiveBuffer, 0, MaxReceiveBuffer, SocketFlags.None, OnReceivedData, m_tcpSocket);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
                CleanUpSocket(false);
            }
        }

        /// <summary>
        /// Each read takes up to 2048 bytes and hands each whole message read so far to the queue,
        /// then re-arms the read. The loop stops on zero bytes, shutdown or an error.
        /// </summary>
        private void OnReceivedData(IAsyncResult asyncResult)
        {
            try
            {
                if (m_isDisposed)
                {
                    return;
                }
                Socket socket = asyncResult.AsyncState as Socket;
                if (socket is null)
                {
                    m_logger.Info("null socket -> done");
                    CleanUpSocket(false);
                    return;
                }
                // Throws ObjectDisposedException when the socket was closed meanwhile; the outer
                // catch logs it and resets the state.
                int rcvBytes = socket.EndReceive(asyncResult);
                string message = string.Empty;
                // Zero bytes means the remote side closed the connection.
                if (rcvBytes > 0)
                {
                    message = Encoding.UTF8.GetString(m_receiveBuffer, 0, rcvBytes);
                }
                // Checked again because TerminateSdkConnection may have run while this read was
                // completing.
                if (m_isDisposed)
                {
                    return;
                }
                if (string.IsNullOrEmpty(message))
                {
                    // The state is reset so the watchdog reconnects.
                    CleanUpSocket(false);
                    return;
                }
                // Messages are not delimited: one read can hold several, or part of one.
                m_unparsedReceivedData += message;
                // Each match cuts the buffer after that message, which also drops any text in
                // front of its declaration. Whatever is left after the last match is kept for the
                // next read.
                for (Match xmlMessage = m_xmlMessage.Match(m_unparsedReceivedData); xmlMessage.Success; xmlMessage = m_xmlMessage.Match(m_unparsedReceivedData))
                {
                    m_unparsedReceivedData = m_unparsedReceivedData.Substring(xmlMessage.Index + xmlMessage.Length);
                    // Messages are handed to the queue in the order they were matched.
                    OnMessageReceivedAsync(xmlMessage.Value);
                }
                try
                {
                    // Starts the next read on the same socket; a successful start returns before
                    // the cleanup below.
                    socket.BeginReceive(m_receiveBuffer, 0, MaxReceiveBuffer, SocketFlags.None, OnReceivedData, socket);
                    return;
                }
                catch (ObjectDisposedException)
                {
                    m_logger.Trace("Already disposed");
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("", e);
                }
            }
            catch (ObjectDisposedException)
            {
                m_logger.Trace("Already disposed");
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            // Reached on every error path; it resets the state without closing the socket.
            CleanUpSocket(false);
        }

        /// <summary>
        /// Moves message handling off the socket callback thread onto the sequential queue.
        /// </summary>
        private void OnMessageReceivedAsync(string message)
        {
            if (m_isDisposed)
            {
                return;
            }
            EnqueueSequentialAction(() => { OnMessageReceived(message); }, "OnMessageReceived", true);
        }

        /// <summary>
        /// Parses one whole message and dispatches on the root element's name. Names it does not
        /// know are ignored, and parse errors are logged and the message dropped.
        /// </summary>
        private void OnMessageReceived(string message)
        {
            if (m_isDisposed)
            {
                return;
            }
            m_logger.Trace($"\n<---\n{message}");
            // Drops any bytes in front of the XML declaration. A message with no declaration is
            // ignored completely.
            int index = message.IndexOf("<?xml version");
            if (index == -1)
            {
                m_logger.Trace("No XML");
                return;
            }
            if (index != 0)
            {
                message = message.Substring(index);
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(message);
                // After the trim the XML declaration is ChildNodes[0], so ChildNodes[1] is the
                // root element.
                string tag = doc.ChildNodes[1].Name;
                switch (tag)
                {
                    case "EvtSocketConnected":
                        OnEvtSocketConnected(doc);
                        break;

                    case "AckEstablishConnection":
                        OnAckEstablishConnection(doc);
                        break;

                    case "AckTerminateConnection":
                        OnAckTerminateConnection(doc);
                        break;

                    case "EvtInCallAccepted":
                        OnInCallAccepted(doc);
                        break;

                    // An acceptance made by going off-hook is handled the same way as any other
                    // acceptance.
                    case "EvtInCallAcceptedOnOffhook":
                        OnInCallAccepted(doc);
                        break;

                    case "EvtInCallRejected":
                        OnInCallRejected(doc);
                        break;

                    case "EvtCallEnded":
                        OnCallEnded(doc);
                        break;

                    case "EvtHeadsetConnected":
                        OnHeadsetConnected(doc);
                        break;

                    case "EvtHeadsetDisconnected":
                        OnHeadsetDisconnected(doc);
                        break;
                    case "EvtOffHook":
                        OnHeadsetOffHook(doc);
                        break;

                    case "EvtOnHook":
                        OnHeadsetOnHook(doc);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }

        }
        /// <summary>
        /// Returns the inner text only when exactly one element with this name appears anywhere in
        /// the document. Zero or several matches give an empty string.
        /// </summary>
        private static string GetValue(XmlDocument doc, string tagName)
        {
            string retVal = string.Empty;
            try
            {
                XmlNodeList VersionNodeList = doc.GetElementsByTagName(tagName);
                if (VersionNodeList.Count == 1)
                    retVal = VersionNodeList.Item(0).InnerText;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return retVal;
        }
        /// <summary>
        /// Returns -1 for a missing, repeated or non-integer value; for example,
        /// "&lt;ReturnCode&gt;x&lt;/ReturnCode&gt;" gives -1.
        /// </summary>
        private static int GetIntValue(XmlDocument doc, string tagName)
        {
            string value = GetValue(doc, tagName);
            if (string.IsNullOrEmpty(value))
            {
                return -1;
            }
            if (!int.TryParse(value, out int retVal))
            {
                return -1;
            }
            return retVal;
        }

        private static int GetReturnCode(XmlDocument doc)
        {
            return GetIntValue(doc, "ReturnCode");
        }

        /// <summary>
        /// Only ReturnCode 0 marks the socket as established and sends the establish request with
        /// an empty icon path. A missing code gives -1 and leaves the flag false, so the watchdog
        /// later reconnects.
        /// </summary>
        private void OnEvtSocketConnected(XmlDocument doc)
        {
            int returnCode = GetReturnCode(doc);
            m_logger.Trace("{0}", returnCode);
            if (returnCode != 0)
                return;
            m_socketConnectionEstablished = true;
            SendEstablishConnectionRequest(SoftPhoneNameForSennheiserSdk, "");
        }

        /// <summary>
        /// An empty SFID leaves the soft phone unregistered, so no call requests are sent and the
        /// watchdog reconnects. The flag is set before the logged-in request because that request
        /// checks it.
        /// </summary>
        private void OnAckEstablishConnection(XmlDocument doc)
        {
            try
            {
                m_softPhoneId = GetValue(doc, "SFID");
                m_logger.Trace($"SoftPhone ID: {m_softPhoneId}");
                if (string.IsNullOrEmpty(m_softPhoneId))
                {
                    m_logger.Error("Did not receive a SoftPhone ID.");
                    return;
                }
                m_softPhoneRegistered = true;
                SendReqSfLoggedInRequest();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// CallID is empty if the message has none. An exception thrown by a subscriber is caught
        /// and logged here.
        /// </summary>
        private void OnInCallAccepted(XmlDocument doc)
        {
            try
            {
                string callId = GetValue(doc, "CallID");
                UccUtils.WriteSupportLog($"Sennheiser: Incoming call accepted {callId}");
                IncomingCallAccepted?.Invoke(callId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Raises IncomingCallRejected with the message's CallID, or an empty string if it has
        /// none. m_ringingCallId is not changed here.
        /// </summary>
        private void OnInCallRejected(XmlDocument doc)
        {
            try
            {
                string callId = GetValue(doc, "CallID");
                UccUtils.WriteSupportLog($"Sennheiser: Incoming call rejected {callId}");
                IncomingCallRejected?.Invoke(callId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Answers each off-hook event with ReturnCode 1 and echoes IDForResponse, which the SDK
        /// uses to match the answer to its event.
        /// </summary>
        private void OnHeadsetOffHook(XmlDocument doc)
        {
            try
            {
                string idForResponse = GetValue(doc, "IDForResponse");
                m_logger.Trace("ID for response: {0}", idForResponse);
                m_logger.Trace("Reject 'out of call' off hook event");
                SendRespOffHookRequest(idForResponse, 1);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        private void OnHeadsetOnHook(XmlDocument doc)
        {
        }

        /// <summary>
        /// Raises CallEnded with the CallID; m_connectedCallId stays as it is until a SetHeadset
        /// method changes it.
        /// </summary>
        private void OnCallEnded(XmlDocument doc)
        {
            try
            {
                string callId = GetValue(doc, "CallID");
                UccUtils.WriteSupportLog($"Sennheiser: Call ended {callId}");
                CallEnded?.Invoke(callId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Headsets are keyed by HeadsetPath; an empty path is ignored. A duplicate is logged and
        /// not counted twice, so two connect events for one path followed by one disconnect leave
        /// no headset connected.
        /// </summary>
        private void OnHeadsetConnected(XmlDocument doc)
        {
            try
            {
                string headsetName = GetValue(doc, "HeadsetName");
                string headsetType = GetValue(doc, "HeadsetType");
                string headsetPath = GetValue(doc, "HeadsetPath");
                m_logger.Trace($"Headset connected: {headsetName}, {headsetType}, {headsetPath}");
                if (string.IsNullOrEmpty(headsetPath))
                {
                    return;
                }
                if (m_connectedHeadsets.Contains(headsetPath))
                {
                    m_logger.Warn($"Headset was already connected: {headsetPath}");
                    return;
                }
                m_connectedHeadsets.Add(headsetPath);
                m_logger.Trace($"Connected headsets: {m_connectedHeadsets.Count}");
                IsHeadsetConnected = m_connectedHeadsets.Count != 0;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// A path that is not in the set is ignored, so the count cannot drop for a headset that
        /// was never recorded.
        /// </summary>
        private void OnHeadsetDisconnected(XmlDocument doc)
        {
            try
            {
                string headsetName = GetValue(doc, "HeadsetName");
                string headsetType = GetValue(doc, "HeadsetType");
                string headsetPath = GetValue(doc, "HeadsetPath");
                m_logger.Trace($"Headset disconnected: {headsetName}, {headsetType}, {headsetPath}");
                if (string.IsNullOrEmpty(headsetPath))
                {
                    return;
                }
                if (!m_connectedHeadsets.Contains(headsetPath))
                {
                    return;
                }
                m_connectedHeadsets.Remove(headsetPath);
                m_logger.Trace($"Connected headsets: {m_connectedHeadsets.Count}");
                IsHeadsetConnected = m_connectedHeadsets.Count != 0;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Clears the ID so later SFID tags are empty. TerminateSdkConnection already clears the
        /// registered flag when it sends the request.
        /// </summary>
        private void OnAckTerminateConnection(XmlDocument doc)
        {
            try
            {
                m_logger.Trace("");
                m_softPhoneId = string.Empty;
                m_softPhoneRegistered = false;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Returns the current number and then increments it, so each request gets a new ReqID.
        /// </summary>
        private string GetRequestIdTag()
        {
            return $"<ReqID>{m_requestId++}</ReqID>";
        }

        /// <summary>
        /// Carries the ID from the last acknowledgement; it is empty before the handshake completes
        /// or after a terminate acknowledgement.
        /// </summary>
        private string GetSoftPhoneIdTag()
        {
            return $"<SFID>{m_softPhoneId}</SFID>";
        }

        /// <summary>
        /// Declares no support for off-hook, mute, hold or redial. It is the only request not gated
        /// on m_softPhoneRegistered, since registration is what it asks for; it still needs the
        /// established socket.
        /// </summary>
        private void SendEstablishConnectionRequest(string name, string iconPath)
        {
            try
            {
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqEstablishConnection{NamespaceSuffix}>");
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<SFName>{name}</SFName>");
                sWriter.WriteLine($"<SFIconImage>{iconPath}</SFIconImage>");
                sWriter.WriteLine($"<OffHookSupport>No</OffHookSupport>");
                sWriter.WriteLine($"<MuteSupport>No</MuteSupport>");
                sWriter.WriteLine($"<HoldSupport>No</HoldSupport>");
                sWriter.WriteLine($"<RedialSupport>No</RedialSupport>");
                sWriter.WriteLine("</ReqEstablishConnection>");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }
        /// <summary>
        /// Clears the registered flag right after sending, without waiting for the acknowledgement,
        /// so later requests on this connection are skipped.
        /// </summary>
        private void SendTerminateConnectionRequest()
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqTerminateConnection{NamespaceSuffix}>");
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine("</ReqTerminateConnection>");

                SendXmlString(sWriter.ToString());
                m_softPhoneRegistered = false;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Sent once, right after registration, on each new connection.
        /// </summary>
        private void SendReqSfLoggedInRequest()
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqSFLoggedIn{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine("</ReqSFLoggedIn>");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// CallID and CallerName go through SecurityElement.Escape, so a caller named "A &amp; B"
        /// is written as "A &amp;amp; B" and SendXmlString's parse still succeeds.
        /// </summary>
        private void SendReqIncomingCallRequest(string callId, string callerName)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqIncomingCall{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{SecurityElement.Escape(callId)}</CallID>");
                sWriter.WriteLine($"<CallerName>{SecurityElement.Escape(callerName)}</CallerName>");
                sWriter.WriteLine("</ReqIncomingCall>");
                UccUtils.WriteSupportLog($"Sennheiser: Set ringing  {callId}, {callerName}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Tells the headset the ringing call was answered; SetHeadsetConnected sends it when the
        /// connected ID matches the ringing one.
        /// </summary>
        private void SendReqIncomingCallAcceptedRequest(string callId)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqInCallAccepted{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{callId}</CallID>");
                sWriter.WriteLine("</ReqInCallAccepted>");
                UccUtils.WriteSupportLog($"Sennheiser: Set connected {callId}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Ends the given connected call on the headset.
        /// </summary>
        private void SendReqCallEndedRequest(string callId)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqCallEnded{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{callId}</CallID>");
                sWriter.WriteLine("</ReqCallEnded>");
                UccUtils.WriteSupportLog($"Sennheiser: Set call ended {callId}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Withdraws a ringing call from the headset, either because it was replaced or because the
        /// call became inactive.
        /// </summary>
        private void SendReqInCallRejectedRequest(string callId)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqInCallRejected{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{callId}</CallID>");
                sWriter.WriteLine("</ReqInCallRejected>");
                UccUtils.WriteSupportLog($"Sennheiser: Set call rejected {callId}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Escapes CallID and CallerName as in the incoming-call request. SetHeadsetConnected
        /// always sends it immediately before the outgoing-accepted request.
        /// </summary>
        private void SendReqOutgoingCallRequest(string callId, string callerName)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqOutgoingCall{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{SecurityElement.Escape(callId)}</CallID>");
                sWriter.WriteLine($"<CallerName>{SecurityElement.Escape(callerName)}</CallerName>");
                sWriter.WriteLine("</ReqOutgoingCall>");
                UccUtils.WriteSupportLog($"Sennheiser: Set outgoing call  {callId}, {callerName}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// callerName appears only in the support log, not in the XML.
        /// </summary>
        private void SendReqOutCallAcceptedRequest(string callId, string callerName)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqOutCallAccepted{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{callId}</CallID>");
                sWriter.WriteLine("</ReqOutCallAccepted>");
                UccUtils.WriteSupportLog($"Sennheiser: Set outgoing call accepted {callId}, {callerName}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        private void SendReqOutCallRejectedRequest(string callId, string callerName)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqOutCallRejected{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{callId}</CallID>");
                sWriter.WriteLine("</ReqOutCallRejected>");
                UccUtils.WriteSupportLog($"Sennheiser: Set outgoing call rejected  {callId}, {callerName}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Writes Reason into the request as given, together with the call ID.
        /// </summary>
        private void SendReqCallFailedRequest(string callId, string reason)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqCallFailed{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine($"<CallID>{callId}</CallID>");
                sWriter.WriteLine($"<Reason>{reason}</Reason>");
                sWriter.WriteLine("</ReqCallFailed>");
                UccUtils.WriteSupportLog($"Sennheiser: Set call failed {callId}");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Has no ReqID tag; the reply is matched to its event by IDForResponse.
        /// </summary>
        private void SendRespOffHookRequest(string idForResponse, int returnCode)
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<RespOffHook{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine($"<IDForResponse>{idForResponse}</IDForResponse>");
                sWriter.WriteLine($"<ReturnCode>{returnCode}</ReturnCode>");
                sWriter.WriteLine("</RespOffHook>");
                UccUtils.WriteSupportLog("Sennheiser: Send reject 'Start call'");
                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Sent during shutdown while the soft phone is still registered, before the terminate
        /// request.
        /// </summary>
        private void SendReqSFLoggedOutRequest()
        {
            try
            {
                if (!m_softPhoneRegistered)
                {
                    m_logger.Trace("SoftPhone not registered.");
                    return;
                }
                StringWriter sWriter = new StringWriter();
                sWriter.WriteLine(XmlHeader);
                sWriter.WriteLine($"<ReqSFLoggedOut{NamespaceSuffix}>");
                sWriter.WriteLine(GetSoftPhoneIdTag());
                sWriter.WriteLine(GetRequestIdTag());
                sWriter.WriteLine("</ReqSFLoggedOut>");

                SendXmlString(sWriter.ToString());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Drops the request silently after shutdown or before EvtSocketConnected. It parses the
        /// string and saves it as UTF-8, so malformed XML throws before anything is sent. Any
        /// failure, including a send error, resets the connection state so the watchdog reconnects.
        /// </summary>
        private void SendXmlString(string xmlString)
        {
            try
            {
                if (m_isDisposed)
                {
                    return;
                }
                if (!m_socketConnectionEstablished)
                {
                    m_logger.Trace("Socket not connected to listener port");
                    return;
                }
                m_logger.Trace($"\n--->\n{xmlString}");
                var memoryStream = new MemoryStream();
                var doc = new XmlDocument();
                doc.LoadXml(xmlString);
                var writer = new XmlTextWriter(memoryStream, Encoding.UTF8);
                doc.Save(writer);
                var bytes = memoryStream.ToArray();
                // m_tcpSocket can be null here when a failed connect or receive has already reset
                // it.
                if (m_tcpSocket is null)
                {
                    return;
                }
                m_tcpSocket.Send(bytes);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
                CleanUpSocket(false);
            }
        }

        /// <summary>
        /// Example: B rings while A is ringing, so A is rejected and B is announced. If C is
        /// connected, C is ended first. Calling again with B does nothing. The IDs are updated even
        /// when the requests are dropped because the soft phone is not registered.
        /// </summary>
        internal void SetHeadsetRinging(string callId, string callerName)
        {
            if (callId == m_ringingCallId)
            {
                // Is already 'ringing'. Do nothing.
                return;
            }
            // New ringing event
            if (!string.IsNullOrEmpty(m_ringingCallId))
            {
                SendReqInCallRejectedRequest(m_ringingCallId);
                m_ringingCallId = string.Empty;
            }
            if (!string.IsNullOrEmpty(m_connectedCallId))
            {
                // An old call is ended, if a new is started.
                SendReqCallEndedRequest(m_connectedCallId);
                m_connectedCallId = string.Empty;
            }
            SendReqIncomingCallRequest(callId, callerName);
            m_ringingCallId = callId;
            m_callerName = callerName;
        }

        /// <summary>
        /// If callId is the ringing call, that call is accepted and becomes connected. Otherwise
        /// any other ringing call is rejected, any connected call is ended, and callId is announced
        /// as outgoing and then accepted. Example: ringing A, then connected B, gives reject A
        /// followed by outgoing B and accepted B.
        /// </summary>
        internal void SetHeadsetConnected(string callId, string callerName)
        {
            if (callId == m_connectedCallId)
            {
                // Is already 'connected'. Do nothing.
                return;
            }
            if (!string.IsNullOrEmpty(m_ringingCallId))
            {
                if (callId == m_ringingCallId)
                {
                    SendReqIncomingCallAcceptedRequest(callId);
                    m_connectedCallId = m_ringingCallId;
                    m_ringingCallId = string.Empty;
                    return;
                }
                SendReqInCallRejectedRequest(m_ringingCallId);
                m_ringingCallId = string.Empty;
            }
            if (!string.IsNullOrEmpty(m_connectedCallId))
            {
                // An old call is ended, if a new is started.
                SendReqCallEndedRequest(m_connectedCallId);
                m_connectedCallId = string.Empty;
            }
            SendReqOutgoingCallRequest(callId, callerName);
            SendReqOutCallAcceptedRequest(callId, callerName);
            m_connectedCallId = callId;
        }

        /// <summary>
        /// Rejects a ringing call and ends a connected call, clearing both IDs, so a later call
        /// with the same ID is sent again rather than skipped.
        /// </summary>
        internal void SetHeadsetInactive()
        {
            if (!string.IsNullOrEmpty(m_ringingCallId))
            {
                SendReqInCallRejectedRequest(m_ringingCallId);
                m_ringingCallId = string.Empty;
            }
            if (!string.IsNullOrEmpty(m_connectedCallId))
            {
                SendReqCallEndedRequest(m_connectedCallId);
                m_connectedCallId = string.Empty;
            }
        }

    }
}
