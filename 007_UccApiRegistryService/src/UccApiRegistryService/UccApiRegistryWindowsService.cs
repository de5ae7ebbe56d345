/*
 * On service start the logging is configured and Open runs; on stop Close runs, and m_host ties
 * the two together. Open picks a port, hosts one UccClientRegistryService instance behind two
 * contracts on one address, and writes that address to the registry only after the host is open,
 * so a reader never finds an address with nothing listening yet. Close removes the value first and
 * then closes the host.
 */
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceProcess;
using Microsoft.Win32;
using NLog;
using UccNlog;

namespace UccApiRegistryService {
    /// <summary>
    /// The Windows service that hosts the registry on loopback net.tcp and publishes its address in
    /// HKLM\SOFTWARE\CYTEREN\UC_CLIENT\RegistryServiceTcpBinding, where the TSP reads it.
    /// </summary>
    public class UccApiRegistryWindowsService : ServiceBase {
        public const string RegistryKeyName = @"SOFTWARE\CYTEREN\UC_CLIENT";
        public const string RegistryValueName = "RegistryServiceTcpBinding";
        private const int StartPort = 50200;
        private const int EndPort = 50299;

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private ServiceHost m_host;

        public UccApiRegistryWindowsService() {
            ServiceName = "CyterenUccApiRegistryService";
        }

        static void Main() {
            ServiceBase.Run(new UccApiRegistryWindowsService());
        }

        protected override void OnStart(string[] args) {
            NLogConfigurator.Configure("UccApiRegistryService", false, 10);
            Open();
        }

        protected override void OnStop() {
            Close();
        }

        /// <summary>
        /// Opens the registry on the first free port of the range and returns its address.
        /// </summary>
        public string Open() {
            // The ports that GetExcludedPorts puts into this set for tcp are handed to the port
            // search, so the search passes over them.
            HashSet<int> excludedPorts = new HashSet<int>();
            UccApiUtils.UccApiUtils.GetExcludedPorts("tcp", excludedPorts);
            int port = UccApiUtils.UccApiUtils.FindFreeTcpPort(StartPort, EndPort, excludedPorts);
            string address = string.Format("net.tcp://{0}:{1}/cyteren/UccApiRegistryService", IPAddress.Loopback, port);

            // The TSP connects with Transport security and Windows credentials; the endpoints match it.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            m_host = new ServiceHost(new UccClientRegistryService());
            // Both contracts share one binding and one address, so a single listener serves both
            // of them.
            m_host.AddServiceEndpoint(typeof(IUccClientRegistry), binding, address);
            m_host.AddServiceEndpoint(typeof(IUccClientRegistar), binding, address);
            m_host.Open();

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyName)) {
                key.SetValue(RegistryValueName, address, RegistryValueKind.String);
            }
            m_logger.Info("Registry service listening at {0}", address);
            return address;
        }

        public void Close() {
            // OpenSubKey gives null when the key is missing, and DeleteValue with false ignores a
            // missing value, so Close also works when Open never ran. Clearing m_host makes a
            // second Close do nothing.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyName, true)) {
                key?.DeleteValue(RegistryValueName, false);
            }
            m_host?.Close();
            m_host = null;
        }
    }
}
