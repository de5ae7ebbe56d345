/*
 * Exposes each user setting as a typed property over ApplicationSettingsBase's name-keyed indexer.
 * A getter looks the value up under a string that must match the property's name and casts or
 * unboxes it to the declared type; a setter stores the value back under the same key. Until a
 * saved per-user value exists, a value comes from its DefaultSettingValue string, converted to the
 * property type when the values are loaded. Setters change only the in-memory value until the
 * settings are saved, and all code reaches them through the one shared Default instance.
 */
namespace UcClient.Properties
{
    /// <summary>
    /// The client's user settings, one property per setting, with the defaults FormMain's designer
    /// code shows. User-scoped, so the values are the user's own; Program.LoadSettings and
    /// FormMain.SaveSettings keep them in UccClient\user.config through UccSettingsLoader.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this instance so the indexer's reads and writes take a lock, letting
        /// more than one thread use Default. It returns the same object it was given, which is why
        /// the cast back to Settings holds.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        /// <summary>
        /// Every caller gets this single instance, so a value set anywhere is seen everywhere at
        /// once, whether or not it has been saved yet.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Every property in this class carries UserScopedSetting, so each user has their own value
        /// that can be written and saved. Here the default "True" is converted to a bool, so a user
        /// with no saved value starts with this switched on.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AcceptIncomingFilesAutomatically
        {
            get
            {
                // The unboxing cast expects a bool. A value of any other type put into the indexer
                // directly under this key would make the getter throw InvalidCastException.
                return ((bool)(this["AcceptIncomingFilesAutomatically"]));
            }
            set
            {
                // Assigning through the base indexer first raises SettingChanging. Only if no
                // handler cancels it is the value stored and PropertyChanged raised, so a
                // cancelling handler leaves the old value in place.
                this["AcceptIncomingFilesAutomatically"] = value;
            }
        }

        /// <summary>
        /// Kept as a string rather than an int, so any leading zero in an entered code survives,
        /// which an int would drop. The default is "721".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("721")]
        public string AreaCode
        {
            get
            {
                // Returned exactly as stored; no trimming or digit check happens in this class.
                return ((string)(this["AreaCode"]));
            }
            set
            {
                this["AreaCode"] = value;
            }
        }

        /// <summary>
        /// One of three auto-presence message strings (appointment, away, offline). Each defaults
        /// to empty and sits under its own key, so changing one leaves the others alone.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoPresenceAppointmentMessage
        {
            get
            {
                // The getter substitutes no fallback text. A missing message reads as the empty
                // default until a value is written and saved.
                return ((string)(this["AutoPresenceAppointmentMessage"]));
            }
            set
            {
                this["AutoPresenceAppointmentMessage"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoPresenceAwayMessage
        {
            get
            {
                return ((string)(this["AutoPresenceAwayMessage"]));
            }
            set
            {
                this["AutoPresenceAwayMessage"] = value;
            }
        }

        /// <summary>
        /// One of four independent bool switches (idle, lock, office calendar busy, screensaver),
        /// all of which default to True. Turning one off does not affect the rest.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoPresenceAwayOnIdle
        {
            get
            {
                // The string key must match the property name. A mismatched key makes the base
                // indexer throw SettingsPropertyNotFoundException instead of returning a default.
                return ((bool)(this["AutoPresenceAwayOnIdle"]));
            }
            set
            {
                this["AutoPresenceAwayOnIdle"] = value;
            }
        }

        /// <summary>
        /// Defaults to True, like its three sibling auto-presence switches.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoPresenceAwayOnLock
        {
            get
            {
                return ((bool)(this["AutoPresenceAwayOnLock"]));
            }
            set
            {
                this["AutoPresenceAwayOnLock"] = value;
            }
        }

        /// <summary>
        /// Defaults to True. The class stores only the switch; it holds no calendar data.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoPresenceAwayOnOfficeCalendarBusy
        {
            get
            {
                return ((bool)(this["AutoPresenceAwayOnOfficeCalendarBusy"]));
            }
            set
            {
                this["AutoPresenceAwayOnOfficeCalendarBusy"] = value;
            }
        }

        /// <summary>
        /// The last of the four auto-presence switches, also True by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoPresenceAwayOnScreensaver
        {
            get
            {
                return ((bool)(this["AutoPresenceAwayOnScreensaver"]));
            }
            set
            {
                this["AutoPresenceAwayOnScreensaver"] = value;
            }
        }

        /// <summary>
        /// The offline message, the third of the auto-presence strings, is empty by default like
        /// the other two.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoPresenceOfflineMessage
        {
            get
            {
                return ((string)(this["AutoPresenceOfflineMessage"]));
            }
            set
            {
                this["AutoPresenceOfflineMessage"] = value;
            }
        }

        /// <summary>
        /// On by default. It is paired with AutoUpdateCheckUrl, AutoUpdateIgnoreTillVersion and
        /// AutoUpdateLastCheckTimestamp, each of which is stored separately.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoUpdateEnabled
        {
            get
            {
                return ((bool)(this["AutoUpdateEnabled"]));
            }
            set
            {
                this["AutoUpdateEnabled"] = value;
            }
        }

        /// <summary>
        /// Held as plain text. No version parsing or comparison happens in this class, and the
        /// empty default means no version has been recorded.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoUpdateIgnoreTillVersion
        {
            get
            {
                return ((string)(this["AutoUpdateIgnoreTillVersion"]));
            }
            set
            {
                this["AutoUpdateIgnoreTillVersion"] = value;
            }
        }

        /// <summary>
        /// A timestamp stored as a string rather than a DateTime, so its format is whatever the
        /// writer stores and any reader has to parse it itself.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoUpdateLastCheckTimestamp
        {
            get
            {
                return ((string)(this["AutoUpdateLastCheckTimestamp"]));
            }
            set
            {
                this["AutoUpdateLastCheckTimestamp"] = value;
            }
        }

        /// <summary>The update server the client asks for newer builds (the UC server stand-in's on this machine).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:7280/api/update")]
        public string AutoUpdateCheckUrl
        {
            get
            {
                // Returned as the raw string and not validated as a URI here. A saved user value
                // replaces the default address.
                return ((string)(this["AutoUpdateCheckUrl"]));
            }
            set
            {
                // Writing a different address here changes only the in-memory value; it outlives
                // the process only after the settings are saved.
                this["AutoUpdateCheckUrl"] = value;
            }
        }

        /// <summary>
        /// The group filter for the call list, as text; it is empty by default. Fax and voicemail
        /// lists have their own filter strings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CallListGroupFilter
        {
            get
            {
                return ((string)(this["CallListGroupFilter"]));
            }
            set
            {
                this["CallListGroupFilter"] = value;
            }
        }

        /// <summary>
        /// A tab index that defaults to 0. No range check is made here, so an index beyond the
        /// available tabs is stored unchanged.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int CallListTabIndex
        {
            get
            {
                return ((int)(this["CallListTabIndex"]));
            }
            set
            {
                this["CallListTabIndex"] = value;
            }
        }

        /// <summary>
        /// Defaults to 1 rather than 0, so with no saved value the second entry of whatever list it
        /// indexes is chosen. FaxListTimeFilter and VoicemailListTimeFilter share this default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int CallListTimeFilterIndex
        {
            get
            {
                return ((int)(this["CallListTimeFilterIndex"]));
            }
            set
            {
                this["CallListTimeFilterIndex"] = value;
            }
        }

        /// <summary>
        /// An int priority with the default 5; any int, negative included, is accepted and stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int ChatPresencePriority
        {
            get
            {
                return ((int)(this["ChatPresencePriority"]));
            }
            set
            {
                this["ChatPresencePriority"] = value;
            }
        }

        /// <summary>
        /// On by default. Writing False and saving keeps it off for this user only, since the
        /// setting is user-scoped.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckIfUccClientIsDefaultImApp
        {
            get
            {
                return ((bool)(this["CheckIfUccClientIsDefaultImApp"]));
            }
            set
            {
                this["CheckIfUccClientIsDefaultImApp"] = value;
            }
        }

        /// <summary>
        /// A single string holding both codec names separated by a comma. The getter returns it
        /// unsplit, so readers must split it and handle order and spacing themselves.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("g722,h264")]
        public string Codecs
        {
            get
            {
                return ((string)(this["Codecs"]));
            }
            set
            {
                this["Codecs"] = value;
            }
        }

        /// <summary>
        /// All 24 column-width settings default to 0. The class stores whatever number is written
        /// and gives 0 no special meaning; that is left to the code reading it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthAddressbookFirstName
        {
            get
            {
                return ((int)(this["ColumnWidthAddressbookFirstName"]));
            }
            set
            {
                this["ColumnWidthAddressbookFirstName"] = value;
            }
        }

        /// <summary>
        /// The address-book group has three width settings: first name, last name and a third
        /// column.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthAddressbookLastName
        {
            get
            {
                return ((int)(this["ColumnWidthAddressbookLastName"]));
            }
            set
            {
                this["ColumnWidthAddressbookLastName"] = value;
            }
        }

        /// <summary>
        /// The third address-book width; like the others it accepts any int, including negative
        /// values.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthAddressbookThirdColumn
        {
            get
            {
                return ((int)(this["ColumnWidthAddressbookThirdColumn"]));
            }
            set
            {
                this["ColumnWidthAddressbookThirdColumn"] = value;
            }
        }

        /// <summary>
        /// The caller list has six width settings: called group, date/time, duration, name, number
        /// and own number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthCallerListCalledGroup
        {
            get
            {
                return ((int)(this["ColumnWidthCallerListCalledGroup"]));
            }
            set
            {
                this["ColumnWidthCallerListCalledGroup"] = value;
            }
        }

        /// <summary>
        /// The date/time column width of the caller list, 0 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthCallerListDateTime
        {
            get
            {
                return ((int)(this["ColumnWidthCallerListDateTime"]));
            }
            set
            {
                this["ColumnWidthCallerListDateTime"] = value;
            }
        }

        /// <summary>
        /// The caller list and the voicemail list each have a duration width; the fax list has
        /// none.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthCallerListDuration
        {
            get
            {
                return ((int)(this["ColumnWidthCallerListDuration"]));
            }
            set
            {
                this["ColumnWidthCallerListDuration"] = value;
            }
        }

        /// <summary>
        /// The caller list's name width; it shares the default 0 with the whole group.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthCallerListName
        {
            get
            {
                return ((int)(this["ColumnWidthCallerListName"]));
            }
            set
            {
                this["ColumnWidthCallerListName"] = value;
            }
        }

        /// <summary>
        /// The caller list's number width; the own-number width below is a separate key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthCallerListNumber
        {
            get
            {
                return ((int)(this["ColumnWidthCallerListNumber"]));
            }
            set
            {
                this["ColumnWidthCallerListNumber"] = value;
            }
        }

        /// <summary>
        /// The sixth and last caller-list width, for the own-number column.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthCallerListOwnNumber
        {
            get
            {
                return ((int)(this["ColumnWidthCallerListOwnNumber"]));
            }
            set
            {
                this["ColumnWidthCallerListOwnNumber"] = value;
            }
        }

        /// <summary>
        /// The expert-mode grid has six widths: category, default value, description, name, status
        /// and value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthExpertModeCategory
        {
            get
            {
                return ((int)(this["ColumnWidthExpertModeCategory"]));
            }
            set
            {
                this["ColumnWidthExpertModeCategory"] = value;
            }
        }

        /// <summary>
        /// The width of the default-value column, stored apart from the value column at 712.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthExpertModeDefaultValue
        {
            get
            {
                return ((int)(this["ColumnWidthExpertModeDefaultValue"]));
            }
            set
            {
                this["ColumnWidthExpertModeDefaultValue"] = value;
            }
        }

        /// <summary>
        /// The width of the description column, 0 until a width is written and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthExpertModeDescription
        {
            get
            {
                return ((int)(this["ColumnWidthExpertModeDescription"]));
            }
            set
            {
                this["ColumnWidthExpertModeDescription"] = value;
            }
        }

        /// <summary>
        /// The expert-mode name width; it has the same key shape as the name widths of the other
        /// lists, but a key of its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthExpertModeName
        {
            get
            {
                return ((int)(this["ColumnWidthExpertModeName"]));
            }
            set
            {
                this["ColumnWidthExpertModeName"] = value;
            }
        }

        /// <summary>
        /// The status column width of the expert-mode grid.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthExpertModeStatus
        {
            get
            {
                return ((int)(this["ColumnWidthExpertModeStatus"]));
            }
            set
            {
                this["ColumnWidthExpertModeStatus"] = value;
            }
        }

        /// <summary>
        /// The last expert-mode width; the window's own size and position are separate settings
        /// (ExpertModeSize, ExpertModeLocation).
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthExpertModeValue
        {
            get
            {
                return ((int)(this["ColumnWidthExpertModeValue"]));
            }
            set
            {
                this["ColumnWidthExpertModeValue"] = value;
            }
        }

        /// <summary>
        /// The fax list has four widths (called group, date/time, name, number), one fewer than the
        /// voicemail list.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthFaxListCalledGroup
        {
            get
            {
                return ((int)(this["ColumnWidthFaxListCalledGroup"]));
            }
            set
            {
                this["ColumnWidthFaxListCalledGroup"] = value;
            }
        }

        /// <summary>
        /// The fax list's date/time width, 0 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthFaxListDateTime
        {
            get
            {
                return ((int)(this["ColumnWidthFaxListDateTime"]));
            }
            set
            {
                this["ColumnWidthFaxListDateTime"] = value;
            }
        }

        /// <summary>
        /// The fax list's name width.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthFaxListName
        {
            get
            {
                return ((int)(this["ColumnWidthFaxListName"]));
            }
            set
            {
                this["ColumnWidthFaxListName"] = value;
            }
        }

        /// <summary>
        /// The fax list's number width, the last of its four.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthFaxListNumber
        {
            get
            {
                return ((int)(this["ColumnWidthFaxListNumber"]));
            }
            set
            {
                this["ColumnWidthFaxListNumber"] = value;
            }
        }

        /// <summary>
        /// The voicemail list has five widths: called group, date/time, duration, name and number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthVoicemailListCalledGroup
        {
            get
            {
                return ((int)(this["ColumnWidthVoicemailListCalledGroup"]));
            }
            set
            {
                this["ColumnWidthVoicemailListCalledGroup"] = value;
            }
        }

        /// <summary>
        /// The voicemail date/time width.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthVoicemailListDateTime
        {
            get
            {
                return ((int)(this["ColumnWidthVoicemailListDateTime"]));
            }
            set
            {
                this["ColumnWidthVoicemailListDateTime"] = value;
            }
        }

        /// <summary>
        /// The voicemail duration width, matching the caller list's duration column.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthVoicemailListDuration
        {
            get
            {
                return ((int)(this["ColumnWidthVoicemailListDuration"]));
            }
            set
            {
                this["ColumnWidthVoicemailListDuration"] = value;
            }
        }

        /// <summary>
        /// The voicemail name width.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthVoicemailListName
        {
            get
            {
                return ((int)(this["ColumnWidthVoicemailListName"]));
            }
            set
            {
                this["ColumnWidthVoicemailListName"] = value;
            }
        }

        /// <summary>
        /// The voicemail number width, the last of the 24 width settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int ColumnWidthVoicemailListNumber
        {
            get
            {
                return ((int)(this["ColumnWidthVoicemailListNumber"]));
            }
            set
            {
                this["ColumnWidthVoicemailListNumber"] = value;
            }
        }

        /// <summary>
        /// Diagnostic reporting is on by default, and so is ErrorReportingEnabled. The two are
        /// stored separately, so either can be turned off alone.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DiagnosticReportingEnabled
        {
            get
            {
                return ((bool)(this["DiagnosticReportingEnabled"]));
            }
            set
            {
                this["DiagnosticReportingEnabled"] = value;
            }
        }

        /// <summary>
        /// The key and its modifiers are two separate ints, so both must be written to describe one
        /// combination. This clipboard pair defaults to 0 and 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DialClipboardHotkey
        {
            get
            {
                // A plain int; nothing here checks that the number is a valid key code.
                return ((int)(this["DialClipboardHotkey"]));
            }
            set
            {
                this["DialClipboardHotkey"] = value;
            }
        }

        /// <summary>
        /// The name is spelled "Modifieres" and must stay as it is, because the indexer key and any
        /// saved value are stored under this exact name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DialClipboardModifieres
        {
            get
            {
                return ((int)(this["DialClipboardModifieres"]));
            }
            set
            {
                this["DialClipboardModifieres"] = value;
            }
        }

        /// <summary>
        /// The name is spelled "DialHokey", and the key string repeats that spelling. Renaming one
        /// without the other breaks the lookup. The default is 87.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("87")]
        public int DialHokey
        {
            get
            {
                return ((int)(this["DialHokey"]));
            }
            set
            {
                this["DialHokey"] = value;
            }
        }

        /// <summary>
        /// Defaults to 6, while the clipboard pair starts at 0. The class attaches no meaning to
        /// either number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public int DialHotkeyModifiers
        {
            get
            {
                return ((int)(this["DialHotkeyModifiers"]));
            }
            set
            {
                this["DialHotkeyModifiers"] = value;
            }
        }

        /// <summary>
        /// On by default. ErrorReportingPromptedForAllowance, below, records a separate fact and
        /// starts at False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ErrorReportingEnabled
        {
            get
            {
                return ((bool)(this["ErrorReportingEnabled"]));
            }
            set
            {
                this["ErrorReportingEnabled"] = value;
            }
        }

        /// <summary>
        /// Starts at False. Once True is written and saved it stays True for this user until
        /// changed again.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ErrorReportingPromptedForAllowance
        {
            get
            {
                return ((bool)(this["ErrorReportingPromptedForAllowance"]));
            }
            set
            {
                this["ErrorReportingPromptedForAllowance"] = value;
            }
        }

        /// <summary>
        /// The default string is converted with the Point type's converter on the invariant
        /// culture, so "50, 50" becomes X = 50, Y = 50.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50, 50")]
        public global::System.Drawing.Point ExpertModeLocation
        {
            get
            {
                // Point is a struct, so the getter returns a copy. Changing its X on the result
                // does not change the setting until the whole Point is assigned back.
                return ((global::System.Drawing.Point)(this["ExpertModeLocation"]));
            }
            set
            {
                this["ExpertModeLocation"] = value;
            }
        }

        /// <summary>
        /// "1000, 622" converts to a Size with Width 1000 and Height 622, the expert-mode window's
        /// starting size when nothing is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000, 622")]
        public global::System.Drawing.Size ExpertModeSize
        {
            get
            {
                // Like Point, Size is returned by value, so the whole Size must be assigned
                // through the setter for a change to stick.
                return ((global::System.Drawing.Size)(this["ExpertModeSize"]));
            }
            set
            {
                this["ExpertModeSize"] = value;
            }
        }

        /// <summary>
        /// Off by default; a plain bool flag stored per user.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FaxCommitRequired
        {
            get
            {
                return ((bool)(this["FaxCommitRequired"]));
            }
            set
            {
                this["FaxCommitRequired"] = value;
            }
        }

        /// <summary>
        /// The fax list's own group filter, empty by default and independent of
        /// CallListGroupFilter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FaxListGroupFilter
        {
            get
            {
                return ((string)(this["FaxListGroupFilter"]));
            }
            set
            {
                this["FaxListGroupFilter"] = value;
            }
        }

        /// <summary>
        /// The fax tab index, 0 by default and unchecked against the number of tabs.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int FaxListTabIndex
        {
            get
            {
                return ((int)(this["FaxListTabIndex"]));
            }
            set
            {
                this["FaxListTabIndex"] = value;
            }
        }

        /// <summary>
        /// The name lacks the "Index" suffix that CallListTimeFilterIndex has, but the value has
        /// the same shape: an int that defaults to 1.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int FaxListTimeFilter
        {
            get
            {
                return ((int)(this["FaxListTimeFilter"]));
            }
            set
            {
                this["FaxListTimeFilter"] = value;
            }
        }

        /// <summary>
        /// Defaults to 3. No bound is enforced here, so 0 or a negative count is stored as written.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int FaxMaxRetryCount
        {
            get
            {
                return ((int)(this["FaxMaxRetryCount"]));
            }
            set
            {
                this["FaxMaxRetryCount"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FaxParseNumber
        {
            get
            {
                return ((bool)(this["FaxParseNumber"]));
            }
            set
            {
                this["FaxParseNumber"] = value;
            }
        }

        /// <summary>
        /// On by default. It is listed among the fax settings but starts with "Configure", so it is
        /// found under that name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ConfigureFaxPrinterOnClientStart
        {
            get
            {
                return ((bool)(this["ConfigureFaxPrinterOnClientStart"]));
            }
            set
            {
                this["ConfigureFaxPrinterOnClientStart"] = value;
            }
        }

        /// <summary>
        /// On by default. It is kept apart from FaxMaxRetryCount, so prompting and the retry limit
        /// are set independently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FaxPromptForRetryOnError
        {
            get
            {
                return ((bool)(this["FaxPromptForRetryOnError"]));
            }
            set
            {
                this["FaxPromptForRetryOnError"] = value;
            }
        }

        /// <summary>
        /// Defaults to 1. No upper or lower limit is checked when the value is written.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int FaxSimultaneousTransmissions
        {
            get
            {
                return ((int)(this["FaxSimultaneousTransmissions"]));
            }
            set
            {
                this["FaxSimultaneousTransmissions"] = value;
            }
        }

        /// <summary>
        /// Flashing on a new call and on a new chat message are two keys, both True by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FlashWindowOnNewCall
        {
            get
            {
                return ((bool)(this["FlashWindowOnNewCall"]));
            }
            set
            {
                this["FlashWindowOnNewCall"] = value;
            }
        }

        /// <summary>
        /// The chat-message flash switch, on by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FlashWindowOnNewChatMessage
        {
            get
            {
                return ((bool)(this["FlashWindowOnNewChatMessage"]));
            }
            set
            {
                this["FlashWindowOnNewChatMessage"] = value;
            }
        }

        /// <summary>
        /// Off by default, so the window stays visible after a call unless this is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideWindowAfterCall
        {
            get
            {
                return ((bool)(this["HideWindowAfterCall"]));
            }
            set
            {
                this["HideWindowAfterCall"] = value;
            }
        }

        /// <summary>
        /// Defaults to 300. As an int it can hold any value the setter receives, with no minimum
        /// applied here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int IdleTimeSeconds
        {
            get
            {
                return ((int)(this["IdleTimeSeconds"]));
            }
            set
            {
                this["IdleTimeSeconds"] = value;
            }
        }

        /// <summary>
        /// Defaults to 3; it is stored as a count and not validated.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int InternalNumberLength
        {
            get
            {
                return ((int)(this["InternalNumberLength"]));
            }
            set
            {
                this["InternalNumberLength"] = value;
            }
        }

        /// <summary>
        /// The busy-light integration is off by default, and its sound and volume settings below
        /// are stored whether or not it is enabled.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KuandoBusyLightEnabled
        {
            get
            {
                return ((bool)(this["KuandoBusyLightEnabled"]));
            }
            set
            {
                this["KuandoBusyLightEnabled"] = value;
            }
        }

        /// <summary>
        /// The ringing sound is a free-form string with the default "Quiet", not an enum, so a
        /// misspelled name is stored without complaint.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Quiet")]
        public string KuandoBusyLightRingingSound
        {
            get
            {
                return ((string)(this["KuandoBusyLightRingingSound"]));
            }
            set
            {
                this["KuandoBusyLightRingingSound"] = value;
            }
        }

        /// <summary>
        /// An int volume that defaults to 0; its range is not checked here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int KuandoBusyLightRingingVolume
        {
            get
            {
                return ((int)(this["KuandoBusyLightRingingVolume"]));
            }
            set
            {
                this["KuandoBusyLightRingingVolume"] = value;
            }
        }

        /// <summary>
        /// The time-and-date language code and the UI language code are two separate strings, both
        /// empty by default, so they can differ.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LanguageCodeTimeAndDate
        {
            get
            {
                return ((string)(this["LanguageCodeTimeAndDate"]));
            }
            set
            {
                this["LanguageCodeTimeAndDate"] = value;
            }
        }

        /// <summary>
        /// The UI language code, empty until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LanguageCodeUI
        {
            get
            {
                return ((string)(this["LanguageCodeUI"]));
            }
            set
            {
                this["LanguageCodeUI"] = value;
            }
        }

        /// <summary>
        /// A host address kept as text, empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastBasicEditionWarningHostAddress
        {
            get
            {
                return ((string)(this["LastBasicEditionWarningHostAddress"]));
            }
            set
            {
                this["LastBasicEditionWarningHostAddress"] = value;
            }
        }

        /// <summary>
        /// Stored as an int rather than an enum, so how the number maps to a chat state is left to
        /// the code that reads it. The default is 0.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastOwnChatState
        {
            get
            {
                return ((int)(this["LastOwnChatState"]));
            }
            set
            {
                this["LastOwnChatState"] = value;
            }
        }

        /// <summary>
        /// Stored next to LastOwnChatState; the two are written separately, so they match only if
        /// the writer sets both.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastOwnChatStateMessage
        {
            get
            {
                return ((string)(this["LastOwnChatStateMessage"]));
            }
            set
            {
                this["LastOwnChatStateMessage"] = value;
            }
        }

        /// <summary>
        /// Same default as ExpertModeLocation: "50, 50" converts to Point(50, 50) for the main
        /// window.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50, 50")]
        public global::System.Drawing.Point Location
        {
            get
            {
                return ((global::System.Drawing.Point)(this["Location"]));
            }
            set
            {
                this["Location"] = value;
            }
        }

        /// <summary>
        /// Of the eight bool Log flags in this class, only LogSipMessages defaults to True; this
        /// one and the other six start at False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogAutomaticGainControl
        {
            get
            {
                return ((bool)(this["LogAutomaticGainControl"]));
            }
            set
            {
                this["LogAutomaticGainControl"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogCdr
        {
            get
            {
                return ((bool)(this["LogCdr"]));
            }
            set
            {
                this["LogCdr"] = value;
            }
        }

        /// <summary>
        /// The login id, empty until entered and saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginID
        {
            get
            {
                return ((string)(this["LoginID"]));
            }
            set
            {
                this["LoginID"] = value;
            }
        }

        /// <summary>
        /// An int level with the default 5; the SIP level below has its own key and the default 3.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int LogLevel
        {
            get
            {
                return ((int)(this["LogLevel"]));
            }
            set
            {
                this["LogLevel"] = value;
            }
        }

        /// <summary>
        /// Defaults to 3, independent of LogLevel.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int LogLevelSip
        {
            get
            {
                return ((int)(this["LogLevelSip"]));
            }
            set
            {
                this["LogLevelSip"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogPresence
        {
            get
            {
                return ((bool)(this["LogPresence"]));
            }
            set
            {
                this["LogPresence"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogRestContent
        {
            get
            {
                return ((bool)(this["LogRestContent"]));
            }
            set
            {
                this["LogRestContent"] = value;
            }
        }

        /// <summary>
        /// The only bool Log flag that defaults to True.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool LogSipMessages
        {
            get
            {
                return ((bool)(this["LogSipMessages"]));
            }
            set
            {
                this["LogSipMessages"] = value;
            }
        }

        /// <summary>
        /// Off by default; a bool, separate from the dump-type value that MiniDump.Write takes.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogWriteFullDump
        {
            get
            {
                return ((bool)(this["LogWriteFullDump"]));
            }
            set
            {
                this["LogWriteFullDump"] = value;
            }
        }

        /// <summary>
        /// LogXmpp and LogXmppMessageBody are separate flags, both False by default, so either can
        /// be set without the other.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogXmpp
        {
            get
            {
                return ((bool)(this["LogXmpp"]));
            }
            set
            {
                this["LogXmpp"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogXmppMessageBody
        {
            get
            {
                return ((bool)(this["LogXmppMessageBody"]));
            }
            set
            {
                this["LogXmppMessageBody"] = value;
            }
        }

        /// <summary>
        /// Marking numbers in chat is on by default, with MarkPhonenumbersMinimumDigits as its
        /// companion threshold.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MarkPhonenumbersInChatMessage
        {
            get
            {
                return ((bool)(this["MarkPhonenumbersInChatMessage"]));
            }
            set
            {
                this["MarkPhonenumbersInChatMessage"] = value;
            }
        }

        /// <summary>
        /// Defaults to 2. The class stores the threshold only and does no matching itself.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int MarkPhonenumbersMinimumDigits
        {
            get
            {
                return ((int)(this["MarkPhonenumbersMinimumDigits"]));
            }
            set
            {
                this["MarkPhonenumbersMinimumDigits"] = value;
            }
        }

        /// <summary>
        /// Defaults to 5; no lower bound is enforced when it is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int MaxCountArchiveFiles
        {
            get
            {
                return ((int)(this["MaxCountArchiveFiles"]));
            }
            set
            {
                this["MaxCountArchiveFiles"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MinimizeToTrayIcon
        {
            get
            {
                return ((bool)(this["MinimizeToTrayIcon"]));
            }
            set
            {
                this["MinimizeToTrayIcon"] = value;
            }
        }

        /// <summary>
        /// An int mode with the default 1; the class gives the number no meaning of its own.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int NatMode
        {
            get
            {
                return ((int)(this["NatMode"]));
            }
            set
            {
                this["NatMode"] = value;
            }
        }

        /// <summary>
        /// The host name or address as text, empty by default; no format check happens here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NetworkHost
        {
            get
            {
                return ((string)(this["NetworkHost"]));
            }
            set
            {
                this["NetworkHost"] = value;
            }
        }

        /// <summary>
        /// A two-letter code with the default "DE", kept apart from the UI and time/date language
        /// codes.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DE")]
        public string NumberSchemeLanguageCode
        {
            get
            {
                return ((string)(this["NumberSchemeLanguageCode"]));
            }
            set
            {
                this["NumberSchemeLanguageCode"] = value;
            }
        }

        /// <summary>
        /// Password, ProtectedPassword and SavePassword are three separate keys. Each is read and
        /// written on its own, and this class does not tie them together.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Password
        {
            get
            {
                // Returned exactly as stored, with no transformation in this class.
                return ((string)(this["Password"]));
            }
            set
            {
                this["Password"] = value;
            }
        }

        /// <summary>
        /// Ringing sound playback is on by default; the sound files are chosen by the
        /// SoundFileRinging settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlayRingingSound
        {
            get
            {
                return ((bool)(this["PlayRingingSound"]));
            }
            set
            {
                this["PlayRingingSound"] = value;
            }
        }

        /// <summary>
        /// The new-chat-message, new-chat-session and new-fax sound switches are all True by
        /// default, each with its own SoundFile setting.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlaySoundOnNewChatMessage
        {
            get
            {
                return ((bool)(this["PlaySoundOnNewChatMessage"]));
            }
            set
            {
                this["PlaySoundOnNewChatMessage"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlaySoundOnNewChatSession
        {
            get
            {
                return ((bool)(this["PlaySoundOnNewChatSession"]));
            }
            set
            {
                this["PlaySoundOnNewChatSession"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlaySoundOnNewFax
        {
            get
            {
                return ((bool)(this["PlaySoundOnNewFax"]));
            }
            set
            {
                this["PlaySoundOnNewFax"] = value;
            }
        }

        /// <summary>
        /// A string with an empty default; any processing of its content happens outside this
        /// class.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProtectedPassword
        {
            get
            {
                return ((string)(this["ProtectedPassword"]));
            }
            set
            {
                this["ProtectedPassword"] = value;
            }
        }

        /// <summary>
        /// A prefix kept as text, empty by default, so no prefix applies until one is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PublicAccessPrefix
        {
            get
            {
                return ((string)(this["PublicAccessPrefix"]));
            }
            set
            {
                this["PublicAccessPrefix"] = value;
            }
        }

        /// <summary>
        /// Five quick-access bar switches (dial, logo, panel labels, redirections, windows), all
        /// True by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QabShowDialWidget
        {
            get
            {
                return ((bool)(this["QabShowDialWidget"]));
            }
            set
            {
                this["QabShowDialWidget"] = value;
            }
        }

        /// <summary>
        /// On by default, like the other four.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QabShowLogoWidget
        {
            get
            {
                return ((bool)(this["QabShowLogoWidget"]));
            }
            set
            {
                this["QabShowLogoWidget"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QabShowPanelLabels
        {
            get
            {
                return ((bool)(this["QabShowPanelLabels"]));
            }
            set
            {
                this["QabShowPanelLabels"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QabShowRedirectionsWidget
        {
            get
            {
                return ((bool)(this["QabShowRedirectionsWidget"]));
            }
            set
            {
                this["QabShowRedirectionsWidget"] = value;
            }
        }

        /// <summary>
        /// The fifth quick-access switch, on by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool QabShowWindowsWidget
        {
            get
            {
                return ((bool)(this["QabShowWindowsWidget"]));
            }
            set
            {
                this["QabShowWindowsWidget"] = value;
            }
        }

        /// <summary>
        /// The received-files and sent-files folders are both empty by default, and neither path is
        /// checked for existence here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ReceivedFilesFolder
        {
            get
            {
                return ((string)(this["ReceivedFilesFolder"]));
            }
            set
            {
                this["ReceivedFilesFolder"] = value;
            }
        }

        /// <summary>
        /// A tab index for the redirections list, 0 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int RedirectionsListTabIndex
        {
            get
            {
                return ((int)(this["RedirectionsListTabIndex"]));
            }
            set
            {
                this["RedirectionsListTabIndex"] = value;
            }
        }

        /// <summary>
        /// Off by default. It is a separate key from the two password strings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SavePassword
        {
            get
            {
                return ((bool)(this["SavePassword"]));
            }
            set
            {
                this["SavePassword"] = value;
            }
        }

        /// <summary>
        /// Off by default. ScreensharingDefaultMonitor below keeps its monitor name whether or not
        /// this is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ScreensharingAlwaysUseDefaultMonitor
        {
            get
            {
                return ((bool)(this["ScreensharingAlwaysUseDefaultMonitor"]));
            }
            set
            {
                this["ScreensharingAlwaysUseDefaultMonitor"] = value;
            }
        }

        /// <summary>
        /// The monitor is stored by its display name, with the default "Monitor 1", so a matching
        /// monitor has to be found by name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Monitor 1")]
        public string ScreensharingDefaultMonitor
        {
            get
            {
                return ((string)(this["ScreensharingDefaultMonitor"]));
            }
            set
            {
                this["ScreensharingDefaultMonitor"] = value;
            }
        }

        /// <summary>
        /// Off by default. The login-time switch below is a separate key.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SelectSoftPhoneOnAcceptingCall
        {
            get
            {
                return ((bool)(this["SelectSoftPhoneOnAcceptingCall"]));
            }
            set
            {
                this["SelectSoftPhoneOnAcceptingCall"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SelectSoftPhoneOnLogin
        {
            get
            {
                return ((bool)(this["SelectSoftPhoneOnLogin"]));
            }
            set
            {
                this["SelectSoftPhoneOnLogin"] = value;
            }
        }

        /// <summary>
        /// The sent-files folder, empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SentFilesFolder
        {
            get
            {
                return ((string)(this["SentFilesFolder"]));
            }
            set
            {
                this["SentFilesFolder"] = value;
            }
        }

        /// <summary>
        /// Off by default. It is stored next to LastOwnChatState and LastOwnChatStateMessage but
        /// written independently.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SetLastKnownChatStateAfterLogin
        {
            get
            {
                return ((bool)(this["SetLastKnownChatStateAfterLogin"]));
            }
            set
            {
                this["SetLastKnownChatStateAfterLogin"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowCallManagerPanelOnNewCall
        {
            get
            {
                return ((bool)(this["ShowCallManagerPanelOnNewCall"]));
            }
            set
            {
                this["ShowCallManagerPanelOnNewCall"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowGraphicalEmoticonsInChatMessage
        {
            get
            {
                return ((bool)(this["ShowGraphicalEmoticonsInChatMessage"]));
            }
            set
            {
                this["ShowGraphicalEmoticonsInChatMessage"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowPhoneNumberOnBlf
        {
            get
            {
                return ((bool)(this["ShowPhoneNumberOnBlf"]));
            }
            set
            {
                this["ShowPhoneNumberOnBlf"] = value;
            }
        }

        /// <summary>
        /// Pop-ups are on by default; their duration is the separate int below.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowPopUpForNewChatMessages
        {
            get
            {
                return ((bool)(this["ShowPopUpForNewChatMessages"]));
            }
            set
            {
                this["ShowPopUpForNewChatMessages"] = value;
            }
        }

        /// <summary>
        /// Defaults to 10. Any int is accepted, including 0 or a negative number.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int ShowPopUpForNewChatMessagesDuration
        {
            get
            {
                return ((int)(this["ShowPopUpForNewChatMessagesDuration"]));
            }
            set
            {
                this["ShowPopUpForNewChatMessagesDuration"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowWindowOnNewChatMessage
        {
            get
            {
                return ((bool)(this["ShowWindowOnNewChatMessage"]));
            }
            set
            {
                this["ShowWindowOnNewChatMessage"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowWindowTopmost
        {
            get
            {
                return ((bool)(this["ShowWindowTopmost"]));
            }
            set
            {
                this["ShowWindowTopmost"] = value;
            }
        }

        /// <summary>
        /// "1366, 768" converts to Width 1366 and Height 768, the main window size used when
        /// nothing is saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1366, 768")]
        public global::System.Drawing.Size Size
        {
            get
            {
                // Returned by value like the other Size setting, so a change must assign a whole
                // new Size.
                return ((global::System.Drawing.Size)(this["Size"]));
            }
            set
            {
                this["Size"] = value;
            }
        }

        /// <summary>
        /// Defaults to 96. It is stored separately from Size, so a size and its DPI match only if
        /// both are written together.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("96")]
        public int SizeDpi
        {
            get
            {
                return ((int)(this["SizeDpi"]));
            }
            set
            {
                this["SizeDpi"] = value;
            }
        }

        /// <summary>
        /// The skin is stored by name as text. A name that matches no available skin is still
        /// stored as written.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CyterenDark")]
        public string SkinName
        {
            get
            {
                return ((string)(this["SkinName"]));
            }
            set
            {
                this["SkinName"] = value;
            }
        }

        /// <summary>
        /// Defaults to 100, and the percentage is stored without range checks.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int SkinZoomPercent
        {
            get
            {
                return ((int)(this["SkinZoomPercent"]));
            }
            set
            {
                this["SkinZoomPercent"] = value;
            }
        }

        /// <summary>
        /// The %windir% part is stored as literal text, and nothing in this class expands it before
        /// returning the path.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%windir%\\Media\\notify.wav")]
        public string SoundFileOnNewChatMessage
        {
            get
            {
                return ((string)(this["SoundFileOnNewChatMessage"]));
            }
            set
            {
                this["SoundFileOnNewChatMessage"] = value;
            }
        }

        /// <summary>
        /// The chat-session sound path, also kept with an unexpanded %windir% prefix.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%windir%\\Media\\chimes.wav")]
        public string SoundFileOnNewChatSession
        {
            get
            {
                return ((string)(this["SoundFileOnNewChatSession"]));
            }
            set
            {
                this["SoundFileOnNewChatSession"] = value;
            }
        }

        /// <summary>
        /// The fax sound path, with the same unexpanded form as the two chat sounds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%windir%\\Media\\tada.wav")]
        public string SoundFileOnNewFax
        {
            get
            {
                return ((string)(this["SoundFileOnNewFax"]));
            }
            set
            {
                this["SoundFileOnNewFax"] = value;
            }
        }

        /// <summary>
        /// All three ringing-sound settings default to the bare file name "Ringing.wav", with no
        /// folder in the value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ringing.wav")]
        public string SoundFileRinging
        {
            get
            {
                return ((string)(this["SoundFileRinging"]));
            }
            set
            {
                this["SoundFileRinging"] = value;
            }
        }

        /// <summary>
        /// The external ringing file, with the same default as the other two.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ringing.wav")]
        public string SoundFileRingingExternal
        {
            get
            {
                return ((string)(this["SoundFileRingingExternal"]));
            }
            set
            {
                this["SoundFileRingingExternal"] = value;
            }
        }

        /// <summary>
        /// The internal ringing file; because all three share a default, they play the same file
        /// until one is changed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ringing.wav")]
        public string SoundFileRingingInternal
        {
            get
            {
                return ((string)(this["SoundFileRingingInternal"]));
            }
            set
            {
                this["SoundFileRingingInternal"] = value;
            }
        }

        /// <summary>
        /// StartFullscreen and StartMinimized are separate keys, both False by default, and nothing
        /// here stops both from being set at once.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartFullscreen
        {
            get
            {
                return ((bool)(this["StartFullscreen"]));
            }
            set
            {
                this["StartFullscreen"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartMinimized
        {
            get
            {
                return ((bool)(this["StartMinimized"]));
            }
            set
            {
                this["StartMinimized"] = value;
            }
        }

        /// <summary>
        /// On by default, while the companion switch for the unavailable state starts at False.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SuppressChatSoundsWhenDnd
        {
            get
            {
                return ((bool)(this["SuppressChatSoundsWhenDnd"]));
            }
            set
            {
                this["SuppressChatSoundsWhenDnd"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SuppressChatSoundsWhenUnavailable
        {
            get
            {
                return ((bool)(this["SuppressChatSoundsWhenUnavailable"]));
            }
            set
            {
                this["SuppressChatSoundsWhenUnavailable"] = value;
            }
        }

        /// <summary>
        /// An int format selector with the default 0; its values are interpreted by the code that
        /// reads it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TapiCallerIdFormat
        {
            get
            {
                return ((int)(this["TapiCallerIdFormat"]));
            }
            set
            {
                this["TapiCallerIdFormat"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TraceLocalAudio
        {
            get
            {
                return ((bool)(this["TraceLocalAudio"]));
            }
            set
            {
                this["TraceLocalAudio"] = value;
            }
        }

        /// <summary>
        /// The port is stored as a string with the default "5222", so no numeric range check
        /// happens here. UseDefaultUciPort is a separate flag.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5222")]
        public string UciPort
        {
            get
            {
                // The getter returns text, so a reader needing a number must parse it and handle a
                // value that is not a number.
                return ((string)(this["UciPort"]));
            }
            set
            {
                this["UciPort"] = value;
            }
        }

        /// <summary>
        /// Defaults to True. A user with no saved value reads True until False is written and
        /// saved.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeSettingsRequired
        {
            get
            {
                return ((bool)(this["UpgradeSettingsRequired"]));
            }
            set
            {
                this["UpgradeSettingsRequired"] = value;
            }
        }

        /// <summary>
        /// Off by default, and separate from the two Speex gain and echo flags below.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseAutomaticGainControl
        {
            get
            {
                return ((bool)(this["UseAutomaticGainControl"]));
            }
            set
            {
                this["UseAutomaticGainControl"] = value;
            }
        }

        /// <summary>
        /// On by default; it is stored whether or not UciPort has been changed.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseDefaultUciPort
        {
            get
            {
                return ((bool)(this["UseDefaultUciPort"]));
            }
            set
            {
                this["UseDefaultUciPort"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseDirectXVideo
        {
            get
            {
                return ((bool)(this["UseDirectXVideo"]));
            }
            set
            {
                this["UseDirectXVideo"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseGlobalLineConfiguration
        {
            get
            {
                return ((bool)(this["UseGlobalLineConfiguration"]));
            }
            set
            {
                this["UseGlobalLineConfiguration"] = value;
            }
        }

        /// <summary>
        /// On by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseLocalChatHistory
        {
            get
            {
                return ((bool)(this["UseLocalChatHistory"]));
            }
            set
            {
                this["UseLocalChatHistory"] = value;
            }
        }

        /// <summary>
        /// Off by default; the two SelectSoftPhone switches are separate keys.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSoftPhone
        {
            get
            {
                return ((bool)(this["UseSoftPhone"]));
            }
            set
            {
                this["UseSoftPhone"] = value;
            }
        }

        /// <summary>
        /// Of UseSpeexAec, UseSpeexAgc, UseSpeexDenoise and UseWebRtcAec, only UseWebRtcAec
        /// defaults to True.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSpeexAec
        {
            get
            {
                return ((bool)(this["UseSpeexAec"]));
            }
            set
            {
                this["UseSpeexAec"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSpeexAgc
        {
            get
            {
                return ((bool)(this["UseSpeexAgc"]));
            }
            set
            {
                this["UseSpeexAgc"] = value;
            }
        }

        /// <summary>
        /// Off by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseSpeexDenoise
        {
            get
            {
                return ((bool)(this["UseSpeexDenoise"]));
            }
            set
            {
                this["UseSpeexDenoise"] = value;
            }
        }

        /// <summary>
        /// The only one of the four audio-processing flags that is True by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseWebRtcAec
        {
            get
            {
                return ((bool)(this["UseWebRtcAec"]));
            }
            set
            {
                this["UseWebRtcAec"] = value;
            }
        }

        /// <summary>
        /// Off by default. VideoDefaultCamera keeps its name whether or not this is set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VideoAlwaysUseDefaultCamera
        {
            get
            {
                return ((bool)(this["VideoAlwaysUseDefaultCamera"]));
            }
            set
            {
                this["VideoAlwaysUseDefaultCamera"] = value;
            }
        }

        /// <summary>
        /// The camera name is text and empty by default; no device lookup happens here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VideoDefaultCamera
        {
            get
            {
                return ((string)(this["VideoDefaultCamera"]));
            }
            set
            {
                this["VideoDefaultCamera"] = value;
            }
        }

        /// <summary>
        /// The default "Auto" is converted by name into a UccVideoQuality value, so it has to name
        /// a member of that enum for the default to load.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::UccAPI.UccVideoQuality VideoQuality
        {
            get
            {
                // Unboxes to the enum type; a saved value is converted back by member name in the
                // same way as the default.
                return ((global::UccAPI.UccVideoQuality)(this["VideoQuality"]));
            }
            set
            {
                this["VideoQuality"] = value;
            }
        }

        /// <summary>
        /// The mailbox filter for the voicemail list, empty by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string VoicemailListMailboxFilter
        {
            get
            {
                return ((string)(this["VoicemailListMailboxFilter"]));
            }
            set
            {
                this["VoicemailListMailboxFilter"] = value;
            }
        }

        /// <summary>
        /// A tab index for the voicemail list, 0 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int VoicemailListTabIndex
        {
            get
            {
                return ((int)(this["VoicemailListTabIndex"]));
            }
            set
            {
                this["VoicemailListTabIndex"] = value;
            }
        }

        /// <summary>
        /// Defaults to 1, like the call and fax time filters, and is stored without a range check.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int VoicemailListTimeFilter
        {
            get
            {
                return ((int)(this["VoicemailListTimeFilter"]));
            }
            set
            {
                this["VoicemailListTimeFilter"] = value;
            }
        }
    }
}
