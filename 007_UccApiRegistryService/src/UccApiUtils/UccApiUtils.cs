/*
 * Builds per-user endpoint addresses for local WCF connections and picks a TCP port for them.
 * FindFreeTcpPort scans a port range, skipping ports in use by active TCP connections or listeners
 * and ports in an exclusion set, which GetExcludedPorts fills from netsh's list of reserved
 * ranges. GetTcpBindingName4CurrentUser turns the port found into a net.tcp address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

using NLog;

namespace UccApiUtils
{
    internal static class UccApiUtils
    {
        /// <summary>
        /// The named-pipe address holds the current user name and is lowercased, so each user gets
        /// a distinct address.
        /// </summary>
        internal static string GetNetPipeName4CurrentUser()
        {
            return string.Format("net.pipe://localhost/cyteren/{0}/ucclient", 
                Environment.UserName).ToLower();
        }

        #region find free tcp port
        /// <summary>
        /// Returns the first port in startPort..endPort, inclusive, that is not in excludedPortSet,
        /// not the local port of an active TCP connection and not a listener port; returns 0 if
        /// none is free or an error occurs. The do-while checks startPort even when it exceeds
        /// endPort. Example: range 5000 to 5002 with 5000 excluded and 5001 listening gives 5002.
        /// </summary>
        internal static int FindFreeTcpPort(int startPort, int endPort, HashSet<int> excludedPortSet)
        {
            int chosenPort = startPort;
            int freePort = 0;
            try
            {
                m_logger.Trace(string.Format("{0} - {1}", startPort, endPort));

                IPGlobalProperties ipGlobalProps = IPGlobalProperties.GetIPGlobalProperties();
                // Taken once before the loop, so a port that is taken after this snapshot is not
                // seen.
                var tcpConnInfoList = ipGlobalProps.GetActiveTcpConnections();
                var tcpListenerList = ipGlobalProps.GetActiveTcpListeners();
                do
                {
                    // A null excludedPortSet throws here, and the catch turns that into a result
                    // of 0.
                    bool isInUse = excludedPortSet.Contains(chosenPort);
                    if(!isInUse)
                    {
                        foreach(var connInfo in tcpConnInfoList)
                        {
                            if(connInfo.LocalEndPoint.Port == chosenPort)
                            {
                                m_logger.Trace(string.Format("TCP port {0} is in use.", chosenPort));
                                isInUse = true;
                                break;
                            }
                        }
                    }
                    if(!isInUse)
                    {
                        foreach(var ipEndPoint in tcpListenerList)
                        {
                            if(ipEndPoint.Port == chosenPort)
                            {
                                m_logger.Trace(string.Format("TCP port {0} is in use for listening.", chosenPort));
                                isInUse = true;
                                break;
                            }
                        }
                    }

                    if (!isInUse)
                    {
                        m_logger.Trace(string.Format("TCP port {0} is available.", chosenPort));
                        freePort = chosenPort;
                        break;
                    }

                    chosenPort++;
                }
                while(chosenPort <= endPort);
            }
            catch(Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
            return freePort;
        }
        #endregion

        #region computes protocol-query dependent tcp binding name
        internal static string GetTcpBindingName4CurrentUser(int startPort, int endPort, HashSet<int> excludedPortSet, out int chosenPort)
        {
            chosenPort = FindFreeTcpPort(startPort, endPort, excludedPortSet);
            if (chosenPort == 0)
            {
                return string.Empty;
            }
            return string.Format("net.tcp://{2}:{1}/cyteren/{0}/ucclient",
               Environment.UserName, chosenPort, IPAddress.Loopback).ToLower();
        }
        #endregion

        #region get excluded ports

        /// <summary>
        /// Adds every port of each range that netsh lists as excluded for the protocol to the
        /// caller's set; nothing is removed, and failures are only logged.
        /// </summary>
        internal static void GetExcludedPorts(string protocol, HashSet<int> excludedPortSet)
        {
            m_logger.Info($"{protocol}");
            try
            {
                // Only letters and digits pass, so the value cannot add further arguments to the
                // netsh command line.
                if (string.IsNullOrEmpty(protocol) || !Regex.IsMatch(protocol, "^[A-Za-z0-9]+$"))
                {
                    m_logger.Warn($"Invalid protocol: {protocol}");
                    return;
                }

                var netshProcess = new Process
                {
                    StartInfo =
                        {
                            FileName = "netsh.exe",
                            Arguments = $"interface ipv4 show excludedportrange protocol={protocol}", 
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        }
                };
                netshProcess.Start();

                string output = netshProcess.StandardOutput.ReadToEnd();
                m_logger.Trace(output);
                foreach (string line in Regex.Split(output, "\r\n|\r|\n"))
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // Data rows hold two numbers, each preceded by whitespace; header and other
                    // lines leave the groups empty, TryParse fails, and the line is skipped.
                    // Example: a row "  5000  5009" adds the 10 ports 5000 through 5009.
                    var m = Regex.Match(line, @"\s+(?<begin>\d+)\s+(?<end>\d+)");
                    var beginGroup = m.Groups["begin"];
                    var endGroup = m.Groups["end"];
                    if (beginGroup != null && endGroup != null && 
                        int.TryParse(beginGroup.Value, out var beginPort) &&
                        int.TryParse(endGroup.Value, out var endPort))
                    {
                        // Min and Max accept the pair in either order.
                        int minPort = Math.Min(beginPort, endPort);
                        int maxPort = Math.Max(beginPort, endPort);
                        m_logger.Trace($"{minPort} - {maxPort}");
                        for(int port = minPort; port <= maxPort; port++)
                        {
                            excludedPortSet.Add(port);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }
        #endregion

        #region logging
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
