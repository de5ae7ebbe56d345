using System.Collections.Generic;

namespace UccAPI
{
    /// <summary>
    /// A contact of the own roster, or one resource of it that is online (then JabberId is the full
    /// JabberID of that resource).
    /// </summary>
    public class UccRosterEntry
    {
        /// <summary>
        /// Resources of this product's clients begin with these: the desktop client, and any of
        /// its clients (mobile ones too).
        /// </summary>
        private const string WinClientResourcePrefix = "CyterenUcClient";
        private const string ClientResourcePrefix = "Cyteren";

        internal UccRosterEntry(string jabberId, string displayName, string subscription, List<string> groups)
        {
            JabberId = jabberId;
            DisplayName = displayName ?? string.Empty;
            Subscription = subscription ?? string.Empty;
            Groups = groups ?? new List<string>();
        }

        public string JabberId { get; }

        /// <summary>The name the roster gives the contact; may be empty.</summary>
        public string DisplayName { get; }

        /// <summary>none, to, from or both (RFC 6121 section 2.1.2.5).</summary>
        public string Subscription { get; }

        public List<string> Groups { get; }

        public bool IsWinClient => UccUtils.GetResourceFromJabberId(JabberId).StartsWith(WinClientResourcePrefix);

        public bool IsCyterenClient => UccUtils.GetResourceFromJabberId(JabberId).StartsWith(ClientResourcePrefix);

        public override string ToString()
        {
            return string.IsNullOrEmpty(DisplayName) ? JabberId : DisplayName;
        }
    }
}
