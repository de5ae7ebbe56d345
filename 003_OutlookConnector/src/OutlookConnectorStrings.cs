/*
 * Exposes each text of the add-in as a property that looks up its key in the assembly's embedded
 * resources on every read. Setting Culture therefore changes every text read afterwards, but not
 * the captions of controls that are already built. When Culture is null, ResourceManager uses the
 * current thread's UI culture, and a key it cannot find gives null.
 */
using System.Globalization;
using System.Resources;

namespace OutlookConnector
{
    /// <summary>The add-in's texts (OutlookConnectorStrings.resx), in Culture, which follows the client's UI language.</summary>
    internal static class OutlookConnectorStrings
    {
        private static ResourceManager s_resourceManager;

        /// <summary>
        /// The manager is created on first use and then reused. If two threads read it for the
        /// first time together, the last assignment wins, and either instance reads the same
        /// resources.
        /// </summary>
        internal static ResourceManager ResourceManager =>
            s_resourceManager ?? (s_resourceManager = new ResourceManager("SF.UcClient.OutlookConnector.OutlookConnectorStrings", typeof(OutlookConnectorStrings).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string CaptionSyncButtonStart => ResourceManager.GetString("CaptionSyncButtonStart", Culture);

        internal static string CaptionSyncButtonCancel => ResourceManager.GetString("CaptionSyncButtonCancel", Culture);

        internal static string SyncStatusReading => ResourceManager.GetString("SyncStatusReading", Culture);

        internal static string SyncStatusReadingTooltip => ResourceManager.GetString("SyncStatusReadingTooltip", Culture);

        internal static string SyncStatusDone => ResourceManager.GetString("SyncStatusDone", Culture);

        internal static string SyncStatusDoneTooltip => ResourceManager.GetString("SyncStatusDoneTooltip", Culture);

        internal static string SyncStatusCancelled => ResourceManager.GetString("SyncStatusCancelled", Culture);

        internal static string SyncStatusFailed => ResourceManager.GetString("SyncStatusFailed", Culture);

        internal static string SettingsTitle => ResourceManager.GetString("SettingsTitle", Culture);

        internal static string SettingsPopupInternal => ResourceManager.GetString("SettingsPopupInternal", Culture);

        internal static string SettingsPopupExternal => ResourceManager.GetString("SettingsPopupExternal", Culture);

        internal static string SettingsShowGroupCalls => ResourceManager.GetString("SettingsShowGroupCalls", Culture);

        internal static string SettingsMaxCallLogEntries => ResourceManager.GetString("SettingsMaxCallLogEntries", Culture);

        /// <summary>
        /// This is a format string: FormSettings fills its first placeholder with the cache's
        /// contact count.
        /// </summary>
        internal static string SettingsContacts => ResourceManager.GetString("SettingsContacts", Culture);

        internal static string ButtonOk => ResourceManager.GetString("ButtonOk", Culture);

        internal static string ButtonCancel => ResourceManager.GetString("ButtonCancel", Culture);
    }
}
