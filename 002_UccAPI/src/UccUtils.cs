using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Win32;
using NLog;
using UccNlog;
using de.cyteren.integration.uci.java.v30.values;

namespace UccAPI
{
    /// <summary>
    /// Helpers shared by the API's parts: support log, UCI value conversions, dates, lists of
    /// names, system checks.
    /// </summary>
    public static partial class UccUtils
    {
        private static readonly Logger m_supportLogger = LogManager.GetLogger("SupportLog");

        #region Support log

        /// <summary>
        /// One line for the support log (logger "SupportLog"), the record of what the API asked
        /// the servers and what they answered.
        /// </summary>
        public static void WriteSupportLog(string message)
        {
            m_supportLogger.Info(message);
        }

        public static void WriteSupportLogWithUciCallId(string uciCallId, string message)
        {
            m_supportLogger.LogWithUciCallId(LogLevel.Info, uciCallId, "{0}", message);
        }

        #endregion

        #region UCI conversions

        /// <summary>Local time to a UCI timestamp (milliseconds since 1970 UTC).</summary>
        public static java.util.Date ConvertUciTimestampWithAdjustment(DateTime localTime)
        {
            var utc = (localTime.Kind == DateTimeKind.Utc ? localTime : localTime.ToUniversalTime());
            return new java.util.Date(new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeMilliseconds());
        }

        /// <summary>UCI timestamp to local time; null gives DateTime.MinValue.</summary>
        public static DateTime ConvertUciTimestampWithAdjustment(java.util.Date uciTime)
        {
            if (uciTime == null)
            {
                return DateTime.MinValue;
            }
            return (DateTimeOffset.FromUnixTimeMilliseconds(uciTime.getTime()).UtcDateTime).ToLocalTime();
        }

        // The server's values are declared in the order of the client's enums, so the ordinal maps
        // one to one.
        public static UccCallState ConvertCallState(CallState callState)
        {
            return callState == null ? UccCallState.CallStateNone : (UccCallState)callState.ordinal();
        }

        public static UccCcbsCallState ConvertCcbsCallState(CcbsCallState ccbsCallState)
        {
            return ccbsCallState == null ? UccCcbsCallState.CCBS_INACTIVE : (UccCcbsCallState)ccbsCallState.ordinal();
        }

        public static UccForwardType ConvertForwardType(ForwardType forwardType)
        {
            return forwardType == null ? UccForwardType.NONE : (UccForwardType)forwardType.ordinal();
        }

        public static RedirectSettingType ConvertRedirectSettingType(UccRedirectSettingType redirectSettingType)
        {
            switch (redirectSettingType)
            {
                case UccRedirectSettingType.UCCRedirectSettingBusy:
                    return RedirectSettingType.BUSY;
                case UccRedirectSettingType.UCCRedirectSettingNoAnswer:
                    return RedirectSettingType.TIMEOUT;
                default:
                    return RedirectSettingType.ALWAYS;
            }
        }

        public static RedirectSettingProperties ConvertRedirectSettingProperties(UccRedirectSettingsProperties properties)
        {
            switch (properties)
            {
                case UccRedirectSettingsProperties.Type:
                    return RedirectSettingProperties.type;
                case UccRedirectSettingsProperties.GroupId:
                    return RedirectSettingProperties.groupId;
                case UccRedirectSettingsProperties.Destination:
                    return RedirectSettingProperties.destination;
                case UccRedirectSettingsProperties.Timeout:
                    return RedirectSettingProperties.timeout;
                default:
                    return RedirectSettingProperties.calledNumber;
            }
        }

        #endregion

        #region Dates, durations, lists

        /// <summary>"m:ss", or "h:mm:ss" from one hour on.</summary>
        public static string TimespanToString(TimeSpan timeSpan)
        {
            if (timeSpan < TimeSpan.Zero)
            {
                timeSpan = TimeSpan.Zero;
            }
            return timeSpan.TotalHours >= 1
                ? $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}"
                : $"{timeSpan.Minutes}:{timeSpan.Seconds:00}";
        }

        /// <summary>Names joined with '|' (the separator cannot appear in a device name).</summary>
        public static string StringListToString(List<string> strings)
        {
            return strings == null ? string.Empty : string.Join("|", strings.Where(s => !string.IsNullOrEmpty(s)));
        }

        public static List<string> StringToStringList(string value)
        {
            return string.IsNullOrEmpty(value)
                ? new List<string>()
                : value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>Puts the primary phone first; the others keep their order.</summary>
        public static void SortPhoneIds(List<string> phoneIds, string primaryPhoneId)
        {
            if (phoneIds == null || string.IsNullOrEmpty(primaryPhoneId))
            {
                return;
            }

            if (phoneIds.Remove(primaryPhoneId))
            {
                phoneIds.Insert(0, primaryPhoneId);
            }
        }

        #endregion

        #region Ringing sound from the Alert-Info header

        /// <summary>
        /// The http(s) address in an Alert-Info header value such as
        /// "&lt;http://pbx/sounds/bell.wav&gt;;info=alert-external"; empty when there is none.
        /// </summary>
        public static string ParseDownloadLinkFromAlertInfoHeaderValue(string alertInfoHeaderValue)
        {
            if (string.IsNullOrEmpty(alertInfoHeaderValue))
            {
                return string.Empty;
            }

            var start = alertInfoHeaderValue.IndexOf('<');
            var end = start < 0 ? -1 : alertInfoHeaderValue.IndexOf('>', start + 1);
            var link = start >= 0 && end > start ? alertInfoHeaderValue.Substring(start + 1, end - start - 1).Trim() : string.Empty;

            Uri uri;
            if (Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return link;
            }
            return string.Empty;
        }

        /// <summary>
        /// Local file name for a downloaded ringing sound: host and path of the link with every
        /// character that is not allowed in a file name replaced by '_'.
        /// </summary>
        public static string BuildLocalFilenameFromAlertInfoHeaderDownloadLink(string downloadLink)
        {
            Uri uri;
            if (!Uri.TryCreate(downloadLink, UriKind.Absolute, out uri))
            {
                return string.Empty;
            }

            var name = new StringBuilder("ringing_" + uri.Host + uri.AbsolutePath);
            foreach (var invalid in Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':' }))
            {
                name.Replace(invalid, '_');
            }
            return name.ToString();
        }

        #endregion

        #region Links and text

        /// <summary>
        /// The number of a callto:, tel: or sip: link as given on the command line, URL decoded,
        /// e.g. "callto:%2B49%20721%20123" gives "+49 721 123".
        /// </summary>
        public static string DecodeCalltoLinkPhoneNumber(string link)
        {
            if (string.IsNullOrEmpty(link))
            {
                return string.Empty;
            }

            var number = WebUtility.UrlDecode(link.Trim().Trim('"'));
            foreach (var scheme in new[] { "callto:", "tel:", "sip:" })
            {
                if (number.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
                {
                    number = number.Substring(scheme.Length).TrimStart('/');
                    break;
                }
            }
            return number.TrimEnd('/').Trim();
        }

        /// <summary>Undoes the URL escaping of German umlauts and sharp s in a link.</summary>
        public static string UnEscapeGermanUmlauts(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text.Replace("%C3%A4", "\u00e4").Replace("%C3%B6", "\u00f6").Replace("%C3%BC", "\u00fc")
                .Replace("%C3%84", "\u00c4").Replace("%C3%96", "\u00d6").Replace("%C3%9C", "\u00dc")
                .Replace("%C3%9F", "\u00df").Replace("%20", " ");
        }

        private static readonly System.Text.RegularExpressions.Regex m_linkOrNumberRegex = new System.Text.RegularExpressions.Regex(
            @"(?<link>(?:https?://|ftp://|file:///|mailto:|www\.)[^\s<>""]+)|(?<number>\+?\d[\d \-/()]*\d)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, string> m_emoticons = new Dictionary<string, string>
        {
            { ":-)", "\U0001F642" }, { ":)", "\U0001F642" }, { ";-)", "\U0001F609" }, { ";)", "\U0001F609" },
            { ":-D", "\U0001F600" }, { ":D", "\U0001F600" }, { ":-(", "\U0001F641" }, { ":(", "\U0001F641" },
            { ":-P", "\U0001F61B" }, { ":P", "\U0001F61B" }, { ":-O", "\U0001F62E" }, { ":O", "\U0001F62E" },
            { "<3", "\u2764" }
        };

        /// <summary>
        /// Chat text for a DevExpress label with HTML formatting: the markup characters escaped,
        /// links (http, ftp, file, mailto, www.) as &lt;href=...&gt;, phone numbers with at least
        /// minimumDigits digits as callto: links, emoticons such as ":-)" as emoji at the given
        /// pixel size. Returns true when a link was set.
        /// </summary>
        public static bool EncodeHyperLinksEmoticonsAndPhoneNumbersForDevExpress(string message, int emoticonSize, ref string encodedMessage,
            bool showGraphicalEmoticons, bool markPhoneNumbers, int minimumDigits)
        {
            encodedMessage = string.Empty;
            if (string.IsNullOrEmpty(message))
            {
                return false;
            }

            var result = new StringBuilder();
            var hasLink = false;
            var position = 0;
            foreach (System.Text.RegularExpressions.Match match in m_linkOrNumberRegex.Matches(message))
            {
                string target = null;
                if (match.Groups["link"].Success)
                {
                    target = match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
                }
                else if (markPhoneNumbers && match.Value.Count(char.IsDigit) >= Math.Max(1, minimumDigits))
                {
                    target = "callto:" + new string(match.Value.Where(c => char.IsDigit(c) || c == '+').ToArray());
                }
                if (target == null)
                {
                    continue;
                }

                result.Append(EncodeTextForDevExpress(message.Substring(position, match.Index - position), emoticonSize, showGraphicalEmoticons));
                result.Append("<href=").Append(target).Append('>').Append(EncodeTextForDevExpress(match.Value, emoticonSize, false)).Append("</href>");
                position = match.Index + match.Length;
                hasLink = true;
            }
            result.Append(EncodeTextForDevExpress(message.Substring(position), emoticonSize, showGraphicalEmoticons));
            encodedMessage = result.ToString();
            return hasLink;
        }

        private static string EncodeTextForDevExpress(string text, int emoticonSize, bool showGraphicalEmoticons)
        {
            var encoded = text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            if (!showGraphicalEmoticons)
            {
                return encoded;
            }
            // Only emoticons standing alone count, so "Note:Done" stays as it is.
            foreach (var emoticon in m_emoticons)
            {
                var escaped = System.Text.RegularExpressions.Regex.Escape(emoticon.Key.Replace("<", "&lt;"));
                encoded = System.Text.RegularExpressions.Regex.Replace(encoded, $@"(?<=^|\s){escaped}(?=$|\s|[.,!?])",
                    $"<size={Math.Max(1, emoticonSize * 3 / 4)}>{emoticon.Value}</size>");
            }
            return encoded;
        }

        #endregion

        #region System

        /// <summary>Installed .NET Framework release, from the registry; logged once at start.</summary>
        public static void DetectDotNetFrameworkVersions()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    var release = key?.GetValue("Release");
                    LogManager.GetCurrentClassLogger().Info("CLR {0}, .NET Framework 4 release {1}", Environment.Version, release ?? "unknown");
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Warn("Could not read .NET Framework version: {0}", e.Message);
            }
        }

        public static bool IsWindowsServer()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    var installationType = key?.GetValue("InstallationType") as string;
                    return installationType != null && installationType.StartsWith("Server", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True when the session runs at the machine's own console (not over RDP).</summary>
        public static bool IsRunningLocally()
        {
            return !IsRunningInRdpSession();
        }

        public static bool IsRunningInRdpSession()
        {
            var sessionName = Environment.GetEnvironmentVariable("SESSIONNAME");
            return !string.IsNullOrEmpty(sessionName) && sessionName.StartsWith("RDP", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
