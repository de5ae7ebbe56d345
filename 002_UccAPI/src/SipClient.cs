/*
 * Wraps a SIP user agent so the application can register on one of several candidate servers and
 * drive calls and media through it. Login builds an ordered list of server addresses, picks a
 * local IP for the transport and adds an account on the first address. Registration results come
 * back through the user agent's callback. While the search is still running, a retryable failure
 * removes the account and adds it again on the next address, cycling through the list for up to
 * three rounds. The trial list, trial index, loop count, account id and search flag are shared by
 * Login, Logout and the callback, all of which lock the trial list; account setup on the user
 * agent is serialized by a static lock shared by every instance. The remaining methods hand calls
 * to the user agent, several of them catching and logging exceptions and returning default values.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using NLog;
using UccSipPhone;

#endregion

namespace UccAPI
{
    public class UccSipClient
    {
        /// <summary>
        /// Candidate server addresses in the order they are tried. The list object also serves as
        /// the lock for all login state in Login, Logout and the registration callback.
        /// </summary>
        private readonly List<UccSipLoginTrial> m_loginTrials = new List<UccSipLoginTrial>();
        /// <summary>
        /// Address of the attempt in progress. It is passed to listeners with every final
        /// registration callback.
        /// </summary>
        private string m_currentServerAddress = string.Empty;
        /// <summary>
        /// Holds -1 while no account is added. AddAccount fills it through a ref parameter, and the
        /// callback drops any event whose account id differs.
        /// </summary>
        private int m_accountId = -1;

        #region internal properties

        /// <summary>
        /// When true, the logger uses the caller's name, retries do not set the own IP, the own IP
        /// is set only on the first login in the process, and a 408 loss after a successful
        /// registration is not reported.
        /// </summary>
        internal bool IsHeadlessClient { get; }

        #endregion

        private Logger m_logger;
        internal event SipRegistrationStateChangedEventHandler SipRegistrationChanged;


        #region internal constructor

        internal UccSipClient(
            int logLevel,
            bool logSipMessages,
            bool recordAudio, 
            bool isHeadlessClient,
            string loggerName,
            bool useDirectXVideo)
        {
            IsHeadlessClient = isHeadlessClient;
            // Headless clients log under the name the caller supplies; other clients use the
            // logger for this class.
            m_logger = IsHeadlessClient ? LogManager.GetLogger(loggerName) : LogManager.GetCurrentClassLogger();

            // The user agent gets a fixed RTP start port of 10000 and a port range of 10000, and
            // the log line reports the same two literals.
            m_logger.Info("Create SIP User Agent, rtp start port {0}, rtp port range {1}", 10000, 10000);
            string userAgent = string.Format("CYTEREN UCC (win) v{0}", "6.6.0.232");
            m_sipUserAgent = new UccSipUserAgent(10000, 10000, logLevel, logSipMessages, recordAudio, userAgent, IsHeadlessClient, m_logger.Name, useDirectXVideo);
            IsRegistered = false;
            SipDeviceNameWithPrefix = "";
            // The subscription takes the same static lock as account adds and removals, so it
            // cannot interleave with another instance reconfiguring the user agent.
            lock (m_PjSipAccountInitializationLock)
            {
                m_sipUserAgent.SipRegistrationStateChangedEvent += SipRegistrationStateChangedEvent;
            }
        }

        /// <summary>
        /// Runs under the static account lock, so a logging change never overlaps an account being
        /// added or removed.
        /// </summary>
        internal void ConfigureLogging(int logLevel, bool logSipMessages, bool recordAudio)
        {
            lock (m_PjSipAccountInitializationLock)
            {
                m_sipUserAgent.ConfigureLogging(logLevel, logSipMessages, recordAudio);
            }
        }

        /// <summary>
        /// This flag is static, so once any instance has set the own IP, headless logins in every
        /// instance skip setting it again.
        /// </summary>
        private static bool m_initializedSipStackWithOwnIp = false;
        /// <summary>
        /// Index into m_loginTrials of the address being tried. Login and Logout reset it to 0.
        /// </summary>
        private int m_currentLoginTrial;
        /// <summary>
        /// Counts complete passes through the trial list during one search; it is compared against
        /// MaxLoopCount.
        /// </summary>
        private int m_loopCount;
        private readonly UccSipUserAgent m_sipUserAgent;
        private UccConnectionSettings m_connectionSettings;

        #endregion

        #region registration changed, SipClient

        /// <summary>
        /// With three addresses, up to 3 × 3 = 9 registration attempts are made. Loops 0, 1 and 2
        /// each try indexes 0 to 2; after the ninth failure the index wraps, the loop count reaches
        /// 3 and the search gives up.
        /// </summary>
        private const int MaxLoopCount = 3;
        /// <summary>
        /// Set to true by Login before the first attempt. Cleared on a successful registration,
        /// when the loops are used up, and by Logout.
        /// </summary>
        private bool m_searchingServerAddress;
        /// <summary>
        /// Static, so it serializes account setup across every UccSipClient instance sharing the
        /// process.
        /// </summary>
        private static readonly object m_PjSipAccountInitializationLock = new object();
        /// <summary>
        /// Called by the user agent for every registration change. It runs under the trial-list
        /// lock, so Login, Logout and a retry cannot change the account while an event is being
        /// handled.
        /// </summary>
        private void SipRegistrationStateChangedEvent(int accountId, bool registered, int statusCode, string statusMessage)
        {
            lock (m_loginTrials)
            {
                m_logger.Info("SIP registration changed for account {0}. Registered: {1}. Status code: {2}. Message: {3}",
                             accountId, registered, statusCode, statusMessage);

                // avoid async callback crossing
                if (accountId != m_accountId)
                {
                    // Drops late events from an account that was already removed. For example, if
                    // a retry removed account 3 and added account 4, a late result for account 3
                    // is ignored here.
                    return;
                }
                // Headless only: after a successful registration, a 408 loss returns before
                // IsRegistered is updated, so the client still reads as registered and listeners
                // hear nothing.
                if (IsHeadlessClient && IsRegistered && !registered && statusCode == (int)UccSipStatusCode.UCC_PJSIP_SC_REQUEST_TIMEOUT)
                {
                    // Don't notify on lost connection when we are headless. The reason is that we produce
                    // 408 timeouts too often especially on flaky networks, or when connection is lost and
                    // there is no SIP server which returns destination unreachable but ICMP dest. unreach; it does not directly lead to a SIP 408.
                    return;
                }

                IsRegistered = registered;

                if (IsRegistered)
                {
                    // On the first success of a search, the search ends. Later registration
                    // changes go straight to the callback below without any retry logic.
                    if (m_searchingServerAddress)
                    {
                        m_searchingServerAddress = false;
                        m_logger.Info("Success: Server: {0}, port: {1}, realm: {2}, user: {3}", 
                                     m_loginTrials[m_currentLoginTrial].ServerAddress, m_connectionSettings.SipPort,
                                     m_connectionSettings.SipRealm, m_connectionSettings.PhoneName);
                    }
                    // call callback below
                }
                else
                {
                    if (m_searchingServerAddress)
                    {
                        // According to RFC 3261 Section 21.4.2 408 is fatal; it means that there will be no response at all from the proxy. 
                        // According to RFC the proxy has sent this status when all destinations are tried and all have timed out. So typically this results to wait for 180 seconds.
                        // But because this is so fatal, we think that it is a valid case to tell that the server really did not answer.
                        // 404 should not occur, but we handle it to be sure.
                        // 503 ist like "not available", may be temp. down, so we retry.
                        // 504 is Behind this server was nothing that could be contacted (it was the case before)
                        bool retry = false;
                        // Only 404, request timeout, service unavailable and 504 lead to trying
                        // another address. Any other status falls through to the callback below
                        // with the real code.
                        switch (statusCode)
                        {
                            case 404:
                            case (int)UccSipStatusCode.UCC_PJSIP_SC_REQUEST_TIMEOUT:
                            case (int)UccSipStatusCode.UCC_PJSIP_SC_SERVICE_UNAVAILABLE:
                            case 504:
                                retry = true;
                                break;

                        }

                        // A retryable failure with a single address in the list also falls
                        // through, so a one-entry list is never retried here.
                        if (!retry)
                        {
                            m_logger.Trace("Abort retry loop");
                        }
                        else if (m_loginTrials.Count > 1)
                        {
                            // move to next address in list
                            ++m_currentLoginTrial;
                            // Wrapping back to index 0 finishes one pass through the list, which
                            // is what advances the loop count.
                            if (m_currentLoginTrial >= m_loginTrials.Count)
                            {
                                // went through one time on all ip addresses
                                m_currentLoginTrial = 0;
                                ++m_loopCount;
                                if (m_loopCount >= MaxLoopCount)
                                {
                                    // tried to many times
                                    m_logger.Warn("Could not register SIP client on any server address.");
                                    m_searchingServerAddress = false;
                                    // Jumps to the shared callback, which reports this last
                                    // failure together with the address that was tried last.
                                    goto CallCallback;
                                }
                            }
                            // start over with next entry
                            lock (m_PjSipAccountInitializationLock)
                            {
                                // The old account is removed before the new one is added. Holding
                                // -1 in between makes any late event from the removed account fail
                                // the id check.
                                m_sipUserAgent.RemoveAccount(m_accountId);
                                m_accountId = -1;
                                m_currentServerAddress = m_loginTrials[m_currentLoginTrial].ServerAddress;
                                m_logger.Info("Try server address {0} ({1}/{2}, loop {3}/{4})", m_loginTrials[m_currentLoginTrial].ServerAddress,
                                             m_currentLoginTrial + 1, m_loginTrials.Count, m_loopCount + 1, MaxLoopCount);

                                m_logger.Info("Add SIP account. Server: {0}, port: {1}, realm: {2}, user: {3}", 
                                             m_loginTrials[m_currentLoginTrial].ServerAddress, m_connectionSettings.SipPort,
                                             m_connectionSettings.SipRealm, m_connectionSettings.PhoneName);

                                // Set transport ip to best interface which provides a route to the server
                                // (Transport can't cope with multiple interfaces)
                                // (For the headless client we can't use IP of the login interface since it is changed by Desktop.)
                                if (!IsHeadlessClient)
                                {
                                    // If the route lookup throws, the exception is logged and the
                                    // string handed to SetOwnIp stays empty.
                                    string bestOwnIp = string.Empty;
                                    try
                                    {
                                        bestOwnIp = NetworkInterfaceHelper.GetBestOwnIp(m_loginTrials[m_currentLoginTrial].ServerAddress);
                                    }
                                    catch (Exception ex)
                                    {
                                        m_logger.ErrorException("GetBestInterface", ex);
                                    }

                                    m_logger.Info("Set own IP for transport: {0}", bestOwnIp);
                                    
                                    m_sipUserAgent.SetOwnIp(bestOwnIp);
                                }

                                // AddAccount writes the new id into m_accountId, so the next event
                                // for this attempt passes the id check at the top.
                                m_sipUserAgent.AddAccount(m_connectionSettings.PhoneName, m_loginTrials[m_currentLoginTrial].ServerAddress,
                                                         m_connectionSettings.SipRealm, m_connectionSettings.PhonePassword,
                                                         m_connectionSettings.SipPort, ref m_accountId);
                            }
                            // Progress notification: listeners get status 700, which lies outside
                            // the standard SIP range of 100 to 699, along with the next address.
                            // The real failure status is not passed on in this case.
                            SipRegistrationStateChangedEventHandler handler = SipRegistrationChanged;
                            if (handler == null)
                            {
                                return;
                            }
                            handler(registered, 700, string.Empty, m_loginTrials[m_currentLoginTrial].ServerAddress);
                            // don't do callback below
                            return;
                        }
                    }
                    // call callback below on fatal errors and in headless mode
                }

            // Reached on success, on a non-retryable failure, on a retryable failure with one
            // address, when no search is running, and when the loops are used up.
            CallCallback:
                SipRegistrationStateChangedEventHandler h = SipRegistrationChanged;
                if (h == null)
                {
                    return;
                }

                // Listeners get the real status plus m_currentServerAddress, which is the address
                // of the attempt that produced this event.
                h(registered, statusCode, statusMessage, m_currentServerAddress);
            }
        }

        /// <summary>
        /// Gives direct access to the user agent; calls made through it do not take either lock of
        /// this class.
        /// </summary>
        public UccSipUserAgent SipUserAgent => m_sipUserAgent;
        

        #endregion

        #region internal functions

        /// <summary>
        /// Signature of SipRegistrationChanged. serverAddress holds the address the reported status
        /// refers to.
        /// </summary>
        public delegate void SipRegistrationStateChangedEventHandler(bool registered, int statusCode, string statusMessage, string serverAddress);

        #region login/logout

        /// <summary>
        /// Always returns true. Whether registration succeeds is reported later through
        /// SipRegistrationChanged. The whole setup runs under the trial-list lock, so a
        /// registration event cannot see a half-built list.
        /// </summary>
        internal bool Login(UccConnectionSettings settings, string lastSuccessfulServerAddress)
        {
            lock (m_loginTrials)
            {
                // This might be non optimal because app is not supposed to do multiple logins at the same time,
                // but better safe than sorry
                if (m_sipUserAgent.IsLoggedInAndCallActive() &&
                    settings.PhoneName == m_connectionSettings.PhoneName &&
                    settings.PhonePassword == m_connectionSettings.PhonePassword)
                {
                    // If a call is active and the name and password match the stored settings, the
                    // current account stays as it is and no new search starts.
                    m_logger.Info("SIP account still logged in, SIP call running, do not re-intiialize SIP account");
                    return true;
                }

                // We do a logout first. Don't know why, but it seems that leaving the pseudo 
                // NIC as ownIp (because Jabra settings set it earlier) is causing trouble. 
                // So we make sure we always set the LAN IP if we do an Ucc Login, no matter what the app does
                Logout(false);

                // Refresh internal info, in cases where the application logs in offline and immediately when network goes up
                // careful:  immediately when network goes up we might have the netsh command and route command from our networkinterface
                // don't know  about yet (adapter info not up to date) => often we are still connected to former backup that could not
                // establish dialplan connection, so connecting would fail
                MyAdapterInfoCache.RefreshAdapterInfos();

                // Stored before the list is built. PlaceCall, SipUserId and every retry in the
                // callback read these settings.
                m_connectionSettings = settings;
                SipDeviceNameWithPrefix = "SIP/" + m_connectionSettings.PhoneName;

                // let's optimize connection speed by selecting addresses to try for an successful login.
                // The goal is not to stick to any given order but to try out the addresse which are most likely the
                // valid ones. We will go thorugh the list of resulting addresses just until one works out, so we
                // optimize connection time.
                m_loginTrials.Clear();     // In headless usage the server might have changed ip addresses since last login.

                // Stays null if the host neither parses as an IP nor resolves.
                // HashSet.Contains(null) then returns false, so no entry is made for the host.
                string uciServerNetworkHostIpv4 = null;
                
                IPAddress uciServerNetworkHost;
                // A literal IP is used as given, without a DNS lookup.
                if (IPAddress.TryParse(settings.NetworkHost, out uciServerNetworkHost))
                {
                    uciServerNetworkHostIpv4 = settings.NetworkHost;

                    m_logger.Info("Configured UCI network host IP: {0}", uciServerNetworkHostIpv4);
                }
                else
                {

                    #region Resolve host using DNS
                    try
                    {
                        m_logger.Info("Resolve: {0}", settings.NetworkHost);
                        IPHostEntry entry = Dns.GetHostEntry(settings.NetworkHost);
                        if (entry.AddressList != null)
                        {
                            // Takes the first address the DNS lookup returns.
                            uciServerNetworkHostIpv4 = entry.AddressList[0].ToString();
                            m_logger.Info("IP of UCI network host: {0}", uciServerNetworkHostIpv4);
                        }
                        else
                        {
                            m_logger.Warn("Could not resolve host address {0}.", settings.NetworkHost);
                        }
                    }
                    catch (Exception e)
                    {
                        m_logger.Warn("Could not resolve host address {0}. Exception: {1}", settings.NetworkHost, e);
                    }
                    #endregion
                }

                // Ordering example: with available addresses [A, B, C], a host that resolves to B
                // and a last successful address of C, the trials are B, C, A. Only addresses in
                // the available list can take the first two places.
                if (m_connectionSettings.AvailableServerAddresses != null)
                {
                    HashSet<string> availableServerAddresses = new HashSet<string>();
                    HashSet<string> ipsAlreadyTried = new HashSet<string>();
                    int priority = 1;


                    foreach (string a in m_connectionSettings.AvailableServerAddresses)
                    {
                        availableServerAddresses.Add(a);
                    }

                    if (availableServerAddresses.Contains(uciServerNetworkHostIpv4))
                    {
                        m_logger.Info("Prio {0}: IP of UCI host address: {1}", priority++, uciServerNetworkHostIpv4);
                        m_loginTrials.Add(new UccSipLoginTrial(uciServerNetworkHostIpv4));
                        ipsAlreadyTried.Add(uciServerNetworkHostIpv4);
                    }

                    // The inner check keeps the last successful address from being added twice
                    // when it equals the host's address.
                    if (availableServerAddresses.Contains(lastSuccessfulServerAddress))
                    {
                        if (!ipsAlreadyTried.Contains(lastSuccessfulServerAddress))
                        {
                            m_logger.Info("Prio {0}: Last successful address: {1}", priority++, lastSuccessfulServerAddress);
                            m_loginTrials.Add(new UccSipLoginTrial(lastSuccessfulServerAddress));
                            ipsAlreadyTried.Add(lastSuccessfulServerAddress);
                        }
                    }

                    foreach (string a in m_connectionSettings.AvailableServerAddresses)
                    {
                        if (!ipsAlreadyTried.Contains(a))
                        {
                            m_logger.Info("Prio {0}: Provided address: {1}", priority++, a);
                            m_loginTrials.Add(new UccSipLoginTrial(a));
                        }
                    }
                }
                else
                {
                    // With no list of addresses, the configured host (which may be a name) is the
                    // only trial, so the callback never moves on to another address.
                    m_loginTrials.Add(new UccSipLoginTrial(m_connectionSettings.NetworkHost));
                }

                // going to login 
                m_currentLoginTrial = 0;
                m_loopCount = 0;
                m_searchingServerAddress = true;


                m_currentServerAddress = m_loginTrials[m_currentLoginTrial].ServerAddress;
                m_logger.Info("Try server address {0} ({1}/{2}, loop {3}/{4})", m_loginTrials[m_currentLoginTrial].ServerAddress,
                             m_currentLoginTrial + 1, m_loginTrials.Count, m_loopCount + 1, MaxLoopCount);
                lock (m_PjSipAccountInitializationLock)
                {
                    // Non-headless clients set the own IP on every login. Headless clients set it
                    // only when no instance has done so yet in this process.
                    if (!IsHeadlessClient || !m_initializedSipStackWithOwnIp)
                    {
                        string bestOwnIp = string.Empty;
                        try
                        {
                            bestOwnIp = NetworkInterfaceHelper.GetBestOwnIp(m_loginTrials[m_currentLoginTrial].ServerAddress);
                        }
                        catch (Exception ex)
                        {
                            m_logger.ErrorException("GetBestInterface", ex);
                        }
                        UccUtils.WriteSupportLog($"Set own IP for SIP transport: {bestOwnIp}");
                        m_sipUserAgent.SetOwnIp(bestOwnIp);
                        m_initializedSipStackWithOwnIp = true;
                    }
                    UccUtils.WriteSupportLog($"Add SIP account. Server: {m_loginTrials[m_currentLoginTrial].ServerAddress}, port: {m_connectionSettings.SipPort}, realm: {m_connectionSettings.SipRealm}, user: {m_connectionSettings.PhoneName}");
                    // Starts the first registration attempt. Its result arrives asynchronously in
                    // SipRegistrationStateChangedEvent.
                    m_sipUserAgent.AddAccount(m_connectionSettings.PhoneName, m_loginTrials[m_currentLoginTrial].ServerAddress,
                                             m_connectionSettings.SipRealm, m_connectionSettings.PhonePassword,
                                             m_connectionSettings.SipPort, ref m_accountId);
                }
            }

            return true;
        }

        #endregion

        #region internal read only properties

        /// <summary>
        /// Set to "SIP/" plus the phone name on login, and reset to empty by Logout.
        /// </summary>
        internal string SipDeviceNameWithPrefix { get; private set; }

        /// <summary>
        /// Updated only by the registration callback and cleared by Logout.
        /// </summary>
        internal bool IsRegistered { get; private set; }

        internal string SipUserId => m_connectionSettings.PhoneName;

        #endregion



        #region login/logout

        /// <summary>
        /// Does nothing when no account exists. With keepLocalSipCalls set and a call active, the
        /// account and all search state stay untouched. Otherwise the account is removed and the
        /// search is reset, so later events for the old id are ignored.
        /// </summary>
        internal void Logout(bool keepLocalSipCalls)
        {
            lock (m_loginTrials)
            {
                if (m_accountId == -1)
                {
                    return;
                }
                if (keepLocalSipCalls && m_sipUserAgent.IsLoggedInAndCallActive())
                {
                    m_logger.Info("SIP call running, do not re-intiialize SIP account");
                    return;
                }
                m_logger.Trace("Remove account");
                lock (m_PjSipAccountInitializationLock)
                {
                    m_sipUserAgent.RemoveAccount(m_accountId);
                }
                m_accountId = -1;
                IsRegistered = false;
                SipDeviceNameWithPrefix = string.Empty;
                m_loginTrials.Clear();
                m_currentLoginTrial = 0;
                m_loopCount = 0;

                m_searchingServerAddress = false;
            }
        }


        #endregion

        #region handle calls (mostly passthrough)

        /// <summary>
        /// Passes straight to the user agent with no locking or exception handling, as do the other
        /// call methods in this region.
        /// </summary>
        internal void AcceptCall(int accountId, int callId)
        {
            m_sipUserAgent.AnswerIncomingCall(accountId, callId);
        }

        internal void PlaceCall(string phoneNumber, bool videoCall)
        {
            string phoneNumberWithRealm = phoneNumber + "@" + m_connectionSettings.SipRealm;
            m_sipUserAgent.PlaceCall(m_accountId, phoneNumberWithRealm, videoCall);
        }

        internal void Play2ndCallNotification(int accountId, int callId)
        {
            m_sipUserAgent.Play2ndCallNotification(accountId, callId);
        }

        internal void PlayDtmf(int callId, string dtmfString)
        {
            m_sipUserAgent.PlayDtmf(callId, dtmfString);
        }

        internal void HangupCall(int accountId, int callId)
        {
            m_sipUserAgent.HangupCall(accountId, callId);
        }

        internal void AddVideo(int callId, int captureId)
        {
            m_sipUserAgent.AddVideo(callId, captureId);
        }

        internal void ChangeVideoCaptureDevice(int callId, int captureId)
        {
            m_sipUserAgent.ChangeVideoCaptureDevice(callId, captureId);
        }

        internal void SetDefaultVideoFormat( 
            int width,
            int height,
            int fpsNum,
            int fpsDenum,
            UInt32 bpsAverage,
            UInt32 bpsMax,
            Boolean isScreenCapture)
        {
            m_sipUserAgent.SetDefaultVideoFormat(width, height, fpsNum, fpsDenum, bpsAverage, bpsMax, isScreenCapture);
        }

        internal void ChangeVideoFormat(int callId, int width, int height, int fpsNum, int fpsDenum, UInt32 bpsAverage,
                                        UInt32 bpsMax, Boolean isScreenCapture)
        {
            m_sipUserAgent.ChangeVideoFormat(callId, width, height, fpsNum, fpsDenum, bpsAverage, bpsMax, isScreenCapture);
        }

        internal void RemoveVideo(int callId, bool sendStillImage)
        {
            m_sipUserAgent.RemoveVideo(callId, sendStillImage);
        }

        #endregion

        #endregion

        #region internal function passthroughs

        /// <summary>
        /// An exception from the user agent is logged and swallowed, so the caller gets no error
        /// signal.
        /// </summary>
        internal void RefreshVoiceAndVideoDevices()
        {
            m_logger.Trace("");
            try
            {
                m_sipUserAgent.RefreshVoiceAndVideoDevices();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        internal void SetTxLevel(int callId, float level)
        {
            try
            {
                m_sipUserAgent.SetTxLevel(callId, level);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        internal void SetRxLevel(int callId, float level)
        {
            try
            {
                m_sipUserAgent.SetRxLevel(callId, level);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// The out values are zeroed first, so if the user agent throws, the caller gets false with
        /// both levels at 0.
        /// </summary>
        internal bool GetSignalLevel(int callId, out UInt32 txLevel, out UInt32 rxLevel)
        {
            txLevel = 0;
            rxLevel = 0;
            try
            {
                return m_sipUserAgent.GetSignalLevel(callId, ref txLevel, ref rxLevel);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return false;
        }

        /// <summary>
        /// Same pattern as GetSignalLevel: all four counters start at 0, and an exception yields
        /// false.
        /// </summary>
        internal bool GetRtpStats(int callId, out UInt32 txPackets, out UInt32 rxPackets, out UInt32 txLoss, out UInt32 rxLoss)
        {
            txPackets = 0;
            rxPackets = 0;
            txLoss = 0;
            rxLoss = 0;
            try
            {
                return m_sipUserAgent.GetRtpStats(callId, ref txPackets, ref rxPackets, ref txLoss, ref rxLoss);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return false;
        }

        internal bool GetVideoRtpStats(int callId, out UInt32 txPackets, out UInt32 rxPackets, out UInt32 txLoss, out UInt32 rxLoss)
        {
            txPackets = 0;
            rxPackets = 0;
            txLoss = 0;
            rxLoss = 0;
            try
            {
                return m_sipUserAgent.GetVideoRtpStats(callId, ref txPackets, ref rxPackets, ref txLoss, ref rxLoss);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return false;
        }

        /// <summary>
        /// Unlike its neighbours, this call lets exceptions from the user agent reach the caller.
        /// </summary>
        internal void GetCurrentVoiceDevices(ref int microphoneId, ref int speakersId)
        {
            m_sipUserAgent.GetCurrentVoiceDevices(ref microphoneId, ref speakersId);
        }

        internal void GetAvailableVideoDevices(ref List<UccSipVideoDevice> videoDevices)
        {
            try
            {
                m_sipUserAgent.GetAvailableVideoDevices(ref videoDevices);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Returns 0 when the user agent throws; width and height are then left as the user agent
        /// last set them.
        /// </summary>
        internal int ShowPreviewWindow(int captureDeviceId, ref int width, ref int height)
        {
            try
            {
                return m_sipUserAgent.ShowPreviewWindow(captureDeviceId, ref width, ref height);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return 0;
        }

        internal void ClosePreviewWindow(int captureDeviceId)
        {
            try
            {
                m_sipUserAgent.ClosePreviewWindow(captureDeviceId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        internal void ClosePreviewWindow()
        {
            try
            {
                m_sipUserAgent.ClosePreviewWindow();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        internal void SystestPlayTone(int audioDevice)
        {
            try
            {
                m_sipUserAgent.SystestPlayTone(audioDevice);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Returns false when the user agent throws; testResult may have been partly filled.
        /// </summary>
        internal bool SystestAudioDeviceTest(int playDevice, int recordDevice, ref UccSipAudioTestResult testResult)
        {
            try
            {
                return m_sipUserAgent.SystestAudioDeviceTest(playDevice, recordDevice, ref testResult);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
            return false;
        }


        #endregion
    }

    /// <summary>
    /// Immutable holder for one candidate server address in the login order.
    /// </summary>
    internal class UccSipLoginTrial
    {
        internal UccSipLoginTrial(string serverAddress)
        {
            ServerAddress = serverAddress;
        }

        internal string ServerAddress { get; }
    }
}
