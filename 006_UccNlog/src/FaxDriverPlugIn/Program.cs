/*
 * Command-line fax helper that reads /FOLDER=, /FILES= and /CONFIG arguments, checks that the
 * named PDF exists, and hands it with an optional matching text file to a locally running client
 * over WCF. Logging is configured first so every later step, including early exits, is written to
 * the log. Each failure path shows a message box and returns, so at most one dialog appears per
 * run. The resource manager loaded at startup is shared with GetString, which ShowMessage and Main
 * use for every user-visible text.
 */
using System;
using NLog;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using UccWrapper;
using UccWrapper.UccServiceReference;
using UccApiUtils;
using System.Resources;

namespace FaxDriverPlugIn
{
   class Program
   {
      static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Stays null if loading fails, in which case GetString returns the requested id itself.
      /// </summary>
      static private ResourceManager m_resourceManager = null;

      /// <summary>
      /// Matched against the upper-cased argument, but the value is cut from the original argument
      /// so its case survives.
      /// </summary>
      private const string ParamFiles = "/FILES=";
      private const string ParamFolder = "/FOLDER=";
      private const string ParamConfig = "/CONFIG";

      [STAThread]
      static void Main(string[] args)
      {
         // Logs go to the user's temp folder with up to 5 archive files; Configure does nothing if
         // a configuration already exists.
         UccNlog.NLogConfigurator.Configure("FaxDriverPlugIn", true, 5);
         m_logger.Info("----------------------------------------------------------------------------------------------");
         m_logger.Info("FaxDriverPlugIn {0}", Buildcnt.SBuildCnt.CYTEREN_ASSEMBLYVERSION);
         m_logger.Info("Machine: {0}, User: {1}", Environment.MachineName, Environment.UserName);
         m_logger.Info("OS: {0}, 64bit OS: {1}, 64bit process: {2}, .NET runtime: {3}", Environment.OSVersion, Environment.Is64BitOperatingSystem, Environment.Is64BitProcess, Environment.Version);

         try
         {
            m_resourceManager = new System.Resources.ResourceManager("FaxDriverPlugIn.FaxDriverStrings", typeof(Program).Assembly);
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("Could not load resources.", ex);
         }

         string folder = "";
         string pdfFile = "";
         bool showConfig = false;

         // Unknown arguments are only logged; a repeated prefix overwrites the earlier value.
         foreach (string arg in args)
         {
            m_logger.Info("arg: {0}", arg);
            string argUpper = arg.ToUpperInvariant();
            if (argUpper.StartsWith(ParamFiles))
            {
               // Example: /files="a b.pdf" passes the upper-case check, the first 7 characters are
               // cut off, and Trim strips the quotes, leaving a b.pdf.
               pdfFile = arg.Substring(ParamFiles.Length).Trim('"');
            }
            else if (argUpper.StartsWith(ParamFolder))
            {
               folder = arg.Substring(ParamFolder.Length).Trim('"');
            }
            else if (argUpper.StartsWith(ParamConfig))
            {
               showConfig = true;
            }
         }

         // /CONFIG wins over the other arguments and exits without contacting the client.
         if (showConfig == true)
         {
            //---------------------------------------------------------------------------------
            // show configuration
            //---------------------------------------------------------------------------------
            m_logger.Warn("Show plugin configuration");
            ShowMessage(string.Format(GetString("ConfigurationMessage"), Buildcnt.SBuildCnt.CYTEREN_ASSEMBLYVERSION), MessageBoxIcon.Asterisk);
            return;
         }

         // The folder is checked before the file, so when both are missing only the folder error
         // is shown.
         if (string.IsNullOrEmpty(folder))
         {
            m_logger.Warn("No folder name provided. Exit.");
            ShowMessage(string.Format("{0}\n\n{1}", GetString("ErrorNoFaxFolder"), GetString("Parameters")), MessageBoxIcon.Error);
            return;
         }
         if (string.IsNullOrEmpty(pdfFile))
         {
            m_logger.Warn("No file name provided. Exit.");
            ShowMessage(string.Format("{0}\n\n{1}", GetString("ErrorNoFaxFile"), GetString("Parameters")), MessageBoxIcon.Error);
            return;
         }

         string textFile = string.Empty;
         // Case-sensitive search: fax.pdf gives fax.txt, while FAX.PDF leaves textFile empty, the
         // combined path is the folder itself, File.Exists reports false, and the text path is
         // dropped.
         int indexOfPdf = pdfFile.LastIndexOf(".pdf");
         if (indexOfPdf != -1)
         {
            textFile = pdfFile.Substring(0, indexOfPdf) + ".txt";
         }
         string pdfFilePath = Path.Combine(folder, pdfFile);
         string textFilePath = Path.Combine(folder, textFile);
         // A missing PDF aborts the run, whereas a missing text file only clears its path.
         if (!File.Exists(pdfFilePath))
         {
            m_logger.Warn("PDF File not found: {0}. Exit.", pdfFilePath);
            ShowMessage(string.Format(GetString("ErrorFileNotFound"), pdfFilePath), MessageBoxIcon.Error);
            return;
         }
         if (!File.Exists(textFilePath))
         {
            m_logger.Warn("Text file not found: {0}. Ignore.", textFilePath);
            textFilePath = "";
         }
         try
         {
            m_logger.Info("Connect to UC Client");

            using (UccClientWatcher watcher = new UccClientWatcher(false))
            {
               if (watcher.IsUccClientRunning == false)
               {
                  m_logger.Warn("UC Client is not running");
                  ShowMessage(GetString("ErrorUccClientNotRunning"), MessageBoxIcon.Error);
                  return;
               }

               System.ServiceModel.Channels.Binding binding = null;
               EndpointAddress endpoint = null;
               // TCP is chosen over the named pipe when both addresses are present; TCP
               // authenticates with Windows credentials, the pipe encrypts and signs.
               if (watcher.TcpEndpointAddress != null)
               {
                  endpoint = watcher.TcpEndpointAddress;
                  binding = new NetTcpBinding(SecurityMode.Transport)
                  {
                     Security =
                     {
                        Transport =
                        {
                           ClientCredentialType = TcpClientCredentialType.Windows
                        }
                     }
                  };
               }
               else if (watcher.NamedPipeEndpointAddress != null)
               {
                  endpoint = watcher.NamedPipeEndpointAddress;
                  binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                  {
                     Security =
                     {
                        Transport =
                        {
                           ProtectionLevel = ProtectionLevel.EncryptAndSign
                        }
                     }
                  };
               }
               // Still null only when the watcher offered neither address.
               if (binding == null)
               {
                  m_logger.Warn("Got no endpoint address");
                  ShowMessage(GetString("ErrorUccClientNotRunning"), MessageBoxIcon.Error);
                  return;
               }

               //------------------------------------------
               // connect to UC Client
               //------------------------------------------
               m_logger.Info("Create UccSoftPhoneClient");
               UccSoftPhoneClient proxy = new UccSoftPhoneClient(binding, endpoint);

               //------------------------------------------
               // show fax dialog
               //------------------------------------------
               m_logger.Info("Send fax. Text file: {0}, PDF file: {1}", textFilePath, pdfFilePath);
               // The text path may be an empty string here when no matching text file was found.
               proxy.SendFaxShowDialog("", "", textFilePath, pdfFilePath, true);
               m_logger.Info("Done");
            }
         }
         catch (Exception ex)
         {
            m_logger.ErrorException("Caught exception.", ex);
            // Any failure in the connection or the call is reported with the file-not-found text
            // naming the PDF path.
            ShowMessage(string.Format(GetString("ErrorFileNotFound"), pdfFilePath), MessageBoxIcon.Error);
         }

         m_logger.Info("Bye");
      }

      internal static void ShowMessage(string message, MessageBoxIcon icon)
      {
         // A temporary topmost form is used as the owner so that the message box
         // appears in the foreground instead of behind the UCC client window.
         Form form = new Form() { TopMost = true };

         // Resource texts can hold literal backslash-n markers; the marker followed by a space is
         // replaced first so that space is dropped. The caption is always ErrorCaption, even for
         // the configuration info message.
         MessageBox.Show(form, message.Replace("\\n ", Environment.NewLine).Replace("\\n", Environment.NewLine), GetString("ErrorCaption"),
                          MessageBoxButtons.OK, icon);
      }

      /// <summary>
      /// Falls back to the id when resources are unavailable or the entry is null or empty, so
      /// callers never receive null.
      /// </summary>
      public static string GetString(string id)
      {
         if (m_resourceManager == null)
         {
            return id;
         }
         string text = m_resourceManager.GetString(id);
         if (string.IsNullOrEmpty(text))
         {
            return id;
         }
         return text;
      }
   }
}
