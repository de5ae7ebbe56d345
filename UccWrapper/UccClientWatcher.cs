using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using NLog;

namespace UccWrapper
{
    /// <summary>
    /// Watches whether the desktop client of the current Windows user is running. While its
    /// services are open, the client publishes the net.tcp address it serves them on (the one
    /// UccApiUtils.GetTcpBindingName4CurrentUser gave it, net.tcp://127.0.0.1:{port}/cyteren/{user}/ucclient)
    /// as the string value TcpBinding of HKEY_CURRENT_USER\Software\CYTEREN\UC_CLIENT, and removes
    /// it when they close. The client counts as running while that value holds an address whose
    /// port takes a TCP connection (a value left by a client that died does not count; the probe
    /// connects and closes at once, which a net.tcp listener drops quietly).
    /// Then TcpEndpointAddress is that address and NamedPipeEndpointAddress the user's pipe
    /// (UccApiUtils.GetNetPipeName4CurrentUser), which the client serves as well; otherwise both
    /// are null. The check runs once on construction and, when watching, every five seconds, and
    /// a change is reported through UccClientRunningStateChanged (on a timer thread).
    /// </summary>
    public class UccClientWatcher : IDisposable
    {
        public const string RegistryKeyName = @"Software\CYTEREN\UC_CLIENT";
        public const string RegistryValueName = "TcpBinding";
        private const int CheckInterval = 5000;

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private readonly object m_lock = new object();
        private Timer m_timer;
        private string m_tcpAddress;

        /// <summary>isRunning, then the TCP and the pipe address (both null when not running).</summary>
        public event Action<bool, EndpointAddress, EndpointAddress> UccClientRunningStateChanged;

        /// <param name="watch">keep checking and report changes; false checks only once</param>
        public UccClientWatcher(bool watch)
        {
            Check();
            if (watch)
                m_timer = new Timer(state => Check(), null, CheckInterval, CheckInterval);
        }

        public bool IsUccClientRunning { get; private set; }

        public EndpointAddress TcpEndpointAddress { get; private set; }

        public EndpointAddress NamedPipeEndpointAddress { get; private set; }

        private void Check()
        {
            string tcpAddress = null;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyName))
                    tcpAddress = key?.GetValue(RegistryValueName) as string;

                if (string.IsNullOrEmpty(tcpAddress))
                    tcpAddress = null;
                else
                {
                    Uri uri = new Uri(tcpAddress);
                    using (TcpClient probe = new TcpClient())
                        probe.Connect(uri.Host, uri.Port);
                }
            }
            catch (SocketException)
            {
                tcpAddress = null;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Cannot check the UC client's address.", e);
                tcpAddress = null;
            }

            bool running = tcpAddress != null;
            EndpointAddress tcp = running ? new EndpointAddress(tcpAddress) : null;
            EndpointAddress pipe = running ? new EndpointAddress(UccApiUtils.UccApiUtils.GetNetPipeName4CurrentUser()) : null;
            lock (m_lock)
            {
                if (tcpAddress == m_tcpAddress)
                    return;

                m_tcpAddress = tcpAddress;
                TcpEndpointAddress = tcp;
                NamedPipeEndpointAddress = pipe;
                IsUccClientRunning = running;
            }
            m_logger.Info("UC client running: {0} {1}", running, tcpAddress);
            UccClientRunningStateChanged?.Invoke(running, tcp, pipe);
        }

        public void Dispose()
        {
            m_timer?.Dispose();
            m_timer = null;
        }
    }
}
