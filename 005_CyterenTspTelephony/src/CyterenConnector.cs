/*
 * Keeps a per-line WCF connection to a UCC server alive and passes telephony requests (place,
 * accept, hang up, hold, resume, transfer, forward, consultation call, DTMF) through it. Start
 * calls Connect and arms a one-minute timer. Each tick probes the callback registration through
 * KeepAlive; if a flagged connection fails the probe, the tick notifies the owning Line and then
 * calls Connect again. Stop halts the timer and drops all three client references. Each public
 * request method holds the instance lock and makes up to three attempts: the current client, then
 * a newly built client on the same binding and endpoint, then a full Stop and Start before the
 * last call. ServiceAvailable needs both the attachment flag and the Connected state, and Dispose
 * just runs Stop.
 */
using System;
using System.ServiceModel;
using System.Timers;
using UccWrapper.UccServiceReference;

namespace Cyteren.Tsp.Telephony
{
    internal partial class CyterenConnector : MarshalByRefObject, UccServerConnectionCallback, IDisposable
    {
        /// <summary>
        /// One static logger under a fixed name is shared by every connector, so per-line messages
        /// carry m_Line.Name in their text to tell lines apart.
        /// </summary>
        private readonly static NLog.Logger log = NLog.LogManager.GetLogger("CyterenConnector");

        /// <summary>
        /// Callback interface status
        /// </summary>
        private bool m_connectedToUcClient;

        /// <summary>
        /// Current state of the callback interface
        /// </summary>
        private UccServerConnectionState m_connectionState;

        /// <summary>
        /// Interface connecting to the server
        /// </summary>
        private UccServerConnectionClient m_uccServerConnection;

        /// <summary>
        /// Client interface for call requests
        /// </summary>
        private UccCallRequestsClient m_uccCallRequestsClient;

        /// <summary>
        /// Tapi Client interface
        /// </summary>
        private UccSoftPhoneClient m_uccSoftPhoneClient;

        /// <summary>
        /// Network binding configuration
        /// </summary>
        private System.ServiceModel.NetTcpBinding m_binding;

        /// <summary>
        /// Network endpoint configuration
        /// </summary>
        private System.ServiceModel.EndpointAddress m_endpointAddress;

        /// <summary>
        /// Timer for automatic reconnection attempts
        /// </summary>
        private Timer m_ReconnectTimer;

        // Parent for this object
        private Line m_Line;
        private int m_failedAttempts = 0;

        /// <summary>
        /// Runs on a thread-pool thread once per timer interval. The Line's monitor is taken before
        /// this instance's monitor. A flagged connection that passes KeepAlive ends the tick. A
        /// flagged connection that fails is reported through ConnectionLost and then falls through
        /// to Connect. An unflagged connector goes straight to Connect, so reconnect attempts
        /// repeat every minute until a tick finds the flag set and the probe succeeds.
        /// </summary>
        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {

            lock (m_Line)
            {
                lock (this)
                {
                    if (m_connectedToUcClient)
                    {
                        // KeepAlive both updates and returns the flag, so after this line the
                        // field holds the latest probe result.
                        m_connectedToUcClient = KeepAlive();

                        if (m_connectedToUcClient)
                        {
                            return;
                        }

                        log.Info("KeepAlive: Connection to WCF service has been lost.");
                        // The flag is already false here, so while it stays false later ticks skip
                        // this block and only retry Connect; ConnectionLost is therefore reported
                        // once per lost connection.
                        m_Line.ConnectionLost();
                    }

                    log.Info("Try re-connect");
                    Connect();
                }

            }
        }

        /// <summary>
        /// Resets the flag and state first, then drops the request and soft-phone clients,
        /// unregisters the callback on the server connection and clears the server connection,
        /// endpoint and binding. Because the status is cleared before the remote call, IsConnected
        /// and Attached already report false even if UnRegisterCallback throws.
        /// </summary>
        private void Disconnect()
        {
            lock (this)
            {
                log.Trace("Destroy connector for {0}", m_Line.Name);
                m_connectedToUcClient = false;
                m_connectionState = UccServerConnectionState.Disconnected;

                log.Trace("CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);
                m_uccCallRequestsClient = null;
                m_uccSoftPhoneClient = null;

                // Copied to a local so the null check and the call act on the same reference.
                UccServerConnectionClient uccServerConnection = m_uccServerConnection;
                if (uccServerConnection != null)
                {
                    // If this throws, the exception leaves the method before the server
                    // connection, endpoint and binding are cleared; Stop catches and logs it.
                    uccServerConnection.UnRegisterCallback();
                }
                m_uccServerConnection = null;
                m_endpointAddress = null;
                m_binding = null;
            }
        }


        /// <summary>
        /// Asks the server through IsCallbackRegistered whether this connector's callback is still
        /// registered and stores the answer in the flag. A timeout or any other exception counts as
        /// not attached and is logged at Info rather than rethrown. With no server connection, the
        /// flag is forced false, which makes the next timer tick call Connect. Returns the flag as
        /// this call left it.
        /// </summary>
        private Boolean KeepAlive()
        {

            Exception ex = null;
            TimeoutException timeoutException = null;

            lock (this)
            {
                try
                {
                    if (m_uccServerConnection != null)
                    {
                        // Timing starts before the call, and both handlers swallow their
                        // exception, so the measured span covers failed probes as well as
                        // successful ones.
                        DateTime probeStart = DateTime.Now;
                        try
                        {
                            m_connectedToUcClient = m_uccServerConnection.IsCallbackRegistered();
                        }
                        catch (TimeoutException ex1)
                        {
                            // Timeouts are caught ahead of the general handler only to get their
                            // own log text; both paths leave the flag false.
                            timeoutException = ex1;
                            m_connectedToUcClient = false;
                            log.InfoException("KeepAlive: Timeout", timeoutException);

                        }
                        catch (Exception ex1)
                        {
                            ex = ex1;
                            m_connectedToUcClient = false;
                            log.InfoException("KeepAlive: Connection to WCF service has been reset.", ex);

                        }
                        DateTime probeEnd = DateTime.Now;
                        var diff = probeEnd - probeStart;
                        double duration = diff.TotalMilliseconds;
                        // Only slow probes are traced. For example, a probe taking 750 ms logs
                        // "Duration: 750 ms", while one taking 400 ms logs nothing.
                        if (duration > 500)
                        {
                            log.Trace("Duration: {0} ms", duration);
                        }
                    }
                    else
                    {

                        log.Trace("No interface");

                        m_connectedToUcClient = false; // Enforce restart

                    }
                }
                catch (Exception ex1)
                {
                    // Catches failures outside the probe call itself, with the same outcome: the
                    // flag is false and the error is logged at Info.
                    ex = ex1;
                    m_connectedToUcClient = false;
                    log.InfoException("KeepAlive: Connection to WCF service has been reset.", ex);
                }
            }
            return m_connectedToUcClient;
        }


        /// <summary>
        /// Checks if this connector is available for service requests.
        /// </summary>
        /// <returns>true, if this instance can handle WCF requests.</returns>
        private Boolean IsConnected()
        {
            // Both must hold: the flag set by probing or connecting, and the state Connected. The
            // constructor and Disconnect reset the state to Disconnected, so this stays false
            // after Stop until the state is set to Connected again.
            return m_connectedToUcClient && (UccServerConnectionState.Connected == m_connectionState);
        }

        /// <summary>
        /// Starts periodic connectivity attempts.
        /// </summary>
        private void StartReconnectTimer()
        {
            // Only one timer exists per connector, so repeated Start calls reuse the running timer
            // instead of attaching another Elapsed handler.
            if (m_ReconnectTimer == null)
            {
                log.Trace("StartReconnectTimer: Activating reconnect timer.");

                m_ReconnectTimer = new Timer();

                // 60 * 1000 gives 60 000 ms, so OnTimerElapsed runs once a minute.
                // System.Timers.Timer repeats by default (AutoReset is true), so ticks continue
                // until StopReconnectTimer.
                m_ReconnectTimer.Interval = 60 * 1000; // Milliseconds
                m_ReconnectTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
                // Setting Enabled starts the countdown; the first tick comes a full interval after
                // Start, not immediately.
                m_ReconnectTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Stops periodic connectivity attempts.
        /// </summary>
        private void StopReconnectTimer()
        {
            if (m_ReconnectTimer != null)
            {
                log.Trace("StopReconnectTimer: Deactivating reconnect timer.");

                // Disabling before Close stops further scheduling. Nulling the field lets a later
                // Start build and wire a fresh timer.
                m_ReconnectTimer.Enabled = false;
                m_ReconnectTimer.Close();
                m_ReconnectTimer = null;
            }
        }

        /// <summary>
        /// Initializes a new CyterenConnector.
        /// </summary>
        public CyterenConnector(Line line)
        {
            // No connection is made here; every field starts in the disconnected state, and Start
            // must be called to connect and arm the timer.
            m_connectedToUcClient = false;

            // The lock on the type object serialises construction across all connectors, not just
            // this instance.
            lock(typeof(CyterenConnector))
            {
                m_Line = line;
                m_binding = null;
                m_endpointAddress = null;
                m_uccServerConnection = null;
                m_uccCallRequestsClient = null;
                m_uccSoftPhoneClient = null;
                m_connectedToUcClient = false;
                m_connectionState = UccServerConnectionState.Disconnected;
                // line must not be null: its Name is read for this message, so a null line throws
                // NullReferenceException after m_Line is assigned.
                log.Trace("CyterenConnector: Created new instance for {0}", line.Name);
            }
        }


        private void DisposeManaged()
        {
            // Managed cleanup is exactly Stop: the timer is closed and all client references are
            // released, with any failure logged and swallowed.
            Stop();
        }

       
        /// <summary>
        /// Returns true at once if the flag is already set, otherwise the result of Connect. The
        /// request methods call this during a retry while already holding the instance lock.
        /// Monitor locks are re-entrant, so that nested call does not block.
        /// </summary>
        public Boolean Start()
        {
            lock (this)
            {
                log.Trace("Start connector for {0}", m_Line.Name);
                Boolean result = false;
                if (m_connectedToUcClient)
                {
                    result = true;
                    log.Trace("Start: Connector for {0} already started.", m_Line.Name);
                }
                else
                {
                    result = Connect();
                    if (result)
                    {
                        log.Trace("Start: Connector for {0} successfully started.", m_Line.Name);
                    }
                    else
                    {
                        log.Trace("Start: Connector for {0} not started.", m_Line.Name);
                    }
                }
                // The timer is armed whether or not Connect succeeded, so a failed Start still
                // gets a reconnect attempt every minute from OnTimerElapsed.
                StartReconnectTimer();
                return result;
            }
        }


        /// <summary>
        /// Turns the timer off before releasing the clients. Any exception is logged at Info and
        /// swallowed, so callers such as Dispose and the retry loops never see a failure from Stop.
        /// </summary>
        public void Stop()
        {
            Exception ex = null;
            lock (this)
            {
                try
                {
                    log.Trace("Stop connector for {0}", m_Line.Name);
                   
                        StopReconnectTimer();
                    
                    Disconnect();
                    log.Trace("Connector for {0} successfully stopped.", m_Line.Name);
                }
                catch (Exception ex1)
                {
                    ex = ex1;
                    log.InfoException(string.Format("Stop: Failure while stopping connector for {0}.", this.m_Line.Name), ex);
                }

            }
        }


        /// <summary>
        /// Gets the current status of the server connection.
        /// </summary>
        public Boolean ServiceAvailable
        {
            get
            {
                return IsConnected();
            }
        }

        /// <summary>
        /// Gets the status of the callback interface. If this function returns true,
        /// periodic connectivity attempts are deactivated, as it is assumed that the PBX
        /// will come to us eventually.
        /// </summary>
        public Boolean Attached
        {
            get
            {
                // Returns only the flag, without the Connected-state check that ServiceAvailable
                // adds, so Attached can be true while ServiceAvailable is false.
                return m_connectedToUcClient;
            }
        }

        /// <summary>
        /// Returns the string from PlaceCallEx on success, or null after three failed attempts.
        /// Attempt 0 uses the current soft-phone client. Attempt 1 replaces it with a new client on
        /// the same binding and endpoint. Attempt 2 runs Stop then Start and calls through whatever
        /// soft-phone client is set afterwards; if none is set, the call throws and is handled like
        /// any other failure.
        /// </summary>
        public string PlaceCall(string number)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            string result = null;
            // The whole retry sequence runs under the instance lock, so concurrent requests on one
            // connector wait for each other, and the Stop and Start inside it re-enter this same
            // lock.
            lock (this)
            {
                log.Trace("PlaceCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                // Each pass escalates the recovery step, and a successful call returns from inside
                // the loop, so later passes run only after a failure.
                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            // Built from the current binding and endpoint, which are null once
                            // Disconnect has run.
                            m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            // Stop halts the timer and clears the flag and state. Start then calls
                            // Connect only because the flag is now false, and it re-arms the
                            // timer.
                            Stop();
                            Start();
                        }

                        result = m_uccSoftPhoneClient.PlaceCallEx(number, UccPhoneNumberSource.System, false);
                        return result;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        // A communication failure on the first pass is traced only, since the
                        // later passes may recover; failures on later passes are logged as errors.
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("PlaceCall threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Other exceptions are logged as errors but still go on to the next pass
                        // rather than ending the loop.
                        ex = ex1;
                        log.ErrorException("PlaceCall threw an exception.", ex);
                    }
                }
            }
            // Reached only after all three passes failed; result was never assigned, so this
            // returns null.
            return result;

        }

        /// <summary>
        /// Same three-step retry as PlaceCall, but through the call-requests client. Attempt 1
        /// rebuilds only that client and leaves the soft-phone client as it is. Returns true on the
        /// first pass whose call does not throw and false after three failures.
        /// </summary>
        public Boolean HangupCall(string callId)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("HangupCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }

                        m_uccCallRequestsClient.HangupCall(callId);

                        return true;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("HangupCall threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("HangupCall threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Uses the soft-phone client with the same retry sequence. True only means AcceptCall
        /// completed without an exception on one of the three passes.
        /// </summary>
        public Boolean AcceptCall(string callId)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("AcceptCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);

                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }


                        m_uccSoftPhoneClient.AcceptCall(callId);

                        return true;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("AcceptCall threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("AcceptCall threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Unlike the other request methods, it writes no entry trace and checks IsConnected before
        /// each remote call. When the connector is not connected, it returns false on the first
        /// pass without calling the client or retrying. The retry sequence runs only when the
        /// remote CanAcceptCalls throws, and three such failures give false.
        /// </summary>
        public Boolean CanAcceptCalls()
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            Boolean result = false;
            lock (this)
            {
                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }


                        // For example, with the flag true but the state Disconnected, this returns
                        // false at once with no remote call.
                        if (IsConnected())
                        {
                            result = m_uccSoftPhoneClient.CanAcceptCalls();
                        }
                        else
                        {
                            result = false;
                        }
                        return result;

                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("CanAcceptCalls threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("CanAcceptCalls threw an exception.", ex);
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Passes callId to Hold on the call-requests client with the usual three passes; errors
        /// are logged with the text "Hold". Returns true on success and false after three failures.
        /// </summary>
        public Boolean HoldCall(string callId)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("HoldCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);

                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }


                        m_uccCallRequestsClient.Hold(callId);

                        return true;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("Hold threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("Hold threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Same pattern for Resume on the call-requests client: true once the call completes
        /// without throwing, false after three failures.
        /// </summary>
        public Boolean ResumeCall(string callId)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("ResumeCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }


                        m_uccCallRequestsClient.Resume(callId, "");

                        return true;
                    }
                    catch (CommunicationException comEx)
                    {
                        communicationErrorException = comEx;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("Resume threw an exception.", comEx);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("Resume threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Passes both identifiers to Transfer in the order received. The nested else-if picks the
        /// same steps as the chains in the other methods: pass 1 rebuilds the call-requests client,
        /// and pass 2 restarts the connector.
        /// </summary>
        public Boolean TransferCall(string callId, string callOnHold)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("TransferCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                        }
                        else
                        {
                            if (i == 2)
                            {
                                log.Warn("Communication error. Try reconnect");
                                Stop();
                                Start();
                            }
                        }
                        m_uccCallRequestsClient.Transfer(callId, callOnHold);

                        return true;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("Transfer threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("Transfer threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Same three-pass pattern, passing callId and destination unchanged to Forward on the
        /// call-requests client.
        /// </summary>
        public Boolean ForwardCall(string callId, string destination)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("ForwardCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }
                        m_uccCallRequestsClient.Forward(callId, destination);

                        return true;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("Forward threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("Forward threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Returns the string from PlaceConsultationCallEx, or null after three failures. The
        /// argument order differs from this method's: destination goes first and callId second.
        /// Errors are logged with the PlaceCall message text, so log entries from the two methods
        /// look alike.
        /// </summary>
        public string PlaceConsultationCall(string callId, string destination)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            string result = null;

            lock (this)
            {
                log.Trace("PlaceConsultationCall on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }

                        result = m_uccSoftPhoneClient.PlaceConsultationCallEx(destination, callId, UccPhoneNumberSource.System);
                        return result;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("PlaceCall threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("PlaceCall threw an exception.", ex);
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// Sends the digits string unchanged to PlayDtmf on the call-requests client, with the
        /// usual three passes; returns true on success and false otherwise.
        /// </summary>
        public Boolean PlayDtmf(string callId, string digits)
        {
            CommunicationException communicationErrorException = null;
            Exception ex = null;
            lock (this)
            {
                log.Trace("PlayDtmf on CyterenConnector {0}, connected to UCC client: {1}, connection state: {2}", m_Line.Name, m_connectedToUcClient, m_connectionState);

                for (int i = 0; i < 3; i++)
                {

                    try
                    {
                        if (i == 1)
                        {
                            log.Trace("Create new connection");
                            m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                        }
                        else if (i == 2)
                        {
                            log.Warn("Communication error. Try reconnect");
                            Stop();
                            Start();
                        }
                        m_uccCallRequestsClient.PlayDtmf(callId, digits);

                        return true;
                    }
                    catch (CommunicationException communicationErrorException1)
                    {
                        communicationErrorException = communicationErrorException1;
                        if (i == 0)
                        {
                            // Communication error 
                            log.Trace("WCF TCP connection timed out. Reconnect interface.");
                        }
                        else
                        {
                            log.ErrorException("PlayDtmf threw an exception.", communicationErrorException);
                        }
                    }
                    catch (Exception ex1)
                    {
                        ex = ex1;
                        log.ErrorException("PlayDtmf threw an exception.", ex);
                    }
                }
            }
            return false;

        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Only the disposing path does any work; with disposing false, nothing runs.
            if (disposing)
            {
                this.DisposeManaged();
            }
        }
        public void Dispose()
        {
            // Calling Dispose again just repeats Stop, which finds the timer and server connection
            // already null and only resets the cleared fields.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }



}
