/*
 * Models one TAPI line backed by a UC client connection. It keeps the line's calls in a dictionary
 * keyed by call id, turns TAPI requests (make, dial, answer, drop, hold, resume, transfer,
 * forward, digit generation) into requests on a CyterenConnector, and turns notifications such as
 * removal, id change and loss of service back into call state changes. Nearly every member locks
 * the Line instance itself with Monitor, which is reentrant, so request methods can call
 * ConnectToUcClient, AddCall, RemoveCall or the indexer while already holding the lock. Each
 * request first calls ConnectToUcClient, which creates and starts the connector on demand and,
 * when starting fails, drops it and resets all calls on a separate thread. Removal notifications
 * for calls the line did not end itself are only marked, and a one-second timer later reports
 * those calls disconnected and idle to TAPI. While the line is not open, lookups, additions,
 * removals, counters and events do nothing.
 */
namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Runtime;
    using NLog;
    using System.Runtime.InteropServices;
    using UccWrapper.UccServiceReference;
    using System.Runtime.CompilerServices;
    using Cyteren.Tsp.Telephony.TapiCyterenBroker;
    using System.ServiceModel.Description;
    using System.ServiceModel;
    using System.ServiceModel.Dispatcher;
    using UccWrapper.UccRegistryServiceReference;
    using System.Threading;
    using System.Timers;
    using System.Collections.Generic;

    using Microsoft.Win32;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Represents a TAPI line
    /// </summary>
    internal partial class Line : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// TAPI error codes used as the code of the TapiExceptions this class throws;
        /// LINEERR_OPERATIONFAILED comes from TapiConstants instead.
        /// </summary>
        private const int LINEERR_BADDEVICEID = unchecked((int)0x80000002);
        private const int LINEERR_DIALDIALTONE = unchecked((int)0x80000009);
        private const int LINEERR_INVALADDRESS = unchecked((int)0x80000010);
        private const int LINEERR_RESOURCEUNAVAIL = unchecked((int)0x8000004B);

        // Fields
        private static string s_LineNamePrefix = null;
        /// <summary>
        /// Both name parts, the prefix above and this separator, are cached for the whole type:
        /// null means not read yet, and the getters fill them from the registry on first use.
        /// </summary>
        private static string s_LineNameSeparator = null;
        private static Logger log = LogManager.GetLogger("Line");
        /// <summary>
        /// Driver-side handle given to the constructor and returned by Handle; it never changes
        /// afterwards.
        /// </summary>
        private IntPtr m_Handle;
        /// <summary>
        /// Set to zero in the constructor and passed as the line handle on every LineEventProc call
        /// made by FireEvent.
        /// </summary>
        private IntPtr m_TapiHandle;
        /// <summary>
        /// 0xFFFFFFFF means no device id assigned yet; InitLineDeviceId accepts exactly one
        /// assignment over that value.
        /// </summary>
        private uint m_DeviceId;
        /// <summary>
        /// Gates almost every operation: while false, the indexer returns null, AddCall and
        /// RemoveCall do nothing, the counters return 0, FireEvent sends nothing and
        /// ConnectToUcClient returns false.
        /// </summary>
        private bool m_Open;
        private string m_Name;
        /// <summary>
        /// Lock object shared through the constructor and taken around each call into the TAPI
        /// event procedure, so those calls are serialized independently of the line lock.
        /// </summary>
        private object m_CallbackMonitor;
        private uint m_PermanentId;
        /// <summary>
        /// Selects the per-user line name in the constructor when no explicit TapiLineName is
        /// given.
        /// </summary>
        private bool m_isMultilineTapi;
        /// <summary>
        /// One-second timer whose Elapsed handler does the delayed disconnect and idle signaling
        /// for calls removed by the server.
        /// </summary>
        private Timer m_signalIdleCallsTimer;

        // Wc/WinClient information that this line represents
        private UccClientInformation m_WcInfo;
        // TCP connection to the server
        private CyterenConnector m_CyterenConnector;

        // Call manager handles all calls on all lines of this provider
        private CallManager m_CallManager;
        // Client to speak to the RsAgent
        private RsTspClient m_RsTspClient;
        // Calls on this line
        private IDictionary<string, Call> m_Calls;

        /// <summary>
        /// Callback for m_signalIdleCallsTimer 
        /// to send idle signal to Tapi for calls that have been closed
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the sweep takes the same line lock as the
            // request and notification methods before reading m_Calls.
            Monitor.Enter(this);
            try
            {
                if (m_Calls == null)
                {
                    return;
                }
                foreach (Call curCall in m_Calls.Values)
                {
                    // A call qualifies only after ReceiveRemoveCall marked it WasRemoved, only
                    // once the call itself reports ShouldBeRemoved, and only once in total:
                    // SignaledIdle keeps later ticks from signaling it again. The call stays in
                    // m_Calls; this sweep never removes it.
                    if (curCall.WasRemoved && curCall.ShouldBeRemoved() && !curCall.SignaledIdle)
                    {
                        log.Info("Signal disconnected call {0}", curCall.Id);
                        // Disconnected goes out first with the hangup mode stored on the call,
                        // then Idle with mode 0, so TAPI sees the disconnect before the idle
                        // state.
                        curCall.SetState(CallState.Disconnected, curCall.HangupCallStateMode, true);
                        curCall.SetState(CallState.Idle, 0, true);
                        curCall.SignaledIdle = true;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Connects to the UC Client, if not already connected.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool ConnectToUcClient()
        {
            // The lock is held across creating and starting the connector, so two threads cannot
            // each create one for the same line.
            Monitor.Enter(this);
            try
            {
                // A closed line never connects and the method returns false, which the request
                // methods report as not connected to the UC Client.
                if (m_Open)
                {
                    // The connector is created on demand and kept; after DisconnectFromUcClient
                    // sets it to null, the next request creates a fresh one.
                    if (m_CyterenConnector == null)
                    {
                        log.Trace("Create new CyterenConnector");
                        m_CyterenConnector = new CyterenConnector(this);
                    } 

                    // Start is called on every request, also on an existing connector, and only
                    // its result decides whether the request may go on.
                    if (m_CyterenConnector.Start())
                    {
                        return true;
                    }
                    else
                    {
                        log.Trace("Could not start connector");
                        // A failed start drops the connector and resets all calls, so the next
                        // request begins with a new connector. Monitor is reentrant, so the nested
                        // lock in DisconnectFromUcClient does not block this thread, and the reset
                        // itself runs on another thread once this lock is released.
                        this.CommunicationFailure(true);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
            return false;
        }

        /// <summary>
        /// Destroys/releases the CyterenConnector
        /// </summary>
        private void DisconnectFromUcClient()
        {
            Monitor.Enter(this);
            try
            {
                // With no connector present nothing happens, so calling this twice in a row is
                // harmless.
                if (m_CyterenConnector != null)
                {
                    // Stop comes before Dispose, and the field is set to null afterwards so
                    // Connection and CanAnswerCalls see no connector until the next
                    // ConnectToUcClient.
                    m_CyterenConnector.Stop();

                    log.Trace("Release CyterenConnector");
                    m_CyterenConnector.Dispose();
                    m_CyterenConnector = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Hands the event parameters to the call found under callId. An unknown id, or any id
        /// while the line is closed, only writes a trace, because the indexer returns null in both
        /// cases.
        /// </summary>
        private void SetCallProperties(string callId, ref UccCall callEventParams)
        {
            Call curCall = this[callId];

            if (curCall != null)
            {
                curCall.SetProperties(ref callEventParams);
            }
            else
            {
                log.Trace("SetCallProperties: Could not find call with id {0}, probably already closed by TAPI.", callId);
            }
        }

        /// <summary>
        /// Rekeys a call when the UC side reports a new call id; it is reached from
        /// ReceiveCallIdChanged, which already holds the line lock.
        /// </summary>
        private void SetNewCallId(string oldCallId, string newCallId)
        {
            Call curCall = this[oldCallId];

            // The entry must leave the dictionary under the old key before SetUciCallId changes
            // the id, and it is re-added under whatever curCall.Id returns afterwards. Add throws
            // when another call already holds that id; ReceiveCallIdChanged catches and logs it.
            if (curCall != null)
            {
                // Remove the call with the old destination call id
                m_Calls.Remove(oldCallId);

                // Remember the new destination call id
                curCall.SetUciCallId(newCallId);

                // Add the call with the new destination call id
                m_Calls.Add(curCall.Id, curCall);
            }
            else
            {
                log.Trace("SetNewCallId: Could not find call with id {0}, probably already closed by TAPI.", oldCallId);
            }
        }

        /// <summary>
        /// Forwards a state change to the call under callId, passing state, mode and signalNewState
        /// to Call.SetState unchanged; a missing call only writes a trace.
        /// </summary>
        private void SetCallState(string callId, CallState state, uint callStateMode, [MarshalAs(UnmanagedType.U1)] bool signalNewState)
        {
            Call curCall = this[callId];

            if (curCall != null)
            {
                curCall.SetState(state, callStateMode, signalNewState);
            }
            else
            {
                log.Trace("SetCallState: Could not find call with id {0}, probably already closed by TAPI.", callId);
            }
        }

        /// <summary>
        /// Runs on its own thread, started by ResetCalls, and waits for the line lock before
        /// touching any call.
        /// </summary>
        private void ResetCallsTask()
        {
            Monitor.Enter(this);
            try
            {
                if (m_Calls == null)
                {
                    return;
                }
                // Only an open line signals TAPI: each call not yet Idle is reported Disconnected
                // with mode 0x00080000 and then Idle. A closed line skips the signals but is still
                // cleared below.
                if (m_Open)
                {
                    log.Trace("ResetCallsTask: Resetting {0} calls.", m_Calls.Count);
                    foreach (Call call in m_Calls.Values)
                    {
                        if (call.State != CallState.Idle)
                        {
                            call.SetState(CallState.Disconnected, 0x00080000, true);
                            call.SetState(CallState.Idle, 0, true);
                        }
                    }
                }
                // Clearing drops every call, signaled or not, so after a reset every lookup by id
                // returns null until new calls are added.
                m_Calls.Clear();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
  
        /// <summary>
        /// Starts ResetCallsTask on a new thread and returns at once. Callers such as UpdateWcInfo
        /// and the failure path of ConnectToUcClient still hold the line lock, so the reset runs
        /// only after they release it. If the thread cannot be created the error is logged and the
        /// calls stay as they are.
        /// </summary>
        private void ResetCalls()
        {
            Thread resetCallsThread = null;
            try
            {
                ThreadStart resetCallsStart = new ThreadStart(ResetCallsTask);
                resetCallsThread = new Thread(resetCallsStart);
                resetCallsThread.Start();
            }
            catch (Exception e)
            {
                log.WarnException("ResetCalls: Could not reset calls.", e);
            }
        }

        /// <summary>
        /// With false, as ConnectionLost passes, only a trace is written; with true the connector
        /// is stopped and released and all calls are reset.
        /// </summary>
        private void CommunicationFailure([MarshalAs(UnmanagedType.U1)] bool disconnectFromUcClient)
        {
            log.Trace("()");

            if (disconnectFromUcClient)
            {
                this.DisconnectFromUcClient();
                this.ResetCalls();
            }
        }

        // Properties
        #region Properties
        /// <summary>
        /// Returns the call handle
        /// </summary>
        [IndexerName("Calls")]
        private Call this[string callId]
        {
            // Returns null for an unknown id and for any id while the line is closed; TryGetValue
            // leaves call at null when the key is missing, and a null callId makes it throw
            // ArgumentNullException.
            get
            {
                Call call = null;

                Monitor.Enter(this);
                try
                {
                    call = null;
                    if (m_Open)
                    {
                        m_Calls.TryGetValue(callId, out call);
                    }
                    return call;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }
        #endregion

        /// <summary>
        /// Removes and unnecassary chars from the telephone numbers
        /// </summary>
        /// <param name="countryCode">Current country</param>
        /// <param name="number">Number to parse</param>
        /// <returns>Parsed number</returns>
        private static string ParseTelNumber(uint countryCode, string number)
        {
            // Checks a dial string and strips one leading T or P; countryCode is only logged.
            // Every failed check is rethrown by the catch below as LINEERR_OPERATIONFAILED with
            // the original exception inside, so callers never receive LINEERR_INVALADDRESS from
            // here.
            string full = null;
            string dial = null;
            string suffix = null;
            char[] invalidChars = null;
            Exception exception = null;

            try
            {
                log.Trace("ParseTelNumber: (countyCode={0}, number={1})", countryCode, number);

                full = "";
                suffix = number;

                // Throw errors when the number is not normal
                if (string.IsNullOrEmpty(number))
                {
                    throw new TapiException("Dialtone state not supported", LINEERR_INVALADDRESS);
                }
                // The test is case-sensitive: "12W34" is rejected, while "12w34" passes this
                // check.
                invalidChars = new char[] { 'W', '@', '$', '?' };
                if (number.IndexOfAny(invalidChars) != -1)
                {
                    throw new TapiException("Invalid characters in number", LINEERR_INVALADDRESS);
                }
                // A trailing semicolon fails, for example "0301234;".
                if (number.EndsWith(";", StringComparison.Ordinal))
                {
                    throw new TapiException("Dialing of partial numbers is not supported", LINEERR_INVALADDRESS);
                }

                // Construct new number string
                // Remove unneccessary 'T', 'P' characters
                if (number.StartsWith("T", StringComparison.Ordinal) || number.StartsWith("P", StringComparison.Ordinal))
                {
                    // Only the first character is dropped, and only an upper-case T or P:
                    // "T0301234" becomes "0301234", "TP1" becomes "P1", and "t1" stays "t1".
                    suffix = number.Remove(0, 1);
                }
                // full is always empty here, so dial ends up equal to suffix.
                dial = string.Format("{0}{1}", full, suffix);
            }
            catch (Exception e)
            {
                exception = e;
                log.InfoException("ParseTelNumber: Could not parse destination number.", exception);
                throw new TapiException("Could not parse destination number.", TapiConstants.LINEERR_OPERATIONFAILED, exception);
            }

            return dial;
        }

        /// <summary>
        /// Retrieves the line name prefix from the registry.
        /// </summary>
        private static string GetLineNamePrefix()
        {
            // The first caller reads the registry; every later call returns the cached value
            // without opening the key again.
            if (s_LineNamePrefix == null)
            {
                // The default is assigned first, so a missing key, a missing value or a read error
                // all leave "CYTEREN Line".
                s_LineNamePrefix = "CYTEREN Line";
                RegistryKey curKey = Registry.LocalMachine.OpenSubKey("Software\\CYTEREN\\TSP");
                if (curKey != null)
                {
                    try
                    {
                        // GetValue returns the default when the value is missing. A value that is
                        // not a string makes the cast throw, the exception is logged, and the
                        // default assigned above remains.
                        s_LineNamePrefix = (string)curKey.GetValue("LineNamePrefix", s_LineNamePrefix);
                    }
                    catch (Exception e)
                    {
                        log.DebugException("GetLineNamePrefix: Could not read LineNamePrefix from registry.", e);
                    }
                }
            }
            return s_LineNamePrefix;
        }

        /// <summary>
        /// Retrieves the line name separator from the registry.
        /// </summary>
        private static string GetLineNameSeparator()
        {
            // Same scheme as the prefix, with a single space as the default separator.
            if (s_LineNameSeparator == null)
            {
                s_LineNameSeparator = " ";
                RegistryKey curKey = Registry.LocalMachine.OpenSubKey("Software\\CYTEREN\\TSP");
                if (curKey != null)
                {
                    try
                    {
                        // An empty string stored in the registry is not null, so it is cached and
                        // prefix and user name are then joined with nothing between them.
                        s_LineNameSeparator = (string)curKey.GetValue("LineNameSeparator", s_LineNameSeparator);
                    }
                    catch (Exception e)
                    {
                        log.DebugException("GetLineNameSeparator: Could not read LineNameSeparator from registry.", e);
                    }
                }
            }
            return s_LineNameSeparator;
        }

        /// <summary>
        /// Handles line operations
        /// </summary>
        public Line(IntPtr lineHandle, UccClientInformation wcInfo, Object callbackMonitor, CallManager callManager, RsTspClient rsTspClient, [MarshalAs(UnmanagedType.U1)] bool isMultilineTapi)
        {
            // The line starts closed, because m_Open keeps its default false, and with no
            // connector; the connector is created on the first request.
            m_isMultilineTapi = isMultilineTapi;

            m_EventProc = IntPtr.Zero;
            m_TapiHandle = IntPtr.Zero;
            m_WcInfo = wcInfo;
            m_CallbackMonitor = callbackMonitor;
            m_Handle = lineHandle;
            // Marks the device id as unassigned, so InitLineDeviceId accepts one later assignment.
            m_DeviceId = 0xFFFFFFFF;
            // PermanentLineId is cast to uint once here; UpdateWcInfo stores new client info but
            // does not change this field or the line name.
            m_PermanentId = (uint)wcInfo.PermanentLineId;

            // An explicit TapiLineName wins. Otherwise a multi-line provider gets one name per
            // Windows user, for example prefix "CYTEREN Line" + " " + "user1" gives "CYTEREN
            // Line user1". A single-line provider uses the prefix alone.
            if (wcInfo.TapiLineName != null)
            {
                m_Name = wcInfo.TapiLineName;
            }
            else
            {
                if (m_isMultilineTapi && (wcInfo.WindowsUserName != null))
                {
                    m_Name = GetLineNamePrefix() + GetLineNameSeparator() + wcInfo.WindowsUserName.ToLower();
                }
                else
                {
                    m_Name = GetLineNamePrefix();
                }
            }
            m_CallManager = callManager;
            m_Calls = new Dictionary<string, Call>();
            m_RsTspClient = rsTspClient;
            // The timer is created with a 1000 ms interval but not started here; OnTimerElapsed is
            // attached so ticks do the delayed idle signaling.
            m_signalIdleCallsTimer = new Timer(1000);
            m_signalIdleCallsTimer.Elapsed += OnTimerElapsed;

            log.Trace("Line: Created {0} with lineHandle=0x{1:X8}", m_Name, lineHandle);
        }

        /// <summary>
        /// Called from Dispose(true); it takes the line lock so no request or notification runs
        /// while the fields are cleared.
        /// </summary>
        private void ReleaseResources()
        {
            // The timer is stopped before the fields it reads are cleared. A tick or reset still
            // queued finds m_Calls cleared and does nothing.
            Monitor.Enter(this);
            try
            {
                m_signalIdleCallsTimer.Enabled = false;
                m_signalIdleCallsTimer.Close();
                m_signalIdleCallsTimer = null;
                m_Calls = null;
                m_CallManager = null;

                if (m_CyterenConnector != null)
                {
                    m_CyterenConnector.Dispose();
                    m_CyterenConnector = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Handles an update of the associated WinClient information
        /// </summary>
        /// <param name="wcInfo">The WinClient information</param>
        /// <param name="clientStarted">True if client is started, false else</param>
        public void UpdateWcInfo(UccClientInformation wcInfo, [MarshalAs(UnmanagedType.U1)] bool clientStarted)
        {
            // The lock is held throughout, so no request can run between the disconnect, the swap
            // of the stored info and the reconnect.
            Monitor.Enter(this);
            try
            {
                // A stopped client always loses its connector and its calls, whether or not the
                // info changed.
                if (!clientStarted)
                {
                    this.DisconnectFromUcClient();
                    this.ResetCalls();
                }

                // CompareTo is called on the current values, so NamedPipe on the stored info must
                // not be null.
                if (m_WcInfo.NamedPipe.CompareTo(wcInfo.NamedPipe) != 0 ||
                    string.Compare(m_WcInfo.WindowsUserName, wcInfo.WindowsUserName) != 0 ||
                    m_WcInfo.PermanentLineId != wcInfo.PermanentLineId)
                {
                    // When the client runs and the pipe, user name or permanent line id changed,
                    // the old connection and its calls are dropped before the new info is stored,
                    // so the reconnect below creates a new connector. When the client is stopped
                    // that drop already happened above. string.Compare accepts null user names on
                    // either side.
                    if (clientStarted)
                    {
                        this.DisconnectFromUcClient();
                        this.ResetCalls();
                    }

                    // Other fields of wcInfo, such as TapiLineName, are stored only when one of
                    // the three compared values differs.
                    m_WcInfo = wcInfo;
                    log.Trace("Updated {0} for WinClient {1}", this.Name, wcInfo);
                }

                // Example: the same info with clientStarted true skips both drops and only calls
                // ConnectToUcClient, which starts the existing connector again; on a closed line
                // that call does nothing.
                if (clientStarted)
                {
                    this.ConnectToUcClient();
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Closes the line
        /// </summary>
        public void Close()
        {
            // After Close, m_Open is false, so lookups, AddCall, RemoveCall and the counters do
            // nothing and FireEvent stops sending events. The calls stay in m_Calls and no reset
            // is started.
            Monitor.Enter(this);
            try
            {
                log.Trace("LineClose() for {0}", this.Name);
                m_Open = false;
                m_EventProc = IntPtr.Zero;
                DisconnectFromUcClient();
                // The timer is only disabled, not released; ReleaseResources closes it.
                m_signalIdleCallsTimer.Enabled = false;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Fires an event on the line
        /// </summary>
        public void FireEvent(IntPtr tapiCallHandle, uint msg, uint param1, uint param2, uint param3)
        {
            // m_Open is read without the line lock. Request methods such as GenerateDigits call
            // this while holding the line lock, so the lock order is line lock first, then
            // callback monitor.
            if (m_Open)
            {
                Monitor.Enter(m_CallbackMonitor);
                try
                {
                    // The stored event procedure and TAPI line handle are passed together with the
                    // call handle and the message and its three parameters as given.
                    TapiMethods.LineEventProc(m_EventProc, m_TapiHandle, tapiCallHandle, msg, param1, param2, param3);
                }
                finally
                {
                    Monitor.Exit(m_CallbackMonitor);
                }
            }
        }

        /// <summary>
        /// Initializes the device id of the line
        /// </summary>
        /// <param name="deviceId">Device id</param>
        public void InitLineDeviceId(uint deviceId)
        {
            Monitor.Enter(this);
            try
            {
                // Only the first call assigns; any later call throws LINEERR_BADDEVICEID, even
                // with the same value. Example: InitLineDeviceId(3) followed by
                // InitLineDeviceId(3) throws on the second call.
                if (m_DeviceId == 0xFFFFFFFF)
                {
                    log.Trace("Setting device id of {0} to {1}", this.Name, deviceId);
                    this.m_DeviceId = deviceId;
                }
                else
                {
                    throw new TapiException(String.Format("Cannot change device id already set from {0} to {1} in {2}.", this.m_DeviceId, deviceId, this.Name), LINEERR_BADDEVICEID);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// A connection to the CyterenConnector has been lost.
        /// </summary>
        public void ConnectionLost()
        {
            log.Trace("()");

            // Do not disconnect from the UC Client, otherwise we would hang when called from the CyterenConnector.
            CommunicationFailure(false);
        }

        /// <summary>
        /// Returns the line handle to the TAPI
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return m_Handle;
            }
        }

        /// <summary>
        /// The device id
        /// </summary>
        public uint DeviceId
        {
            get
            {
                return m_DeviceId;
            }
        }

        /// <summary>
        /// The name of the line
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Returns the permanent id
        /// </summary>
        public uint PermanentId
        {
            get
            {
                return m_PermanentId;
            }
        }

        /// <summary>
        /// The WinClient info that this line is representing
        /// </summary>
        public UccClientInformation WcInfo
        {
            get
            {
                return m_WcInfo;
            }
        }

        /// <summary>
        /// Returns the CYTEREN connector
        /// </summary>
        public CyterenConnector Connection
        {
            get
            {
                // Null before the first request and after a disconnect, a failed start or
                // ReleaseResources.
                return m_CyterenConnector;
            }
        }

        /// <summary>
        /// Removes a call from the line
        /// </summary>
        /// <param name="call">Call to remove</param>
        public void RemoveCall(Call call)
        {
            Monitor.Enter(this);
            try
            {
                // Removing an id that is absent does nothing. The id used is the call's current
                // Id, which is why Dial removes a call before changing its id.
                if (m_Open)
                {
                    m_Calls.Remove(call.Id);
                    log.Trace("Line {0}. Removed call with id {1}. New call count: {2}", Name, call.Id, m_Calls.Count);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Adds a new call to the line
        /// </summary>
        /// <param name="call">The call to add</param>
        public void AddCall(Call call)
        {
            Monitor.Enter(this);
            try
            {
                // Dictionary.Add throws ArgumentException when a call with the same id is already
                // present, and that exception reaches the caller after finally releases the lock.
                // On a closed line the call is simply not added.
                if (m_Open)
                {
                    m_Calls.Add(call.Id, call);
                    log.Trace("Line {0}. Added call with id {1}. New call count: {2}", Name, call.Id, m_Calls.Count);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public virtual void ReceiveServiceState([MarshalAs(UnmanagedType.U1)] bool serviceState)
        {
            log.Trace("{0} for {1}", serviceState, this.Name);
            // Only a loss of service acts: all calls are reset on a separate thread. A true state
            // changes nothing here, and the connector stays as it is in both cases.
            if (!serviceState)
            {
                this.ResetCalls();
            }
        }
                                                   
        public virtual void ReceiveRemoveCall(string callId)
        {
            Call call = null;

            Monitor.Enter(this);
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Trace("ReceiveCallRemoved(id={0} for {1}", new object[] { callId, this.Name });
                }
                // The call is looked up but not removed from m_Calls here.
                call = this[callId];
                if (call != null)
                {
                    // Calls this line hung up, transferred or forwarded itself carry
                    // WasActiveHangup and go straight to Idle without a separate disconnect
                    // signal. Others are only marked, and OnTimerElapsed later signals
                    // Disconnected and Idle once the call reports ShouldBeRemoved.
                    if (call.WasActiveHangup)
                    {
                        call.SetState(CallState.Idle, 0, true);
                        // SignaledIdle keeps the timer sweep from signaling this call a second
                        // time.
                        call.SignaledIdle = true;
                    }
                    else
                    {
                        // Resolve next time the timer thread is called
                        call.WasRemoved = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the lookup or SetState is logged and swallowed, so the sender
                // of the notification never sees it.
                log.WarnException("ReceiveCallState: Error during signal processing.", e);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public virtual void ReceiveCallIdChanged(string oldCallId, string newCallId)
        {
            Monitor.Enter(this);
            try
            {
                if (log.IsDebugEnabled)
                {
                    log.Trace("ReceiveCallIdChanged: old id={0}, new id={1} for {2}", new object[] { oldCallId, newCallId, this.Name });
                }
                // The lock is already held, so the lookup, removal and re-adding inside
                // SetNewCallId form one critical section; a duplicate new id throws from
                // Dictionary.Add and is logged below.
                this.SetNewCallId(oldCallId, newCallId);
            }
            catch (Exception exception)
            {
                log.WarnException("ReceiveCallState: Error during signal processing.", exception);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        // Methods
        public void MakeCall(IntPtr tapiHandle, uint countryCode, string number, ref IntPtr callHandle)
        {
            string uniqueId = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("LineMakeCall(number={0}) for {1}", number, this.Name);

                // Check order is connection, then server availability, then number. The first two
                // throw LINEERR_RESOURCEUNAVAIL and a bad number LINEERR_OPERATIONFAILED; finally
                // releases the lock in every case.
                if (!ConnectToUcClient())
                {
                    throw new TapiException(string.Format("{0} failed to place call, not connected to UC Client", this.Name), LINEERR_RESOURCEUNAVAIL);
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    throw new TapiException(string.Format("{0} failed to place call, UC Client not connected to server", this.Name), LINEERR_RESOURCEUNAVAIL);
                }

                string parsedNumber = ParseTelNumber(countryCode, number);

                uniqueId = null;
                try
                {
                    // Any exception from PlaceCall is wrapped as LINEERR_RESOURCEUNAVAIL with the
                    // original kept as inner exception.
                    uniqueId = m_CyterenConnector.PlaceCall(parsedNumber);
                }
                catch (Exception exception)
                {
                    string msg = string.Format("{0} failed to place call", this.Name);
                    log.Info("MakeCall: " + msg + " due to exception: " + exception.Message);
                    throw new TapiException(msg, LINEERR_RESOURCEUNAVAIL, exception);
                }

                // Only a non-empty id leads to a call object; null and empty both end in
                // LINEERR_OPERATIONFAILED.
                if (uniqueId != null && (!string.IsNullOrEmpty(uniqueId)))
                {
                    // The call is created through the CallManager with the TAPI call handle and
                    // this line, marked as created by TAPI and moved to Proceeding before its
                    // driver handle is handed back through callHandle.
                    Call call = m_CallManager.CreateNewCall(uniqueId, CallOrigin.Outbound, tapiHandle, this);
                    call.WasCreatedByTapi = true;
                    call.SetState(CallState.Proceeding, 0, true);
                    IntPtr cHandle = call.Handle;
                    callHandle = cHandle;
                    log.Info("Success, create new call object for uci call id {0}. TAPI call handle: 0x{1:X8}, driver call handle: 0x{2:X8}", uniqueId, tapiHandle, callHandle);
                }
                else
                {
                    string msg = string.Format("{0} tried to place call without success.", Name);
                    log.Info("MakeCall: " + msg);
                    throw new TapiException(msg, TapiConstants.LINEERR_OPERATIONFAILED);
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Dials on an existing call in DialTone: the call keeps its object and TAPI handle but is
        /// given the id returned by PlaceCall.
        /// </summary>
        public void Dial(Call destinationCall, uint countryCode, string number)
        {
            string uniqueId = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("LineDial(number={0}) for {1}", number, this.Name);

                // The state check runs before the connection check, so a call in the wrong state
                // fails with LINEERR_DIALDIALTONE even when the client is not connected.
                if (destinationCall.State != CallState.DialTone)
                {
                    // Check for dialtone state
                    throw new TapiException(string.Format("{0} failed to dial, call is not in state dialtone", this.Name), LINEERR_DIALDIALTONE);
                }
                if (!ConnectToUcClient())
                {
                    throw new TapiException(string.Format("{0} failed to place call, not connected to UC Client", this.Name), LINEERR_RESOURCEUNAVAIL);
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    throw new TapiException(string.Format("{0} failed to place call, UC Client not connected to server", this.Name), LINEERR_RESOURCEUNAVAIL);
                }

                string parsedNumber = ParseTelNumber(countryCode, number);

                uniqueId = null;
                try
                {
                    uniqueId = m_CyterenConnector.PlaceCall(parsedNumber);
                }
                catch (Exception exception)
                {
                    string msg = string.Format("{0} failed to place call", this.Name);
                    log.Info("MakeCall: " + msg + " due to exception: " + exception.Message);
                    throw new TapiException(msg, LINEERR_RESOURCEUNAVAIL, exception);
                }

                // Only a null id counts as failure here and throws LINEERR_OPERATIONFAILED.
                if (uniqueId == null)
                {
                    string msg = string.Format("{0} tried to place call without success.", this.Name);
                    log.Info("MakeCall: " + msg);
                    throw new TapiException(msg, TapiConstants.LINEERR_OPERATIONFAILED);
                }
                // The call is removed under its old id before Id changes and re-added under the
                // new one; both helpers take the reentrant line lock and do nothing while the line
                // is closed.
                RemoveCall(destinationCall);
                destinationCall.Id = uniqueId;
                AddCall(destinationCall);
                destinationCall.SetState(CallState.Proceeding, 0, true);
                log.Info("Success, created new UCI call {0}.", uniqueId);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanAnswerCalls()
        {
            Monitor.Enter(this);
            try
            {
                // Reads only the existing connector and never connects; no connector, or an
                // exception from CanAcceptCalls, both give false.
                CyterenConnector connector = m_CyterenConnector;
                if (connector == null)
                {
                    return false;
                }
                return connector.CanAcceptCalls();
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
            return false;
        }

        /// <summary>
        /// Unlike MakeCall, every failure here is only logged and never thrown, so the caller gets
        /// no error from this method.
        /// </summary>
        public void AnswerCall(Call call)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("AnswerCall: {0}", this.Name);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to answer call, not connected to UC Client", this.Name));
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to answer call, UC Client not connected to server", this.Name));
                    return;
                }

                // Only Offering or Accepted calls are answered, and no local state change follows,
                // whatever AcceptCall returns.
                if ((call.State != CallState.Offering) && (call.State != CallState.Accepted))
                {
                    log.Trace("Call cannot be answered due to current call/line state.");

                }
                else
                {
                    try
                    {
                        if (!m_CyterenConnector.AcceptCall(call.Id))
                        {
                            log.Info("AnswerCall: {0} tried to answer call without success.", this.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("AnswerCall: {0} failed to answer call due to exception: {1}", this.Name, exception.Message));
                    }

                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void DropCall(Call call)
        {
            EndpointNotFoundException exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("DropCall: {0}", this.Name);

                // Without a connection the hangup cannot reach the server, so a call that is not
                // yet Idle is still reported Disconnected with normal mode and then Idle locally;
                // an Idle call is left alone.
                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to drop call, not connected to UC Client", this.Name));
                    // The line is disconnected from UC Client therefore set 'disconnected' here
                    if (call.State != CallState.Idle)
                    {
                        call.SetState(CallState.Disconnected, TapiConstants.LINEDISCONNECTMODE_NORMAL, true);
                        call.SetState(CallState.Idle, 0, true);
                    }
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to drop call, UC Client not connected to server", this.Name));
                    // The line is disconnected from UC Client therefore 'disconnected'
                    if (call.State != CallState.Idle)
                    {
                        call.SetState(CallState.Disconnected, TapiConstants.LINEDISCONNECTMODE_NORMAL, true);
                        call.SetState(CallState.Idle, 0, true);
                    }
                    return;
                }

                // The range test relies on the declared order of CallState: every state from
                // Offering up to, but not including, Disconnected can be dropped; any other state
                // only writes a trace.
                if (((call.State >= CallState.Offering) && (call.State < CallState.Disconnected)))
                {
                    try
                    {
                        // Set before the request, so a removal notification for this call takes
                        // the immediate idle path in ReceiveRemoveCall instead of waiting for the
                        // timer.
                        call.WasActiveHangup = true;
                        if (!m_CyterenConnector.HangupCall(call.Id))
                        {
                            log.Info("DropCall: {0} tried to drop call without success.", this.Name);
                        }

                        // The local disconnect and idle signals follow even when HangupCall
                        // returns false; they are skipped only when HangupCall throws.
                        if (call.State != CallState.Idle)
                        {
                            call.SetState(CallState.Disconnected, TapiConstants.LINEDISCONNECTMODE_NORMAL, true);
                            call.SetState(CallState.Idle, 0, true);
                        }
                    }
                    catch (EndpointNotFoundException endpointException)
                    {
                        // Only EndpointNotFoundException is caught here; any other exception
                        // leaves the method after finally releases the lock.
                        exception = endpointException;
                        log.Info(string.Format("DropCall: {0} failed to drop call due to exception: {1}", this.Name, exception.Message));
                    }
                    return;
                }
                else
                {
                    log.Trace("Call cannot be dropped due to current call/line state.");
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void HoldCall(Call call)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("HoldCall: {0}", this.Name);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to put call on hold, not connected to UC Client", this.Name));
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to put call on hold, UC Client not connected to server", this.Name));
                    return;
                }

                // Only a Connected call is put on hold; its local state is not changed here,
                // whatever HoldCall returns, and exceptions are only logged.
                if (call.State == CallState.Connected)
                {
                    try
                    {
                        if (!m_CyterenConnector.HoldCall(call.Id))
                        {
                            log.Info("HoldCall: {0} tried to put call on hold without success.", this.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("HoldCall: {0} failed to put call on hold due to exception: {1}", this.Name, exception.Message));
                    }
                }
                else
                {
                    log.Trace("Call cannot be put on hold due to current call/line state.");
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void ResumeCall(Call call)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("ResumeCall: {0}", this.Name);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to resume call, not connected to UC Client", this.Name));
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to resume call, UC Client not connected to server", this.Name));
                    return;
                }

                // Only an OnHold call is resumed, again without a local state change and with
                // exceptions only logged.
                if (call.State == CallState.OnHold)
                {

                    try
                    {
                        if (!m_CyterenConnector.ResumeCall(call.Id))
                        {
                            log.Info("ResumeCall: {0} tried to resume call without success.", this.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("ResumeCall: {0} failed to resume call due to exception: {1}", this.Name, exception.Message));
                    }


                }
                else
                {
                    log.Trace("Call cannot be resumed due to current call/line state.");
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void TransferCall(Call consultationCall, Call parkedCall)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("TransferCall: {0}", this.Name);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to transfer call, not connected to UC Client", this.Name));
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to transfer call, UC Client not connected to server", this.Name));
                    return;
                }

                // Requires the consultation call Connected and the parked call OnHold. Both are
                // flagged WasActiveHangup before the request, so their later removal notifications
                // set Idle at once.
                if (consultationCall.State == CallState.Connected && parkedCall.State == CallState.OnHold)
                {
                    try
                    {
                        consultationCall.WasActiveHangup = true;
                        parkedCall.WasActiveHangup = true;

                        // The consultation call id goes first and the parked call id second.
                        if (!m_CyterenConnector.TransferCall(consultationCall.Id, parkedCall.Id))
                        {
                            log.Info("TransferCall: {0} tried to transfer call without success.", this.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("TransferCall: {0} failed to resume call due to exception: {1}", this.Name, exception.Message));
                    }

                }
                else
                {
                    log.Trace("Call cannot be transferred due to current call/line state.");
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Sends the request through the connector's ForwardCall for a Connected call. Unlike
        /// ForwardCall below it does not set WasActiveHangup, so a later removal of this call goes
        /// through the timer path.
        /// </summary>
        public void PlaceConsultationCall(Call call, string destination)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("PlaceConsultationCall: {0}, destination {1}", this.Name, destination);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to place consultation call, not connected to UC Client", this.Name));
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to place consultation call, UC Client not connected to server", this.Name));
                    return;
                }

                if (call.State == CallState.Connected)
                {
                    try
                    {
                        if (!m_CyterenConnector.ForwardCall(call.Id, destination))
                        {
                            log.Info("ForwardCall: {0} tried to forward call without success.", this.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("ForwardCall: {0} failed to forward call due to exception: {1}", this.Name, exception.Message));
                    }
                }
                else
                {
                    log.Trace("Call cannot be transferred via consultation call, due to current call/line state.");
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void ForwardCall(Call call, string destination)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("ForwardCall: {0}", this.Name);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to forward call, not connected to UC Client", this.Name));
                    return;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to forward call, UC Client not connected to server", this.Name));
                    return;
                }

                // Accepted, Offering and Connected calls can be forwarded; any other state only
                // writes a trace.
                if ((call.State != CallState.Accepted) && ((call.State != CallState.Offering) && (call.State != CallState.Connected)))
                {
                    log.Trace("Call cannot be forwarded due to current call/line state.");

                }
                else
                {
                    try
                    {

                        // Flagged before the request, so the removal notification for the
                        // forwarded call sets Idle at once.
                        call.WasActiveHangup = true;
                        if (!m_CyterenConnector.ForwardCall(call.Id, destination))
                        {
                            log.Info("ForwardCall: {0} tried to forward call without success.", this.Name);
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("ForwardCall: {0} failed to forward call due to exception: {1}", this.Name, exception.Message));
                    }

                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Generates a DTMF
        /// </summary>
        /// <param name="call">Call receiving the DTMF event</param>
        /// <param name="param1">Reserved for TAPI</param>
        /// <param name="digits">DTMF digit</param>
        /// <returns>0 on success, otherwise a TAPI error code
        /// </returns>
        public unsafe int GenerateDigits(Call call, uint param1, string digits)
        {
            Exception exception = null;

            Monitor.Enter(this);
            try
            {
                log.Trace("GenerateDigits: {0}", this.Name);

                if (!ConnectToUcClient())
                {
                    log.Info(string.Format("{0} failed to generate digits, not connected to UC Client", this.Name));
                    return TapiConstants.LINEERR_OPERATIONFAILED;
                }
                if (!m_CyterenConnector.ServiceAvailable)
                {
                    log.Info(string.Format("{0} failed to generate digits, UC Client not connected to server", this.Name));
                    return TapiConstants.LINEERR_OPERATIONFAILED;
                }

                // Returns 0 only when a Connected call accepted the DTMF; every other path,
                // including a false result and an exception, ends with LINEERR_OPERATIONFAILED.
                if (call.State == CallState.Connected)
                {
                    try
                    {
                        if (!m_CyterenConnector.PlayDtmf(call.Id, digits))
                        {
                            log.Info("ForwardCall: {0} tried to play DTMF without success.", this.Name);
                        }
                        else
                        {
                            // On success TAPI is told that generation finished: LINE_GENERATE with
                            // LINEGENERATETERM_DONE, param1 handed back unchanged as the second
                            // parameter, and the current tick count as the third. FireEvent runs
                            // while the line lock is held and takes the callback monitor inside
                            // it.
                            FireEvent(call.TapiHandle, TapiConstants.LINE_GENERATE, TapiConstants.LINEGENERATETERM_DONE, param1, TapiMethods.GetTickCount());

                            return 0; // interpreted as success by the TAPI
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        log.Info(string.Format("ForwardCall: {0} failed to play DTMF due to exception: {1}", this.Name, exception.Message));
                    }
                }
                else
                {
                    log.Trace("DTMF cannot be played due to current call/line state.");
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
            return TapiConstants.LINEERR_OPERATIONFAILED;
        }

        public uint GetNumActiveCalls()
        {
            Monitor.Enter(this);
            try
            {
                if (m_Open)
                {
                    uint activeCount = 0;
                    foreach (Call call in m_Calls.Values)
                    {
                        // Idle, OnHold and the two pending-hold states are skipped, and every
                        // other state counts. Example: calls in Connected, Proceeding, OnHold and
                        // Idle give 2.
                        switch (call.State)
                        {
                            case CallState.Idle:
                            case CallState.OnHold:
                            case CallState.OnHoldPendConf:
                            case CallState.OnHoldPendTransfer:
                                continue;
                        }
                        activeCount++;
                    }
                    return activeCount;
                }
                else
                {
                    return 0;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public uint GetNumCallsOnHold()
        {

            Monitor.Enter(this);
            try
            {
                if (m_Open)
                {
                    uint onHoldCount = 0;
                    foreach (Call call in m_Calls.Values)
                    {

                        // Only plain OnHold counts; the pending states are counted by
                        // GetNumCallsOnHoldPending, so the three counters together cover every
                        // call that is not Idle.
                        if (call.State == CallState.OnHold)
                        {
                            onHoldCount++;
                        }


                    }
                    return onHoldCount;
                }
                else
                {
                    return 0;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public uint GetNumCallsOnHoldPending()
        {

            Monitor.Enter(this);
            try
            {
                if (m_Open)
                {
                    uint onHoldPendingCount = 0;
                    foreach (Call call in m_Calls.Values)
                    {
                        // Example: one call in OnHoldPendConf and one in OnHoldPendTransfer give
                        // 2; OnHold itself is not counted here.
                        switch (call.State)
                        {
                            case CallState.OnHoldPendConf:
                            case CallState.OnHoldPendTransfer:
                                onHoldPendingCount++;
                                break;
                        }
                    }
                    return onHoldPendingCount;
                }
                else
                {
                    return 0;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With false nothing is released; the timer, calls and connector are handled only on
            // the true path.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        /// <summary>
        /// Releases all resources of the line
        /// </summary>
        public void Dispose()
        {
            // Releases the timer, the calls and the connector through ReleaseResources; m_Open is
            // not changed here, and closing the line is left to Close.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
