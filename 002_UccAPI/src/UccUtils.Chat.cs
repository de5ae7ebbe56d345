using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using org.jivesoftware.smack.packet;

namespace UccAPI
{
    /// <summary>
    /// The chat and XMPP helpers: JabberIDs (RFC 7622, localpart@domainpart/resourcepart), presence
    /// and chat room names.
    /// </summary>
    public static partial class UccUtils
    {
        /// <summary>
        /// Characters a JabberID's localpart may not hold (RFC 7622 section 3.3.1), so a chat room
        /// name may not hold them either.
        /// </summary>
        private const string InvalidChatRoomNameCharacters = "\"&'/:<>@";

        private static readonly string[] ImageFileExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".tif", ".tiff", ".ico" };

        /// <summary>
        /// "anna@pbx.example/Office" gives "anna@pbx.example"; null gives an empty string.
        /// </summary>
        public static string RemoveResourceFromJabberId(string jabberId)
        {
            if (string.IsNullOrEmpty(jabberId))
            {
                return string.Empty;
            }
            var slash = jabberId.IndexOf('/');
            return slash < 0 ? jabberId : jabberId.Substring(0, slash);
        }

        /// <summary>
        /// "anna@pbx.example/Office" gives "Office"; without a resource the result is empty.
        /// </summary>
        public static string GetResourceFromJabberId(string jabberId)
        {
            if (string.IsNullOrEmpty(jabberId))
            {
                return string.Empty;
            }
            var slash = jabberId.IndexOf('/');
            return slash < 0 ? string.Empty : jabberId.Substring(slash + 1);
        }

        public static bool JabberIdContainsResource(string jabberId)
        {
            return !string.IsNullOrEmpty(jabberId) && jabberId.IndexOf('/') > 0;
        }

        /// <summary>
        /// The localpart: "anna@pbx.example/Office" gives "anna". A JabberID without '@' is returned
        /// without its resource.
        /// </summary>
        public static string GetUserIdFromJabberId(string jabberId)
        {
            var bareJabberId = RemoveResourceFromJabberId(jabberId);
            var at = bareJabberId.IndexOf('@');
            return at < 0 ? bareJabberId : bareJabberId.Substring(0, at);
        }

        public static bool IsImageFilename(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            return ImageFileExtensions.Contains(extension);
        }

        /// <summary>
        /// Replaces the text of every body element of a logged stanza, so the log keeps no message
        /// content.
        /// </summary>
        public static string StripChatMessageBody(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }
            return Regex.Replace(xml, "(<body[^>]*>).*?(</body>)", "$1...$2", RegexOptions.Singleline);
        }

        /// <summary>
        /// Presence status text as sent: never null, on one line, without surrounding blanks.
        /// </summary>
        public static string CleanChatPresenceStateMessae(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }
            var builder = new StringBuilder(message.Length);
            foreach (var c in message)
            {
                builder.Append(char.IsControl(c) ? ' ' : c);
            }
            return builder.ToString().Trim();
        }

        /// <summary>
        /// Maps an own presence state onto the presence type and show value (RFC 6121 section 4.7.2).
        /// </summary>
        public static void ConvertPresence(UccXmppPresenceState presenceState, ref Presence.Type type, ref Presence.Mode mode)
        {
            switch (presenceState)
            {
                case UccXmppPresenceState.DoNotDisturb:
                    type = Presence.Type.available;
                    mode = Presence.Mode.dnd;
                    break;
                case UccXmppPresenceState.Unavailable:
                case UccXmppPresenceState.AppearOffline:
                    type = Presence.Type.unavailable;
                    mode = Presence.Mode.away;
                    break;
                default:
                    type = Presence.Type.available;
                    mode = Presence.Mode.available;
                    break;
            }
        }

        /// <summary>
        /// Removes what a chat room's localpart may not hold, joins blanks to '_' and lowers the
        /// case, as the server stores room names: "Sales &amp; Support" gives "sales_support".
        /// </summary>
        public static string RemoveInvalidCharactersFromChatRoomName(string chatRoomName)
        {
            if (string.IsNullOrEmpty(chatRoomName))
            {
                return string.Empty;
            }
            var cleaned = new string(chatRoomName.Where(c => InvalidChatRoomNameCharacters.IndexOf(c) < 0 && !char.IsControl(c)).ToArray());
            return Regex.Replace(cleaned.Trim(), @"\s+", "_").ToLowerInvariant();
        }

        /// <summary>
        /// A name can be a room's localpart: not empty, at most 1023 bytes, no forbidden characters
        /// and no blanks.
        /// </summary>
        public static bool IsChatRoomNameValid(string chatRoomName)
        {
            if (string.IsNullOrEmpty(chatRoomName) || Encoding.UTF8.GetByteCount(chatRoomName) > 1023)
            {
                return false;
            }
            return chatRoomName.All(c => InvalidChatRoomNameCharacters.IndexOf(c) < 0 && !char.IsControl(c) && !char.IsWhiteSpace(c));
        }

        /// <summary>
        /// The room that stands for a group of the PBX roster is named after the group.
        /// </summary>
        public static string GetChatRoomNameFromPbxRosterGroupName(string rosterGroupName)
        {
            return RemoveInvalidCharactersFromChatRoomName(rosterGroupName);
        }

        /// <summary>
        /// The UTF-16 code units of a text as "0x" hex numbers joined by ',': "Aä" gives
        /// "0x0041,0x00E4". The remote control extension sends key text this way.
        /// </summary>
        public static string ConvertToUnicodeCharHexArray(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return string.Join(",", text.Select(c => "0x" + ((int)c).ToString("X4", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Reverses ConvertToUnicodeCharHexArray; entries that are no hex number are skipped.
        /// </summary>
        public static string ConvertFromUnicodeCharHexArray(string hexArray)
        {
            if (string.IsNullOrEmpty(hexArray))
            {
                return string.Empty;
            }
            var builder = new StringBuilder();
            foreach (var entry in hexArray.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var hex = entry.Trim();
                if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    hex = hex.Substring(2);
                }
                if (ushort.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var codeUnit))
                {
                    builder.Append((char)codeUnit);
                }
            }
            return builder.ToString();
        }
    }
}
