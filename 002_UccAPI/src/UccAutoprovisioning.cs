/*
 * Finds a provisioning server by multicasting a SIP SUBSCRIBE from each usable local IPv4 address,
 * then reporting the server name and port found in the answer. DetectServer, or DetectServerAsync
 * which runs it on a pool thread, first asks GetLocalIPv4Addresses for one address and MAC per
 * interface. It then sends one request per address and starts a separate task to wait for that
 * socket's reply. A NOTIFY reply carrying an http or https URL leads to downloading an XML
 * document whose key entries give host and port; these are written into the address info and
 * passed to ReceivedAutoprov. Dispose only sets a flag that the loops and tasks check between
 * steps.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace UccAPI
{
    /// <summary>
    /// Each DetectServer run creates its own sockets, and ReceivedAutoprov can fire once per
    /// answering interface, on a pool thread.
    /// </summary>
    public class UccAutoProvisioning : IDisposable
    {
        private static Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set by Dispose and polled by the interface scan, the per-address loop and every receive
        /// task; nothing resets it, so after Dispose later detections stop at their first check.
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Port used when the downloaded XML has no ServerPort key.
        /// </summary>
        internal const int defaultUciPort = 5222;

        private const int autoProvSipPort = 5060;
        private const string autoProvSipMulticastAddress = "224.0.1.75";
        /// <summary>
        /// Placeholders: {0} API version, {1} local IP, {2} MAC, {3} bound local port, {4}
        /// multicast address; the MAC and multicast address form the request URI and From/To, while
        /// the local IP and port in Via and Contact tell the server where to send its answers.
        /// </summary>
        private const string autoProvRequestFormat =
            "SUBSCRIBE sip:MAC%{2}@{4} SIP/2.0\r\n" +
            "Via: SIP/2.0/UDP {1}:{3};branch=z9hG4bK1792522677\r\n" +
            "From: <sip:MAC%{2}@{4}>;tag=1030057844\r\n" +
            "To: <sip:MAC%{2}@{4}>\r\n" +
            "Call-ID: 563811026\r\n" +
            "CSeq: 1 SUBSCRIBE\r\n" +
            "Contact: <sip:MAC%{2}@{1}:{3}>\r\n" +
            "Max-Forwards: 70\r\n" +
            "User-Agent: CYTEREN UCC (win) v{0}\r\n" +
            "Expires: 0\r\n" +
            "Event: ua-profile;profile-type=\"device\"\r\n" +
            "Accept: application/url\r\n" +
            "Content-Length: 0\r\n\r\n";


        public delegate void ReceivedAutoprovHandler(UccAutoProvisoningInfo addressInfo);
        public event ReceivedAutoprovHandler ReceivedAutoprov;


        /// <summary>
        /// Sockets are not closed here; a task blocked in Receive only sees the flag after its
        /// current receive returns or times out.
        /// </summary>
        public void Dispose()
        {
            m_disposed = true;
        }


        /// <summary>
        /// Returns at once; results arrive only through ReceivedAutoprov, and nothing signals that
        /// detection finished or found nothing.
        /// </summary>
        public void DetectServerAsync()
        {
            Task.Factory.StartNew(() =>
            {
                DetectServer();
            });
        }

        internal void DetectServer()
        {
            m_logger.Trace("()");
            List<UccAutoProvisoningInfo> localAdressInfos = new List<UccAutoProvisoningInfo>();
            // With no usable interface no request is sent and no event is raised.
            if (!GetLocalIPv4Addresses(localAdressInfos))
                return;

            foreach (UccAutoProvisoningInfo addressInfo in localAdressInfos)
            {
                if (m_disposed)
                    break;

                try
                {
                    m_logger.Trace("Try on local IP: {0}, MAC: {1}", addressInfo.LocalIpAddress.ToString(), addressInfo.MacAddress);

                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    IPAddress multicastaddress = IPAddress.Parse(autoProvSipMulticastAddress);
                    // Port 0 lets the OS choose a free port, which is read back below for the Via
                    // and Contact headers.
                    socket.Bind(new IPEndPoint(addressInfo.LocalIpAddress, 0));
                    // After 5000 ms without data Receive throws, which ends the task through its
                    // catch, logs at trace level and closes the socket.
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 5000);
                    IPEndPoint endPoint = (IPEndPoint)socket.LocalEndPoint;
                    string data = string.Format(autoProvRequestFormat, Strings.UccApiVersion, addressInfo.LocalIpAddress.ToString(), addressInfo.MacAddress, endPoint.Port, autoProvSipMulticastAddress);

                    byte[] bytes = Encoding.ASCII.GetBytes(data);

                    // The loop does not wait for a reply, so all interfaces are queried at about
                    // the same time.
                    socket.SendTo(bytes, bytes.Length, SocketFlags.None, new IPEndPoint(multicastaddress, autoProvSipPort));

                    // From here the task owns the socket and closes it whatever the outcome; each
                    // iteration captures its own socket and addressInfo.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            string responseString = string.Empty;
                            // 200 OK answers to the SUBSCRIBE are logged and skipped; the loop
                            // stops on the first message that is not one, on an empty read or on
                            // dispose, and only that last message is examined below.
                            do
                            {
                                if (m_disposed)
                                    break;

                                byte[] receiveBuffer = new byte[1024];
                                int receivedBytesCount = socket.Receive(receiveBuffer);
                                if (receivedBytesCount == 0)
                                    break;

                                responseString = Encoding.ASCII.GetString(receiveBuffer, 0, receivedBytesCount);
                                if (string.IsNullOrEmpty(responseString))
                                    break;

                                m_logger.Trace(responseString);

                            } while (responseString.StartsWith("SIP/2.0 200 OK"));

                            // Any other final message, such as an error status, is ignored and the
                            // socket is just closed.
                            if (responseString.StartsWith("NOTIFY"))
                            {
                                int beginOfUri = -1;
                                // An https URL wins even if an http one appears earlier; the URI
                                // is everything from the match to the end of the message.
                                beginOfUri = responseString.IndexOf("https://"); // use first option
                                if (beginOfUri == -1)
                                    beginOfUri = responseString.IndexOf("http://"); // use second option

                                if (beginOfUri != -1)
                                {
                                    string uri = responseString.Substring(beginOfUri);
                                    m_logger.Trace("Download: {0}", uri);

                                    UccWebClient wc = new UccWebClient();
                                    string xmlResponse = wc.DownloadString(uri);
                                    m_logger.Trace(xmlResponse);
                                    XmlDocument xmldoc = new XmlDocument();
                                    xmldoc.LoadXml(xmlResponse);
                                    // Expects pairs where a key element is followed by a sibling
                                    // holding its value, e.g.
                                    // <key>ServerPort</key><integer>5223</integer> gives port
                                    // 5223; keys without a following sibling are skipped.
                                    XmlNodeList keys = xmldoc.GetElementsByTagName("key");
                                    string serverName = string.Empty;
                                    int serverPort = UccAutoProvisioning.defaultUciPort;
                                    foreach (XmlNode key in keys)
                                    {
                                        string text = key.InnerText;
                                        if (key.NextSibling != null)
                                        {
                                            string value = key.NextSibling.InnerText;
                                            switch (text)
                                            {
                                                case "ServerName":
                                                    serverName = value;
                                                    break;

                                                case "ServerPort":
                                                    // A value that does not parse leaves serverPort at
                                                    // 0, not at the default.
                                                    Int32.TryParse(value, out serverPort);
                                                    break;
                                            }
                                        }
                                    }

                                    // Without a ServerName the reply is dropped silently, even if
                                    // a port was given.
                                    if (!string.IsNullOrEmpty(serverName))
                                    {
                                        addressInfo.HostAddress = serverName;
                                        addressInfo.UciPort = serverPort;
                                        addressInfo.ReceivedAutoProvResponse = true;

                                        if (!m_disposed)
                                        {
                                            // Read once into a local so an unsubscribe between the
                                            // null check and the call cannot make it null.
                                            ReceivedAutoprovHandler handler = ReceivedAutoprov;
                                            if ( handler != null)
                                                handler(addressInfo);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            // Timeouts, download failures and malformed XML all end here and are
                            // logged only at trace level.
                            m_logger.Trace(addressInfo.LocalIpAddress.ToString(), exception);
                        }

                        try
                        {
                            socket.Close();
                        }
                        catch (Exception exception)
                        {
                            m_logger.WarnException("Closing socket", exception);
                        }
                    });
                }
                catch (Exception exception)
                {
                    // A failure creating, binding or sending skips this address, and the loop
                    // moves on to the next one.
                    m_logger.WarnException("", exception);
                }
            }
        }

        /// <summary>
        /// Fills the list with at most one IPv4 address and its MAC per interface that is up, not
        /// loopback and has a gateway. Returns true if anything was collected, even when an
        /// exception stopped the scan partway.
        /// </summary>
        private bool GetLocalIPv4Addresses(List<UccAutoProvisoningInfo> localAdressInfos)
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    m_logger.Warn("No network available");
                    return false;
                }

                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (networkInterfaces == null)
                    return false;

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (m_disposed)
                        break;

                    if (networkInterface.OperationalStatus == OperationalStatus.Up)
                    {
                        if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        {
                            IPInterfaceProperties iPInterfaceProperties = networkInterface.GetIPProperties();

                            if (iPInterfaceProperties.GatewayAddresses.FirstOrDefault() != null)
                            {
                                foreach (UnicastIPAddressInformation addrInfo in iPInterfaceProperties.UnicastAddresses)
                                {
                                    if (m_disposed)
                                        break;

                                    if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                    {
                                        m_logger.Trace("Local IP: {0}", addrInfo.Address.ToString());
                                        localAdressInfos.Add(new UccAutoProvisoningInfo(addrInfo.Address, networkInterface.GetPhysicalAddress().ToString()));
                                        // Only the first IPv4 address of an interface is used.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception exception)
            {
                m_logger.ErrorException("", exception);
            }

            return localAdressInfos.Count > 0;
        }
    }
}
