/*
 * Builds per-user local service addresses in lowercase, a named-pipe address and a loopback TCP
 * address. For TCP a free port is found by scanning a range and skipping ports in a
 * caller-supplied set, ports of active TCP connections and ports of active listeners.
 * GetExcludedPorts can fill that set from netsh's excluded port ranges before the search. A result
 * of 0 marks no free port, and the TCP address builder turns it into an empty string.
 */
using System;
using NLog;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace UccApiUtils
{
   internal static class UccApiUtils
   {
      // - Named pipe: net.pipe://localhost/cyteren/{windows username in lowercase}/ucclient
      // - TCP: net.tcp://127.0.0.1:{port}/cyteren/{windows username in lowercase}/ucclient

      static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

      internal static string GetNetPipeName4CurrentUser()
      {
         return String.Format("net.pipe://localhost/cyteren/{0}/ucclient", Environment.UserName).ToLower();
      }

      /// <summary>
      /// Returns the first free port or 0 when none is found or an error occurs. Example: range
      /// 5000 to 5002 with 5000 excluded and 5001 listening returns 5002.
      /// </summary>
      static internal int FindFreeTcpPort(int startPort, int endPort, HashSet<int> excludedPortSet)
      {
         int candidatePort = startPort;
         int foundPort = 0;

         try
         {
            m_logger.Trace(string.Format("{0} - {1}", startPort, endPort));

            // One snapshot is taken before the loop, so a port opened afterwards is not noticed.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            IPEndPoint[] tcpEndPointArray = ipGlobalProperties.GetActiveTcpListeners();

            // The do-while tests startPort once even when it exceeds endPort.
            do
            {
               bool portIsInUse = excludedPortSet.Contains(candidatePort);
               if (!portIsInUse)
               {
                  foreach (TcpConnectionInformation connection in tcpConnInfoArray)
                  {
                     if (connection.LocalEndPoint.Port == candidatePort)
                     {
                        m_logger.Trace(String.Format("TCP port {0} is in use.", candidatePort));
                        portIsInUse = true;
                        break;
                     }
                  }
               }
               if (!portIsInUse)
               {
                  foreach (IPEndPoint endPoint in tcpEndPointArray)
                  {
                     if (endPoint.Port == candidatePort)
                     {
                        m_logger.Trace(String.Format("TCP port {0} is in use for listening.", candidatePort));
                        portIsInUse = true;
                        break;
                     }
                  }
               }

               if (!portIsInUse)
               {
                  m_logger.Trace(String.Format("TCP port {0} is available.", candidatePort));
                  foundPort = candidatePort;
                  break;
               }
               candidatePort++;
            }
            while (candidatePort <= endPort);
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("", ex);
         }

         return foundPort;
      }

      internal static string GetTcpBindingName4CurrentUser(int startPort, int endPort, HashSet<int> excludedPortSet, out int chosenPort)
      {
         chosenPort = FindFreeTcpPort(startPort, endPort, excludedPortSet);
         if (chosenPort == 0)
            return string.Empty;

         return String.Format("net.tcp://{2}:{1}/cyteren/{0}/ucclient", Environment.UserName, chosenPort, IPAddress.Loopback).ToLower();
      }

      internal static void GetExcludedPorts(string protocol, HashSet<int> excludedPortSet)
      {
         m_logger.Info(string.Format("{0}", protocol));

         // Only letters are accepted because the value is spliced into the netsh argument string;
         // "tcp" passes, "tcp x" is rejected and the set stays unchanged.
         if (string.IsNullOrEmpty(protocol) || !Regex.IsMatch(protocol, "^[A-Za-z]+$"))
         {
            m_logger.Warn("Invalid protocol.");
            return;
         }

         try
         {
            Process process = new Process();

            process.StartInfo.FileName = "netsh.exe";
            process.StartInfo.Arguments = string.Format("interface ipv4 show excludedportrange protocol={0}", protocol);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Blocks until netsh closes its output.
            string netshOutput = process.StandardOutput.ReadToEnd();
            m_logger.Trace(netshOutput);

            foreach (string line in Regex.Split(netshOutput, "\r\n|\r|\n"))
            {
               if (!string.IsNullOrEmpty(line))
               {
                  // Header and text lines do not match; their named groups then have empty values,
                  // TryParse fails and the line is skipped.
                  Match match = Regex.Match(line, "\\s+(?<begin>\\d+)\\s+(?<end>\\d+)");
                  Group beginGroup = match.Groups["begin"];
                  Group endGroup = match.Groups["end"];
                  int beginPort, endPort;
                  if ((beginGroup != null) &&
                       (endGroup != null) &&
                       int.TryParse(beginGroup.Value, out beginPort) &&
                       int.TryParse(endGroup.Value, out endPort))
                  {
                     // Min and max make reversed ranges work; a line "  50000  50059" adds 60
                     // ports, and the set ignores duplicates.
                     int minPort = Math.Min(beginPort, endPort);
                     int maxPort = Math.Max(beginPort, endPort);
                     m_logger.Trace(string.Format("{0} - {1}", minPort, maxPort));
                     for (int port = minPort; port <= maxPort; port++)
                     {
                        excludedPortSet.Add(port);
                     }
                  }
               }
            }
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("", ex);
         }
      }
   }
}
