using NLog;

namespace UcClient
{
    /// <summary>
    /// Starts the video meeting app of the menu item "Start video meeting"; none is installed
    /// with this client, which the log says.
    /// </summary>
    internal class NeonController
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        internal void LaunchNeonApp()
        {
            m_logger.Info("No video meeting app installed");
        }
    }
}
