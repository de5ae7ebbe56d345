using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UccAPI;

namespace UccUpdateUtil
{
    /// <summary>
    /// Asks the update server at the given address whether a newer client exists, downloads its
    /// files and starts the installer. The server answers the check with a UccUpdateInfo as JSON.
    /// </summary>
    public class UccUpdateChecker
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly string m_updateCheckUrl;
        private int m_downloadsInProgressCount;

        /// <summary>The answer of a check: the update, or null if there is none.</summary>
        public event Action<UccUpdateInfo, bool> OnUpdateAvailable;

        /// <summary>A file of the update could not be downloaded: error message, local path.</summary>
        public event Action<UccUpdateInfo, string, string> OnAutoUpdateDownloadFailed;

        /// <summary>The download ended: count of files downloaded, local path of the first one.</summary>
        public event Action<UccUpdateInfo, int, string> OnAutoUpdateDownloadAvailable;

        public UccUpdateChecker(string updateCheckUrl)
        {
            m_updateCheckUrl = updateCheckUrl;
        }

        public int DownloadsInProgressCount
        {
            get { return m_downloadsInProgressCount; }
        }

        /// <summary>
        /// Checks in the background and raises OnUpdateAvailable with the update, or with null when
        /// there is none newer than this client and than ignoreTillVersion, or the check failed.
        /// </summary>
        public void CheckForUpdateAsync(Version serverVersion, bool manualCheck, Version ignoreTillVersion)
        {
            Task.Run(() =>
            {
                UccUpdateInfo updateInfo = null;
                try
                {
                    updateInfo = CheckForUpdate(serverVersion, ignoreTillVersion);
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Check for update failed", ex);
                }
                OnUpdateAvailable?.Invoke(updateInfo, manualCheck);
            });
        }

        private UccUpdateInfo CheckForUpdate(Version serverVersion, Version ignoreTillVersion)
        {
            if (string.IsNullOrEmpty(m_updateCheckUrl))
            {
                m_logger.Info("No update server configured");
                return null;
            }

            Version ownVersion = typeof(UccUpdateChecker).Assembly.GetName().Version;
            string url = m_updateCheckUrl + (m_updateCheckUrl.Contains("?") ? "&" : "?")
                + "clientVersion=" + Uri.EscapeDataString(ownVersion.ToString())
                + "&serverVersion=" + Uri.EscapeDataString(serverVersion.ToString());

            string answer;
            using (WebClient webClient = new WebClient())
            {
                answer = webClient.DownloadString(url);
            }

            UccUpdateInfo updateInfo = JsonConvert.DeserializeObject<UccUpdateInfo>(answer, new VersionConverter());
            if (updateInfo == null || updateInfo.NewVersion == null || updateInfo.NewVersion <= ownVersion)
                return null;
            if (ignoreTillVersion != null && updateInfo.NewVersion <= ignoreTillVersion)
                return null;

            updateInfo.CurrentVersion = ownVersion;
            return updateInfo;
        }

        /// <summary>
        /// Downloads every file of the update into a temporary folder in the background.
        /// </summary>
        public void DownloadUpdateAsync(UccUpdateInfo updateInfo)
        {
            Interlocked.Increment(ref m_downloadsInProgressCount);
            Task.Run(() =>
            {
                string folder = Path.Combine(Path.GetTempPath(), "UccClientUpdate", updateInfo.NewVersion.ToString());
                string firstLocalPath = string.Empty;
                int countDownloads = 0;
                try
                {
                    Directory.CreateDirectory(folder);
                    foreach (string downloadUrl in updateInfo.DownloadUrls)
                    {
                        string localPath = Path.Combine(folder, Path.GetFileName(new Uri(downloadUrl).LocalPath));
                        if (firstLocalPath.Length == 0)
                            firstLocalPath = localPath;
                        try
                        {
                            using (WebClient webClient = new WebClient())
                            {
                                webClient.DownloadFile(downloadUrl, localPath);
                            }
                            countDownloads++;
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("Download of " + downloadUrl + " failed", ex);
                            OnAutoUpdateDownloadFailed?.Invoke(updateInfo, ex.Message, localPath);
                        }
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref m_downloadsInProgressCount);
                }
                OnAutoUpdateDownloadAvailable?.Invoke(updateInfo, countDownloads, firstLocalPath);
            });
        }

        /// <summary>
        /// Starts the downloaded installer; false if it could not be started.
        /// </summary>
        public bool InstallUpdate(UccUpdateInfo updateInfo, string localPath)
        {
            try
            {
                m_logger.Info("Start update {0} from {1}", updateInfo.NewVersion, localPath);
                Process.Start(localPath);
                return true;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not start update " + localPath, ex);
                return false;
            }
        }
    }
}
