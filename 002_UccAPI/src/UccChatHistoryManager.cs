/*
 * The chat client feeds this manager live messages and collections from the server side archive.
 * Each write is queued through EnqueueSequentialAction, takes m_databaseLock for its SQL and then
 * raises the client's New… and ChatHistoryLoaded events after leaving the lock. Readers take the
 * same lock and return null, empty or MinValue while no connection is open. m_openCount lets a
 * queued close tell whether an opening happened after it was requested. Live sessions remember
 * their history session key in UccChatSession.SessionKey. Archive sessions are found again by
 * their server start text, and archive messages already stored live are skipped by a time-tolerant
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using NLog;
using UccSettingsUtils;

namespace UccAPI
{
    /// <summary>
    /// The local chat history: one SQLite database per own JabberID in the folder ChatHistory of the
    /// client's settings folder. It keeps buddies (the own user among them), sessions (one per chat
    /// window, or per collection of the server side archive), the participants of each session and
    /// the messages. Writes run in order on this object's worker thread; reads run on the caller's
    /// thread; one lock guards the connection. Times are stored as UTC ticks.
    /// </summary>
    public class UccChatHistoryManager : UccSequentialActionProcessor
    {
        /// <summary>
        /// Used both to name a database file and as the pattern ClearAllDatabases deletes by.
        /// </summary>
        private const string DatabaseFileExtension = ".sqlite";

        /// <summary>
        /// Messages of the server side archive count as already stored when a local message with the
        /// same writer, direction and text lies at most this far apart: the two clocks differ.
        /// </summary>
        private static readonly TimeSpan SynchronizationTolerance = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Run on every opening. IF NOT EXISTS leaves existing tables and data alone, so reopening
        /// a file is harmless. COLLATE NOCASE makes the unique JabberID and FindBuddy's lookup
        /// ignore ASCII case. server_start stays NULL for live sessions and holds the archive
        /// collection's start text for synchronized ones.
        /// </summary>
        private static readonly string[] Schema =
        {
            "CREATE TABLE IF NOT EXISTS buddies (buddy_key INTEGER PRIMARY KEY AUTOINCREMENT, jabber_id TEXT NOT NULL UNIQUE COLLATE NOCASE, name TEXT NOT NULL DEFAULT '', is_self INTEGER NOT NULL DEFAULT 0)",
            "CREATE TABLE IF NOT EXISTS sessions (session_key INTEGER PRIMARY KEY AUTOINCREMENT, buddy_key INTEGER NOT NULL, timestamp_utc INTEGER NOT NULL, is_group_chat INTEGER NOT NULL, server_start TEXT)",
            "CREATE TABLE IF NOT EXISTS participants (session_key INTEGER NOT NULL, buddy_key INTEGER NOT NULL, PRIMARY KEY (session_key, buddy_key))",
            "CREATE TABLE IF NOT EXISTS messages (message_key INTEGER PRIMARY KEY AUTOINCREMENT, session_key INTEGER NOT NULL, buddy_key INTEGER NOT NULL, outbound INTEGER NOT NULL, timestamp_utc INTEGER NOT NULL, text TEXT NOT NULL, packet_id TEXT)",
            "CREATE INDEX IF NOT EXISTS sessions_by_buddy ON sessions (buddy_key, timestamp_utc)",
            "CREATE INDEX IF NOT EXISTS messages_by_session ON messages (session_key, timestamp_utc)",
            "CREATE TABLE IF NOT EXISTS properties (name TEXT PRIMARY KEY, value TEXT)"
        };

        /// <summary>
        /// A headless client logs under its server connection's logger name, so its entries land
        /// with that connection's log.
        /// </summary>
        private readonly Logger m_logger;
        private readonly UccChatClient m_chatClient;
        private readonly object m_databaseLock = new object();
        /// <summary>
        /// Null means closed. Every reader and every queued write checks it under the lock before
        /// touching the database.
        /// </summary>
        private SQLiteConnection m_connection;
        private string m_ownJabberId = string.Empty;
        private string m_ownDisplayName = string.Empty;
        /// <summary>
        /// Writer of every outbound message and participant of every new session. It is set on
        /// opening and cleared with the connection.
        /// </summary>
        private UccChatHistoryBuddy m_ownBuddy;

        /// <summary>
        /// Counts the openings, so that a close queued before an opening does not close the newer
        /// database.
        /// </summary>
        private int m_openCount;

        internal UccChatHistoryManager(UccChatClient chatClient)
        {
            m_chatClient = chatClient;
            m_logger = chatClient.IsHeadlessClient ? LogManager.GetLogger(chatClient.ServerConnection.LoggerName) : LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Store messages at all? Off means no database is opened.
        /// </summary>
        internal bool UseChatHistory { get; set; } = true;

        /// <summary>
        /// Shared by every JabberID; the file name inside it tells the accounts apart.
        /// </summary>
        internal static string DatabaseDirectory => Path.Combine(UccSettingsLoader.GetSettingsDirectory("UccClient"), "ChatHistory");

        /// <summary>
        /// Waits for the queued writes, then closes the database.
        /// </summary>
        public new void Dispose()
        {
            // Declared with new, so the close below only runs when Dispose is called through this
            // type. base.Dispose comes first so queued writes are not left without a connection.
            base.Dispose();
            lock (m_databaseLock)
            {
                CloseConnection();
            }
        }

        #region Open and close

        /// <summary>
        /// Queued, so the opening runs in order after writes and closes that were requested before
        /// it.
        /// </summary>
        internal void OpenDatabaseAsync(string ownJabberId, string ownDisplayName)
        {
            EnqueueSequentialAction(() => OpenDatabase(ownJabberId, ownDisplayName), "OpenDatabase");
        }

        /// <summary>
        /// Opens (or creates) the database of this own JabberID and announces it with
        /// ChatHistoryLoaded. Without UseChatHistory nothing happens.
        /// </summary>
        internal void OpenDatabase(string ownJabberId, string ownDisplayName)
        {
            // Nothing is counted and no event is raised when the history is off or the JabberID is
            // empty.
            if (!UseChatHistory || string.IsNullOrEmpty(ownJabberId))
            {
                return;
            }

            lock (m_databaseLock)
            {
                // The count rises before the same-account check. Example: open A (count 1),
                // CloseDatabaseAsync captures 1, OpenDatabase(A) again makes it 2, and the queued
                // close then sees 2 ≠ 1 and keeps A open.
                m_openCount++;
                // The same account, compared without case, is already open. It is not reopened, no
                // ChatHistoryLoaded is raised again, and m_ownDisplayName keeps its earlier value.
                if (m_connection != null && string.Equals(m_ownJabberId, ownJabberId, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // Switching to another account closes the previous database first, since only one
                // connection is held.
                CloseConnection();
                try
                {
                    Directory.CreateDirectory(DatabaseDirectory);
                    var path = Path.Combine(DatabaseDirectory, DatabaseFileName(ownJabberId));
                    m_logger.Info("Open chat history {0}", path);
                    var builder = new SQLiteConnectionStringBuilder { DataSource = path, Version = 3 };
                    m_connection = new SQLiteConnection(builder.ConnectionString);
                    m_connection.Open();
                    // The schema statements must run before GetOrAddBuddy, which needs the buddies
                    // table.
                    foreach (var statement in Schema)
                    {
                        Execute(statement);
                    }
                    m_ownJabberId = ownJabberId;
                    m_ownDisplayName = ownDisplayName ?? string.Empty;
                    // Passing isSelf true means the own name in the file follows the name given at
                    // each opening. A null list means no NewChatHistoryBuddy is raised for the own
                    // user.
                    m_ownBuddy = GetOrAddBuddy(ownJabberId, m_ownDisplayName, true, null);
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Could not open chat history.", ex);
                    // On any failure the connection is closed and nulled, so readers see a closed
                    // history and no ChatHistoryLoaded(true) is raised.
                    CloseConnection();
                    return;
                }
            }
            // Raised after leaving the lock, so the lock is not held while handlers run.
            m_chatClient.SendChatHistoryLoaded(true);
        }

        internal void CloseDatabaseAsync()
        {
            int openCount;
            lock (m_databaseLock)
            {
                // The count is taken at request time, not when the queued action runs.
                openCount = m_openCount;
            }
            EnqueueSequentialAction(() =>
            {
                lock (m_databaseLock)
                {
                    // The close is skipped if an opening happened since the request or nothing is
                    // open, and ChatHistoryLoaded(false) is then not raised either.
                    if (openCount != m_openCount || m_connection == null)
                    {
                        return;
                    }
                    CloseConnection();
                }
                m_chatClient.SendChatHistoryLoaded(false);
            }, "CloseDatabase", true);
        }

        /// <summary>
        /// Deletes the databases of all own JabberIDs; the current one starts again empty while the
        /// history is in use.
        /// </summary>
        internal void ClearAllDatabases()
        {
            // Runs at once on the caller's thread, not through the queue, and holds the lock while
            // deleting.
            string ownJabberId;
            bool wasOpen;
            lock (m_databaseLock)
            {
                ownJabberId = m_ownJabberId;
                wasOpen = m_connection != null;
                // The current database is closed first so its file is not held open while it is
                // deleted.
                CloseConnection();
                try
                {
                    if (Directory.Exists(DatabaseDirectory))
                    {
                        // Deletes every file with the extension, whatever account it belongs to.
                        // An exception stops the loop, so files after a failing one remain.
                        foreach (var file in Directory.GetFiles(DatabaseDirectory, "*" + DatabaseFileExtension))
                        {
                            m_logger.Info("Delete chat history {0}", file);
                            File.Delete(file);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Could not delete chat history.", ex);
                }
            }
            // Only a history that was open is reopened. OpenDatabase then creates a fresh file
            // with the schema and the own buddy and raises ChatHistoryLoaded(true), unless
            // UseChatHistory is off by then.
            if (wasOpen)
            {
                m_chatClient.SendChatHistoryLoaded(false);
                OpenDatabase(ownJabberId, m_ownDisplayName);
            }
        }

        /// <summary>
        /// Callers hold m_databaseLock. Errors while closing are only logged, and the fields are
        /// nulled either way so the manager counts as closed.
        /// </summary>
        private void CloseConnection()
        {
            if (m_connection == null)
            {
                return;
            }
            try
            {
                m_connection.Close();
                m_connection.Dispose();
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
            m_connection = null;
            m_ownBuddy = null;
        }

        /// <summary>
        /// "anna@pbx.example" gives "anna@pbx.example.sqlite"; characters a file name may not hold
        /// become '_'.
        /// </summary>
        private static string DatabaseFileName(string ownJabberId)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string(ownJabberId.ToLowerInvariant().Select(c => invalid.Contains(c) ? '_' : c).ToArray()) + DatabaseFileExtension;
        }

        #endregion

        #region Reading

        public UccChatHistoryBuddy GetChatHistoryBuddyByJabberId(string jabberId)
        {
            lock (m_databaseLock)
            {
                if (m_connection == null)
                {
                    return null;
                }
                try
                {
                    // The resource part is dropped so a full JabberID finds the buddy stored under
                    // its bare form. The result is null when closed, when the buddy is unknown or
                    // on error.
                    return FindBuddy(UccUtils.RemoveResourceFromJabberId(jabberId));
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// The sessions the buddy took part in that began between from and to, oldest first; with a
        /// search text only those holding a message that contains it.
        /// </summary>
        public List<UccChatHistorySession> GetChatHistorySessionsForBuddy(long buddyKey, DateTime from, DateTime to, string searchText)
        {
            var sessions = new List<UccChatHistorySession>();
            lock (m_databaseLock)
            {
                if (m_connection == null)
                {
                    return sessions;
                }
                try
                {
                    // The sessions are chosen through participants, not by their own buddy_key, so
                    // group chats the buddy wrote in are found as well as direct chats. BETWEEN
                    // includes both ends.
                    var sql = "SELECT s.session_key, b.jabber_id, s.timestamp_utc, s.is_group_chat FROM sessions s JOIN buddies b ON b.buddy_key = s.buddy_key"
                              + " WHERE s.session_key IN (SELECT session_key FROM participants WHERE buddy_key = @p0) AND s.timestamp_utc BETWEEN @p1 AND @p2";
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        // SQLite's LIKE ignores ASCII case, so the search does too.
                        sql += " AND EXISTS (SELECT 1 FROM messages m WHERE m.session_key = s.session_key AND m.text LIKE @p3 ESCAPE '\\')";
                    }
                    sql += " ORDER BY s.timestamp_utc, s.session_key";
                    // The bounds go through ToUtcTicks like the stored times. MinValue and
                    // MaxValue stay raw, so they still span the whole range.
                    var values = new List<object> { buddyKey, ToUtcTicks(from), ToUtcTicks(to) };
                    if (!string.IsNullOrEmpty(searchText))
                    {
                        // Backslash is escaped first so the escapes added after it are not
                        // doubled. "50%_off" becomes "%50\%\_off%", which matches those characters
                        // literally anywhere in a message.
                        values.Add("%" + searchText.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
                    }
                    using (var command = Command(sql, values.ToArray()))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Participants stay null until the reader is closed, then each session
                            // gets a second query of its own.
                            sessions.Add(new UccChatHistorySession(reader.GetInt64(0), reader.GetString(1), FromUtcTicks(reader.GetInt64(2)), reader.GetInt64(3) != 0, null));
                        }
                    }
                    foreach (var session in sessions)
                    {
                        session.Participants = GetParticipants(session.SessionKey);
                    }
                }
                catch (Exception ex)
                {
                    // On error the sessions read so far are returned, possibly some without
                    // participants.
                    m_logger.ErrorException("", ex);
                }
            }
            return sessions;
        }

        /// <summary>
        /// The messages of a session in the order they were written.
        /// </summary>
        public List<UccChatHistoryMessage> GetChatHistoryMessagesForSession(long sessionKey)
        {
            var messages = new List<UccChatHistoryMessage>();
            lock (m_databaseLock)
            {
                if (m_connection == null)
                {
                    return messages;
                }
                try
                {
                    // Ordered by time, then by key, so messages with the same time keep their
                    // insertion order.
                    using (var command = Command("SELECT message_key, buddy_key, outbound, timestamp_utc, text FROM messages WHERE session_key = @p0 ORDER BY timestamp_utc, message_key", sessionKey))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            messages.Add(new UccChatHistoryMessage(reader.GetInt64(0), sessionKey, reader.GetInt64(1), reader.GetInt64(2) != 0, FromUtcTicks(reader.GetInt64(3)), reader.GetString(4)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                }
            }
            return messages;
        }

        /// <summary>
        /// Where the last synchronization with the server side archive got to (UTC); MinValue when
        /// it never ran.
        /// </summary>
        internal DateTime GetLastSynchronizationTimestampUtc()
        {
            lock (m_databaseLock)
            {
                if (m_connection == null)
                {
                    return DateTime.MinValue;
                }
                try
                {
                    // The mark is stored as a text of UTC ticks in the single-row properties
                    // entry.
                    using (var command = Command("SELECT value FROM properties WHERE name = 'LastSynchronizationUtc'"))
                    {
                        // A missing row gives null, which is not a string, so TryParse fails and
                        // MinValue means the synchronization never ran.
                        return long.TryParse(command.ExecuteScalar() as string, out var ticks) ? new DateTime(ticks, DateTimeKind.Utc) : DateTime.MinValue;
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                    return DateTime.MinValue;
                }
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Stores a message of a live chat session. The session's first stored message creates its
        /// history session (SessionKey). isRealJabberId tells whether the sender of a group chat
        /// message is a real JabberID; otherwise the message counts as the room's.
        /// </summary>
        internal void AddChatMessageToHistoryAsync(UccChatMessage chatMessage, UccChatSession session, bool isRealJabberId)
        {
            // UseChatHistory is checked when the message is requested; a message queued before it
            // is switched off is still written if a connection is open.
            if (!UseChatHistory || chatMessage == null || session == null)
            {
                return;
            }
            // The peer, name and kind are read now, but SessionKey is read inside the queued
            // action, so messages queued one after another share the key the first one creates. In
            // a group chat the room is the peer, named by its subject.
            var peerJabberId = session.JabberId;
            var peerName = session.IsMultiUserChat ? session.Subject : session.PeerName;
            var isGroupChat = session.IsMultiUserChat;
            EnqueueSequentialAction(() =>
            {
                var newBuddies = new List<UccChatHistoryBuddy>();
                long sessionKey;
                bool isNewSession = false;
                UccChatHistoryBuddy peer;
                lock (m_databaseLock)
                {
                    if (m_connection == null)
                    {
                        return;
                    }
                    peer = GetOrAddBuddy(peerJabberId, peerName, false, newBuddies);
                    sessionKey = session.SessionKey;
                    // -1 means the live session has no history session yet. A key that no longer
                    // exists, for example after ClearAllDatabases, also starts a new one.
                    if (sessionKey == -1 || !SessionExists(sessionKey))
                    {
                        // The history session takes the time of its first stored message.
                        sessionKey = AddSession(peer.BuddyKey, chatMessage.Timestamp, isGroupChat, null);
                        // The key is written back to the live session, so its later messages join
                        // this history session.
                        session.SessionKey = sessionKey;
                        isNewSession = true;
                    }

                    UccChatHistoryBuddy writer;
                    // An outbound message belongs to the own buddy. In a group chat a sender with
                    // a real JabberID gets a buddy of its own. Every other message is credited to
                    // the peer, which for a group chat is the room.
                    if (chatMessage.Outbound)
                    {
                        writer = m_ownBuddy;
                    }
                    else if (isGroupChat && isRealJabberId && !string.IsNullOrEmpty(chatMessage.JabberIdPeer))
                    {
                        writer = GetOrAddBuddy(chatMessage.JabberIdPeer, chatMessage.DisplayName, false, newBuddies);
                    }
                    else
                    {
                        writer = peer;
                    }
                    // INSERT OR IGNORE makes repeated writers harmless.
                    AddParticipant(sessionKey, writer.BuddyKey);

                    // A packet id already stored in this session marks a duplicate. Leaving the
                    // lambda here drops the message and ends the action without raising any event.
                    if (!string.IsNullOrEmpty(chatMessage.PacketId))
                    {
                        using (var command = Command("SELECT COUNT(*) FROM messages WHERE session_key = @p0 AND packet_id = @p1", sessionKey, chatMessage.PacketId))
                        {
                            if (Convert.ToInt64(command.ExecuteScalar()) != 0)
                            {
                                return;
                            }
                        }
                    }
                    AddMessage(sessionKey, writer.BuddyKey, chatMessage.Outbound, chatMessage.Timestamp, chatMessage.MessageText, chatMessage.PacketId);
                }

                foreach (var buddy in newBuddies)
                {
                    m_chatClient.SendNewChatHistoryBuddy(buddy);
                }
                if (isNewSession)
                {
                    m_chatClient.SendNewChatHistorySession(peer.BuddyKey);
                }
                // Events follow the lock, buddies first, then the session, then the message, so
                // listeners find each key already stored.
                m_chatClient.SendNewChatHistoryMessage(sessionKey, peerJabberId, false);
            }, "AddChatMessageToHistory");
        }

        /// <summary>
        /// Stores the messages of one collection of the server side archive (with: the peer or
        /// room, start: the collection's start) that are not stored yet, then lets an open chat
        /// window with the peer reload them.
        /// </summary>
        internal void SynchronizeMessagesFromServerSideArchiveAsync(List<IqChatMessage> messages, string start, string with)
        {
            if (!UseChatHistory || messages == null || messages.Count == 0)
            {
                return;
            }
            // The list is copied now, so the caller may reuse or change its own list while the
            // action waits in the queue.
            var archivedMessages = new List<IqChatMessage>(messages);
            EnqueueSequentialAction(() =>
            {
                var newBuddies = new List<UccChatHistoryBuddy>();
                var peerJabberId = UccUtils.RemoveResourceFromJabberId(with);
                var startUtc = IqArchive.ParseTimestamp(start);
                var isNewSession = false;
                var inserted = 0;
                long sessionKey = -1;
                UccChatHistoryBuddy peer;
                lock (m_databaseLock)
                {
                    // An empty peer or a start that parses to MinValue ends the action with
                    // nothing stored.
                    if (m_connection == null || string.IsNullOrEmpty(peerJabberId) || startUtc == DateTime.MinValue)
                    {
                        return;
                    }
                    var isGroupChat = peerJabberId.Contains("@chatrooms.");
                    peer = GetOrAddBuddy(peerJabberId, isGroupChat ? UccUtils.GetUserIdFromJabberId(peerJabberId) : m_chatClient.RosterManager.GetDisplayNameForJabberId(peerJabberId), false, newBuddies);
                    // The session is looked up by peer and exact start text, so a collection
                    // synchronized again adds to the session it made before.
                    using (var command = Command("SELECT session_key FROM sessions WHERE buddy_key = @p0 AND server_start = @p1", peer.BuddyKey, start))
                    {
                        var found = command.ExecuteScalar();
                        if (found != null)
                        {
                            sessionKey = Convert.ToInt64(found);
                        }
                    }

                    foreach (var archivedMessage in archivedMessages)
                    {
                        // Example: start 10:00:00 UTC with Seconds 90 gives 10:01:30 UTC, turned
                        // into local time. ToUtcTicks turns it back when it is stored or compared.
                        var timestamp = startUtc.AddSeconds(archivedMessage.Seconds).ToLocalTime();
                        // "a\nb" and "a\r\nb" both become "a\r\nb". Reducing to "\n" first keeps
                        // existing pairs from turning into "\r\r\n".
                        var text = (archivedMessage.Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");
                        UccChatHistoryBuddy writer;
                        if (archivedMessage.Outbound)
                        {
                            writer = m_ownBuddy;
                        }
                        else if (isGroupChat && !string.IsNullOrEmpty(archivedMessage.Jid))
                        {
                            // Room senders are stored by bare JabberID without a name.
                            // GetOrAddBuddy fills a name in later if one is given.
                            writer = GetOrAddBuddy(UccUtils.RemoveResourceFromJabberId(archivedMessage.Jid), string.Empty, false, newBuddies);
                        }
                        else
                        {
                            writer = peer;
                        }

                        // Example: a live message stored at 10:00:20 and the archived copy at
                        // 10:01:10 are 50 seconds apart, inside the 60-second window, so the copy
                        // is skipped. Any session with the same peer counts.
                        if (IsMessageStored(peer.BuddyKey, writer.BuddyKey, archivedMessage.Outbound, timestamp, text))
                        {
                            continue;
                        }
                        // The session is created only when the first new message turns up, so a
                        // collection that is already fully stored adds no empty session.
                        if (sessionKey == -1)
                        {
                            // An archive session takes the collection's start as its time and
                            // keeps the start text for the lookup above.
                            sessionKey = AddSession(peer.BuddyKey, startUtc.ToLocalTime(), isGroupChat, start);
                            isNewSession = true;
                        }
                        AddParticipant(sessionKey, writer.BuddyKey);
                        AddMessage(sessionKey, writer.BuddyKey, archivedMessage.Outbound, timestamp, text, null);
                        inserted++;
                    }
                }

                m_logger.Trace("Synchronized {0} of {1} messages with {2} since {3}", inserted, archivedMessages.Count, peerJabberId, start);
                foreach (var buddy in newBuddies)
                {
                    m_chatClient.SendNewChatHistoryBuddy(buddy);
                }
                if (isNewSession)
                {
                    m_chatClient.SendNewChatHistorySession(peer.BuddyKey);
                }
                // The message event is raised only when something was inserted, so unchanged
                // collections do not trigger a reload.
                if (inserted > 0)
                {
                    m_chatClient.SendNewChatHistoryMessage(sessionKey, peerJabberId, true);
                }
            }, "SynchronizeMessagesFromServerSideArchive");
        }

        /// <summary>
        /// Moves the synchronization mark to start plus seconds, never backwards. Queued behind the
        /// messages of the same page.
        /// </summary>
        internal void UpdateLastSynchronizationTimestampUtc(string start, int seconds)
        {
            // Parsed on the caller's thread. An unparsable start queues nothing.
            var startUtc = IqArchive.ParseTimestamp(start);
            if (startUtc == DateTime.MinValue)
            {
                return;
            }
            // Example: start 10:00:00 UTC plus 300 seconds moves the mark to 10:05:00 UTC if the
            // stored mark is earlier.
            var reachedUtc = startUtc.AddSeconds(seconds);
            EnqueueSequentialAction(() =>
            {
                // GetLastSynchronizationTimestampUtc takes the lock itself and returns MinValue
                // when closed. The connection is checked again below, inside the lock.
                if (reachedUtc <= GetLastSynchronizationTimestampUtc())
                {
                    return;
                }
                lock (m_databaseLock)
                {
                    if (m_connection == null)
                    {
                        return;
                    }
                    // The name is the primary key, so REPLACE keeps one row for the mark.
                    using (var command = Command("INSERT OR REPLACE INTO properties (name, value) VALUES ('LastSynchronizationUtc', @p0)", reachedUtc.Ticks.ToString()))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }, "UpdateLastSynchronizationTimestamp");
        }

        #endregion

        #region Database helpers (callers hold m_databaseLock)

        /// <summary>
        /// A command whose SQL names the values @p0, @p1 ... in the order given.
        /// </summary>
        private SQLiteCommand Command(string sql, params object[] values)
        {
            // The command uses the current m_connection, so callers must have checked that it is
            // open.
            var command = new SQLiteCommand(sql, m_connection);
            for (var i = 0; i < values.Length; i++)
            {
                // A null value is bound as DBNull and stored as NULL. Command("… @p0 … @p1", 5,
                // null) binds @p0 = 5 and @p1 = NULL.
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        private void Execute(string sql, params object[] values)
        {
            using (var command = Command(sql, values))
            {
                command.ExecuteNonQuery();
            }
        }

        private long LastInsertedKey()
        {
            // This is the rowid of the last insert on this connection. Callers read it right after
            // their insert while still holding the lock, so no other insert comes between.
            return m_connection.LastInsertRowId;
        }

        private UccChatHistoryBuddy FindBuddy(string jabberId)
        {
            // The column's NOCASE collation makes this match ignore ASCII case.
            using (var command = Command("SELECT buddy_key, jabber_id, name, is_self FROM buddies WHERE jabber_id = @p0", jabberId))
            using (var reader = command.ExecuteReader())
            {
                return reader.Read() ? new UccChatHistoryBuddy(reader.GetInt64(0), reader.GetString(1), reader.GetString(2), reader.GetInt64(3) != 0) : null;
            }
        }

        /// <summary>
        /// The buddy of a bare JabberID; a new one is added to newBuddies. A known buddy without a
        /// name takes the name given.
        /// </summary>
        private UccChatHistoryBuddy GetOrAddBuddy(string jabberId, string name, bool isSelf, List<UccChatHistoryBuddy> newBuddies)
        {
            // The resource part is removed so each bare JabberID has exactly one buddy row.
            jabberId = UccUtils.RemoveResourceFromJabberId(jabberId);
            name = name ?? string.Empty;
            var buddy = FindBuddy(jabberId);
            if (buddy == null)
            {
                // The unique column would reject a second row for the same JabberID, which the
                // lookup above avoids.
                Execute("INSERT INTO buddies (jabber_id, name, is_self) VALUES (@p0, @p1, @p2)", jabberId, name, isSelf ? 1 : 0);
                buddy = new UccChatHistoryBuddy(LastInsertedKey(), jabberId, name, isSelf);
                newBuddies?.Add(buddy);
            }
            else if ((string.IsNullOrEmpty(buddy.Name) || isSelf) && !string.IsNullOrEmpty(name) && buddy.Name != name)
            {
                Execute("UPDATE buddies SET name = @p0 WHERE buddy_key = @p1", name, buddy.BuddyKey);
                buddy.Name = name;
            }
            return buddy;
        }

        private bool SessionExists(long sessionKey)
        {
            using (var command = Command("SELECT COUNT(*) FROM sessions WHERE session_key = @p0", sessionKey))
            {
                return Convert.ToInt64(command.ExecuteScalar()) != 0;
            }
        }

        /// <summary>
        /// A new session with the peer (or room) buddy; the own user and the peer take part.
        /// </summary>
        private long AddSession(long peerBuddyKey, DateTime timestamp, bool isGroupChat, string serverStart)
        {
            // serverStart is null for live sessions and the archive's start text for synchronized
            // ones.
            Execute("INSERT INTO sessions (buddy_key, timestamp_utc, is_group_chat, server_start) VALUES (@p0, @p1, @p2, @p3)",
                    peerBuddyKey, ToUtcTicks(timestamp), isGroupChat ? 1 : 0, serverStart);
            var sessionKey = LastInsertedKey();
            // The own user joins every session. In a group chat the room buddy is not a
            // participant, and writers are added message by message instead.
            AddParticipant(sessionKey, m_ownBuddy.BuddyKey);
            if (!isGroupChat)
            {
                AddParticipant(sessionKey, peerBuddyKey);
            }
            return sessionKey;
        }

        private void AddParticipant(long sessionKey, long buddyKey)
        {
            // The composite primary key plus OR IGNORE keeps one row per session and buddy.
            Execute("INSERT OR IGNORE INTO participants (session_key, buddy_key) VALUES (@p0, @p1)", sessionKey, buddyKey);
        }

        private void AddMessage(long sessionKey, long buddyKey, bool outbound, DateTime timestamp, string text, string packetId)
        {
            Execute("INSERT INTO messages (session_key, buddy_key, outbound, timestamp_utc, text, packet_id) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                    sessionKey, buddyKey, outbound ? 1 : 0, ToUtcTicks(timestamp), text ?? string.Empty, packetId);
        }

        private List<UccChatHistoryBuddy> GetParticipants(long sessionKey)
        {
            var participants = new List<UccChatHistoryBuddy>();
            // No ORDER BY, so participants come in no set order.
            using (var command = Command("SELECT b.buddy_key, b.jabber_id, b.name, b.is_self FROM participants p JOIN buddies b ON b.buddy_key = p.buddy_key WHERE p.session_key = @p0", sessionKey))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    participants.Add(new UccChatHistoryBuddy(reader.GetInt64(0), reader.GetString(1), reader.GetString(2), reader.GetInt64(3) != 0));
                }
            }
            return participants;
        }

        /// <summary>
        /// Is a message of this writer, direction and text stored in any session with the peer, at
        /// most SynchronizationTolerance away?
        /// </summary>
        private bool IsMessageStored(long peerBuddyKey, long writerBuddyKey, bool outbound, DateTime timestamp, string text)
        {
            // The window runs from ticks minus 600,000,000 to ticks plus 600,000,000, both ends
            // included.
            var ticks = ToUtcTicks(timestamp);
            using (var command = Command("SELECT COUNT(*) FROM messages m JOIN sessions s ON s.session_key = m.session_key"
                                         + " WHERE s.buddy_key = @p0 AND m.buddy_key = @p1 AND m.outbound = @p2 AND m.text = @p3 AND m.timestamp_utc BETWEEN @p4 AND @p5",
                                         peerBuddyKey, writerBuddyKey, outbound ? 1 : 0, text, ticks - SynchronizationTolerance.Ticks, ticks + SynchronizationTolerance.Ticks))
            {
                return Convert.ToInt64(command.ExecuteScalar()) != 0;
            }
        }

        private static long ToUtcTicks(DateTime time)
        {
            // MinValue and MaxValue are stored unchanged, so open-ended bounds are not shifted by
            // a time-zone conversion.
            if (time == DateTime.MinValue || time == DateTime.MaxValue)
            {
                return time.Ticks;
            }
            // Local and Unspecified times are both converted as local time by ToUniversalTime.
            return time.Kind == DateTimeKind.Utc ? time.Ticks : time.ToUniversalTime().Ticks;
        }

        private static DateTime FromUtcTicks(long ticks)
        {
            // Stored ticks are read back as UTC, then shown in local time.
            return new DateTime(ticks, DateTimeKind.Utc).ToLocalTime();
        }

        #endregion
    }
}
