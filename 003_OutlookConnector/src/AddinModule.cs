using System;
using NLog;
using UccAPI;
using UccNlog;
using OutlookConnector.ViewModels;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    /// <summary>
    /// The add-in as Outlook loads it (registered as SF.UcClient.OutlookConnector.AddinModule).
    /// Outlook hands in its Application; OnStartupComplete starts the add-in: settings, number
    /// converter, phone number cache (reading the contact folders), the connection to the client
    /// (CallController, following the default calendar's free/busy), the explorer's selection
    /// (ContactController, EmailController) and the view model of the add-in's pane.
    /// OnBeginShutdown closes them again.
    /// </summary>
    public class AddinModule
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        private Dispatcher m_dispatcher;
        private PhoneNumberCache m_phoneNumberCache;
        private CallController m_callController;
        private ContactController m_contactController;
        private EmailController m_emailController;

        public AddinModule(Office.Application outlookApp)
        {
            OutlookApp = outlookApp;
        }

        public static AddinModule CurrentInstance { get; private set; }

        public Office.Application OutlookApp { get; }

        public Settings Settings { get; private set; }

        public UccPhoneNumberConverter PhoneNumberConverter { get; private set; }

        /// <summary>What the add-in's pane shows; null before the start.</summary>
        public MainControlViewModel MainControlViewModel { get; private set; }

        public void OnStartupComplete()
        {
            CurrentInstance = this;
            Settings = new SettingsStore().Load();
            NLogConfigurator.Configure("OutlookConnector", true, Settings.MaxCountArchiveFiles);
            NLogConfigurator.SetLogLevel(Settings.LogLevel);
            m_logger.Info("Outlook connector starts");

            PhoneNumberConverter = new UccPhoneNumberConverter(string.Empty, Settings.AreaCode, string.Empty, Settings.InternalNumberLength, false, null)
            {
                CountryCode = Settings.CountryCode
            };
            m_dispatcher = new Dispatcher("OutlookConnectorUI");

            m_phoneNumberCache = new PhoneNumberCache();
            m_callController = new CallController(m_phoneNumberCache);
            m_callController.InitializeCalendar(OutlookApp.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderCalendar));
            m_contactController = new ContactController(OutlookApp);
            m_emailController = new EmailController(OutlookApp);
            MainControlViewModel = new MainControlViewModel(m_phoneNumberCache, m_callController, m_contactController, m_emailController, m_dispatcher);

            // Read once the pane listens, so it shows the result.
            var folders = new MapiFolderCache();
            folders.Initialize(Settings.SearchFolders, Settings.SearchAddressLists);
            m_phoneNumberCache.InitializePhoneNumberCache(folders, false, false);
        }

        public void OnBeginShutdown()
        {
            m_logger.Info("Outlook connector ends");
            try
            {
                MainControlViewModel?.Cleanup();
                m_phoneNumberCache?.CancelInitialization(true);
                m_callController?.Dispose();
                m_dispatcher?.InvokeShutdown();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Shutdown", e);
            }
            MainControlViewModel = null;
            CurrentInstance = null;
        }
    }
}
