using System;
using Sentry;

namespace UcClient
{
    /// <summary>
    /// Crash reporting and session tracking through Sentry. No DSN is configured: the empty DSN
    /// keeps the SDK disabled, so nothing is sent.
    /// </summary>
    public static class UccSentryReporting
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        private const string Dsn = "";

        /// <summary>
        /// Starts the SDK; disposing the result flushes and shuts it down.
        /// </summary>
        public static IDisposable Initialize()
        {
            IDisposable sentry = SentrySdk.Init(Dsn);
            m_logger.Info("Error reporting enabled: {0}", SentrySdk.IsEnabled);
            return sentry;
        }

        /// <summary>
        /// Applies the loaded settings: the user may have switched error reporting off.
        /// </summary>
        public static void Configure()
        {
            if (!Properties.Settings.Default.ErrorReportingEnabled)
            {
                m_logger.Info("Error reporting switched off in the settings");
                SentrySdk.Close();
            }
        }

        public static void SessionStart()
        {
            SentrySdk.StartSession();
        }

        public static void SessionEnd()
        {
            SentrySdk.EndSession();
        }

        public static void AddBreadcrumb(string message)
        {
            SentrySdk.AddBreadcrumb(message);
        }

        /// <summary>
        /// Reports the exception and waits for it to be sent; returns the id of the report.
        /// </summary>
        public static string ReportCrashDump(Exception exception)
        {
            SentryId crashId = SentrySdk.CaptureException(exception);
            SentrySdk.Flush(TimeSpan.FromSeconds(5));
            return crashId.ToString();
        }
    }
}
