using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The demo activation, tried at login when neither host nor login id is set. No activation
    /// code is available to this client, so the activation is refused with its error, which the
    /// login dialog shows.
    /// </summary>
    public static class UccDemoClientActivation
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        public const int ErrorNoActivationCode = 1;

        /// <summary>
        /// Fills the connection settings from a demo activation code. Returns false with the error
        /// code and message when no code can be activated.
        /// </summary>
        public static bool GetLoginCredentialsFromDemoActivationCode(UccConnectionSettings connectionSettings,
            out bool resetLocalSettings, out bool resetFavorites, out int activationError, out string activationErrorMessage)
        {
            // Without an activation the connection is still unknown, so the login dialog asks for it.
            resetLocalSettings = true;
            resetFavorites = false;

            m_logger.Info("No demo activation code found");
            activationError = ErrorNoActivationCode;
            activationErrorMessage = "No demo activation code found.";
            return false;
        }
    }
}
