/*
 * Saves and loads Settings as XML through XmlSerializer, in a file under the roaming
 * application-data folder that NLogConfigurator gives for this add-in. Neither method throws:
 * errors are logged, and Load then returns a new Settings with its defaults.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using NLog;
using UccNlog;

namespace OutlookConnector
{
    /// <summary>
    /// Keeps the settings as XML in the user's roaming application data
    /// (...\CYTEREN\OutlookConnector\Settings.xml).
    /// </summary>
    public class SettingsStore
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        internal static string FilePath =>
            Path.Combine(NLogConfigurator.GetApplicationRoamingAppDataBase("OutlookConnector"), "Settings.xml");

        public void Store(Settings settings)
        {
            try
            {
                // Creates the folder on the first save; CreateDirectory does nothing when the
                // folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using (var stream = File.Create(FilePath))
                {
                    new XmlSerializer(typeof(Settings)).Serialize(stream, settings);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Cannot store settings", e);
            }
        }

        /// <summary>Defaults when nothing was stored yet or the file cannot be read.</summary>
        public Settings Load()
        {
            try
            {
                if (File.Exists(FilePath))
                {
                    using (var stream = File.OpenRead(FilePath))
                    {
                        // XmlSerializer starts from the default constructor, so any property
                        // missing from the file keeps its default value.
                        return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Cannot load settings", e);
            }
            return new Settings();
        }
    }
}
