/*
 * Per-user settings built on ApplicationSettingsBase. Each property reads and writes the base
 * indexer under a key equal to its own name, and the DefaultSettingValue attributes make every
 * value an empty string until one is saved.
 */
namespace UccAPI.Properties
{
    /// <summary>
    /// The API's own user settings; UccSettingsLoader saves them to audio.config.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that Default can be shared across threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>Microphone names in the order the user prefers them, joined by UccUtils.StringListToString.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MicrophoneDeviceOrder
        {
            get
            {
                return ((string)(this["MicrophoneDeviceOrder"]));
            }
            set
            {
                this["MicrophoneDeviceOrder"] = value;
            }
        }

        /// <summary>
        /// This is a user-scoped string like the other device orders, and it stays empty until
        /// saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SpeakersDeviceOrder
        {
            get
            {
                return ((string)(this["SpeakersDeviceOrder"]));
            }
            set
            {
                this["SpeakersDeviceOrder"] = value;
            }
        }

        /// <summary>
        /// An empty string means no order has been saved yet. The indexer key must stay equal to
        /// the property name for the settings provider to find the stored value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RingingDeviceOrder
        {
            get
            {
                return ((string)(this["RingingDeviceOrder"]));
            }
            set
            {
                this["RingingDeviceOrder"] = value;
            }
        }

        /// <summary>The SIP server address the soft phone last registered with.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSuccessfulSipHostAddress
        {
            get
            {
                return ((string)(this["LastSuccessfulSipHostAddress"]));
            }
            set
            {
                this["LastSuccessfulSipHostAddress"] = value;
            }
        }
    }
}
