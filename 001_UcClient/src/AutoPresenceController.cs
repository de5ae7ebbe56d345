using System;
using NLog;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// Follows the state of the computer (locked or not) for the automatic presence; the
    /// settings say whether a locked computer counts as away.
    /// </summary>
    internal sealed class AutoPresenceController : IDisposable
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private readonly UccServerConnection m_serverConnection;
        private bool m_awayOnLock;

        internal AutoPresenceController(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            ApplySettings();
        }

        internal bool IsComputerLocked { get; private set; }

        internal void ApplySettings()
        {
            m_awayOnLock = Settings.Default.AutoPresenceAwayOnLock;
        }

        internal void OnComputerLocked(bool locked)
        {
            IsComputerLocked = locked;
            m_logger.Info("Computer locked: {0}, away on lock: {1}, presence {2}", locked, m_awayOnLock, m_serverConnection.OwnPresenceState);
        }

        public void Dispose()
        {
        }
    }
}
