/*
 * Keeps one conversation, either a one-to-one chat or a multi-user room, and turns chat-library
 * callbacks and local send requests into events on the server connection's event queue. Incoming
 * one-to-one messages arrive through processMessage and room messages through processPacket; both
 * end in AddReceivedChatMessage or AddSentChatMessage. Those pass each message through
 * AddChatMessageIfNoDuplicate, which inserts into a sorted in-memory list under a lock on that
 * list, then queue an event and hand the message to the history manager. Room membership is
 * tracked in three parallel lists fed by joined/left callbacks and by a one-shot delayed occupant
 * listing. Dispose unregisters the listeners and stops the timer, and the session must not be used
 * after it.
 */
using System;
using System.Collections.Generic;
using java.util;
using NLog;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx;
using org.jivesoftware.smackx.muc;
using System.Threading;
using org.jivesoftware.smackx.receipts;
using Message = org.jivesoftware.smack.packet.Message;
using Packet = org.jivesoftware.smack.packet.Packet;
using System.Linq;

namespace UccAPI
{
    #region interface

    /// <summary>
    /// One instance is registered with the one-to-one chat, the room and the chat-state machinery,
    /// so it implements all their listener interfaces. Only message, packet, join, leave, subject
    /// and state callbacks have effects; the role and membership callbacks are empty.
    /// </summary>
    public class UccChatSession : ChatStateListener, MessageListener, InvitationRejectionListener, ParticipantStatusListener, PacketListener, SubjectUpdatedListener, IDisposable
    {
        #region private fields

        /// <summary>
        /// Messages shown for this session, re-sorted after every insert. The list instance is also
        /// the lock object for all three dedupe sets below, so those sets must only be touched
        /// while holding it.
        /// </summary>
        private readonly List<UccChatMessage> m_chatMessages = new List<UccChatMessage>();
        private UccChatClient m_chatClient;

        // history messages, already added to
        private readonly HashSet<string> m_packetIds = new HashSet<string>();
        /// <summary>
        /// Keys of history rows already inserted, so reloading history a second time adds only rows
        /// not seen before.
        /// </summary>
        private readonly HashSet<long> m_historymessageKeys = new HashSet<long>();
        /// <summary>
        /// ChatMessageKey values of every inserted message; this is the last dedupe check and the
        /// only one that applies to messages with neither a packet id nor a history key.
        /// </summary>
        private readonly HashSet<string> m_chatMessageKeys = new HashSet<string>();
        /// <summary>
        /// Full sender address, resource included, of the latest incoming message.
        /// SendChatMessageInternal addresses replies to it before falling back to the bare
        /// JabberId, and AddReceivedChatMessageError clears it when an error arrives from that same
        /// address.
        /// </summary>
        public string LastReceivedJabberId;
        /// <summary>
        /// Chat object that delivered the most recent incoming message; it is the first channel
        /// tried when sending and is set to null once sending through it throws.
        /// </summary>
        private Chat m_chatOfLastReceivedMessage;
        /// <summary>
        /// One-to-one chat object; null for room sessions and replaced by AssignToNewChat.
        /// </summary>
        private Chat m_chat;
        private MultiUserChat m_multiUserChat;

        /// <summary>
        /// When true, SendMultiUserChatMessageInternal returns error 503 without sending anything.
        /// </summary>
        private bool m_isMultiUserChatClosed;

        /// <summary>
        /// Raw participant addresses as passed to MultiUserChatPeerJoined. The two lists below hold
        /// the bare address and login id of those entries that carried a resource; all three are
        /// plain lists, so repeated joins add repeated entries and each leave removes one
        /// occurrence.
        /// </summary>
        private List<string> m_multiUserChatParticipants = new List<string>();
        private List<string> m_multiUserChatParticipantsClean = new List<string>();
        private List<string> m_multiUserChatParticipantsLoginIds = new List<string>();

        /// <summary>
        /// Own nickname in the room; compared with the resource part of room addresses to recognize
        /// our own messages and presence.
        /// </summary>
        private string m_ownMultiUserChatNickName = string.Empty;
        /// <summary>
        /// Domain appended to bare nicknames during sender resolution in
        /// GetJabberIdAndDisplayNameForChatRoomParticipant.
        /// </summary>
        private string m_ownDomain = string.Empty;
        /// <summary>
        /// Created only by the room constructor, so it stays null for one-to-one sessions and for a
        /// room session built with a null room.
        /// </summary>
        private System.Threading.Timer m_delayedMultiUserChatParticipantListingTimer = null;
        /// <summary>
        /// Cache from an address to the roster entry it resolved to, checked first when resolving
        /// room senders so repeated messages skip the occupant and roster lookups.
        /// </summary>
        private readonly Dictionary<string, UccRosterEntry> m_groupChatBuddies = new Dictionary<string, UccRosterEntry>();
        private readonly Logger m_logger;

        #endregion private fields

        #region constructor

        /// <summary>
        /// Builds a one-to-one session on a newly created chat. The logger is chosen before the try
        /// so construction failures can be logged; an exception is only logged and leaves the
        /// object partly initialised.
        /// </summary>
        internal UccChatSession(UccChatClient chatClient, string jabberId, String peerName)
        {
            this.ServerConnection = chatClient.ServerConnection;
            this.IsHeadlessClient = this.ServerConnection.IsHeadlessClient;
            // Headless clients log under the connection's own logger name; otherwise the class
            // logger is used.
            m_logger = IsHeadlessClient ? LogManager.GetLogger(ServerConnection.LoggerName) : LogManager.GetCurrentClassLogger();
            try
            {
                m_chatClient = chatClient;
                this.SessionKey = -1;
                this.JabberId = jabberId;
                this.PeerName = peerName;
                m_chat = m_chatClient.CreateChat(jabberId, this);
                m_multiUserChat = null;
                this.IsMultiUserChat = false;
                this.IsPersistentMultiUserChat = false;
                m_isMultiUserChatClosed = false;
                // Evaluates to false here, because IsMultiUserChat was set to false on the line
                // above.
                this.IsOwnMultiUserChat = this.IsMultiUserChat && this.IsOwnMultiUserChat;
                m_ownMultiUserChatNickName = string.Empty;
                m_ownDomain = m_chatClient.OwnXmppDomain;
                // Preloads up to three days of one-to-one history without queuing events.
                this.LoadLastChatMessagesFromHistory(false);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Builds a one-to-one session around a Chat object that already exists instead of creating
        /// one.
        /// </summary>
        internal UccChatSession(UccChatClient chatClient, string jabberId, String peerName, Chat chat)
        {
            this.ServerConnection = chatClient.ServerConnection;
            this.IsHeadlessClient = this.ServerConnection.IsHeadlessClient;
            m_logger = IsHeadlessClient ? LogManager.GetLogger(ServerConnection.LoggerName) : LogManager.GetCurrentClassLogger();
            try
            {
                m_chatClient = chatClient;
                this.SessionKey = -1;
                this.JabberId = jabberId;
                this.PeerName = peerName;
                m_chat = chat;
                // Without this registration, messages on the supplied chat would never reach
                // processMessage.
                m_chat.addMessageListener(this);
                m_multiUserChat = null;
                this.IsMultiUserChat = false;
                this.IsPersistentMultiUserChat = false;
                m_isMultiUserChatClosed = false;
                this.IsOwnMultiUserChat = this.IsMultiUserChat && this.IsOwnMultiUserChat;
                m_ownMultiUserChatNickName = string.Empty;
                m_ownDomain = m_chatClient.OwnXmppDomain;
                this.LoadLastChatMessagesFromHistory(false);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Builds a room session. No history is loaded here, and four room listeners are
        /// registered, which Dispose removes again.
        /// </summary>
        internal UccChatSession(UccChatClient chatClient, string jabberId, String peerName, MultiUserChat multiUserChat, bool isOwnMultiUserChat, bool isPersistentMultiUserChat, string ownMultiUserChatNickName)
        {
            this.ServerConnection = chatClient.ServerConnection;
            this.IsHeadlessClient = this.ServerConnection.IsHeadlessClient;
            m_logger = IsHeadlessClient ? LogManager.GetLogger(ServerConnection.LoggerName) : LogManager.GetCurrentClassLogger();
            try
            {
                m_chatClient = chatClient;
                this.SessionKey = -1;
                this.JabberId = jabberId;
                this.PeerName = peerName;
                m_chat = null;
                m_multiUserChat = multiUserChat;
                this.IsMultiUserChat = m_multiUserChat != null;
                this.IsPersistentMultiUserChat = isPersistentMultiUserChat;
                m_isMultiUserChatClosed = false;
                this.IsOwnMultiUserChat = this.IsMultiUserChat && isOwnMultiUserChat;
                m_ownMultiUserChatNickName = ownMultiUserChatNickName;
                m_ownDomain = m_chatClient.OwnXmppDomain;

                // With no room object, the session keeps IsMultiUserChat false, registers no
                // listeners and leaves the listing timer null.
                if (m_multiUserChat == null)
                {
                    return;
                }

                m_logger.Trace("Register callbacks");

                m_multiUserChat.addInvitationRejectionListener(this);
                m_multiUserChat.addMessageListener(this);
                m_multiUserChat.addParticipantStatusListener(this);
                m_multiUserChat.addSubjectUpdatedListener(this);

                // The timer is created with only a callback and then disarmed with infinite due
                // time and period; it fires only after
                // TriggerDelayedListingOfMultiUserChatParticipants arms it.
                m_delayedMultiUserChatParticipantListingTimer = new System.Threading.Timer(this.OnDelayedMultiUserChatParticipantListingTimer_Elapsed);
                m_delayedMultiUserChatParticipantListingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Switches the session to a different Chat object; the listener registration is what
        /// routes that chat's incoming messages to processMessage.
        /// </summary>
        internal void AssignToNewChat(Chat newChat)
        {
            m_chat = newChat;
            m_chat.addMessageListener(this);
        }
        #endregion constructor

        #region public properties

        /// <summary>
        /// Set once when the instance is created.
        /// </summary>
        public DateTime Timestamp { get; } = DateTime.Now;

        /// <summary>
        /// A fresh GUID per instance, stamped on every message and event so consumers can route
        /// them to this session.
        /// </summary>
        public string SessionId = Guid.NewGuid().ToString();
        /// <summary>
        /// All three constructors start it at -1.
        /// </summary>
        public long SessionKey;
        public string JabberId;
        public string PeerName;

        public bool IsMultiUserChat
        {
            get;
            private set;
        }

        public bool IsPersistentMultiUserChat
        {
            get;
            private set;
        }

        /// <summary>
        /// True only when the room constructor received both a non-null room and the ownership
        /// flag; DestroyMultiUserChat does nothing unless it is set.
        /// </summary>
        public bool IsOwnMultiUserChat
        {
            get;
            private set;
        }

        /// <summary>
        /// Updated by subjectUpdated and carried in peer joined, peer left and subject-changed
        /// events.
        /// </summary>
        public string Subject
        {
            get;
            set;
        }

        internal bool IsHeadlessClient { get; private set; }

        internal UccServerConnection ServerConnection { get; private set; }

        #endregion public properties

        #region public functions

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate while listener threads add
        /// messages; the message objects themselves are shared, not copied.
        /// </summary>
        public List<UccChatMessage> GetChatMessages()
        {
            lock (m_chatMessages)
            {
                return new List<UccChatMessage>(m_chatMessages);
            }
        }

        /// <summary>
        /// Loads recent one-to-one history into the message list. Non-group sessions are taken from
        /// today plus at most two other distinct dates, their messages are converted to
        /// UccChatMessage and inserted through the dedupe path, and an event is queued for each new
        /// insert only when withEvent is true. Returns quietly when the buddy or its sessions are
        /// missing or empty.
        /// </summary>
        internal void LoadLastChatMessagesFromHistory(bool withEvent)
        {
            m_logger.Trace(string.Empty);

            UccChatHistoryBuddy chatHistoryBuddy = m_chatClient.ChatHistoryManager.GetChatHistoryBuddyByJabberId(this.JabberId);

            if (chatHistoryBuddy == null)
            {
                return;
            }

            List<UccChatHistorySession> chatHistorySessionsForBuddy = m_chatClient.ChatHistoryManager.GetChatHistorySessionsForBuddy(chatHistoryBuddy.BuddyKey, DateTime.MinValue, DateTime.MaxValue, string.Empty);
            if (chatHistorySessionsForBuddy == null)
            {
                return;
            }
            if (chatHistorySessionsForBuddy.Count == 0)
            {
                return;
            }
            // The loop below walks the session list in reverse of the order the history manager
            // returned it.
            chatHistorySessionsForBuddy.Reverse();

            List<UccChatHistorySession> sessionsToAdd = new List<UccChatHistorySession>();

            // Today's date is seeded into the set, so it uses one of the three date slots even
            // when no session happened today.
            HashSet<DateTime> historyDates = new HashSet<DateTime>(); historyDates.Add(DateTime.Now.Date);
            foreach (UccChatHistorySession chatHistorySession in chatHistorySessionsForBuddy)
            {
                if (chatHistorySession.IsGroupChat)
                {
                    continue;
                }

                if (historyDates.Contains(chatHistorySession.Timestamp.Date))
                {
                    sessionsToAdd.Add(chatHistorySession);
                    continue;
                }
                // Worked example: sessions dated today, today, yesterday, two days ago and three
                // days ago give the set {today, yesterday, two days ago}, which reaches three, so
                // the loop breaks at the three-days-ago session. With no session today, only two
                // earlier dates fit.
                if (historyDates.Count == 3)
                {
                    break;
                }
                historyDates.Add(chatHistorySession.Timestamp.Date);
                sessionsToAdd.Add(chatHistorySession);
            }

            // Restores the original order before inserting; the list is also re-sorted on every
            // insert.
            sessionsToAdd.Reverse();

            foreach (UccChatHistorySession chatHistorySession in sessionsToAdd)
            {
                List<UccChatHistoryMessage> chatHistoryMessages = m_chatClient.ChatHistoryManager.GetChatHistoryMessagesForSession(chatHistorySession.SessionKey);

                if (chatHistoryMessages == null)
                {
                    continue;
                }

                List<UccChatHistoryBuddy> chatHistoryBuddies = chatHistorySession.Participants;
                // Maps participant BuddyKey to participant so each message's sender can be looked
                // up; a duplicate key keeps the last participant.
                Dictionary<long, UccChatHistoryBuddy> chatHistoryBuddyDictionary = new Dictionary<long, UccChatHistoryBuddy>();

                foreach (UccChatHistoryBuddy chatHistoryParticipant in chatHistoryBuddies)
                {
                    chatHistoryBuddyDictionary[chatHistoryParticipant.BuddyKey] = chatHistoryParticipant;
                }

                // Declared outside the message loop, so a message whose BuddyKey is not found
                // reuses the previous message's sender; only messages before any sender is found
                // are skipped.
                string jabberIdSender = string.Empty;
                string displayNameSender = string.Empty;

                foreach (UccChatHistoryMessage chatHistoryMessage in chatHistoryMessages)
                {
                    if (chatHistorySession.IsGroupChat && chatHistoryMessage.Outbound)
                    {
                        jabberIdSender = m_chatClient.OwnJabberId;
                        displayNameSender = m_chatClient.OwnDisplayName;
                    }
                    else
                    {
                        if (chatHistoryBuddyDictionary.TryGetValue(chatHistoryMessage.BuddyKey, out UccChatHistoryBuddy messageBuddy))
                        {
                            jabberIdSender = messageBuddy.JabberId;
                            displayNameSender = messageBuddy.Name;
                        }
                    }

                    if (string.IsNullOrEmpty(jabberIdSender))
                    {
                        continue;
                    }

                    // Falls back to the address when the participant has no name.
                    if (string.IsNullOrEmpty(displayNameSender))
                    {
                        displayNameSender = jabberIdSender;
                    }

                    // The packet id is empty, so duplicates of history rows are caught by the
                    // history key and ChatMessageKey checks instead.
                    UccChatMessage chatMessage = new UccChatMessage(jabberIdSender, string.Empty, SessionId, chatHistoryMessage.MessageText, chatHistoryMessage.Outbound,
                        chatHistoryMessage.Timestamp, displayNameSender, false);

                    // Passing the history MessageKey lets a repeated load skip rows already
                    // inserted.
                    bool wasAdded = AddChatMessageIfNoDuplicate(chatMessage, chatHistoryMessage.MessageKey);

                    if (!wasAdded)
                    {
                        continue;
                    }

                    // Events are queued only for messages actually inserted on this call.
                    if (withEvent)
                    {
                        this.ServerConnection.EventQueue.Enqueue(new UccChatMessageEvent(chatMessage, false, false, 0, false, false));
                    }
                }
            }
        }

        /// <summary>
        /// Records an incoming message. It remembers the full sender address for replies, stores
        /// the message under the bare address, looks up a roster display name when none was given,
        /// inserts it, queues an event, clears the typing indicator and queues the history write.
        /// Returns the created message.
        /// </summary>
        internal UccChatMessage AddReceivedChatMessage(string jabberIdSender, string packetId, string messageText, DateTime timestamp, string displayName, bool isRealJabberId, bool showPopUp, bool wasCarbonCopy)
        {
            LastReceivedJabberId = jabberIdSender;

            string jabberId = UccUtils.RemoveResourceFromJabberId(jabberIdSender);

            bool hasPacketId = !string.IsNullOrEmpty(packetId);

            // A missing packet id is replaced by a new GUID, which never matches an earlier one,
            // so such messages rely on ChatMessageKey for dedupe.
            if (!hasPacketId)
            {
                packetId = Guid.NewGuid().ToString();
            }

            if (string.IsNullOrEmpty(displayName))
            {
                displayName = m_chatClient.RosterManager.GetDisplayNameForJabberId(jabberIdSender);
            }

            // create ucc chat message
            UccChatMessage chatMessage = new UccChatMessage(jabberId, packetId, SessionId, messageText, false, timestamp, displayName, showPopUp);

            AddChatMessageIfNoDuplicate(chatMessage, -1);

            // notify user
            this.ServerConnection.EventQueue.Enqueue(new UccChatMessageEvent(chatMessage, true, false, 0, this.IsMultiUserChat, wasCarbonCopy));

            // Only messages that arrived with their own packet id queue the idle notification for
            // the sender.
            if (hasPacketId)
            {
                ReceiveComposingNotification(jabberId, packetId, false);
            }

            // isRealJabberId tells the history manager whether jabberId is a resolved real
            // address.
            m_chatClient.ChatHistoryManager.AddChatMessageToHistoryAsync(chatMessage, this, isRealJabberId);

            return chatMessage;
        }

        /// <summary>
        /// After the connection drops on an error, queues an error event with code 503 for the last
        /// outbound message in list order sent within the past minute. Example: outbound messages
        /// sent 30 and 90 seconds ago give the 30-second one; with none in that window, nothing is
        /// queued.
        /// </summary>
        internal void OnConnectionClosedOnError(java.lang.Exception e)
        {
            DateTime dateThresholdForWarning = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));

            UccChatMessage messageWithError = null;

            lock (m_chatMessages)
            {
                int i = m_chatMessages.FindLastIndex(msg => msg.Outbound && msg.Timestamp >= dateThresholdForWarning);
                if (i == -1)
                {
                    return;
                }
                messageWithError = m_chatMessages[i];
            }

            this.ServerConnection.EventQueue.Enqueue(new UccChatMessageEvent(messageWithError, true, true, 503, this.IsMultiUserChat, false));
        }

        /// <summary>
        /// Reports an error reply. The message is marked outbound and only queued as an error
        /// event; it is neither inserted into the message list nor written to history.
        /// </summary>
        internal void AddReceivedChatMessageError(string jabberIdSender, string packetId, string messageText, DateTime timestamp, int errorCode)
        {
            // Clearing the remembered address makes the next send go to the bare session JabberId
            // instead of the resource that produced the error.
            if (LastReceivedJabberId == jabberIdSender)
            {
                LastReceivedJabberId = "";
            }

            string jabberId = UccUtils.RemoveResourceFromJabberId(jabberIdSender);
            string resource = UccUtils.GetResourceFromJabberId(jabberIdSender);
            string displayName = m_chatClient.RosterManager.GetDisplayNameForJabberId(jabberIdSender);

            // create ucc chat message
            UccChatMessage chatMessage = new UccChatMessage(jabberId, packetId, SessionId, messageText, true, timestamp, displayName, false);

            // notify user
            this.ServerConnection.EventQueue.Enqueue(new UccChatMessageEvent(chatMessage, true, true, errorCode, this.IsMultiUserChat, false));

            ReceiveComposingNotification(jabberId, packetId, false);
        }

        /// <summary>
        /// Records a locally sent or echoed message under the session JabberId with an empty
        /// display name. showChatTab is forwarded to the event, and history receives the
        /// real-address flag only for one-to-one sessions.
        /// </summary>
        internal UccChatMessage AddSentChatMessage(string packetId, string messageText, DateTime timestamp, bool showChatTab, bool wasCarbonCopy)
        {
            UccChatMessage chatMessage = new UccChatMessage(this.JabberId, packetId, SessionId, messageText, true, timestamp, string.Empty, false);

            AddChatMessageIfNoDuplicate(chatMessage, -1);

            // notify user
            this.ServerConnection.EventQueue.Enqueue(new UccChatMessageEvent(chatMessage, showChatTab, false, 0, this.IsMultiUserChat, wasCarbonCopy));

            m_chatClient.ChatHistoryManager.AddChatMessageToHistoryAsync(chatMessage, this, !this.IsMultiUserChat);

            return chatMessage;
        }

        /// <summary>
        /// Inserts a message unless it is a duplicate and returns whether it was inserted. Checks
        /// run in order: packet id, then history key (-1 means not from history), then
        /// ChatMessageKey. Each check records its key as it passes, so a message rejected by a
        /// later check still leaves its packet id or history key recorded.
        /// </summary>
        private bool AddChatMessageIfNoDuplicate(UccChatMessage newChatMessage, long chatHistoryMessageKey)
        {
            lock (m_chatMessages)
            {
                // avoid adding message twice
                if (!string.IsNullOrEmpty(newChatMessage.PacketId))
                {
                    if (m_packetIds.Contains(newChatMessage.PacketId))
                    {
                        return false;
                    }

                    m_logger.Trace("Add chat message {0}", newChatMessage.PacketId);

                    m_packetIds.Add(newChatMessage.PacketId);
                }

                if (chatHistoryMessageKey != -1)
                {
                    if (!m_historymessageKeys.Contains(chatHistoryMessageKey))
                    {
                        m_historymessageKeys.Add(chatHistoryMessageKey);
                    }
                    else
                    {
                        return false;
                    }
                }

                if (m_chatMessageKeys.Contains(newChatMessage.ChatMessageKey))
                {
                    return false;
                }

                m_chatMessageKeys.Add(newChatMessage.ChatMessageKey);

                m_chatMessages.Add(newChatMessage);
                // Sorting on every insert keeps the list in UccChatMessage order even when delayed
                // messages arrive after newer ones, at the cost of a full sort per message.
                m_chatMessages.Sort();

                return true;
            }
        }

        /// <summary>
        /// Queues a typing event for the given sender: composing when the flag is true, idle
        /// otherwise.
        /// </summary>
        internal void ReceiveComposingNotification(string jabberIdSender, string packetId, bool composing)
        {
            // notify user
            this.ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(this.SessionId, composing ? UccChatSessionInfo.ReceiveComposingNotification : UccChatSessionInfo.ReceiveIdleNotification, false, false, this.IsMultiUserChat, jabberIdSender, string.Empty, string.Empty, false));
        }

        // list multi user chat participants delayed, otherwise we do not see admin participants
        // they are not notified about joining group chat
        internal void TriggerDelayedListingOfMultiUserChatParticipants()
        {
            m_logger.Trace(string.Empty);
            // Arms the timer for one firing after 1000 ms with no repeat; a second call before it
            // fires restarts the delay. Requires a room session, since the timer field is null
            // otherwise.
            m_delayedMultiUserChatParticipantListingTimer.Change(1000, Timeout.Infinite);
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the listing can run concurrently with listener
        /// callbacks on the same lists.
        /// </summary>
        private void OnDelayedMultiUserChatParticipantListingTimer_Elapsed(object sender)
        {
            m_logger.Trace(string.Empty);
            ListMultiUserChatParticipants();
        }

        /// <summary>
        /// Rebuilds the participant view from the room's current occupants. For each occupant other
        /// than ourselves it picks the roster display name, else the nickname, else the bare
        /// address, records it without an event, and finally queues one participants event with the
        /// whole list, which may be empty. Failures for a single occupant skip that occupant only.
        /// </summary>
        internal void ListMultiUserChatParticipants()
        {
            m_logger.Trace(string.Empty);
            if (m_multiUserChat == null)
            {
                return;
            }

            try
            {
                Iterator occupants = m_multiUserChat.getOccupants();

                List<UccMultiuserChatParticipant> participants = new List<UccMultiuserChatParticipant>();

                while (occupants.hasNext())
                {
                    try
                    {
                        // Occupant keys are room addresses, which are used to fetch the occupant
                        // record.
                        string multiUserChatJabberId = (string)occupants.next();

                        Occupant occupant = m_multiUserChat.getOccupant(multiUserChatJabberId);

                        if (occupant == null)
                        {
                            continue;
                        }

                        // The occupant's real address, which may include a resource.
                        string jabberId = occupant.getJid();

                        string jabberIdWithoutSessionId = UccUtils.RemoveResourceFromJabberId(jabberId);

                        // Compared without resource so every one of our own connections is
                        // skipped.
                        if (jabberIdWithoutSessionId == m_chatClient.OwnJabberId)
                        {
                            continue;
                        }

                        UccRosterEntry buddy = m_chatClient.RosterManager.GetRosterEntryForJabberId(jabberIdWithoutSessionId);

                        string displayName = occupant.getNick();

                        if (buddy != null)
                        {
                            displayName = buddy.DisplayName;
                            m_groupChatBuddies[jabberId] = buddy;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(displayName))
                            {
                                displayName = jabberIdWithoutSessionId;
                            }
                        }

                        m_logger.Trace("{0}", jabberIdWithoutSessionId, displayName);

                        MultiUserChatPeerJoined(jabberId, displayName, false);

                        participants.Add(new UccMultiuserChatParticipant(jabberId, displayName));
                    }
                    catch (Exception)
                    {
                    }
                }

                // Queued even when no occupant was listed, so an empty list is also reported.
                this.ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(this.SessionId, UccChatSessionInfo.MultiUserChatParticipants, participants));
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(string.Empty, ex);
            }
        }

        /// <summary>
        /// Adds a participant to the tracking lists and, when withEvent is true, queues a
        /// peer-joined event carrying the current subject. The bare address and login id are added
        /// only when the address had a resource; an address without one goes into the raw list
        /// alone.
        /// </summary>
        internal void MultiUserChatPeerJoined(string jabberId, string displayName, bool withEvent)
        {
            m_logger.Trace("{0}, {1}, send event: {2}", jabberId, displayName, withEvent);

            m_multiUserChatParticipants.Add(jabberId);

            string jabberIdClean = UccUtils.RemoveResourceFromJabberId(jabberId);
            if (jabberIdClean != jabberId)
            {
                m_multiUserChatParticipantsClean.Add(jabberIdClean);

                string loginId = UccUtils.GetUserIdFromJabberId(jabberIdClean);
                m_multiUserChatParticipantsLoginIds.Add(loginId);
            }

            if (!withEvent)
            {
                return;
            }

            this.ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(this.SessionId, UccChatSessionInfo.PeerJoinedMultiUserChat, false, false, this.IsMultiUserChat, jabberId, displayName, this.Subject, false));
        }

        /// <summary>
        /// Mirrors MultiUserChatPeerJoined: removes one occurrence from each list, which does
        /// nothing when absent, and always queues a peer-left event.
        /// </summary>
        internal void MultiUserChatPeerLeft(string jabberId, string displayName)
        {
            m_multiUserChatParticipants.Remove(jabberId);

            string jabberIdClean = UccUtils.RemoveResourceFromJabberId(jabberId);
            if (jabberIdClean != jabberId)
            {
                m_multiUserChatParticipantsClean.Remove(jabberIdClean);

                string loginId = UccUtils.GetUserIdFromJabberId(jabberIdClean);
                m_multiUserChatParticipantsLoginIds.Remove(loginId);
            }

            this.ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(this.SessionId, UccChatSessionInfo.PeerLeftMultiUserChat, false, false, this.IsMultiUserChat, jabberId, displayName, this.Subject, false));
        }
        #endregion public functions

        #region MultiUserChat callback

        /// <summary>
        /// Interface callback with no effect in this session.
        /// </summary>
        public void invitationDeclined(string invitee, string reason)
        {
        }

        public void adminGranted(string participant)
        {
        }

        public void adminRevoked(string participant)
        {
        }

        public void banned(string participant, string actor, string reason)
        {
        }

        /// <summary>
        /// Room callback for a new occupant, given by room address. Our own join is ignored;
        /// otherwise the resolved address and display name are recorded with a joined event.
        /// </summary>
        public void joined(string jabberIdJoined)
        {
            m_logger.Trace("Multi user chat joined: {0}", jabberIdJoined);

            string displayName = string.Empty;
            string jabberId = jabberIdJoined;
            string resource = string.Empty;
            bool isSelf = false;

            // The variable named resource receives the resolved real address, not a resource part.
            GetJabberIdAndDisplayNameForChatRoomParticipant(jabberId, out resource, out displayName, out isSelf);
            if (isSelf)
            {
                return;
            }

            MultiUserChatPeerJoined(resource, displayName, true);
        }

        public void kicked(string participant, string actor, string reason)
        {
        }

        /// <summary>
        /// Room callback for a departing occupant; resolves it the same way as joined and ignores
        /// our own departure.
        /// </summary>
        public void left(string jabberIdLeft)
        {
            m_logger.Trace("Multi user chat left: {0}", jabberIdLeft);

            string displayName = string.Empty;
            string resource = string.Empty;
            bool isSelf = false;

            GetJabberIdAndDisplayNameForChatRoomParticipant(jabberIdLeft, out resource, out displayName, out isSelf);
            if (isSelf)
            {
                return;
            }

            MultiUserChatPeerLeft(resource, displayName);
        }

        public void membershipGranted(string participant)
        {
        }

        public void membershipRevoked(string participant)
        {
        }

        public void moderatorGranted(string participant)
        {
        }

        public void moderatorRevoked(string participant)
        {
        }

        public void nicknameChanged(string participant, string newNickname)
        {
        }

        public void ownershipGranted(string participant)
        {
        }

        public void ownershipRevoked(string participant)
        {
        }

        public void voiceGranted(string participant)
        {
        }

        public void voiceRevoked(string participant)
        {
        }
        #endregion

        /// <summary>
        /// Handles a copy of a message exchanged by another of our own clients. Outbound copies are
        /// recorded as sent, without raising the chat tab and flagged as carbon copies, and ignored
        /// when the body is empty; inbound copies go through the normal receive path on the
        /// one-to-one chat.
        /// </summary>
        internal void OnCarbonCopyReceived(Message message, bool outbound)
        {
            if (outbound)
            {
                string messageText = message.getBody();
                if (string.IsNullOrEmpty(messageText))
                {
                    return;
                }
                // Line breaks are turned into CR LF before storing, the same as on every receive
                // path.
                messageText = messageText.Replace("\n", "\r\n");

                this.AddSentChatMessage(message.getPacketID(), messageText, DateTime.Now, false, true);
            }
            else
            {
                this.processMessage(m_chat, message, true);
            }
        }

        #region MessageListener

        /// <summary>
        /// Listener entry point for one-to-one messages; these are never carbon copies.
        /// </summary>
        public void processMessage(Chat chat, Message message)
        {
            processMessage(chat, message, false);
        }

        /// <summary>
        /// Processing order: log the packet, detect an error code, remember the delivering chat,
        /// require a body, require that chat is allowed, normalise line breaks, then take the error
        /// path or the normal receive path.
        /// </summary>
        public void processMessage(Chat chat, Message message, bool wasCarbonCopy)
        {
            if (message == null)
            {
                return;
            }

            bool isError = false;
            int errorCode = 0;
            UccChatClient.LogPacket(false, message, "UccChatSession.processMessage");
            XMPPError error = message.getError();
            if (error != null && error.getCode() != 0)
            {
                isError = true;
                errorCode = error.getCode();
                m_logger.Trace("received chat error: {0}", error.getCode());
            }

            // The chat is remembered before the body check, so even a message without a body, such
            // as a state-only packet, switches the reply channel.
            m_chatOfLastReceivedMessage = chat;
            string from = message.getFrom();

            string body = message.getBody();
            if (string.IsNullOrEmpty(body))
            {
                return;
            }

            // When our own priority does not allow chat, incoming messages are dropped with a
            // warning that includes that priority.
            if (!m_chatClient.IsChatAllowed)
            {
                m_logger.Warn("Own chat prio is set to {0}, do not use chat.", m_chatClient.OwnPresencePriority);
                return;
            }

            body = body.Replace("\n", "\r\n");

            if (isError)
            {
                AddReceivedChatMessageError(from, message.getPacketID(), body, DateTime.Now, errorCode);
            }
            else
            {
                DateTime timeStamp = DateTime.Now;
                // Delayed-delivery extension; its date replaces the local receive time unless it
                // is MinValue, which marks a date that could not be read.
                DelayExtension delayExtension = message.getExtension("x", "jabber:x:delay") as DelayExtension;
                if (delayExtension != null)
                {
                    DateTime dt = delayExtension.GetDate();
                    if (dt != DateTime.MinValue)
                    {
                        timeStamp = dt;
                        m_logger.Trace("Is delayed message. Timestamp: {0}", timeStamp);
                    }
                }

                // Direct one-to-one senders count as real addresses, and a popup is requested.
                AddReceivedChatMessage(from, message.getPacketID(), body, timeStamp, string.Empty, true, true, wasCarbonCopy);
            }
        }

        /// <summary>
        /// Sends a one-to-one message and returns its packet id. The target is the last incoming
        /// resource, else the bare JabberId. Channels are tried in order: the chat of the last
        /// received message, the session chat, then the raw connection; a chat channel that throws
        /// is nulled so later sends skip it. When nothing sends, wasError is true and errorCode is
        /// 503.
        /// </summary>
        internal string SendChatMessageInternal(string messageText, bool addNotificationRequests, string threadId, ref bool wasError, ref int errorCode)
        {
            string packetId = string.Empty;

            wasError = false;
            errorCode = 0;

            try
            {
                string toJabberId = this.LastReceivedJabberId;

                if (string.IsNullOrEmpty(toJabberId))
                {
                    toJabberId = this.JabberId;
                }

                m_logger.Trace(string.Format("Send chat message to {0}", toJabberId));

                Message message = new Message(toJabberId, Message.Type.chat);
                message.setBody(messageText);

                // Every message carries a delivery receipt request.
                DeliveryReceiptManager.addDeliveryReceiptRequest(message);

                if (!string.IsNullOrEmpty(threadId))
                {
                    message.setThread(threadId);
                }

                // This will be packet extension of type composing
                if (addNotificationRequests)
                {
                    // Requests offline, delivered and composing notifications, but not displayed.
                    MessageEventManager.addNotificationsRequests(message, true, true, false, true);
                }

                // Read before sending so the same id is returned on success and on failure.
                packetId = message.getPacketID();

                if (m_chatOfLastReceivedMessage != null)
                {
                    try
                    {
                        UccChatClient.LogPacket(true, message, "UccChatSession.SendChatMessageInternal");
                        m_chatOfLastReceivedMessage.sendMessage(message);
                        return packetId;
                    }
                    catch (Exception)
                    {
                        m_chatOfLastReceivedMessage = null;
                    }
                }

                if (m_chat != null)
                {
                    try
                    {
                        UccChatClient.LogPacket(true, message, "UccChatSession.SendChatMessageInternal");
                        m_chat.sendMessage(message);
                        return packetId;
                    }
                    catch (Exception)
                    {
                        m_chat = null;
                    }
                }

                // Last resort when neither chat object is usable: the packet goes straight out
                // over the connection.
                XMPPConnection connection = m_chatClient.OpenFireConnection;
                if (connection != null)
                {
                    UccChatClient.LogPacket(true, message, "UccChatSession.SendChatMessageInternal");
                    connection.sendPacket(message);
                    return packetId;
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Could not send chat message.", e);
            }

            // Reached when no channel exists or an exception escaped; the packet id may still be
            // non-empty.
            wasError = true;
            errorCode = 503;
            return packetId;
        }

        /// <summary>
        /// Sends composing while typing and active otherwise, always through the session chat.
        /// </summary>
        internal void SendTypingNotification(bool isTyping)
        {
            // inform other peer about typing
            m_chatClient.SetChatState(isTyping ? ChatState.composing : ChatState.active, m_chat);
        }

        /// <summary>
        /// Library callback for the peer's chat state. The chat argument is ignored and the session
        /// JabberId is used; every state other than composing is shown as idle.
        /// </summary>
        public void stateChanged(Chat chat, ChatState state)
        {
            // notify user
            // This is called by ChatStateManager as soon as we get a typing notification from the remote XMPP peer
            ReceiveComposingNotification(this.JabberId, string.Empty, state == ChatState.composing);
        }

        // Group chat
        public void processPacket(Packet receivedPacket)
        {
            // Handles room messages. Errors become error events; delayed messages take their
            // original time and schedule an occupant listing; our own messages are kept only when
            // delayed, as sent messages; everything else is recorded as received under the
            // resolved sender. Any exception, including a packet that is not a Message, ends
            // processing with nothing logged.
            if (receivedPacket == null)
            {
                return;
            }

            try
            {
                Message message = (Message)receivedPacket;

                if (message == null)
                {
                    return;
                }

                bool isError = false;
                bool wasOwnMessage = false;
                int errorCode = 0;
                UccChatClient.LogPacket(false, message, "UccChatSession.processPacket");
                XMPPError error = receivedPacket.getError();
                if (error != null && error.getCode() != 0)
                {
                    isError = true;
                    errorCode = error.getCode();
                    m_logger.Trace("received chat error: {0}", error.getCode());
                }

                string messageText = message.getBody();
                if (string.IsNullOrEmpty(messageText))
                {
                    return;
                }

                string jabberIdSender = receivedPacket.getFrom();
                string displayName = string.Empty;
                string jabberIdSenderReal = string.Empty;
                bool isSelf = false;
                // The return value says whether jabberIdSenderReal is a real address or only a
                // derived name.
                bool isRealJabberId = GetJabberIdAndDisplayNameForChatRoomParticipant(jabberIdSender, out jabberIdSenderReal, out displayName, out isSelf);
                wasOwnMessage = isSelf;

                m_logger.Trace("receivedPacket {0}", jabberIdSender);

                messageText = messageText.Replace("\n", "\r\n");

                // create ucc chat message
                if (isError)
                {
                    this.AddReceivedChatMessageError(displayName, message.getPacketID(), messageText, DateTime.Now, errorCode);
                    return;
                }

                DateTime timeStamp = DateTime.Now;
                bool isDelayedMessage = false;
                PacketExtension packetExtension = message.getExtension("x", "jabber:x:delay");
                if (packetExtension != null)
                {
                    DelayExtension delayExtension = packetExtension as DelayExtension;
                    if (delayExtension != null)
                    {
                        DateTime dt = delayExtension.GetDate();
                        if (dt != DateTime.MinValue)
                        {
                            isDelayedMessage = true;
                            timeStamp = dt;
                            // if participant has delayed messages, he just logged into the chat
                            TriggerDelayedListingOfMultiUserChatParticipants();
                        }
                    }
                }

                // Our own live messages are dropped here; only delayed ones replayed by the room
                // are recorded, as sent messages without raising the tab.
                if (wasOwnMessage)
                {
                    if (isDelayedMessage)
                    {
                        this.AddSentChatMessage(message.getPacketID(), messageText, timeStamp, false, false);
                    }

                    return;
                }

                this.AddReceivedChatMessage(jabberIdSenderReal, message.getPacketID(), messageText, timeStamp, displayName, isRealJabberId, true, false);
            }
            catch (Exception)
            {
            }
        }

        // The given jabberIdSender is not a real JabberId
        // but in internal format: <chatRoomName>@<xmppDomain>/<nickName>
        // Try to resolve that to resource and JabberId
        private bool GetJabberIdAndDisplayNameForChatRoomParticipant(string jabberIdSender, out string realJabberId, out string displayName, out bool isSelf)
        {
            // Tries, in order: our own nickname, the cache, the occupant's real address, two
            // bracketed nickname formats, a roster lookup by display name, a nickname containing
            // @, and the nickname with our own domain appended. Returns true when the result is
            // considered a real address. On an exception the outputs keep whatever was set before
            // it and false is returned.
            realJabberId = string.Empty;
            displayName = string.Empty;
            isSelf = false;

            try
            {
                // The resource part of the room address, which is the participant's nickname.
                string jabberIdOfParticipant = UccUtils.GetResourceFromJabberId(jabberIdSender);

                // group chat message of local user
                if (jabberIdOfParticipant == m_ownMultiUserChatNickName)
                {
                    realJabberId = m_chatClient.OwnJabberId;
                    displayName = m_chatClient.OwnDisplayName;
                    isSelf = true;
                    return true;
                }

                UccRosterEntry rosterEntry = null;

                // Cache keyed by the room address, filled by the occupant branch below.
                if (m_groupChatBuddies.TryGetValue(jabberIdSender, out rosterEntry))
                {
                    realJabberId = rosterEntry.JabberId;
                    displayName = rosterEntry.DisplayName;
                    return true;
                }

                // the real JabberId reported by the chat room takes precedence over the nick name
                Occupant occupant = m_multiUserChat != null ? m_multiUserChat.getOccupant(jabberIdSender) : null;
                // Only occupants whose real address the room discloses take this branch; the
                // result is cached only when the roster knows that address.
                if (occupant != null && !string.IsNullOrEmpty(occupant.getJid()))
                {
                    realJabberId = UccUtils.RemoveResourceFromJabberId(occupant.getJid());
                    rosterEntry = m_chatClient.RosterManager.GetRosterEntryForJabberId(realJabberId);
                    if (rosterEntry != null)
                    {
                        displayName = rosterEntry.DisplayName;
                        m_groupChatBuddies[jabberIdSender] = rosterEntry;
                    }
                    else
                    {
                        displayName = realJabberId;
                    }

                    return true;
                }

                // Interop: nick name looks like "<display name> <<jabber id>>"

                if (jabberIdOfParticipant.Contains("<") && jabberIdOfParticipant.EndsWith(">"))
                {
                    // Example: nickname "Name <id>" has length 9 with "<" at index 5, so
                    // displayName is "Name" and realJabberId is Substring(6, 9 - 1 - 5 - 1 = 2),
                    // which is "id".
                    int openBracketIndex = jabberIdOfParticipant.IndexOf("<");
                    displayName = jabberIdOfParticipant.Substring(0, openBracketIndex).Trim();
                    realJabberId = jabberIdOfParticipant.Substring(openBracketIndex + 1, jabberIdOfParticipant.Length - 1 - openBracketIndex - 1).Trim();
                    return true;
                }

                // Interop: nick name looks like "<display name> (<jabber id>)"

                if (jabberIdOfParticipant.Contains("(") && jabberIdOfParticipant.EndsWith(")"))
                {
                    // Same extraction as the angle-bracket case, using parentheses.
                    int openBracketIndex = jabberIdOfParticipant.IndexOf("(");
                    displayName = jabberIdOfParticipant.Substring(0, openBracketIndex).Trim();
                    realJabberId = jabberIdOfParticipant.Substring(openBracketIndex + 1, jabberIdOfParticipant.Length - 1 - openBracketIndex - 1).Trim();
                    return true;
                }

                // Treats the nickname as a display name and asks the roster for the matching
                // address.
                realJabberId = m_chatClient.RosterManager.GetJabberIdForDisplayName(jabberIdOfParticipant);
                if (!string.IsNullOrEmpty(realJabberId))
                {
                    displayName = m_chatClient.RosterManager.GetDisplayNameForJabberId(realJabberId);
                    return true;
                }

                // A nickname containing @ is taken as the address itself.
                if (jabberIdOfParticipant.Contains("@"))
                {
                    // JabberId of participant directly
                    realJabberId = jabberIdOfParticipant;
                    displayName = jabberIdOfParticipant;
                    return true;
                }

                // A bare nickname becomes nickname@ownDomain when the roster knows that address;
                // without a roster display name it is still used, but false is returned.
                if (m_chatClient.RosterManager.IsKnownJabberId(string.Format("{0}@{1}", jabberIdOfParticipant, m_ownDomain)))
                {
                    // add missing XMPP domain
                    realJabberId = string.Format("{0}@{1}", jabberIdOfParticipant, m_ownDomain);
                    displayName = m_chatClient.RosterManager.GetDisplayNameForJabberId(realJabberId);

                    if (string.IsNullOrEmpty(displayName))
                    {
                        displayName = jabberIdOfParticipant;
                        return false;
                    }

                    return true;
                }

                // Nothing matched: the nickname serves as both address and name, and false is
                // returned.
                realJabberId = jabberIdOfParticipant;
                displayName = jabberIdOfParticipant;
                return false;
            }
            catch (Exception ex)
            {
                m_logger.ErrorException(string.Empty, ex);
            }

            return false;
        }

        /// <summary>
        /// Defers the invitation to the chat client's queue of asynchronous session actions.
        /// </summary>
        internal void InviteToMultiUserChatSessionAsync(string jabberId, bool ignoreWhenAlreadyParticipant)
        {
            m_chatClient.EnqueueAsyncChatSessionAction(() => { InviteToMultiUserChatSession(jabberId, ignoreWhenAlreadyParticipant); }, "InviteToMultiUserChatSessionAsync", false);
        }

        /// <summary>
        /// Invites an address to the room unless, with ignoreWhenAlreadyParticipant, it is already
        /// present under any form: the raw address, bare address or login id in the raw list, the
        /// bare address in the clean list, or the login id in the login list. The raw list is
        /// searched in all three forms because participants recorded without a resource only appear
        /// there.
        /// </summary>
        internal void InviteToMultiUserChatSession(string jabberId, bool ignoreWhenAlreadyParticipant)
        {
            if (m_multiUserChat == null)
            {
                return;
            }

            try
            {
                if (ignoreWhenAlreadyParticipant)
                {
                    string jabberIdWithoutResource = UccUtils.RemoveResourceFromJabberId(jabberId);
                    string loginId = UccUtils.GetUserIdFromJabberId(jabberId);

                    if (m_multiUserChatParticipants.Contains(jabberId))
                    {
                        return;
                    }
                    if (m_multiUserChatParticipants.Contains(jabberIdWithoutResource))
                    {
                        return;
                    }
                    if (m_multiUserChatParticipants.Contains(loginId))
                    {
                        return;
                    }

                    if (m_multiUserChatParticipantsClean.Contains(jabberIdWithoutResource))
                    {
                        return;
                    }
                    if (m_multiUserChatParticipantsLoginIds.Contains(loginId))
                    {
                        return;
                    }
                }

                m_logger.Info("Invite {0} to multi user chat.", jabberId);

                // The invitation text is the localized string resource for joining the room.
                m_multiUserChat.invite(jabberId, UccUtils.GetString("ChatJoinChatRoomMessage"));
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not send invitation to multi user chat.", ex);
            }
        }

        /// <summary>
        /// Only the room owner destroys the room. Listeners are removed first, and the room field
        /// is nulled even when destroy throws, so later room operations return early.
        /// </summary>
        internal void DestroyMultiUserChat()
        {
            if (!this.IsOwnMultiUserChat)
            {
                return;
            }

            if (m_multiUserChat == null)
            {
                return;
            }

            try
            {
                m_multiUserChat.removeInvitationRejectionListener(this);
                m_multiUserChat.removeMessageListener(this);
                m_multiUserChat.removeParticipantStatusListener(this);

                m_multiUserChat.destroy(UccUtils.GetString("ChatChatRoomClosing"), "");
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not destroy multi user chat.", ex);
            }

            m_multiUserChat = null;
        }

        /// <summary>
        /// Leaves the room after removing listeners. The room field and IsMultiUserChat are left
        /// unchanged, and every exception is caught.
        /// </summary>
        internal void LeaveMultiUserChat()
        {
            try
            {
                if (!this.IsMultiUserChat)
                {
                    return;
                }

                if (m_multiUserChat == null)
                {
                    return;
                }

                try
                {
                    m_multiUserChat.removeInvitationRejectionListener(this);
                    m_multiUserChat.removeMessageListener(this);
                    m_multiUserChat.removeParticipantStatusListener(this);

                    m_multiUserChat.leave();
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Could not leave multi user chat.", ex);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends a groupchat message addressed to the room's JabberId and returns its packet id. A
        /// closed session, a null room or an exception gives an empty id with wasError true and
        /// errorCode 503.
        /// </summary>
        internal string SendMultiUserChatMessageInternal(string messageText, ref bool wasError, ref int errorCode)
        {
            wasError = false;
            errorCode = 0;

            try
            {
                if (m_isMultiUserChatClosed)
                {
                    m_logger.Warn("Do not send multi user chat message, session has been closed already. {0}", this.JabberId);
                    wasError = true;
                    errorCode = 503;
                    return string.Empty;
                }

                m_logger.Trace("Send multi user chat message to {0}", this.JabberId);

                if (m_multiUserChat != null)
                {
                    Message message = new Message(JabberId, Message.Type.groupchat);
                    message.setBody(messageText);

                    UccChatClient.LogPacket(true, message, "UccChatSession.SendMultiUserChatMessageInternal");
                    this.m_multiUserChat.sendMessage(message);
                    return message.getPacketID();
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Could not sent multi user chat message", ex);
            }

            wasError = true;
            errorCode = 503;
            return string.Empty;
        }

        #region SubjectUpdatedListener

        /// <summary>
        /// Stores the new subject and queues a subject-changed event addressed with the room
        /// JabberId.
        /// </summary>
        public void subjectUpdated(string subject, string from)
        {
            m_logger.Trace("{0} / {1}", subject, from);
            this.Subject = subject;
            this.ServerConnection.EventQueue.Enqueue(new UccChatSessionEvent(this.SessionId, UccChatSessionInfo.SubjectChanged, false, false, this.IsMultiUserChat, this.JabberId, string.Empty, this.Subject, false));
        }

        #endregion SubjectUpdatedListener

        /// <summary>
        /// Removes this session from the room's four listeners and the one-to-one chat, then
        /// disarms the timer before disposing it so no further callback is scheduled. m_chatClient
        /// is nulled, so methods that use the chat client must not be called after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (this.m_multiUserChat != null)
            {
                m_multiUserChat.removeInvitationRejectionListener(this);
                m_multiUserChat.removeMessageListener(this);
                m_multiUserChat.removeParticipantStatusListener(this);
                m_multiUserChat.removeSubjectUpdatedListener(this);

                if (m_delayedMultiUserChatParticipantListingTimer != null)
                {
                    m_delayedMultiUserChatParticipantListingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    m_delayedMultiUserChatParticipantListingTimer.Dispose();
                    m_delayedMultiUserChatParticipantListingTimer = null;
                }
            }

            if (m_chat != null)
            {
                m_chat.removeMessageListener(this);
            }

            m_chatClient = null;
        }
        #endregion MessageListener
    }
    #endregion interface
}
