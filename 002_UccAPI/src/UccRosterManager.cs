using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using NLog;
using org.jivesoftware.smack;
using org.jivesoftware.smack.filter;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;

namespace UccAPI
{
    /// <summary>
    /// The own roster (RFC 6121): the contacts with their names and groups, fetched after login
    /// and kept up to date by roster pushes, and the resources of each contact that are online,
    /// taken from their presence.
    /// </summary>
    public class UccRosterManager : PacketListener, PacketFilter, IDisposable
    {
        private readonly Logger m_logger;
        private readonly UccChatClient m_chatClient;
        private readonly object m_rosterLock = new object();

        /// <summary>Contacts by bare JabberID (lower case).</summary>
        private readonly Dictionary<string, UccRosterEntry> m_entries = new Dictionary<string, UccRosterEntry>();

        /// <summary>Online resources by bare JabberID (lower case): the full JabberIDs.</summary>
        private readonly Dictionary<string, HashSet<string>> m_onlineResources = new Dictionary<string, HashSet<string>>();

        /// <summary>The last presence by bare JabberID (lower case): state and text.</summary>
        private readonly Dictionary<string, KeyValuePair<UccXmppPresenceState, string>> m_presences = new Dictionary<string, KeyValuePair<UccXmppPresenceState, string>>();

        private XMPPConnection m_connection;

        internal UccRosterManager(UccChatClient chatClient)
        {
            m_chatClient = chatClient;
            m_logger = chatClient.IsHeadlessClient ? LogManager.GetLogger(chatClient.ServerConnection.LoggerName) : LogManager.GetCurrentClassLogger();
        }

        public void Dispose()
        {
            UnInitialize();
        }

        /// <summary>
        /// Starts listening on a logged in connection and asks the server for the roster.
        /// </summary>
        internal void Initalize(XMPPConnection connection)
        {
            UnInitialize();
            m_connection = connection;
            ProviderManager.getInstance().addIQProvider(IqRosterPacket.ElementName, IqRosterPacket.ExtensionNameSpace, new RosterIQProvider());
            connection.addPacketListener(this, this);
            var request = new IqRosterPacket();
            request.setType(IQ.Type.GET);
            UccChatClient.LogPacket(true, request, nameof(Initalize));
            connection.sendPacket(request);
        }

        internal void UnInitialize()
        {
            m_connection?.removePacketListener(this);
            m_connection = null;
            lock (m_rosterLock)
            {
                m_entries.Clear();
                m_onlineResources.Clear();
                m_presences.Clear();
            }
        }

        #region Queries

        internal UccRosterEntry GetRosterEntryForJabberId(string jabberId)
        {
            lock (m_rosterLock)
            {
                return m_entries.TryGetValue(Key(jabberId), out var entry) ? entry : null;
            }
        }

        /// <summary>
        /// The roster's name for the contact; empty when unknown or unnamed.
        /// </summary>
        internal string GetDisplayNameForJabberId(string jabberId)
        {
            return GetRosterEntryForJabberId(jabberId)?.DisplayName ?? string.Empty;
        }

        /// <summary>
        /// The bare JabberID of the first contact with this name; empty when there is none.
        /// </summary>
        internal string GetJabberIdForDisplayName(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                return string.Empty;
            }
            lock (m_rosterLock)
            {
                return m_entries.Values.FirstOrDefault(e => string.Equals(e.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))?.JabberId ?? string.Empty;
            }
        }

        /// <summary>
        /// The contacts whose name contains the text, case ignored.
        /// </summary>
        internal List<UccRosterEntry> GetRosterEntriesForDisplayNamePart(string text)
        {
            lock (m_rosterLock)
            {
                return m_entries.Values.Where(e => !string.IsNullOrEmpty(e.DisplayName) && e.DisplayName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        internal bool IsKnownJabberId(string jabberId)
        {
            return GetRosterEntryForJabberId(jabberId) != null;
        }

        internal List<string> GetRosterGroupNames()
        {
            lock (m_rosterLock)
            {
                return m_entries.Values.SelectMany(e => e.Groups).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(g => g, StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        public bool IsKnownRosterGroupName(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }
            lock (m_rosterLock)
            {
                return m_entries.Values.Any(e => e.Groups.Contains(groupName, StringComparer.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The resources of a contact that are online, each as an entry with its full JabberID.
        /// </summary>
        internal List<UccRosterEntry> GetPresencesForJabberid(string jabberId)
        {
            lock (m_rosterLock)
            {
                var key = Key(jabberId);
                if (!m_onlineResources.TryGetValue(key, out var resources))
                {
                    return new List<UccRosterEntry>();
                }
                m_entries.TryGetValue(key, out var entry);
                return resources.Select(r => new UccRosterEntry(r, entry?.DisplayName, entry?.Subscription, entry?.Groups)).ToList();
            }
        }

        /// <summary>
        /// The contact's chat presence and its text, as its last presence told; Unavailable when
        /// none of its resources is online.
        /// </summary>
        internal UccXmppPresenceState GetPresenceStateForJabberId(string jabberId, out string presenceMessage)
        {
            lock (m_rosterLock)
            {
                presenceMessage = string.Empty;
                if (!m_presences.TryGetValue(Key(jabberId), out var presence))
                {
                    return UccXmppPresenceState.Unavailable;
                }
                presenceMessage = presence.Value;
                return presence.Key;
            }
        }

        private static string Key(string jabberId)
        {
            return UccUtils.RemoveResourceFromJabberId(jabberId).ToLowerInvariant();
        }

        #endregion

        #region PacketListener & PacketFilter

        public bool accept(Packet packet)
        {
            return packet is Presence || packet is IqRosterPacket;
        }

        public void processPacket(Packet packet)
        {
            try
            {
                switch (packet)
                {
                    case IqRosterPacket rosterPacket:
                        OnRosterPacket(rosterPacket);
                        break;
                    case Presence presence:
                        OnPresence(presence);
                        break;
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("", ex);
            }
        }

        /// <summary>
        /// A result replaces the roster; a push (set) changes the items it names and is answered.
        /// Pushes count only from the own server or bare JabberID (RFC 6121 section 2.1.6).
        /// </summary>
        private void OnRosterPacket(IqRosterPacket rosterPacket)
        {
            UccChatClient.LogPacket(false, rosterPacket, nameof(OnRosterPacket));
            var type = rosterPacket.getType();
            if (type == IQ.Type.SET)
            {
                var from = rosterPacket.getFrom();
                if (!string.IsNullOrEmpty(from) && Key(from) != Key(m_chatClient.OwnJabberId))
                {
                    m_logger.Warn("Ignore roster push from {0}", from);
                    return;
                }
            }
            else if (type != IQ.Type.RESULT)
            {
                return;
            }

            lock (m_rosterLock)
            {
                if (type == IQ.Type.RESULT)
                {
                    m_entries.Clear();
                }
                foreach (var item in rosterPacket.Items)
                {
                    if (item.Subscription == "remove")
                    {
                        m_entries.Remove(Key(item.JabberId));
                    }
                    else
                    {
                        m_entries[Key(item.JabberId)] = item;
                    }
                }
                m_logger.Trace("Roster holds {0} contacts", m_entries.Count);
            }

            if (type == IQ.Type.SET)
            {
                var reply = new IqRosterPacket();
                reply.setType(IQ.Type.RESULT);
                reply.setPacketID(rosterPacket.getPacketID());
                reply.setTo(rosterPacket.getFrom());
                m_connection?.sendPacket(reply);
            }
        }

        private void OnPresence(Presence presence)
        {
            var from = presence.getFrom();
            if (string.IsNullOrEmpty(from) || !UccUtils.JabberIdContainsResource(from))
            {
                return;
            }
            var type = presence.getType();
            if (type != Presence.Type.available && type != Presence.Type.unavailable)
            {
                return;
            }
            lock (m_rosterLock)
            {
                var key = Key(from);
                if (!m_onlineResources.TryGetValue(key, out var resources))
                {
                    resources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    m_onlineResources[key] = resources;
                }
                if (type == Presence.Type.available)
                {
                    resources.Add(from);
                }
                else
                {
                    resources.Remove(from);
                }
                var state = resources.Count == 0 ? UccXmppPresenceState.Unavailable
                    : type == Presence.Type.available && presence.getMode() == Presence.Mode.dnd ? UccXmppPresenceState.DoNotDisturb
                    : UccXmppPresenceState.Available;
                m_presences[key] = new KeyValuePair<UccXmppPresenceState, string>(state, presence.getStatus() ?? string.Empty);
            }
            m_chatClient.ServerConnection.EventQueue.Enqueue(new UccContactPresenceStateChangedEvent(UccUtils.RemoveResourceFromJabberId(from)));
        }

        #endregion
    }

    /// <summary>
    /// The roster query (RFC 6121 section 2): asks for the roster (get), carries it (result) or a
    /// change of it (set), or acknowledges a change (empty result).
    /// </summary>
    internal class IqRosterPacket : IQ
    {
        internal const string ElementName = "query";
        internal const string ExtensionNameSpace = "jabber:iq:roster";

        internal List<UccRosterEntry> Items { get; } = new List<UccRosterEntry>();

        public override string getChildElementXML()
        {
            if (getType() == Type.RESULT && Items.Count == 0)
            {
                return string.Empty;
            }
            var builder = new StringBuilder($"<{ElementName} xmlns='{ExtensionNameSpace}'>");
            foreach (var item in Items)
            {
                builder.Append($"<item jid='{SecurityElement.Escape(item.JabberId)}' name='{SecurityElement.Escape(item.DisplayName)}' subscription='{SecurityElement.Escape(item.Subscription)}'>");
                foreach (var group in item.Groups)
                {
                    builder.Append($"<group>{SecurityElement.Escape(group)}</group>");
                }
                builder.Append("</item>");
            }
            return builder.Append($"</{ElementName}>").ToString();
        }
    }

    /// <summary>
    /// Reads a roster query element into an IqRosterPacket.
    /// </summary>
    internal class RosterIQProvider : IQProvider
    {
        public IQ parseIQ(XmlPullParser parser)
        {
            var packet = new IqRosterPacket();
            string jabberId = null, name = null, subscription = null;
            List<string> groups = null;
            while (IqArchive.Next(parser, IqRosterPacket.ElementName, out var eventType))
            {
                if (eventType == XmlPullParser.START_TAG && parser.getName() == "item")
                {
                    jabberId = parser.getAttributeValue("", "jid");
                    name = parser.getAttributeValue("", "name");
                    subscription = parser.getAttributeValue("", "subscription");
                    groups = new List<string>();
                }
                else if (eventType == XmlPullParser.START_TAG && parser.getName() == "group")
                {
                    var group = parser.nextText().Trim();
                    if (groups != null && group.Length != 0)
                    {
                        groups.Add(group);
                    }
                }
                else if (eventType == XmlPullParser.END_TAG && parser.getName() == "item" && !string.IsNullOrEmpty(jabberId))
                {
                    packet.Items.Add(new UccRosterEntry(UccUtils.RemoveResourceFromJabberId(jabberId), name, subscription ?? "none", groups));
                    jabberId = null;
                }
            }
            return packet;
        }
    }
}
