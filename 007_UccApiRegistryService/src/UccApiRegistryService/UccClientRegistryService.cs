/*
 * Keeps the running clients, keyed case-insensitively by Windows user name, and pushes each change
 * to duplex listeners. RegisterClient either creates an entry with the lowest free Index and a
 * PermanentLineId bound to the user name, or updates the pipe, line name and time of an existing
 * one. Refresh only renews the timestamp and falls back to RegisterClient. Dictionary updates
 * happen under the m_clients lock, while Notify works outside it on a snapshot of m_listeners.
 * Listeners are keyed by session id and leave when their channel closes or faults, or when a
 * notification to them fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;

namespace UccApiRegistryService {
    /// <summary>
    /// The registry of running clients: clients register through IUccClientRegistar, listeners
    /// (the TSP) attach through IUccClientRegistry and are told of every registration, change and
    /// unregistration. One instance serves all sessions; the clients are keyed by Windows user name.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class UccClientRegistryService : IUccClientRegistry, IUccClientRegistar {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guarded by locking the dictionary itself, because ConcurrencyMode.Multiple lets calls
        /// run at once on the single instance.
        /// </summary>
        private readonly Dictionary<string, UccClientInformation> m_clients = new Dictionary<string, UccClientInformation>(StringComparer.OrdinalIgnoreCase);
        // A user keeps the line id he got first, also after unregistering, so his TAPI line stays the same.
        private readonly Dictionary<string, int> m_permanentLineIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by WCF session id with the default ordinal comparison; it has its own lock,
        /// separate from m_clients.
        /// </summary>
        private readonly Dictionary<string, IRegistryEventListener> m_listeners = new Dictionary<string, IRegistryEventListener>();

        #region IUccClientRegistar

        public void RegisterClient(UccClientInformation clientInformation) {
            UccClientInformation entry;
            bool changed;
            lock (m_clients) {
                // A null user name is keyed as the empty string, so all such registrations share
                // one entry.
                string key = clientInformation.WindowsUserName ?? string.Empty;
                // changed is true when the user already has an entry, which is then updated in
                // place rather than replaced.
                changed = m_clients.TryGetValue(key, out entry);
                if (!changed) {
                    // The Index search covers 0 to Count, which holds more values than there are
                    // clients, so a free one exists; with clients at 0 and 2 it gives 1.
                    entry = new UccClientInformation { WindowsUserName = key };
                    // The lowest free index, so a new client takes the slot of one that left.
                    entry.Index = Enumerable.Range(0, m_clients.Count + 1).First(i => m_clients.Values.All(c => c.Index != i));
                    // Nothing in this class removes from m_permanentLineIds, so ids start at 1 and
                    // grow by one per new user name: the third distinct user gets 3.
                    if (!m_permanentLineIds.TryGetValue(key, out int lineId)) {
                        lineId = m_permanentLineIds.Count + 1;
                        m_permanentLineIds.Add(key, lineId);
                    }
                    entry.PermanentLineId = lineId;
                    m_clients.Add(key, entry);
                }
                // Applied to new and existing entries alike; Index, user name and line id are
                // never taken from the caller.
                entry.NamedPipe = clientInformation.NamedPipe;
                entry.TapiLineName = clientInformation.TapiLineName;
                entry.TimeStamp = DateTime.Now;
            }
            // Logging and notification happen after the lock is released, so listener calls do not
            // hold up other registrations.
            m_logger.Info("{0} client {1}, index {2}, pipe {3}", changed ? "Changed" : "Registered", entry.WindowsUserName, entry.Index, entry.NamedPipe);
            if (changed) {
                // Listeners receive the stored entry object, not the caller's argument.
                Notify(l => l.ClientChanged(entry));
            } else {
                Notify(l => l.ClientRegistered(entry));
            }
        }

        /// <summary>
        /// A known user only gets a new timestamp; the pipe and line name in the argument are
        /// ignored on this path.
        /// </summary>
        public void RefreshClientRegistration(UccClientInformation clientInformation) {
            lock (m_clients) {
                if (m_clients.TryGetValue(clientInformation.WindowsUserName ?? string.Empty, out UccClientInformation entry)) {
                    entry.TimeStamp = DateTime.Now;
                    return;
                }
            }
            // Unknown here, e.g. after a restart of the service: register it again.
            RegisterClient(clientInformation);
        }

        public void UnregisterClient(UccClientInformation clientInformation) {
            UccClientInformation entry;
            lock (m_clients) {
                string key = clientInformation.WindowsUserName ?? string.Empty;
                if (!m_clients.TryGetValue(key, out entry)) {
                    return;
                }
                // The permanent line id stays behind, so a later RegisterClient for the same user
                // gets it back.
                m_clients.Remove(key);
            }
            m_logger.Info("Unregistered client {0}", entry.WindowsUserName);
            Notify(l => l.ClientUnregistered(entry));
        }

        #endregion

        #region IUccClientRegistry

        /// <summary>
        /// Called by a listener over a sessionful duplex channel: OperationContext supplies its
        /// session id and callback proxy.
        /// </summary>
        public void RegisterCallback() {
            OperationContext context = OperationContext.Current;
            string sessionId = context.SessionId;
            IRegistryEventListener listener = context.GetCallbackChannel<IRegistryEventListener>();
            lock (m_listeners) {
                // Indexer assignment means a session that registers twice keeps only its latest
                // proxy.
                m_listeners[sessionId] = listener;
            }
            // The listener goes when its session ends.
            EventHandler drop = (s, e) => RemoveListener(sessionId);
            // Both events lead to removal; a second call does no harm, since Remove returns false
            // for a key already gone.
            context.Channel.Closed += drop;
            context.Channel.Faulted += drop;
            m_logger.Info("Listener registered, session {0}", sessionId);
        }

        public bool IsCallbackRegistered() {
            lock (m_listeners) {
                // True only for the session making this call.
                return m_listeners.ContainsKey(OperationContext.Current.SessionId);
            }
        }

        public List<UccClientInformation> GetClients() {
            lock (m_clients) {
                // A new list sorted by Index, built while the lock is held.
                return m_clients.Values.OrderBy(c => c.Index).ToList();
            }
        }

        public string GetNamedPipeUri(string windowsUserName) {
            lock (m_clients) {
                // An unknown user gives the empty string rather than null.
                return m_clients.TryGetValue(windowsUserName ?? string.Empty, out UccClientInformation entry) ? entry.NamedPipe : string.Empty;
            }
        }

        public void RemoveClient(UccClientInformation clientInformation) {
            // Takes the same path as a client unregistering itself, including the
            // ClientUnregistered notification.
            UnregisterClient(clientInformation);
        }

        #endregion

        private void RemoveListener(string sessionId) {
            lock (m_listeners) {
                if (m_listeners.Remove(sessionId)) {
                    m_logger.Info("Listener dropped, session {0}", sessionId);
                }
            }
        }

        /// <summary>
        /// Calls every listener; one whose channel is no longer open or whose call fails is dropped.
        /// </summary>
        private void Notify(Action<IRegistryEventListener> call) {
            KeyValuePair<string, IRegistryEventListener>[] listeners;
            lock (m_listeners) {
                // The snapshot lets listener calls run without holding m_listeners, and lets
                // RemoveListener take that lock from inside the loop.
                listeners = m_listeners.ToArray();
            }
            foreach (KeyValuePair<string, IRegistryEventListener> listener in listeners) {
                try {
                    // A channel that is not open is turned into an exception so it reaches the
                    // same catch and gets dropped.
                    if (((ICommunicationObject)listener.Value).State != CommunicationState.Opened) {
                        throw new CommunicationObjectFaultedException("Listener channel is " + ((ICommunicationObject)listener.Value).State);
                    }
                    call(listener.Value);
                } catch (Exception ex) {
                    m_logger.Warn("Listener of session {0} failed: {1}", listener.Key, ex.Message);
                    // Only the failing listener is removed; the loop goes on to the rest.
                    RemoveListener(listener.Key);
                }
            }
        }
    }
}
