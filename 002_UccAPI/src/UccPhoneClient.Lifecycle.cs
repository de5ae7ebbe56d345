/*
 * Builds and tears down the phone client: the constructor wires a SIP client, sound players, a
 * status light, optional headset SDK wrappers and the call, conference, fax and redial
 * collections, and Dispose releases them in turn. Video devices are read from the SIP client into
 * a cache that the lookup methods fill on demand under one shared lock. Mouse clicks in a video
 * window are matched to a known call and queued as events on the server connection's event queue.
 * Dialling rules, ringing sound and logging are set after construction through small methods that
 * forward to the number converter, the SIP client or the status light.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using NLog;
using System.IO;
using UccSipPhone;

namespace UccAPI
{
    public partial class UccPhoneClient : UccSequentialActionProcessor,
        de.cyteren.integration.uci.java.v30.messages.events.UciCallEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciVoicemailListEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciConferenceCallEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciCallListEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciCdrDataEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciGroupEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciFaxListEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciFaxEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciPhoneEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciCcbsCallEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciMonitorListEvents
    {
        #region Constructor, Destructor and Initialization
        /// <summary>
        /// Sets up every collaborator and collection; ReadAndApplyVoiceDeviceSettings runs last,
        /// after the SIP client and all four sound players exist.
        /// </summary>
        public UccPhoneClient(UccServerConnection serverConnection, int logLevel, bool logSipMessages, bool recordAudio,
            string applicationName, Version applicationVersion, bool useDirectXVideo)
        {
            ServerConnection = serverConnection;
            IsHeadlessClient = ServerConnection.IsHeadlessClient;
            // A headless client logs under the server connection's logger name; otherwise the
            // class logger is used. Its name is handed on to the converter, SIP client and status
            // light so they log under the same name.
            m_logger = IsHeadlessClient ? LogManager.GetLogger(ServerConnection.LoggerName) : LogManager.GetCurrentClassLogger();

            // Holds the same reference as ServerConnection; both are used in this file.
            m_serverConnection = serverConnection;

            // These fixed arguments stay in effect until SetDialParameters assigns the converter's
            // area code, number length, access prefix and language code.
            m_phoneNumberConverter = new UccPhoneNumberConverter(string.Empty, "721",
                "DE", 3,
                IsHeadlessClient, m_logger.Name);

            m_proxy = null;
            m_allRequestsInitialized = false;

            m_sipClient = new UccSipClient(logLevel, logSipMessages, recordAudio, IsHeadlessClient,
                m_logger.Name, useDirectXVideo);

            m_primaryPhone = string.Empty;
            m_phoneIds = new List<string>();

            // Each purpose (ringing, voicemail playback, notifications, test audio) gets its own
            // player object over the shared SIP client.
            m_ringingSoundPlayer = new UccSoundPlayer(m_sipClient);
            m_voicemailRecordingsPlayer = new UccSoundPlayer(m_sipClient);
            m_notificationSoundPlayer = new UccSoundPlayer(m_sipClient);
            m_testWavePlayer = new UccSoundPlayer(m_sipClient);

            m_currentVoicemailPlaybackFile = "";

            // Busylight initialisieren und Signal ausschalten
            m_busyLightWrapper = new BusyLightWrapper(IsHeadlessClient, m_logger.Name){BusyLightMode = UccBusyLightMode.UccBusylightOff};
            m_busyLightWrapper.LightOffAsync();

            m_sipClient.SipUserAgent.IncomingSipCallEvent += OnIncomingSipCall;
            m_sipClient.SipUserAgent.SipCallStateChangedEvent += OnSipCallStateChanged;
            m_sipClient.SipUserAgent.SipRegistrationStateChangedEvent += OnSipRegistrationStateChanged;
            m_sipClient.SipUserAgent.SipAudioStateChangedEvent += OnSipAudioStateChanged;
            m_sipClient.SipUserAgent.TlsStateChangedEvent += OnTlsStateChanged;
            m_sipClient.SipUserAgent.SipVideoStateChangedEvent += SipUserAgent_SipVideoStateChangedEvent;
            m_sipClient.SipUserAgent.SipVideoWindowMouseButtonEvent += SipUserAgent_SipVideoWindowMouseButtonEvent;

            // Headset SDKs are set up only when installed, the client is not headless and not on a
            // terminal server. A failure is logged, the wrapper field stays null and Dispose then
            // skips it.
            if (JabraDeviceServiceWrapper.IsJabraSdkInstalled() && !m_serverConnection.IsHeadlessClient && !m_serverConnection.IsRunningOnTerminalServer())
            {
                m_logger.Info("Initialize GN Netcom / Jabra SDK");
                try
                {
                    m_jabraDeviceServiceWrapper = new JabraDeviceServiceWrapper(applicationName, applicationVersion);

                    m_jabraDeviceServiceWrapper.HookPressed += OnJabraHookPressedEvent;
                    m_jabraDeviceServiceWrapper.RejectCallPressed += OnJabraDeviceServiceWrapper_RejectCallPressed;
                    m_jabraDeviceServiceWrapper.DialPhoneNumber += OnHeadsetButtonDialPhoneNumber;
                    m_jabraDeviceServiceWrapper.DialDtmf += OnHeadsetButtonDialDtmf;
                    m_jabraDeviceServiceWrapper.FlashPressed += OnJabraFlashPressed;
                    m_jabraDeviceServiceWrapper.RedialPressed += OnJabraRedialPressed;
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("Initializing GN Netcom / Jabra SDK failed", exception);
                }
            }
            else
            {
                m_logger.Info("Feature GN Netcom / Jabra is not installed.");
            }

            if (SennheiserDeviceWrapper.IsSennheiserSdkInstalled() && !m_serverConnection.IsHeadlessClient && !m_serverConnection.IsRunningOnTerminalServer())
            {
                m_logger.Info("Initialize Sennheiser SDK");
                EstablishSennheiserSdkConnection();
            }
            else
            {
                m_logger.Info("Feature Sennheiser is not installed.");
            }

            m_mailboxInfos = new List<UccMailbox>();
            m_groupSettings = new List<UccGroupSetting>();
            m_groupIds = new HashSet<int>();
            m_groupNameDictionary = new Dictionary<string, string>();

            m_redialList = new List<UccRedialInfo>();
            m_redialNumbersMap = new HashSet<string>();

            m_activeUciCalls = new List<UccCallInternal>();
            m_uciCallIdDictionary = new Dictionary<string, UccCallInternal>();
            m_activeSipCalls = new List<UccSipCallInfo>();
            m_sipCallId2SipCallInfoDictionary = new Dictionary<string, UccSipCallInfo>();
            m_uciCallId2SipCallInfoDictionary = new Dictionary<string, UccSipCallInfo>();

            m_conferenceRooms = new List<UccConferenceRoomInternal>();
            m_conferenceRoomDictionary = new Dictionary<string, UccConferenceRoomInternal>();

            m_sentFaxes = new Dictionary<string, UccFax>();

            m_tempFaxPdfFiles = new ConcurrentDictionary<string, string>();
            m_tempFaxTextFiles = new ConcurrentDictionary<string, string>();

            m_ringingSound = UccUtils.ApplicationPath() + "Ringing.wav";
            m_isRinging = false;

            m_voicemailRecordingsPlayer.PlaybackStopped += OnVoicemailRecordingsPlayer_PlaybackStopped;
            // Created with only a callback, this System.Threading.Timer has infinite due time and
            // period, so it does not fire until Change is called on it.
            m_voicemailPlaybackProgressTimer = new Timer(OnVoicemailPlaybackProgressTimer_Elapsed);

            // Same as above: idle until its due time is set elsewhere.
            m_AudioLinkDelayTimer = new Timer(OnAudioLinkDelayTimer_Elapsed);

            if (PlantronicsWrapper.IsPlantronicsSdkInstalled() && !m_serverConnection.IsHeadlessClient && !m_serverConnection.IsRunningOnTerminalServer())
            {
                m_logger.Info("Initialize Plantronics SDK");
                try
                {
                    m_plantronicsWrapper = new PlantronicsWrapper();
                    if (m_plantronicsWrapper != null)
                    {
                        m_plantronicsWrapper.IncomingCallAccepted += OnPlantronicsWrapperIncomingCallAccepted;
                        m_plantronicsWrapper.IncomingCallRejected += OnPlantronicsWrapperIncomingCallRejected;
                        m_plantronicsWrapper.CallEnded += OnPlantronicsWrapperCallEnded;
                        m_plantronicsWrapper.DialPhoneNumber += OnHeadsetButtonDialPhoneNumber;
                        m_plantronicsWrapper.DialDtmf += OnHeadsetButtonDialDtmf;
                    }
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("Inializing Plantronics SDK failed.", exception);
                    // Reset to null so Dispose does not touch a wrapper that failed halfway
                    // through setup.
                    m_plantronicsWrapper = null;
                }
            }
            else
            {
                m_logger.Info("Feature Plantronics SDK is not installed.");
            }

            // Resolver readiness later makes the CDR and voicemail lists be announced as changed.
            m_serverConnection.ContactResolver.ExternalResolverReady += ContactResolver_ExternalResolverReady;

            ReadAndApplyVoiceDeviceSettings();
        }

        /// <summary>
        /// Ignores a false signal; on true it enqueues one CDR-list change event and one
        /// voicemail-list change event, in that order, on the server connection's queue.
        /// </summary>
        private void ContactResolver_ExternalResolverReady(bool resolverReady)
        {
            m_logger.Trace("");
            if (!resolverReady)
            {
                return;
            }

            ServerConnection.EventQueue.Enqueue(new UccCdrListChangedEvent());
            ServerConnection.EventQueue.Enqueue(new UccVoicemailListChangedEvent());
        }

        private readonly CodecUtil m_configuredCodecs = new CodecUtil();

        private readonly ConcurrentDictionary<string, string> m_downloadedRecordings =
            new ConcurrentDictionary<string, string>();
        private readonly List<string> m_downloadedRingingSounds = new List<string>();
        private readonly Dictionary<string, string> m_downloadedFaxes = new Dictionary<string, string>();
        private UccRecordingFileType m_currentVoicemailPlaybackFileType = UccRecordingFileType.None;

        private List<UccSipVideoDevice> m_availableVideoDevices = new List<UccSipVideoDevice>();

        private readonly Dictionary<int, UccSipVideoDevice> m_videoDevicesByDeviceId = new Dictionary<int, UccSipVideoDevice>();

        /// <summary>
        /// Maps a mouse event in a video window to a call and queues a
        /// UccCallVideoWindowMouseButtonEvent for it. The call is found by SIP call id through both
        /// dictionaries; with no SIP id, by m_currentVideoCallUciCallId; with neither, by the first
        /// connected call that receives video. If no call is found, the event is dropped.
        /// </summary>
        private void SipUserAgent_SipVideoWindowMouseButtonEvent(
            int accountId, string sipCallId, int buttonIndex, bool buttonDown, int x, int y, int remoteX, int remoteY)
        {
            // Holds m_activeCallsLock through the lookups and the enqueue, so the call maps cannot
            // change while the call is chosen.
            lock (m_activeCallsLock)
            {
                UccCallInternal uccCallInternal = null;
                if (!string.IsNullOrEmpty(sipCallId))
                {
                    UccSipCallInfo sipCallInfo = null;
                    // A SIP call whose info has not been stored yet is silently ignored, as are
                    // the next two cases.
                    if (!m_sipCallId2SipCallInfoDictionary.TryGetValue(sipCallId, out sipCallInfo))
                    {
                        m_logger.Trace(
                            $"SipCall {sipCallId} not yet in dictionary.");

                        return;
                    }

                    if (string.IsNullOrEmpty(sipCallInfo.UciCallId))
                    {
                        m_logger.Trace(
                            $"SipCall {sipCallId} does not contain UCI Call ID");

                        return;
                    }

                    if (!m_uciCallIdDictionary.TryGetValue(sipCallInfo.UciCallId, out uccCallInternal))
                    {
                        m_logger.Trace(
                            $"SipCall {sipCallId} referes to unknown UCI Call ID {sipCallInfo.UciCallId}.");

                        return;
                    }
                }
                else if (!string.IsNullOrEmpty(m_currentVideoCallUciCallId))
                {
                    // The TryGetValue result is not checked; a missing id leaves uccCallInternal
                    // null, which the check below handles.
                    m_uciCallIdDictionary.TryGetValue(m_currentVideoCallUciCallId, out uccCallInternal);
                }
                else
                {
                    foreach (var uciCall in m_activeUciCalls)
                    {
                        if (uciCall.CallState == UccCallState.CallStateConnected && uciCall.IsReceivingVideo)
                        {
                            uccCallInternal = uciCall;
                            break;
                        }
                    }
                }

                if (uccCallInternal == null) return;

                // Takes the call's event parameters rather than the internal call object for the
                // queued event.
                var uccCall = uccCallInternal.GetCallEventParams();
                ServerConnection.EventQueue.Enqueue(
                    new UccCallVideoWindowMouseButtonEvent(uccCall, buttonIndex, buttonDown, x, y, remoteX, remoteY));
            }
        }

        /// <summary>
        /// Reads the device list outside the lock, then replaces the id map and the list together
        /// under the lock. If the SIP client throws, the failure is only logged, and whatever the
        /// list held by then (possibly nothing) becomes the cache, so the getters retry when it is
        /// empty.
        /// </summary>
        public void CacheAvailableVideoDevices()
        {
            var cached = new List<UccSipVideoDevice>();
            GetAvailableVideoDevices(ref cached);
            
            lock (m_videoDevicesByDeviceId)
            {
                m_videoDevicesByDeviceId.Clear();
                foreach (var videoDevice in cached)
                {
                    // On duplicate DeviceIds the later device wins in the map, while the list
                    // keeps both.
                    m_videoDevicesByDeviceId[videoDevice.DeviceId] = videoDevice;
                }

                m_availableVideoDevices = cached;
            }
        }

        /// <summary>
        /// Reads only the cached map and never refreshes it, so an unknown id, or any id before the
        /// first cache fill, gives false.
        /// </summary>
        public bool IsScreenCaptureDevice(int videoDeviceId)
        {
            lock (m_videoDevicesByDeviceId)
            {
                UccSipVideoDevice videoDevice;

                if (!m_videoDevicesByDeviceId.TryGetValue(videoDeviceId, out videoDevice))
                {
                    return false;
                }

                return videoDevice.IsScreenCaptureDevice;
            }
        }

        /// <summary>
        /// Returns a new list of the cached devices flagged for screen capture; an empty cache is
        /// filled first.
        /// </summary>
        public void GetCachedScreensharingDevices(out List<UccSipVideoDevice> videoDevices)
        {
            videoDevices = new List<UccSipVideoDevice>();
            lock (m_videoDevicesByDeviceId)
            {
                // The nested call takes the same lock again; C# locks are re-entrant, so this
                // works, but the SIP device query then runs while the lock is held.
                if (m_availableVideoDevices.Count == 0) CacheAvailableVideoDevices();

                foreach (var device in m_availableVideoDevices)
                {
                    if (device.IsScreenCaptureDevice)
                    {
                        videoDevices.Add(device);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list of cached devices that are neither screen-capture nor test-picture
        /// devices.
        /// </summary>
        public void GetCachedVideoDevices(out List<UccSipVideoDevice> videoDevices)
        {
            videoDevices = new List<UccSipVideoDevice>();
            lock (m_videoDevicesByDeviceId)
            {
                if (m_availableVideoDevices.Count == 0) CacheAvailableVideoDevices();

                foreach (var device in m_availableVideoDevices)
                {
                    if (!device.IsScreenCaptureDevice && ! device.IsTestPictureDevice)
                    {
                        videoDevices.Add(device);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the first device that is a capture device and neither screen-capture nor
        /// test-picture; failing that, the first cached device of any kind. Example: a cache of
        /// [screen, test picture] returns the screen device. Null only when even a refreshed cache
        /// is empty.
        /// </summary>
        public UccSipVideoDevice GetDefaultVideoDevice()
        {
            lock (m_videoDevicesByDeviceId)
            {
                if (m_availableVideoDevices.Count == 0) CacheAvailableVideoDevices();
                if (m_availableVideoDevices.Count == 0) return null;

                foreach (var device in m_availableVideoDevices)
                {
                    //Return first capture device that is not for screensharing. Never return the test picture device as that one has to be used explicitly
                    if (!device.IsTestPictureDevice
                        && !device.IsScreenCaptureDevice
                        && device.IsCaptureDevice)
                    {
                        return device;
                    }
                }

                //If there is no capture device that is not for screensharing, return the first device.
                return m_availableVideoDevices[0];
            }
        }

        /// <summary>
        /// Returns the first screen-capture device, or else the first cached device, which is then
        /// not a screen-capture device; callers needing a real one should check
        /// IsScreenCaptureDevice. Null only when the refreshed cache is empty.
        /// </summary>
        public UccSipVideoDevice GetDefaultScreenCaptureDevice()
        {
            lock (m_videoDevicesByDeviceId)
            {
                if (m_availableVideoDevices.Count == 0) CacheAvailableVideoDevices();
                if (m_availableVideoDevices.Count == 0) return null;

                foreach (var device in m_availableVideoDevices)
                {
                    if (device.IsScreenCaptureDevice)
                    {
                        return device;
                    }
                }

                return m_availableVideoDevices[0];
            }
        }

        /// <summary>
        /// Exceptions from the SIP client are logged and swallowed; the ref list keeps whatever was
        /// added before the failure.
        /// </summary>
        private void GetAvailableVideoDevices(ref List<UccSipVideoDevice> videoDevices)
        {
            try
            {
                m_sipClient.GetAvailableVideoDevices(ref videoDevices);
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("GetAvailableVideoDevices", exception);
            }
        }

        public bool UseBusyLight
        {
            get { return m_busyLightWrapper.UseBusylight; }
            // After switching use on or off, the required light state is worked out again at once.
            set { m_busyLightWrapper.UseBusylight = value; DetermineRequiredBusyLightState(); }
        }

        public string BusyLightRingingSound
        {
            get { return m_busyLightWrapper.BusyLightRingingSound; }
            set { m_busyLightWrapper.BusyLightRingingSound = value; }
        }

        public int BusyLightRingingVolume
        {
            get { return m_busyLightWrapper.BusyLightRingingVolume; }
            set { m_busyLightWrapper.BusyLightRingingVolume = value; }
        }

        /// <summary>
        /// The longest-ringing call fields start at -1 and empty strings.
        /// </summary>
        private int m_longestRingingCallId = -1; // API's call ID
        private int m_longestRingingAccountId = -1;
        private string m_longestRingingSipCallId = string.Empty;
        private string m_longestRingingAlertInfoHeaderValue = string.Empty;
        private Dictionary<string, Size> m_lastKnownVideoSizeDictionary = new Dictionary<string, Size>();
        private Dictionary<string, string> m_changedUciCallIds = new Dictionary<string, string>();

        #endregion

        #region Public properties

        /// <summary>
        /// Local_Sip-Client
        /// </summary>
        public UccSipClient SipClient
        {
            get { return m_sipClient; }
        }

        /// <summary>
        /// Local phone number manipulation functions
        /// </summary>
        public UccPhoneNumberConverter PhoneNumberConverter
        {
            get { return m_phoneNumberConverter; }
        }

        internal UccPhoneNumberFormat TapiCallerIdFormat
        {
            get { return m_tapiCallerIdFormat; }
            set { m_tapiCallerIdFormat = value; }
        }

        internal bool IsHeadlessClient { get; }
        
        internal UccServerConnection ServerConnection { get; }

        #endregion

        #region Public actions

        /// <summary>
        /// Tears down each collaborator in its own try/catch, so a failing headset or light wrapper
        /// does not stop the others. The light is set to off and disabled before it is disposed;
        /// temp files are deleted and the base processor is disposed last.
        /// </summary>
        public void Dispose()
        {
            try
            {
                m_busyLightWrapper.BusyLightMode = UccBusyLightMode.UccBusylightOff;
                m_busyLightWrapper.UseBusylight = false;
                m_busyLightWrapper.Dispose();
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }

            if (m_jabraDeviceServiceWrapper != null)
            {
                try
                {
                    m_jabraDeviceServiceWrapper.HookPressed -= OnJabraHookPressedEvent;
                    m_jabraDeviceServiceWrapper.RejectCallPressed -= OnJabraDeviceServiceWrapper_RejectCallPressed;
                    m_jabraDeviceServiceWrapper.DialPhoneNumber -= OnHeadsetButtonDialPhoneNumber;
                    m_jabraDeviceServiceWrapper.DialDtmf -= OnHeadsetButtonDialDtmf;
                    m_jabraDeviceServiceWrapper.FlashPressed -= OnJabraFlashPressed;
                    m_jabraDeviceServiceWrapper.Dispose();
                }
                catch (Exception exception)
                {
                    m_logger.ErrorException("", exception);
                }
            }

            try
            {
                TerminateSennheiserSdkConnection();
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }

            try
            {
                if (m_plantronicsWrapper != null)
                {
                    m_plantronicsWrapper.Dispose();
                }
            }
            catch (Exception exception)
            {
                m_logger.ErrorException("", exception);
            }

            try
            {
                // The timers are nulled after disposal; any exception here is swallowed without
                // logging.
                m_voicemailPlaybackProgressTimer.Dispose();
                m_voicemailPlaybackProgressTimer = null;
                m_AudioLinkDelayTimer.Dispose();
                m_AudioLinkDelayTimer = null;
            }
            catch (Exception)
            {
            }
            
            DeleteTempFiles();
            base.Dispose();
        }

        /// <summary>
        /// The CDR and presence flags are kept on this object; only level, SIP message logging and
        /// audio recording go to the SIP client.
        /// </summary>
        internal void ConfigureLogging(int logLevel, bool logSipMessages, bool recordAudio,
            bool logCdr, bool logPresence)
        {
            m_logCdr = logCdr;
            m_logPresence = logPresence;
            m_sipClient.ConfigureLogging(logLevel, logSipMessages, recordAudio);
        }
        /// <summary>
        /// An empty m_ringingSound means ringing is off. A configured file must end in .wav
        /// (case-insensitive) and exist either as given or under the application path; otherwise
        /// the default Ringing.wav in the application path is used. Example: "ring.mp3" is ignored
        /// and the default is used; "my.wav" missing as given but present under the application
        /// path is used from there.
        /// </summary>
        internal void SetRingingSound(bool playRingingSound, string soundFile)
        {
            if (!playRingingSound)
            {
                m_ringingSound = string.Empty;
                m_logger.Trace("Ringing: Disabled by configuration");
                return;
            }

            if (!string.IsNullOrEmpty(soundFile))
            {
                if (!soundFile.ToLower().EndsWith(".wav"))
                {
                    m_logger
                        .Trace("Ringing: configured sound file is not a wav file. Ignore {0}",
                            soundFile);
                    // Clearing the name sends control past the inner branch straight to the
                    // default file.
                    soundFile = string.Empty;
                }
                else
                {
                    if (File.Exists(soundFile))
                    {
                        m_logger
                            .Trace("Ringing: Use configured sound file {0}", soundFile);

                        m_ringingSound = soundFile;
                        return;
                    }

                    string tryNewPath = Path.Combine(UccUtils.ApplicationPath(), soundFile);
                    if (File.Exists(tryNewPath))
                    {
                        m_logger
                            .Trace("Ringing: Use configured sound file {0}", tryNewPath);

                        m_ringingSound = tryNewPath;
                        return;
                    }

                    // A missing .wav only logs a warning, then falls through to the default.
                    m_logger
                        .Warn("Ringing: Did not find configured sound file {0}", soundFile);
                }
            }

            // Try to use default file
            m_ringingSound = Path.Combine(UccUtils.ApplicationPath(), "Ringing.wav");
            m_logger
                .Trace("Ringing: Use default sound file {0}", m_ringingSound);
        }

        /// <summary>
        /// Plays a sample alert on the status light with the given sound and volume, independent of
        /// any call.
        /// </summary>
        public void StartBusylightAlertTest(string ringingSoundName, int ringingVolume)
        {
            m_busyLightWrapper.StartAlertSampleAsync(ringingSoundName, ringingVolume);
        }

        public void StopAlertSample()
        {
            m_busyLightWrapper.StopAlertSampleAsync();
        }

        /// <summary>
        /// Logs the four values first, then copies them onto the converter; later conversions use
        /// them.
        /// </summary>
        internal void SetDialParameters(string publicAccessPrefix, string areaCode,
            string languageCode, int internalNumberLength)
        {
            m_logger.Info("Public access prefix: {0}, area code: {1}, country: {2}, internal number length: {3}",
                publicAccessPrefix, areaCode, languageCode, internalNumberLength);
            m_phoneNumberConverter.AreaCode = areaCode;
            m_phoneNumberConverter.InternalNumberLength = internalNumberLength;
            m_phoneNumberConverter.PublicAccessPrefix = publicAccessPrefix;
            m_phoneNumberConverter.LanguageCode = languageCode;
        }

        internal void SetServiceNumbers(List<string> serviceNumbers)
        {
            m_phoneNumberConverter.SetServiceNumbers(serviceNumbers);
        }

        internal List<UccCountryInfo> CountryInfos => m_phoneNumberConverter.CountryInfos;

        #endregion

        #region Public functions

        /// <summary>
        /// Passes straight through to the converter, which fills all three out forms of the number.
        /// </summary>
        public void ConvertPhoneNumber(string phoneNumber, UccPhoneNumberSource phoneNumberSource,
            out string numberWithoutPublicAccessPrefix,
            out string numberWithoutOwnCountryCode,
            out string canonicalNumber)
        {
            m_phoneNumberConverter.ConvertPhoneNumber(phoneNumber, phoneNumberSource,
                out numberWithoutPublicAccessPrefix,
                out numberWithoutOwnCountryCode,
                out canonicalNumber);
        }
        
        public string CleanAndFixDialstring(string phoneNumber, UccPhoneNumberSource phoneNumberSource)
        {
            return m_phoneNumberConverter.CleanAndFixDialstring(phoneNumber, phoneNumberSource);
        }

        #endregion

        #region Internal Variables

        /// <summary>
        /// Guards the call collections; the video mouse handler holds it while it looks up
        /// m_sipCallId2SipCallInfoDictionary, m_uciCallIdDictionary and m_activeUciCalls.
        /// </summary>
        private object m_activeCallsLock = new object();

        private string m_lastRequestedPlaybackFileId = string.Empty;
        private UccRecordingFileType m_lastRequestedPlaybackFileType = UccRecordingFileType.None;
        #endregion
    }
}
