using System.Diagnostics;
using NLog;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// Starts the video meeting app of the menu item "Start video meeting": the UC server's
    /// meeting page, opened with the system's handler for web addresses.
    /// </summary>
    internal class NeonController
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        internal void LaunchNeonApp()
        {
            string address = "http://" + Settings.Default.NetworkHost + "/meeting/";
            m_logger.Info("Start video meeting: {0}", address);
            Process.Start(address);
        }
    }
}
