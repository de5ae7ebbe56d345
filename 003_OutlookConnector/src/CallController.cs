/*
 * Connects an Outlook add-in to a locally running UC client over WCF, using TCP when the client
 * exposes a TCP endpoint and a named pipe otherwise. It also forwards the client's call,
 * call-list, settings and line-configuration events to .NET events, and reports Outlook's
 * free/busy state back to the client. A 10-second keep-alive timer and the client watcher both run
 * the same check under m_lock: they ping the registered callbacks and rebuild every proxy through
 * Connect when the ping fails. Outgoing requests and incoming events go through the base class's
 * sequential queue, so they run one after another. Most requests try up to three times: first on
 * the current proxy, then on a freshly built copy of that proxy, then after a full Connect. A
 * one-shot threading timer re-checks the calendar, and IsConnected needs both the transport flag
 * and a Signedin server state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Timers;
using NLog;
using UccNlog;
using UccWrapper;
using UccWrapper.UccServiceReference;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    using UccAPI;

    public partial class CallController : UccSequentialActionProcessor, UccServerConnectionCallback, UccContactResolverCallback
    {
        #region Fields and properties
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fires every 10 seconds once the constructor sets it up, on a thread-pool thread; each
        /// tick runs the keep-alive-or-reconnect path under m_lock.
        /// </summary>
        private readonly System.Timers.Timer m_keepAliveTimer = new System.Timers.Timer();

        /// <summary>
        /// Tells whether the UC client process is running and which TCP or named-pipe address it
        /// offers; Connect reads these addresses each time instead of using the ones passed to the
        /// change event.
        /// </summary>
        private readonly UccClientWatcher m_watcher;
        /// <summary>
        /// Serialises Connect and the keep-alive check, which can be reached from the constructor,
        /// the timer thread, the watcher event and the retry loops; HandleOnUccClientTimerElapsed
        /// calls Connect while already holding it, which works because a C# lock is re-entrant on
        /// the same thread.
        /// </summary>
        private readonly object m_lock = new object();

        /// <summary>
        /// Wraps this object so the duplex proxies (server connection and contact resolver) can
        /// deliver callbacks such as OnUccEvent to it; a new one is built on every Connect.
        /// </summary>
        private InstanceContext m_ctx;
        /// <summary>
        /// Binding and address chosen by the last Connect; the retry loops reuse them when they
        /// rebuild a single proxy.
        /// </summary>
        private Binding m_binding;
        private EndpointAddress m_endpointAddress;

        /// <summary>
        /// All seven proxies are replaced together in Connect, and the retry loops replace
        /// individual ones on their second attempt.
        /// </summary>
        private UccServerConnectionClient           m_uccServerConnection;
        private UccCallRequestsClient               m_uccCallRequestsClient;
        private UccSoftPhoneClient                  m_uccSoftPhoneClient;
        private UccCallListRequestsClient           m_uccCallListRequestsClient;
        private UccContactResolverClient            m_uccContactResolverClient;
        private UccFunctionKeyRequestsClient        m_uccFunctionKeyRequestsClient;
        private UccAddressbookRequestsClient        m_uccAddressbookRequestsClient;

        /// <summary>
        /// Set to true in Connect once callbacks are registered, and set to false by a failed
        /// keep-alive or any exception during Connect.
        /// </summary>
        private bool m_connectedToUcClient;
        private bool m_isResolverReady;
        private readonly PhoneNumberCache     m_phoneNumberCache;

        /// <summary>
        /// Last state reported by the server, stored by ReceiveConnectionState; only Signedin
        /// counts for IsConnected.
        /// </summary>
        private UccServerConnectionState m_connectionState;

        /// <summary>
        /// Dialling settings start empty (internal length 3), are loaded from the soft-phone proxy
        /// on each Connect and are overwritten by line-configuration events.
        /// </summary>
        internal string CountryCode
        {
            get;
            private set;
        } = string.Empty;

        internal string AreaCode
        {
            get;
            private set;
        } = string.Empty;

        internal int InternalNumberLength
        {
            get;
            private set;
        } = 3;

        #endregion

        #region Events

        /// <summary>
        /// These are raised from the queued event handlers, so subscribers run on the
        /// sequential-action thread, one event at a time.
        /// </summary>
        public event Action<UccCall> NewCall;
        public event Action<UccCall> CallStateChanged;
        public event Action<string> CallRemoved;
        public event Action<string, string> CallIdChanged;
        /// <summary>
        /// Receives true only for Signedin; it is raised from Connect and from keep-alive failures
        /// as well as from server events, so it can also arrive on the timer thread or on the
        /// constructing thread.
        /// </summary>
        public event Action<bool> ConnectionStateChanged;
        /// <summary>
        /// NewCdrEntries carries the whole list from a redial-list change, and NewCdrEntry a single
        /// entry from a CDR-list change.
        /// </summary>
        public event Action<List<UccCallListEntry>> NewCdrEntries;
        public event Action<UccCallListEntry> NewCdrEntry;
        public event Action LineConfigChanged;
        public event Action ClientSettingsChanged;

        #endregion

        #region Creator

        /// <summary>
        /// Subscribes to the cache before connecting and tries one connection right away; if the
        /// client isn't running, the watcher event or the keep-alive timer retries later. The first
        /// calendar check is scheduled 60 seconds after construction.
        /// </summary>
        internal CallController(PhoneNumberCache phoneNumberCache)
        {
            m_logger.Info("CallController()");

            m_phoneNumberCache = phoneNumberCache;
            m_phoneNumberCache.PhoneNumberCacheInitialized +=OnPhoneNumberCacheInitialized;

            m_watcher = new UccClientWatcher(true);
            m_watcher.UccClientRunningStateChanged += OnUccClientRunningStateChanged;
            // Runs synchronously on the constructing thread and returns without connecting if the
            // watcher reports no running client.
            Connect();
            m_keepAliveTimer.Interval = 10000;
            m_keepAliveTimer.Elapsed += KeepAliveTimerElapsed;
            m_keepAliveTimer.Start();

            // Created with no due time, so it stays idle until Change; a period of -1 makes every
            // arming one-shot, and each check or Outlook item change arms it again.
            m_checkBusyStatusTimer = new System.Threading.Timer(OnCheckBusyStatusTimerElapsed);
            m_checkBusyStatusTimer.Change(TimeSpan.FromMilliseconds(60000), TimeSpan.FromMilliseconds(-1));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Ignores the addresses passed in and runs the same keep-alive-or-reconnect path as the
        /// timer, so a client start or stop is handled without waiting for the next 10-second tick.
        /// </summary>
        private void OnUccClientRunningStateChanged(bool isRunning, EndpointAddress tcpEndpointAddress, EndpointAddress namedPipeEndpointAddress)
        {
            HandleOnUccClientTimerElapsed();
        }

        /// <summary>
        /// Keeps free/busy state of Outlook in sync
        /// </summary>
        private Office.Folder m_calendarFolder;
        /// <summary>
        /// Last busy state compared against by CheckFreeBusyCondition; it starts at the enum's
        /// default value and changes even while disconnected.
        /// </summary>
        private Office.OlBusyStatus m_currentBusyStatus;
        private readonly System.Threading.Timer m_checkBusyStatusTimer;
        /// <summary>
        /// Declared here; nothing in this file subscribes to these collections or reads them.
        /// </summary>
        readonly List<Office.Items> m_subscribedItemCollections = new List<Office.Items>();


        private void OnCheckBusyStatusTimerElapsed(object sender)
        {
            CheckFreeBusyCondition();
        }

        /// <summary>
        /// Reads the default calendar's busy state and remaining duration, re-arms the one-shot
        /// timer, and sends the resolver the old and new state only when the stored state changed
        /// and the connection is signed in. A change seen while disconnected is stored but not
        /// sent; Connect later reports the stored state as a change from Free. Both catch blocks
        /// only log, so the exception does not escape onto the thread-pool thread.
        /// </summary>
        private void CheckFreeBusyCondition()
        {
            try
            {
                Office.OlBusyStatus busyState = Office.OlBusyStatus.olFree;
                TimeSpan remainingDuration = new TimeSpan();
                // If the default calendar lookup fails, the timer is re-armed with the same delay
                // as at start-up so the lookup is tried again.
                if (!GetFreeBusyInfoForDefaultCalendar(out busyState, out remainingDuration))
                {
                    m_checkBusyStatusTimer.Change(TimeSpan.FromMilliseconds(60000), TimeSpan.FromMilliseconds(-1));
                    return;
                }

                // Logs only while the state is something other than free and time remains.
                if (busyState != Office.OlBusyStatus.olFree && remainingDuration.TotalMinutes > 0)
                    m_logger.Info("Retrieved Outlook busy state: {0} for remaining duration: {1}",
                        busyState, remainingDuration);

                // Default re-check period in seconds: 30 minutes.
                int checkPeriod = 30 * 60;
                if (remainingDuration.TotalMinutes > 0 && remainingDuration.TotalMinutes < 30)
                {
                    //Calendar entry is active and will be finished soon.
                    //Check again close to the end of this calendar entry.
                    checkPeriod = (int)remainingDuration.TotalSeconds + 5;
                }

                m_logger.Trace("Re-evaluate Outlook busy state in {0}:{1} minutes.", (checkPeriod / 60), (checkPeriod % 60));
                // Milliseconds, one-shot; arming happens before the change comparison, so checks
                // keep running even when nothing changed or the connection is down.
                m_checkBusyStatusTimer.Change(checkPeriod*1000, -1);

                if (busyState == m_currentBusyStatus)
                    return;

                m_logger.Info("Current Outlook busy state changed: {0} -> {1}", m_currentBusyStatus, busyState);

                // Converted before the field is overwritten so the resolver gets the transition
                // pair; since several Outlook states map to Free, a change such as tentative to
                // free is sent as Free to Free.
                var oldState = ConvertCalendarState(m_currentBusyStatus);
                m_currentBusyStatus = busyState;

                if (!IsConnected())
                    return;

                if (m_uccContactResolverClient == null)
                    return;

                m_uccContactResolverClient.OfficeCalendarStateChanged(oldState, ConvertCalendarState(busyState), "OutlookConnector");
            }
            catch (CommunicationException e)
            {
                m_logger.ErrorException("OfficeCalendarStateChanged threw an exception.", e);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("OfficeCalendarStateChanged threw an exception.", e);
            }
        }


        /// <summary>
        /// Outlook item events only push the calendar check one second into the future; a burst of
        /// changes within a second keeps moving the due time, so the burst ends in a single check.
        /// </summary>
        private void Items_ItemRemove()
        {
            CheckFreeBusyConditionDelayed();
        }

        private void Items_ItemAddOrChange(object item)
        {
            CheckFreeBusyConditionDelayed();
        }

        private void CheckFreeBusyConditionDelayed()
        {
            m_checkBusyStatusTimer.Change(TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Forwards cache readiness (true or false) only while signed in; when not connected,
        /// Connect sends the ready flag itself from IsInitialized on the next successful
        /// connection.
        /// </summary>
        private void OnPhoneNumberCacheInitialized(bool initialized, bool synchronized, string statusText, string tooltip)
        {
            if (!IsConnected())
                return;

            if (m_uccContactResolverClient == null)
                return;

            try
            {
                m_isResolverReady = initialized;
                m_uccContactResolverClient.ResolverReady(initialized);
            }
            catch (CommunicationException e)
            {
                m_logger.ErrorException("ResolverReady threw an exception.", e);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("ResolverReady threw an exception.", e);
            }
        }

        /// <summary>
        /// System.Timers ticks can overlap if a check takes longer than 10 seconds; overlapping
        /// ticks wait on m_lock inside the handler.
        /// </summary>
        private void KeepAliveTimerElapsed(Object sender, ElapsedEventArgs e)
        {
            HandleOnUccClientTimerElapsed();
        }

        /// <summary>
        /// When connected, pings both callbacks and stops if they are still registered. A failed
        /// ping marks the connection Disconnected (clearing IsConnected and raising
        /// ConnectionStateChanged(false)) and falls through to Connect. When not connected, it goes
        /// straight to Connect, which does nothing if the client isn't running.
        /// </summary>
        private void HandleOnUccClientTimerElapsed()
        {
            lock (m_lock)
            {
                if (m_connectedToUcClient)
                {
                    m_connectedToUcClient = KeepAlive();

                    if (m_connectedToUcClient)
                        return;

                    m_logger.Info("Connection to UC Client lost");

                    ReceiveConnectionState(UccServerConnectionState.Disconnected);
                }

                Connect();
            }
        }

        /// <summary>
        /// Rebuilds every proxy and re-registers callbacks. It then pushes the client's culture,
        /// connection state, log settings, resolver readiness and calendar state into this process
        /// and back to the client. Any exception leaves m_connectedToUcClient false, but the
        /// proxies built before the failure stay assigned and are reused by later retries.
        /// </summary>
        internal void Connect()
        {
            lock (m_lock)
            {
                try
                {
                    // Returns with the connection flag and proxies unchanged, so a stale connected
                    // flag is cleared only by the keep-alive ping.
                    if (!m_watcher.IsUccClientRunning)
                        return;

                    // TCP wins when both addresses are known; if neither is set, the binding and
                    // address from the previous call are kept.
                    if (m_watcher.TcpEndpointAddress != null)
                    {
                        m_endpointAddress = m_watcher.TcpEndpointAddress;
                        // Transport security with Windows credentials, so the process's Windows
                        // identity authenticates to the client.
                        m_binding = new NetTcpBinding
                        {
                            Security =
                                {
                                    Mode = SecurityMode.Transport,
                                    Transport =
                                    {
                                        ClientCredentialType = TcpClientCredentialType.Windows
                                    }
                                }
                        };
                    }
                    else if (m_watcher.NamedPipeEndpointAddress != null)
                    {
                        m_endpointAddress = m_watcher.NamedPipeEndpointAddress;

                        // Named pipe with transport security set to encrypt and sign every
                        // message.
                        m_binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                            ((NetNamedPipeBinding)m_binding).Security.Transport.ProtectionLevel =
                                ProtectionLevel.EncryptAndSign;
                    }
                    
                    m_ctx = new InstanceContext(this);

                    m_logger.Trace("Create UccServerConnectionClient");
                    // WCF proxy constructors do not contact the service; the first real round trip
                    // is the GetCountryCode call below, so an unreachable endpoint surfaces there.
                    m_uccServerConnection = new UccServerConnectionClient(m_ctx, m_binding, m_endpointAddress);

                    m_logger.Trace("Create UccCallRequestsClient");
                    m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                    
                    m_logger.Trace("Create UccSoftPhoneClient");
                    m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);

                    CountryCode = m_uccSoftPhoneClient.GetCountryCode();
                    AreaCode = m_uccSoftPhoneClient.GetAreaCode();
                    InternalNumberLength = m_uccSoftPhoneClient.GetInternalNumberLength();

                    m_logger.Trace("Country code: {0}, area code: {1}, internal number lenght: {2}", CountryCode, AreaCode, InternalNumberLength);

                    m_uccCallListRequestsClient = new UccCallListRequestsClient(m_binding, m_endpointAddress);
                    
                    m_logger.Trace("Create UccContactResolverClient");
                    m_uccContactResolverClient = new UccContactResolverClient(m_ctx, m_binding, m_endpointAddress);

                    m_logger.Trace("Register event callback");
                    // Register callback
                    m_uccServerConnection.RegisterCallback((int)(
                        UccEventTypeFlag.ConnectionState |
                        UccEventTypeFlag.NewCall |
                        UccEventTypeFlag.CallRemoved |
                        UccEventTypeFlag.CallStateChanged |
                        UccEventTypeFlag.CallIdChanged |
                        UccEventTypeFlag.RedialListChanged |
                        UccEventTypeFlag.ClientSettingsChanged |
                        UccEventTypeFlag.LineConfigChanged
                        ));

                    m_logger.Trace("Register resolver callback");
                    // The same name is passed with every calendar-state report.
                    m_uccContactResolverClient.RegisterResolverCallback("OutlookConnector");
                    
                    m_uccFunctionKeyRequestsClient = new UccFunctionKeyRequestsClient(m_binding, m_endpointAddress);
                    m_uccAddressbookRequestsClient = new UccAddressbookRequestsClient(m_binding, m_endpointAddress);

                    // Set before the remaining setup so later steps count as connected; any
                    // exception after this point resets it in the catch blocks.
                    m_connectedToUcClient = true;

                    var uiCulture = m_uccSoftPhoneClient.GetUiCulture();
                    m_logger.Trace("Client culture: {0}", uiCulture);
                    // Null or empty keeps the current culture; an invalid culture name throws
                    // inside the inner try, so only the culture change is skipped.
                    // CurrentUICulture changes only on the thread running Connect.
                    if (!string.IsNullOrEmpty(uiCulture))
                    {
                        AddinModule.CurrentInstance.Settings.UiCulture = uiCulture;
                        try
                        {
                            OutlookConnectorStrings.Culture = new System.Globalization.CultureInfo(uiCulture);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = OutlookConnectorStrings.Culture;
                            m_logger.Info("Change Culture: {0}", OutlookConnectorStrings.Culture.TwoLetterISOLanguageName);
                         }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("",ex);
                        }
                    }

                    // initial states
                    var connectionState = m_uccServerConnection.ConnectionState();
                    m_logger.Trace("Connection state: {0}", connectionState);
                    // Stores the state and raises ConnectionStateChanged, which can make
                    // IsConnected true from here on.
                    ReceiveConnectionState(connectionState);

                    // Load log level setting into the local process
                    var logLevel = m_uccSoftPhoneClient.GetLogLevel();
                    // Applies the client's log level to this process's NLog configuration; it is
                    // then persisted together with the archive-file count.
                    UccNlog.NLogConfigurator.SetLogLevel(logLevel);

                    var maxCountArchiveFiles = m_uccSoftPhoneClient.GetMaxCountArchiveFiles();
                    AddinModule.CurrentInstance.Settings.MaxCountArchiveFiles = maxCountArchiveFiles;

                    AddinModule.CurrentInstance.Settings.LogLevel = logLevel;
                    new SettingsStore().Store(AddinModule.CurrentInstance.Settings);

                    // Needed because OnPhoneNumberCacheInitialized skips the call when the cache
                    // finishes before the connection is signed in.
                    if (m_phoneNumberCache.IsInitialized)
                        m_uccContactResolverClient.ResolverReady(true);

                    // Reported as a change from Free, so the client starts from Outlook's current
                    // state after every connect.
                    m_uccContactResolverClient.OfficeCalendarStateChanged((UccOfficeCalendarState.Free), ConvertCalendarState(m_currentBusyStatus), "OutlookConnector");
                }
                catch (EndpointNotFoundException e)
                {
                    // The watcher reported a running client, but its endpoint did not answer; the
                    // next timer tick retries.
                    m_connectedToUcClient = false;
                    m_logger.Warn("Endpoint not found. Is UCC Client running?");
                    if (e.InnerException != null)
                    {
                        m_logger.WarnException("Inner exception", e.InnerException);
                    }
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("Connect failed", e);
                    m_connectedToUcClient = false;
                    if (e.InnerException != null)
                    {
                        m_logger.InfoException("Inner exception", e.InnerException);
                    }
                }
            }
        }

        internal List<UccLineConfigNumberRange> NumberRanges { get; private set; }

        /// <summary>
        /// Succeeds only if the event callback and then the resolver callback are both still
        /// registered; the second is asked only when the first passes. It writes
        /// m_connectedToUcClient itself and returns the same value, which the caller assigns again.
        /// </summary>
        private bool KeepAlive()
        {
            try
            {
                m_connectedToUcClient = m_uccServerConnection.IsCallbackRegistered();
            }
            catch (FaultException e)
            {
                m_logger.Error(string.Format("Connection to UCC Client lost. {0}", e.Message));
                m_connectedToUcClient = false;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Keep alive failed for connection callback", e);
                m_connectedToUcClient = false;
            }
            
            if (!m_connectedToUcClient)
                return false;

            try
            {
                m_connectedToUcClient = m_uccContactResolverClient.IsResolverCallbackRegistered();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Keep alive failed for resolver callback", e);
                m_connectedToUcClient = false;
            }

            return m_connectedToUcClient;
        }

        /// <summary>
        /// Example: right after Connect, if the server reports any state other than Signedin, this
        /// is false and every request method returns without calling the client.
        /// </summary>
        internal bool IsConnected()
        {
            return m_connectedToUcClient && m_connectionState == UccServerConnectionState.Signedin;
        }

        /// <summary>
        /// Returns immediately; the call runs later on the sequential queue in submission order,
        /// and its outcome is only logged.
        /// </summary>
        internal void PlaceCallAsync(string number)
        {
            EnqueueSequentialAction(()=> 
            {
                PlaceCall(number);
            },"PlaceCallAsync");
        }

        /// <summary>
        /// Up to three attempts, stopping at the first success: first on the current soft-phone
        /// proxy, second on a new soft-phone proxy, third after a full Connect, which swallows its
        /// own failures. After three failures the number is dropped with only log entries.
        /// </summary>
        private void PlaceCall(string number)
        {
            m_logger.Info("Place call to {0}", number);

            if (!IsConnected())
            {
                m_logger.Error("PlaceCall failed - not connected");
                return;
            }

            for (int index = 0; index < 3; index++)
            {
                try
                {
                    if (index == 1)
                    {
                        m_logger.Info("Create UccSoftPhoneClient");
                        m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);
                    }

                    if (index == 2)
                    {
                        m_logger.Warn("Communication error. Try reconnect");
                        Connect();
                    }

                    m_uccSoftPhoneClient.PlaceCallEx(number, UccPhoneNumberSource.ContactReader, true);
                    break;
                }
                catch (CommunicationException ce)
                {
                    // The first communication failure is logged only at trace level; it is treated
                    // as an expired channel that the next attempt rebuilds.
                    if (index == 0)
                    {
                        m_logger.Trace("WCF connection timed out. Reconnect interface.");
                    }
                    else
                    {
                        m_logger.ErrorException("AcceptCall threw an exception.", ce);
                    }

                    continue;
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("AcceptCall threw an exception.", e);
                    continue;
                }
            }
        }
        internal void EndCallAsync(string callId)
        {
            EnqueueSequentialAction(()=>
            {
                EndCall(callId);
            },"EndCallAsync");
        }
        /// <summary>
        /// Same three-attempt pattern as PlaceCall, but on the call-requests proxy.
        /// </summary>
        private void EndCall(string callId)
        {
            m_logger.Info("EndCall {0} ", callId);

            if (!IsConnected())
            {
                m_logger.Error("HangUpCall failed - not connected");
                return;
            }

            for (int index = 0; index < 3; index++)
            {
                try
                {
                    if (index == 1)
                    {
                        m_logger.Info("Create UccCallRequestsClient");
                        m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                    }

                    if (index == 2)
                    {
                        m_logger.Warn("Communication error. Try reconnect");
                        Connect();
                    }

                    m_uccCallRequestsClient.HangupCall(callId);
                    break;
                }
                catch (CommunicationException ce)
                {
                    if (index == 0)
                    {
                        m_logger.Trace("WCF connection timed out. Reconnect interface.");
                    }
                    else
                    {
                        m_logger.ErrorException("HangupCall threw an exception.", ce);
                    }

                    continue;
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("HangupCall threw an exception.", e);
                    continue;
                }
            }
        }

        internal void GetCallListAsync(int maxCount, bool showGroupCalls)
        {
            EnqueueSequentialAction(()=>
            {
                GetCallList(maxCount, showGroupCalls);
            },"GetCallListAsync");
        }

        /// <summary>
        /// Same three-attempt pattern on the call-list proxy. Each attempt sends a new GUID string
        /// with the request, and nothing is returned here; the method only starts the request.
        /// </summary>
        private void GetCallList(int maxCount, bool showGroupCalls)
        {
            m_logger.Info("GetCallList");

            if (!IsConnected())
            {
                m_logger.Trace("GetCallList failed - not connected");
                return;
            }

            for (int index = 0; index < 3; index++)
            {
                m_logger.Trace("Try {0}", index);
                try
                {
                    switch (index)
                    {
                        case 1:
                            m_logger.Info("Create UccCallListRequestsClient");
                            m_uccCallListRequestsClient = new UccCallListRequestsClient(m_binding, m_endpointAddress);
                            break;
                        case 2:
                            m_logger.Warn("Communication error. Try reconnect");
                            Connect();
                            break;
                    }

                    m_uccCallListRequestsClient.RequestCallProtocolAsync(maxCount, showGroupCalls, true, Guid.NewGuid().ToString());
                    break;
                }
                catch (CommunicationException ce)
                {
                    if (index == 0)
                    {
                        m_logger.Trace("WCF connection timed out. Reconnect interface.");
                    }
                    else
                    {
                        m_logger.ErrorException("GetCachedCallList threw an exception.", ce);
                    }

                    continue;
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("GetCachedCallList threw an exception.", e);
                    continue;
                }
            }
        }

        /// <summary>
        /// Callback entry point from the server; it only queues the event, so it returns without
        /// waiting, and handling is ordered with outgoing requests.
        /// </summary>
        public void OnUccEvent(UccEventBase uccEvent)
        {
            EnqueueSequentialAction(()=>
            {
                HandleUccEvent(uccEvent);
            },"OnUccEvent");
        }
        
        /// <summary>
        /// The first five cases use direct casts, which throw if the object doesn't match its event
        /// type; the others use as. Event types without a case, including KeepAlive apart from its
        /// trace line, have no further effect.
        /// </summary>
        private void HandleUccEvent(UccEventBase uccEvent)
        {
            switch (uccEvent.EventType)
            {
                case UccEventType.ConnectionState:
                    {
                        UccServerConnectionStateEvent e = (UccServerConnectionStateEvent)uccEvent;
                        ReceiveConnectionState(e.ConnectionState);
                        break;
                    }

                case UccEventType.NewCall:
                    {
                        UccNewCallEvent e = (UccNewCallEvent)uccEvent;
                        OnNewCall(e.CallEventParams);
                        break;
                    }

                case UccEventType.CallRemoved:
                    {
                        UccCallRemovedEvent e = (UccCallRemovedEvent)uccEvent;
                        OnCallRemoved(e.CallId);
                        break;
                    }

                case UccEventType.CallStateChanged:
                    {
                        UccCallStateChangedEvent e = (UccCallStateChangedEvent)uccEvent;
                        OnCallStateChanged(e.CallEventParams);
                        break;
                    }

                case UccEventType.CallIdChanged:
                    {
                        UccCallIdChangedEvent e = (UccCallIdChangedEvent)uccEvent;
                        OnCallIdChanged(e.OldCallId, e.NewCallId);
                        break;
                    }

                case UccEventType.CdrListChanged:
                    {
                        var e = uccEvent as UccCdrListChangedEvent;
                        // A null event object or an event without a new entry raises nothing.
                        if (e?.NewEntry == null)
                            break;

                        OnNewCdr(e.NewEntry);
                        break;
                    }

                case UccEventType.RedialListChanged:
                    {
                        var e = uccEvent as UccRedialListChangedEvent;
                        if (e == null)
                            break;

                        // ToList copies the entries into a new list for subscribers.
                        OnReceivedCallProtocol(e.CallListEntries.ToList());
                        break;
                    }

                case UccEventType.ClientSettingsChanged:
                    {
                        OnClientSettingsChanged();
                        break;
                    }
                case UccEventType.LineConfigChanged:
                    {
                        var e = uccEvent as UccLineConfigChangedEvent;
                        ReceiveLineConfigChanged(e);
                        break;
                    }
                case UccEventType.KeepAlive:
                    m_logger.Trace("KeepAlive PingBack");
                    break;
            }
        }

        /// <summary>
        /// Raises the event on every report, even when the state didn't change.
        /// </summary>
        private void ReceiveConnectionState(UccServerConnectionState connectionState)
        {
            m_logger.Info($"Connection state: {connectionState}");

            m_connectionState = connectionState;

            ConnectionStateChanged?.Invoke(connectionState == UccServerConnectionState.Signedin);
        }

        /// <summary>
        /// Replaces the dialling settings from the event. NumberRanges is rebuilt from a global
        /// configuration only; a non-global configuration or null ranges leave an empty list rather
        /// than null. Before the first event, NumberRanges is null.
        /// </summary>
        private void ReceiveLineConfigChanged(UccLineConfigChangedEvent lineConfigChangedEvent)
        {
            CountryCode = lineConfigChangedEvent.CountryCode;
            AreaCode = lineConfigChangedEvent.AreaCode;
            InternalNumberLength = lineConfigChangedEvent.InternalNumberLength;

            var numberRanges = new List<UccLineConfigNumberRange>();

            if (lineConfigChangedEvent.IsGlobalLineConfig)
            {
                if (lineConfigChangedEvent.NumberRanges != null)
                {
                    foreach (var range in lineConfigChangedEvent.NumberRanges)
                    {
                        numberRanges.Add(range);
                    }
                }
            }

            NumberRanges = numberRanges;

            OnLineConfigChanged();
        }
        
        private void OnLineConfigChanged()
        {
            LineConfigChanged?.Invoke();
        }

        /// <summary>
        /// Each forwarder raises its event through a null-conditional invoke, so nothing happens
        /// when there are no subscribers.
        /// </summary>
        private void OnNewCall(UccCall call)
        {
            m_logger.Info("");
            NewCall?.Invoke(call);
        }

        private void OnCallStateChanged(UccCall call)
        {
            m_logger.Info("");
            CallStateChanged?.Invoke(call);
        }


        private void OnCallRemoved(string callId)
        {
            m_logger.Info("");
            CallRemoved?.Invoke(callId);
        }

        private void OnCallIdChanged(string oldId, string newId)
        {
            m_logger.Info("");
            CallIdChanged?.Invoke(oldId, newId);
        }

        private void OnNewCdr(UccCallListEntry callListEntry)
        {
            m_logger.Info("");
            NewCdrEntry?.Invoke(callListEntry);
        }

        private void OnReceivedCallProtocol(List<UccCallListEntry> callListEntries)
        {
            m_logger.Info("");
            NewCdrEntries?.Invoke(callListEntries);
        }

        /// <summary>
        /// Finalizer path passes false; Dispose passes true and then suppresses finalization, so
        /// Close runs only once for a disposed instance.
        /// </summary>
        ~CallController()
        {
            m_logger.Info("~CallController");
            Close(false);
        }

        /// <summary>
        /// Hides the base Dispose with new, so only calls made through a CallController reference
        /// run this version. It disposes the base queue first, then the watcher, the connection and
        /// both timers.
        /// </summary>
        public new void Dispose()
        {
            m_logger.Info("");
            base.Dispose();
            m_watcher.Dispose();
            Close(true);
            m_keepAliveTimer.Dispose();
            m_checkBusyStatusTimer.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs on the queue thread with the same three-attempt pattern. It reloads the log level,
        /// archive-file count and UI culture, persists the settings, and raises
        /// ClientSettingsChanged only after a successful pass.
        /// </summary>
        private void OnClientSettingsChanged()
        {
            m_logger.Trace("");
            for (int index = 0; index < 3; index++)
            {
                try
                {
                    if (index == 1)
                    {
                        m_logger.Info("Create UccSoftPhoneClient");
                        m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);
                    }
                    if (index == 2)
                    {
                        m_logger.Warn("Communication error. Try reconnect");
                        Connect();
                    }

                    // Load log level setting into the local process
                    var logLevel = m_uccSoftPhoneClient.GetLogLevel();
                    NLogConfigurator.SetLogLevel(logLevel);
                    AddinModule.CurrentInstance.Settings.LogLevel = logLevel;
                    var maxCountArchiveFiles = m_uccSoftPhoneClient.GetMaxCountArchiveFiles();
                    AddinModule.CurrentInstance.Settings.MaxCountArchiveFiles = maxCountArchiveFiles;

                    var uiCulture = m_uccSoftPhoneClient.GetUiCulture();
                    m_logger.Trace("Client culture: {0}", uiCulture);
                    if (!string.IsNullOrEmpty(uiCulture))
                    {
                        AddinModule.CurrentInstance.Settings.UiCulture = uiCulture;
                        try
                        {
                            OutlookConnectorStrings.Culture = new System.Globalization.CultureInfo(uiCulture);
                            System.Threading.Thread.CurrentThread.CurrentUICulture = OutlookConnectorStrings.Culture;
                            m_logger.Info("Change Culture: {0}", OutlookConnectorStrings.Culture.TwoLetterISOLanguageName);
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("", ex);
                        }
                    }
                    new SettingsStore().Store(AddinModule.CurrentInstance.Settings);

                    ClientSettingsChanged?.Invoke();

                    break;
                }
                catch (CommunicationException ce)
                {
                    if (index == 0)
                    {
                        m_logger.Trace("WCF connection timed out. Reconnect interface.");
                    }
                    else
                    {
                        m_logger.ErrorException("GetLogLevel threw an exception.", ce);
                    }

                    continue;
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("GetLogLevel threw an exception.", e);
                    continue;
                }
            }
        }

        /// <summary>
        /// Answers resolver requests from the local phone-number cache without calling the client.
        /// </summary>
        public bool ResolveNumberToName(out string resolvedName, out UccResolvedContact resolvedContact,
            string number)
        {
            return m_phoneNumberCache.GetContactForNumber(number, null, out resolvedName, out resolvedContact, true);
        }

        public bool FindContactsByName(out UccResolvedContact[] resolvedContacts, string searchString)
        {
            return m_phoneNumberCache.GetContactsForSearchString(out resolvedContacts, searchString);
        }

        /// <summary>
        /// Reads the cache's own flag, not m_isResolverReady.
        /// </summary>
        public bool IsResolverReady()
        {
            return m_phoneNumberCache.IsInitialized;
        }

        /// <summary>
        /// Only busy and out-of-office get their own values; every other Outlook state, such as
        /// tentative, becomes Free.
        /// </summary>
        private UccOfficeCalendarState ConvertCalendarState(Office.OlBusyStatus olBusyStatus)
        {
            switch (olBusyStatus)
            {
                case Office.OlBusyStatus.olBusy:
                    return UccOfficeCalendarState.Busy;

                case Office.OlBusyStatus.olOutOfOffice:
                    return UccOfficeCalendarState.Oof;

                default:
                    return UccOfficeCalendarState.Free;
            }
        }

        /// <summary>
        /// Returns the state stored by the last calendar check, without a fresh Outlook lookup.
        /// </summary>
        public UccOfficeCalendarState GetOfficeCalendarState()
        {
            return ConvertCalendarState(m_currentBusyStatus);
        }

        /// <summary>
        /// Same three-attempt pattern on the function-key proxy. A null result or a null key list
        /// ends the loop with an empty list. On success it copies the keys, ends the server-side
        /// search by its id and returns. The outer catch swallows everything and returns whatever
        /// was collected.
        /// </summary>
        internal List<UccFunctionKey> SearchInBusyLampFieldsFunctionKeys(string searchString)
        {
            var result = new List<UccFunctionKey>();
            try
            {
                if (!this.IsConnected())
                {
                    m_logger.Trace("Search in BLFs failed - not connected");
                    return result; 
                }

                for (int index = 0; index < 3; index++)
                {
                    m_logger.Trace("Try {0}", index);
                    try
                    {
                        if (index == 1)
                        {
                            m_logger.Info("Create UccFunctionKeyRequestsClient");
                            m_uccFunctionKeyRequestsClient = new UccFunctionKeyRequestsClient(m_binding, m_endpointAddress);
                        }
                        else if (index == 2)
                        {
                            m_logger.Warn("Communication error. Try reconnect");
                            Connect();
                        }

                        var searchResult = m_uccFunctionKeyRequestsClient.SearchFunctionKeys(searchString, string.Empty, false);

                        if (searchResult == null)
                            break;
                        if (searchResult.FunctionKeys == null)
                            break;

                        foreach (var functionKey in searchResult.FunctionKeys)
                        {
                            result.Add(functionKey);
                        }

                        m_uccFunctionKeyRequestsClient.TerminateSearchRequest(searchResult.SearchId);

                        return result;
                    }
                    catch (CommunicationException ce)
                    {
                        if (index == 0)
                        {
                            m_logger.Trace("WCF connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            m_logger.ErrorException("SearchFunctionKeys threw an exception.", ce);
                        }
                    }
                    catch (Exception e)
                    {
                        m_logger.ErrorException("SearchFunctionKeys threw an exception.", e);
                    }
                }
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// Same three-attempt pattern on the address-book proxy; it converts summary rows into
        /// contacts with Outlook phone-type names and returns after the first call that doesn't
        /// throw, even if it finds no entries.
        /// </summary>
        internal List<Contact> SearchInAddressbook(string searchString)
        {
            var result = new List<Contact>();
            try
            {
                if (!this.IsConnected())
                {
                    m_logger.Trace("Search in addressbook failed - not connected");
                    return result;
                }

                for (int index = 0; index < 3; index++)
                {
                    m_logger.Trace("Try {0}", index);
                    try
                    {
                        if (index == 1)
                        {
                            m_logger.Info("Create UccFunctionKeyRequestsClient");
                            m_uccAddressbookRequestsClient = new UccAddressbookRequestsClient(m_binding, m_endpointAddress);
                        }
                        else if (index == 2)
                        {
                            m_logger.Warn("Communication error. Try reconnect");
                            Connect();
                        }

                        UccAddressbookAttribute[] attributes;
                        UccAddressbookEntrySummary[] entrySummaries;
                        m_uccAddressbookRequestsClient.GetSummaryTable(out attributes, out entrySummaries, string.Empty, searchString, 0, 50, "familyname", true);

                        if (entrySummaries != null)
                        {
                            foreach (var entrySummary in entrySummaries)
                            {
                                // Rows need at least one phone slot and at least two summary
                                // values; the values are read by position as family name, forename
                                // and an optional third value, company.
                                if (entrySummary.PhoneNumbers != null && entrySummary.PhoneNumbers.Length > 0 && entrySummary.SummaryValues.Length >= 2)
                                {
                                    string familyName = entrySummary.SummaryValues[0];
                                    string forename = entrySummary.SummaryValues[1];
                                    string company = string.Empty;
                                    if (entrySummary.SummaryValues.Length > 2)
                                    {
                                        company = entrySummary.SummaryValues[2];
                                    }
                                    
                                    var dispName = UccUtils.MakeDisplayName(forename, familyName, string.Empty, company);
                                    // Numbers are paired with attributes by position, and the
                                    // index advances even past empty numbers. Example: attributes
                                    // [PRIVATE, MOBILE] and numbers ["", "123"] skip the empty
                                    // one, and "123" takes MOBILE, becoming MobileTelephoneNumber.
                                    // Numbers beyond the attribute list get an empty type and fall
                                    // to business.
                                    int typeIndex = 0;

                                    bool hasPhone = false;
                                    List<ContactPhoneNumber> phoneNumbers = new List<ContactPhoneNumber>();

                                    // The internal number is listed first as a business number,
                                    // but it does not set hasPhone, so a row whose other numbers
                                    // are all empty is dropped anyway.
                                    if (!string.IsNullOrEmpty(entrySummary.InternalNumber))
                                    {
                                        phoneNumbers.Add(new ContactPhoneNumber
                                        {
                                            NumberValue = entrySummary.InternalNumber,
                                            NumberType = "BusinessTelephoneNumber"
                                        });
                                    }

                                    foreach (var number in entrySummary.PhoneNumbers)
                                    {
                                        string numberType = "";
                                        if (typeIndex < attributes.Length)
                                            numberType = attributes[typeIndex].DisplayKeyValue;
                                        typeIndex++;
                                        if (!string.IsNullOrEmpty(number))
                                        {
                                            hasPhone = true;
                                            //for list of available types see http://msdn.microsoft.com/en-us/library/aa514924.aspx#PRIVATE_PHONE_NUMBER
                                            var olType = string.Empty;
                                            // Maps the client's attribute keys to Outlook contact
                                            // property names; unknown keys default to the business
                                            // number.
                                            switch (numberType)
                                            {
                                                case "PRIVATE_PHONE_NUMBER":
                                                    olType = "HomeTelephoneNumber";
                                                    break;
                                                case "OFFICE_PHONE_NUMBER" :
                                                    olType = "BusinessTelephoneNumber";
                                                    break;
                                                case "MOBILE_PHONE_NUMBER":
                                                    olType = "MobileTelephoneNumber";
                                                    break;
                                                default:
                                                    olType = "BusinessTelephoneNumber";
                                                    break;
                                            }

                                            phoneNumbers.Add(new ContactPhoneNumber
                                            {
                                                NumberValue = number,
                                                NumberType = olType
                                            });
                                        }
                                    }

                                    if (hasPhone)
                                    {
                                        result.Add(new Contact
                                        {
                                            FirstName = forename,
                                            LastName = familyName,
                                            CompanyName = company,
                                            FullName = dispName,
                                            Numbers = phoneNumbers,
                                        });
                                    }
                                }
                            }
                        }
                        return result;
                    }
                    catch (CommunicationException ce)
                    {
                        if (index == 0)
                        {
                            m_logger.Trace("WCF connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            m_logger.ErrorException("GetSummaryTable threw an exception.", ce);
                        }
                    }
                    catch (Exception e)
                    {
                        m_logger.ErrorException("GetSummaryTable threw an exception.", e);
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion
    }
}
