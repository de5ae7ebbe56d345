using System.Collections.Generic;

namespace OutlookConnector
{
    /// <summary>
    /// The add-in's settings. Line settings, log level, archive count and UI language follow the
    /// client on every connect; the rest is the user's (FormSettings).
    /// </summary>
    public class Settings
    {
        public string CountryCode { get; set; } = string.Empty;
        public string AreaCode { get; set; } = string.Empty;
        public int InternalNumberLength { get; set; } = 3;
        public int LogLevel { get; set; } = 2;
        public int MaxCountArchiveFiles { get; set; } = 5;
        public string UiCulture { get; set; } = string.Empty;

        public bool IsCallPopupEnabledForInternalIncomingCalls { get; set; } = true;
        public bool IsCallPopupEnabledForExternalIncomingCalls { get; set; } = true;
        public bool ShowGroupCallsInProtocol { get; set; }
        public int MaxCallLogEntries { get; set; } = 20;

        /// <summary>Entry ids of the contact folders read into the phone number cache; none: the default contacts folder.</summary>
        public List<string> SearchFolders { get; set; } = new List<string>();

        /// <summary>Names of the address lists whose contact folders are read too.</summary>
        public List<string> SearchAddressLists { get; set; } = new List<string>();
    }
}
