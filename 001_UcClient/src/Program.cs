using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using NLog;
using UccAPI;
using UccNlog;
using UccSettingsUtils;
using UccWrapper;
using UccWrapper.UccServiceReference;
using UccPhoneNumberSource = UccWrapper.UccServiceReference.UccPhoneNumberSource;

namespace UcClient {
    internal static class Program {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private static Mutex m_appMutex;

        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args) {
            // Initialize NLog for API first
            NLogConfigurator.Configure("UccClient", true, Properties.Settings.Default.MaxCountArchiveFiles);

            // Crash reporting is on for the whole run and is shut down when Main leaves this
            // block, on every return path.
            using (UccSentryReporting.Initialize()) {
                // Compatibility settings are removed at startup and again after the message loop
                // ends.
                FormMain.RemoveAppCompatibilitySettings();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                WindowsFormsSettings.SetDPIAware();
                WindowsFormsSettings.FormThickBorder = true;
                WindowsFormsSettings.MdiFormThickBorder = true;

                // Fatal level is used for these banners so they are written whatever log level is
                // set.
                m_logger.Fatal("----------------------------------------------------------------------------------------------");
                m_logger.Fatal("Log begin");

                LogVersionInformation();

                Thread.CurrentThread.Name = "MainGUI";
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // Load settings from .Net settings file
                LoadSettings();

                // Migrate the old unsafe password to the new secure one
                MigratePassword();

                // This repeats the level setting using the value LoadSettings may have just
                // changed.
                NLogConfigurator.SetLogLevel(Properties.Settings.Default.LogLevel);

                UccUtils.DetectDotNetFrameworkVersions();
                UccUtils.LoadResources();

                // Localization needs the loaded settings and the loaded resources, so it must come
                // after both.
                InitializeLocalization();
                InitializeDevExpressUiAndSkins();

                // Command line work runs before the single instance check, because it talks to the
                // copy that is already running rather than starting a new window.
                if (ParseAndHandleCommandLineArgs(args)) {
                    m_logger.Fatal("Bye");
                    m_logger.Fatal("----------------------------------------------------------------------------------------------");
                    // import finished, or command line arguments handled
                    return;
                }

                string testedPath;
                // Crash dumps and logs are written to these folders, so the client refuses to
                // start when it cannot write to them.
                if (!IsTempAndLoggingDirWritable(out testedPath)) {
                    XtraMessageBox.Show(
                        string.Format(
                            UccUtils.GetString("ErrorTempDirectoryAccessDenied").Replace(@"\n", Environment.NewLine), testedPath),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                // check if application is already running
                if (!IsFirstUcClientStarted()) {
                    // The message is broadcast to every top level window, and only windows that
                    // registered the same message name react to it.
                    TriggerRunningInstanceToPopUp();

                    m_logger.Fatal("Bye");
                    m_logger.Fatal("----------------------------------------------------------------------------------------------");

                    return;
                }

                // create semaphore, so that installers will know we are already running
                IntPtr runningInstanceSemaphoreHandle = CreateRunningInstanceSemaphoreForDetectionByInstaller();

                try {
                    // start message pump
                    m_logger.Fatal("----------------------------------------------------------------------------------------------");
                    m_logger.Fatal("UCC Client initializes main window");

                    UccSentryReporting.Configure();
                    UccSentryReporting.SessionStart();
                    UccSentryReporting.AddBreadcrumb("Run");

                    Application.Run(new FormMain());

                    // This second removal runs only when the message loop returns without
                    // throwing.
                    FormMain.RemoveAppCompatibilitySettings();
                } catch (FileNotFoundException ex) {
                    HandleFileNotFoundException(ex);
                } catch (PanelLayoutCorruptException) {
                    m_logger.Error("Panel layout or skin corrupt");
                } catch (Exception ex) {
                    bool writeFullDump = Properties.Settings.Default.LogWriteFullDump;
                    string archivePath = DumpUnhandledException(ex, writeFullDump);

                    m_logger.ErrorException("Show exception", ex);

                    MessageBox.Show(
                        new Form {TopMost = true},
                        string.Format(UccUtils.GetString("MessageUnhandledException").Replace(@"\n", Environment.NewLine), ex.Message, archivePath),
                        UccUtils.GetString("ApplicationName"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }

                UccSentryReporting.SessionEnd();

                // close semaphore
                m_logger.Trace("Close semaphore for detecting running instance");
                // A zero handle from a failed creation is also passed here.
                InteropUtils.CloseHandle(runningInstanceSemaphoreHandle);

                m_logger.Fatal("Bye");
                m_logger.Fatal("----------------------------------------------------------------------------------------------");
                m_logger.Fatal("UCC Client closed successfully.");
                m_logger.Fatal("----------------------------------------------------------------------------------------------");
            }
        }

        private static void LogVersionInformation() {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            string strVersion = "v" + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;

            m_logger.Fatal("Version: {0}", strVersion);

            // Logging level has to be set again as API overwrites it
            NLogConfigurator.SetLogLevel(Properties.Settings.Default.LogLevel);

            m_logger.Fatal("Machine: {0}, User: {1}", Environment.MachineName, Environment.UserName);
            m_logger.Fatal("OS: {0}, 64bit OS: {1}, 64bit process: {2}, .NET runtime: {3}", Environment.OSVersion, Environment.Is64BitOperatingSystem, Environment.Is64BitProcess, Environment.Version);
            m_logger.Fatal("Is Server OS: {0}, is running in RDP session: {1}", UccUtils.IsWindowsServer(), UccUtils.IsRunningInRdpSession());
        }

        private static void LoadSettings() {
            // A settings file that already exists is loaded as it is. When none exists, old
            // settings are upgraded and custom defaults are applied, and each step saves to the
            // new file.
            if (UccSettingsLoader.ExistsSettingsFile("UccClient", "user.config")) {
                try {
                    UccSettingsLoader.LoadSettings(Properties.Settings.Default, "UccClient", "user.config");
                } catch (Exception ex) {
                    m_logger.ErrorException("Could not load settings from user.config file", ex);
                }
            } else {
                try {
                    // The upgrade runs only once, because the flag is stored as false when the
                    // file is saved.
                    if (Properties.Settings.Default.UpgradeSettingsRequired) {
                        m_logger.Trace("Upgrade settings");
                        Properties.Settings.Default.Upgrade();
                        Properties.Settings.Default.UpgradeSettingsRequired = false;
                    }

                    m_logger.Trace("Move settings to new settings file");
                    UccSettingsLoader.SaveSettings(Properties.Settings.Default, "UccClient", "user.config");
                } catch (Exception ex) {
                    m_logger.ErrorException("Could not upgrade old settings.", ex);
                }

                try {
                    // Custom defaults are applied only when no settings file exists yet, so they
                    // never overwrite what the user has already chosen.
                    string customDefaultSettingsFile = UccUtils.ApplicationPath() + "CustomDefaultUser.config";

                    if (File.Exists(customDefaultSettingsFile)) {
                        m_logger.Info("Import custom default settings from file {0}", customDefaultSettingsFile);
                        UccSettingsLoader.ImportSettings(Properties.Settings.Default, customDefaultSettingsFile);
                        UccSettingsLoader.SaveSettings(Properties.Settings.Default, "UccClient", "user.config");
                    }
                } catch (Exception ex) {
                    m_logger.ErrorException("Could not import custom default settings", ex);
                }
            }

            // Overwrite settings with custom forced settings
            try {
                // Forced settings are applied on every start, after everything else, so they
                // always win over user values.
                string customForcedSettingsFile = UccUtils.ApplicationPath() + "CustomForcedUser.config";
                if (File.Exists(customForcedSettingsFile)) {
                    m_logger.Info("Import custom forced settings from file {0}", customForcedSettingsFile);
                    UccSettingsLoader.ImportSettings(Properties.Settings.Default, customForcedSettingsFile);
                    UccSettingsLoader.SaveSettings(Properties.Settings.Default, "UccClient", "user.config");
                }
            } catch (Exception ex) {
                m_logger.ErrorException("Could not import custom forced settings", ex);
            }
        }

        internal static string GetDefaultLanguageCodeUi() {
            string currentLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            // Only German, Dutch and French have their own UI text, and every other culture falls
            // back to English.
            if (currentLang == "de" || currentLang == "nl" || currentLang == "fr")
                return currentLang;

            return "en";
        }

        internal static string GetDefaultLanguageCodeTimeAndDate() {
            string currentLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            switch (currentLang) {
                case "de":
                case "fr":
                    return currentLang;

                // Dutch uses the full Netherlands culture name for date and time, while German and
                // French use the neutral two letter codes.
                case "nl":
                    return "nl-NL";

                default:
                    return "en";
            }
        }

        private static void MigratePassword() {
            // migrate the old unsafe password to the new secure one
            try {
                // Migration runs only when an old password exists and no protected one has been
                // stored yet.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.Password) && string.IsNullOrEmpty(Properties.Settings.Default.ProtectedPassword))
                    Properties.Settings.Default.ProtectedPassword =
                        PasswordEncryption.ProctectSecureString(
                            PasswordEncryption.StringToSecureString(PasswordEncryption.Decrypt(Properties.Settings.Default.Password)));
            } catch (Exception) {
                // When decrypting or protecting fails, the password is lost and the user will have
                // to enter it again.
                Properties.Settings.Default.ProtectedPassword = string.Empty;
            }

            // The old password field is always emptied, whether or not the migration worked.
            Properties.Settings.Default.Password = string.Empty;
        }

        private static void InitializeLocalization() {
            string currentLang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            // ReSharper disable once UnusedVariable
            string currentLangLocale = Thread.CurrentThread.CurrentCulture.ToString();

            // An empty UI language means first start, so both codes are set from the system
            // culture. If only the date code is empty, just that one is filled in.
            if (string.IsNullOrEmpty(Properties.Settings.Default.LanguageCodeUI)) {
                m_logger.Trace("Default UI culture: {0}", currentLang);

                Properties.Settings.Default.LanguageCodeUI = GetDefaultLanguageCodeUi();
                Properties.Settings.Default.LanguageCodeTimeAndDate = GetDefaultLanguageCodeTimeAndDate();
            } else if (string.IsNullOrEmpty(Properties.Settings.Default.LanguageCodeTimeAndDate)) {
                m_logger.Trace("Default UI culture: {0}", currentLang);

                Properties.Settings.Default.LanguageCodeTimeAndDate = GetDefaultLanguageCodeTimeAndDate();
            }

            // A saved language code that is not valid makes CultureInfo throw, and Main has no
            // handler around this call.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Properties.Settings.Default.LanguageCodeUI);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(Properties.Settings.Default.LanguageCodeTimeAndDate);
        }

        private static void InitializeDevExpressUiAndSkins() {
            // DevExpress UI initialization
            Assembly assemblyWithUserSkin = typeof(DevExpress.UserSkins.CyterenBezier).Assembly;

            // register the skins in the assembly
            SkinManager.Default.RegisterAssembly(assemblyWithUserSkin);

            // Form skins must be switched on before a skin is chosen, so that form borders use it.
            SkinManager.EnableFormSkins();

            if (string.IsNullOrEmpty(Properties.Settings.Default.SkinName))
                Properties.Settings.Default.SkinName = "CyterenDark";

            // The base look and feel is always this skin. The user's choice is applied through
            // UccSkinManager instead.
            UserLookAndFeel.Default.SkinName = "CyterenBezier";

            UccSkinManager.LoadSkins();

            // A saved skin name that is not in the available list leaves SelectedSkin unchanged.
            foreach (string skinName in UccSkinManager.AvailableSkins)
                if (skinName == Properties.Settings.Default.SkinName)
                    UccSkinManager.SelectedSkin = skinName;

            // set font
            UccSkinFormat skin = UccSkinManager.GetFormat("Default", "Default");
            // The default font and menu font come from the "Default" format of the selected skin,
            // so the skin must be loaded first.
            AppearanceObject.DefaultFont = new Font(skin.Font, skin.FontSize, skin.FontUnit);
            AppearanceObject.DefaultMenuFont = new Font(skin.Font, skin.FontSize, skin.FontUnit);
        }

        /// <summary>
        ///     Parse command line arguments and handle them.
        /// </summary>
        /// <param name="args">String array with command line arguments.</param>
        /// <returns>True if command line arguments where processed, false if we should start the message pump.</returns>
        private static bool ParseAndHandleCommandLineArgs(string[] args) {
            string phoneNumber = string.Empty;
            string faxNumber = string.Empty;
            string csvInputFile = string.Empty;
            string csvOutputFile = string.Empty;
            // This count stays at 1 unless a value from 1 to 10 is parsed.
            int concurrentFaxCount = 1;
            List<string> pdfFilesArgs = new List<string>();
            bool deletePdfFilesAfterSent = false;
            bool showHelp = false;
            // Set by any argument the client acts on. If it stays false, the normal window starts.
            bool startedAsSenderOrPhone = false;
            bool askedForUnsupportedFileTypeFound = false;
            string unsupportedFileTypeFound = string.Empty;

            try {
                char[] trimChars = {'"', ' ', '\''};

                // parse command line arguments
                foreach (string arg in args) {
                    m_logger.Info("arg: {0}", arg);

                    if (string.IsNullOrEmpty(arg))
                        continue;

                    // "-Embedding" is compared without regard to case, and it ends the process at
                    // once.
                    if (string.Compare(arg, "-Embedding", true) == 0) {
                        // UC Sender starts picture service as local server, just exit
                        m_logger.Info("Launched as COM server, ignore any other parameters and terminate. Running instance will take care of.");
                        return true;
                    }

                    // The prefixes must start the argument exactly and are matched with case. A
                    // quoted argument such as "/PHONENUMBER=..." does not match.
                    if (arg.IndexOf("/PHONENUMBER=") == 0) {
                        phoneNumber = arg.Substring("/PHONENUMBER=".Length);
                        m_logger.Info("Phonenumber param: ", phoneNumber);
                        phoneNumber = UccUtils.DecodeCalltoLinkPhoneNumber(phoneNumber);
                        m_logger.Info("Decoded param: ", phoneNumber);
                        startedAsSenderOrPhone = true;
                    } else if (arg.IndexOf("/FAXNUMBER=") == 0) {
                        faxNumber = arg.Substring("/FAXNUMBER=".Length);
                        m_logger.Info("Faxnumber param: ", faxNumber);
                        faxNumber = UccUtils.DecodeCalltoLinkPhoneNumber(faxNumber);
                        m_logger.Info("Decoded param: ", faxNumber);
                        startedAsSenderOrPhone = true;
                    } else if (arg.IndexOf("/SERIALFAXINPUT=") == 0) {
                        csvInputFile = arg.Substring("/SERIALFAXINPUT=".Length).Trim(trimChars);
                        m_logger.Info("Serial fax input: ", csvInputFile);
                        startedAsSenderOrPhone = true;
                    } else if (arg.IndexOf("/SERIALFAXOUTPUT=") == 0) {
                        csvOutputFile = arg.Substring("/SERIALFAXOUTPUT=".Length).Trim(trimChars);
                        m_logger.Info("Serial fax output file: ", csvOutputFile);
                        startedAsSenderOrPhone = true;
                    } else if (arg.IndexOf("/CONCURRENTFAXCOUNT=") == 0) {
                        string strVal = arg.Substring("/CONCURRENTFAXCOUNT=".Length).Trim(trimChars);
                        int tmpCount = 0;
                        // Text that cannot be parsed gives 0, which is outside the range, so the
                        // default of 1 is kept.
                        int.TryParse(strVal, out tmpCount);

                        if (tmpCount >= 1 && tmpCount <= 10)
                            concurrentFaxCount = tmpCount;

                        m_logger.Info("Count of concurrent serial faxes: ", concurrentFaxCount);
                        startedAsSenderOrPhone = true;
                    } else if (arg == "/DELETEPDFAFTERSENT") {
                        m_logger.Info("Delete pdf files after fax has been sent");
                        deletePdfFilesAfterSent = true;
                    } else if (arg.ToLowerInvariant().EndsWith(".pdf")) {
                        pdfFilesArgs.Add(arg);
                        m_logger.Info("PDF file: {0}", arg);
                        startedAsSenderOrPhone = true;
                    } else if (arg == "/?" || arg == "/h") {
                        m_logger.Info("Show help");

                        showHelp = true;
                        startedAsSenderOrPhone = true;
                    } else if (!askedForUnsupportedFileTypeFound) {
                        try {
                            unsupportedFileTypeFound = Path.GetExtension(arg);
                            
                            if (!string.IsNullOrEmpty(unsupportedFileTypeFound)) {
                                m_logger.Warn("Found file name with extension {0}, we support only pdf files", unsupportedFileTypeFound);
                                
                                askedForUnsupportedFileTypeFound = true;
                                startedAsSenderOrPhone = true;
                            }
                        } catch (Exception) { // we do not care here
                        }
                    }
                }
            } catch (Exception ex) {
                m_logger.ErrorException("Parsing command line arguments.", ex);
            }

            if (!startedAsSenderOrPhone)
                return false;

            // Help is shown on its own and overrides every other argument.
            if (showHelp) {
                ShowCommandLineHelp();
                return true;
            }

            // After the unsupported file message, the remaining arguments are still sent.
            if (askedForUnsupportedFileTypeFound) {
                XtraMessageBox.Show(
                    string.Format(UccUtils.GetString("MessageErrorFoundNotSupportedFileTypeForFax"), unsupportedFileTypeFound),
                    UccUtils.GetString("ApplicationName"),
                    MessageBoxButtons.OK, 
                    MessageBoxIcon.Information);
            }

            try {
                m_logger.Info("Connect to UC Client");
                // Every command line action needs a client that is already running, and with none
                // running the user is only told so.
                using (UccClientWatcher ucClientWatcher = new UccClientWatcher(false)) {
                    if (!ucClientWatcher.IsUccClientRunning) {
                        XtraMessageBox.Show(
                            UccUtils.GetString("ErrorUcClientNotRunning"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);

                        return true;
                    }

                    // connect to pipe of UC Client
                    UccSoftPhoneClient uccSoftPhoneClient = null;

                    System.ServiceModel.Channels.Binding binding = null;
                    EndpointAddress endpointAddress = null;

                    // TCP with Windows credentials is preferred, and the named pipe is used only
                    // when there is no TCP address.
                    if (ucClientWatcher.TcpEndpointAddress != null) {
                        endpointAddress = ucClientWatcher.TcpEndpointAddress;
                        binding = new NetTcpBinding(SecurityMode.Transport) {
                            Security = {
                                Transport = {
                                    ClientCredentialType = TcpClientCredentialType.Windows
                                }
                            }
                        };
                    } else if (ucClientWatcher.NamedPipeEndpointAddress != null) {
                        endpointAddress = ucClientWatcher.NamedPipeEndpointAddress;
                        binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport) {
                            Security = {
                                Transport = {
                                    ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign
                                }
                            }
                        };
                    }

                    if (binding == null) {
                        XtraMessageBox.Show(
                            UccUtils.GetString("ErrorUcClientNotRunning"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);

                        return true;
                    }

                    // connect to UCC Client via WCF
                    m_logger.Info("Create UccSoftPhoneClient");
                    uccSoftPhoneClient = new UccSoftPhoneClient(binding, endpointAddress);

                    if (uccSoftPhoneClient == null) {
                        XtraMessageBox.Show(
                            UccUtils.GetString("ErrorConnectingToRunningUcClient"),
                            UccUtils.GetString("ApplicationName"),
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning);

                        return true;
                    }

                    // Only one action is taken, in this order: serial fax first, then the phone
                    // call, then the PDF fax. A fax number given without PDF files does nothing.
                    if (!string.IsNullOrEmpty(csvInputFile)) {
                        // Serial Fax
                        m_logger.Info("Start serial fax. Input: {0}, write results to: {1}, delete after sent: {2}", csvInputFile, csvOutputFile, deletePdfFilesAfterSent);

                        uccSoftPhoneClient.SendSerialFaxes(csvInputFile, csvOutputFile, deletePdfFilesAfterSent, concurrentFaxCount);

                        m_logger.Info("Done");
                    } else if (!string.IsNullOrEmpty(phoneNumber)) {
                        m_logger.Info("Place call to: {0}", phoneNumber);
                        // same as call to link
                        uccSoftPhoneClient.PlaceCallEx(phoneNumber, UccPhoneNumberSource.CallToLink, true);
                        m_logger.Info("Done");
                    } else if (pdfFilesArgs.Count > 0) {
                        m_logger.Info("Send {0} pdf files as fax to {1}. Delete after sent: {2}", pdfFilesArgs.Count, faxNumber, deletePdfFilesAfterSent);
                        // An empty fax number is passed as it is, and the running client then asks
                        // the user for a number.
                        uccSoftPhoneClient.SendFaxesShowDialog(faxNumber, pdfFilesArgs.ToArray(), deletePdfFilesAfterSent);
                        m_logger.Info("Done");
                    }
                }
            } catch (Exception ex) {
                m_logger.ErrorException("Caught exception.", ex);
            }

            // Returns true even when connecting or sending failed, so the new process never opens
            // its own window.
            return true;
        }

        private static void ShowCommandLineHelp() {
            XtraMessageBox.Show(
                "Command line parameters:\r\n" +
                "\r\n" +
                "/PHONENUMBER=\"+ 4972112345678\"\r\n" +
                "    Place call to given number.\r\n" +
                "\r\n" +
                "\"c:\\test\\test.pdf\"\r\n" +
                "    Send pdf file as fax.\r\n" +
                "\r\n" +
                "/FAXNUMBER=\"+4972112345678\"\r\n" +
                "    If not given, the client will prompt for a fax number.\r\n" +
                "\r\n" +
                "/SERIALFAXINPUT=\"c:\\test\\test.csv\"\r\n" +
                "    csv file for sending serial fax, each line defines one fax job.\r\n" +
                "\r\n" +
                "    Example:\r\n" +
                "    \"+4972112345678\";\"c:\\test\\test.pdf\"\r\n" +
                "    \"(0721) 12345678\";\"c:\\test\\test42.pdf\"\r\n" +
                "\r\n" +
                "/SERIALFAXOUTPUT=\"c:\\test\\testresult.csv\"\r\n" +
                "    Report of serial fax as csv file.\r\n" +
                "    \"<fax number from csv>\";\"<dialed number>\";\"<pdf file>\";\"<result>\";\"<redial attempts>\";\"<sent pages>/<total pages>\";\"<timestamp>\"\r\n" +
                "\r\n" +
                "/CONCURRENTFAXCOUNT=2\r\n" +
                "    Count of allowed synchronous serial faxes (1..10). Default: 1 concurrent fax.\r\n" +
                "\r\n" +
                "/DELETEPDFAFTERSENT\r\n" +
                "    Delete pdf files after fax transmission.\r\n" +
                "\r\n" +
                "The CYTEREN UCC Client must be running and connected to a server before you can place calls or start fax transmissions via command line parameters.",
                UccUtils.GetString("ApplicationName"),
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private static bool IsFirstUcClientStarted() {
            bool createdNew = false;

            // The mutex is kept in a static field so it lives for the whole process. createdNew is
            // true only in the first process that creates it.
            try {
                // Mutex is owned by first process.
                m_appMutex = new Mutex(false, "UC Client 561BFD73-880A-45FD-B32F-0A7D9234474A", out createdNew);
            } catch (Exception) {
                // When the mutex cannot be created, the process counts as a second copy and exits.
                return false;
            }

            return createdNew;
        }

        private static bool IsTempAndLoggingDirWritable(out string testedDirectory) {
            testedDirectory = string.Empty;

            try {
                string tempPath = Path.GetTempPath();
                testedDirectory = tempPath;

                if (!IsDirectoryWritable(tempPath))
                    return false;

                string logPath = NLogConfigurator.GetLoggingBase("UccClient", true);
                testedDirectory = logPath;

                // The log folder is created first, so on first start it counts as writable rather
                // than missing.
                if (!Directory.Exists(logPath))
                    Directory.CreateDirectory(logPath);

                return IsDirectoryWritable(logPath);
            } catch (Exception) {
            }

            return false;
        }

        private static bool IsDirectoryWritable(string dirPath) {
            try {
                // Writes a file with a random name that is deleted when it is closed, so the test
                // leaves nothing behind.
                using (File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) {
                }

                return true;
            } catch (Exception) {
            }

            return false;
        }

        private static void TriggerRunningInstanceToPopUp() {
            m_logger.Info("This is a 2nd instance -> send pop up message to running instance");

            const int HWND_BROADCAST = 0xffff;
            int uMsg = (int) InteropUtils.RegisterWindowMessage("PopUpSfUcClientReq");
            InteropUtils.PostMessage(new IntPtr(HWND_BROADCAST), uMsg, new IntPtr(0), new IntPtr(0));
        }

        private static IntPtr CreateRunningInstanceSemaphoreForDetectionByInstaller() {
            IntPtr runningInstanceSemaphore = new IntPtr(0);

            try {
                // Installers look for this named semaphore to tell whether the client is running.
                // It is held until Main closes the handle.
                runningInstanceSemaphore = InteropUtils.CreateSemaphore(0, 1, "SfUcClientRunning");
            } catch (Exception ex) {
                m_logger.WarnException("Could not create semaphore for detecting running instance", ex);
            }

            return runningInstanceSemaphore;
        }

        private static void HandleFileNotFoundException(FileNotFoundException ex) {
            bool promptForUniversalCrt = false;
            string errorDetails = ex.FileName;

            try {
                // A missing native phone DLL is checked for the missing Universal CRT files in the
                // 32 bit system folder, each in turn. The first file found missing is the one
                // shown to the user.
                if (ex.FileName.ToLower() == "uccsipphone.dll") {
                    string sys32 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);

                    if (!string.IsNullOrEmpty(sys32)) {
                        string missingFile = Path.Combine(sys32, "api-ms-win-core-console-l1-1-0.dll");
                        
                        if (!File.Exists(missingFile)) {
                            m_logger.Error("Universal CRT API not installed. File missing: {0}", missingFile);
                            promptForUniversalCrt = true;
                            errorDetails = missingFile;
                        } else {
                            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(missingFile);
                            m_logger.Info("Version of file {0}: {1}", missingFile, fileVersionInfo.FileVersion.ToString());

                            missingFile = Path.Combine(sys32, "api-ms-win-crt-runtime-l1-1-0.dll");
                            if (!File.Exists(missingFile)) {
                                m_logger.Error("Universal CRT API not installed. File missing: {0}", missingFile);
                                promptForUniversalCrt = true;
                                errorDetails = missingFile;
                            } else {
                                fileVersionInfo = FileVersionInfo.GetVersionInfo(missingFile);
                                m_logger.Info("Version of file {0}: {1}", missingFile, fileVersionInfo.FileVersion.ToString());
                            }
                        }
                    }
                }
            } catch (Exception) {
                // If the check itself fails, it is assumed that the Universal CRT is missing.
                promptForUniversalCrt = true;
            }

            bool writeFullDump = Properties.Settings.Default.LogWriteFullDump;
            string archivePath = DumpUnhandledException(ex, writeFullDump);

            m_logger.ErrorException(string.Empty, ex);

            if (promptForUniversalCrt) {
                // open url for downloading Universal CRT
                try {
                    Process.Start("https://www.microsoft.com/download/details.aspx?id=48145");
                } catch (Exception) {
                }
            }

            MessageBox.Show(
                new Form {TopMost = true},
                string.Format(
                    UccUtils.GetString(promptForUniversalCrt ? "MessageUniversalCRuntimeNotInstalled" : "MessageFileNotFoundException").Replace(@"\n", Environment.NewLine),
                    errorDetails, archivePath),
                UccUtils.GetString("ApplicationName"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            bool writeFullDump = false;

            // Objects that are not exceptions are ignored.
            if (!(e.ExceptionObject is Exception exception))
                return;

            if (exception is PanelLayoutCorruptException)
                return;

            // Reading the setting is guarded, because the settings may themselves be what failed.
            try {
                writeFullDump = Properties.Settings.Default.LogWriteFullDump;
            } catch (Exception) {
            }

            DumpUnhandledException(exception, writeFullDump);

            m_logger.Fatal("Done");
            m_logger.Fatal("----------------------------------------------------------------------------------------------");
            m_logger.Fatal("Log end");
            m_logger.Fatal("----------------------------------------------------------------------------------------------");
        }

        private static string DumpUnhandledException(Exception ex, bool writeFullDump) {
            // Log to sentry
            string crashIdString = UccSentryReporting.ReportCrashDump(ex);

            string loggingPath = NLogConfigurator.GetLoggingBase("UccClient", true);
            m_logger.FatalException("Caught unhandled exception: ", ex);

            DateTime now = DateTime.Now;
            // The time fields are not zero padded, for example 2024-3-5_9-7-2-45. Two dumps in the
            // same millisecond would overwrite each other.
            string strNow = $"{now.Year}-{now.Month}-{now.Day}_{now.Hour}-{now.Minute}-{now.Second}-{now.Millisecond}";
            string miniDumpFileName = "UccClient_" + strNow + ".mdmp";

            string miniDumpFile = Path.Combine(loggingPath, miniDumpFileName);
            m_logger.Fatal($"Write memory dump to file {miniDumpFile}. Full dump: {writeFullDump}");

            try {
                Directory.CreateDirectory(loggingPath);

                using (FileStream fileStream = new FileStream(miniDumpFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Write)) {
                    // The full dump flag is added only when writing full dumps is turned on in
                    // settings.
                    uint miniDumpFlags = 0x1000u;

                    if (writeFullDump) {
                        miniDumpFlags |= 0x806u;
                    }

                    MiniDump.Write(fileStream.SafeFileHandle, miniDumpFlags, MiniDump.ExceptionInfo.Present);

                    m_logger.Fatal("Written memory dump to file " + miniDumpFile);
                }
            } catch (Exception miniDumpEx) {
                m_logger.FatalException("Could not write memory dump to file " + miniDumpFile, miniDumpEx);
            }

            UccSupportUtils supUtils = new UccSupportUtils();
            string crashMessage = "CrashDumpID: " + crashIdString + Environment.NewLine + Environment.NewLine + ex;
            string supportPath = string.Empty;
            string archive = string.Empty;
            string archiveFileName = "CrashDump " + crashIdString;

            try {
                // The support package is named after the crash report ID so it can be matched to
                // the report. If it cannot be built, an empty archive path is returned.
                archive = supUtils.CreateSupportPackage(archiveFileName, crashMessage, miniDumpFileName, out supportPath, OnCopyFile);
            } catch (Exception) {
            }

            // Explorer opens only when the support folder exists.
            if (!Directory.Exists(supportPath))
                return archive;

            // open explorer to show archive
            try {
                Process.Start("explorer.exe", supportPath);
            } catch (Exception) {
            }

            return archive;
        }

        private static void OnCopyFile(string source, ref bool cancel) {
        }
    }

    public class SkinRegistration : Component {
        public SkinRegistration() {
            Assembly assemblyWithUserSkin = typeof(DevExpress.UserSkins.CyterenBezier).Assembly;

            // register the skins in the assembly
            SkinManager.Default.RegisterAssembly(assemblyWithUserSkin);
        }
    }
}
