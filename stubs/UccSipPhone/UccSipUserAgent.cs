// Stand-in for the native SIP user agent (namespace UccSipPhone), with the members and events the
// client's SIP layer uses. No media: levels and RTP counters read 0, previews open no window and waves
// played on a speaker are only checked.
//
// Signalling: each account keeps one TCP connection to its registrar (the server address and SIP
// port the client passes, loopback here), one message a line, fields split by tabs:
//   agent -> server: REGISTER user realm password | UNREGISTER | INVITE sipCallId target video(0|1)
//                    RINGING sipCallId | ANSWER sipCallId | BYE sipCallId | DTMF sipCallId digits
//                    VIDEO sipCallId sending(0|1) width height (the video this side sends, for the peer)
//   server -> agent: REGISTERED code text
//                    INVITE sipCallId from uciCallId uciCallIdSwitchPhone autoAnswer(0|1) alertInfo
//                    RINGING sipCallId [uciCallId] | ANSWER sipCallId [uciCallId]
//                    BYE sipCallId code [hangupCause] | HOLD sipCallId | RESUME sipCallId
//                    VIDEO sipCallId sending(0|1) width height (the peer's video: this side receives it)
// A registrar that cannot be reached, or a lost connection, is reported as 408 (no answer) and
// tried again after RetryMilliseconds until the account is removed.
// Events are raised one at a time, in order, on the agent's own event thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UccSipPhone
{
    public delegate void UccSipRegistrationStateHandler(int accountId, bool registered, int statusCode, string statusMessage);
    public delegate void UccSipCallHandler(UccSipCallInfo callInfo);
    public delegate void UccSipAudioStateHandler(int accountId, string sipCallId, int audioState, bool isUsingSrtp);
    public delegate void UccSipTlsStateHandler(string certInfo, string hostInfo, uint tlsState);
    public delegate void UccSipVideoStateHandler(int accountId, string sipCallId, int hWndPeer, int width, int height, bool receivingVideo, int captureDevice, bool transmittingVideo, bool justReceivedRtpData);
    public delegate void UccSipVideoMouseButtonHandler(int accountId, string sipCallId, int buttonIndex, bool buttonDown, int x, int y, int remoteX, int remoteY);

    public class UccSipUserAgent
    {
        private const int ConnectTimeoutMilliseconds = 5000;
        private const int RetryMilliseconds = 30000;
        // Audio media states as the client stores them: none, active, held by the remote side.
        private const int AudioNone = 0;
        private const int AudioActive = 1;
        private const int AudioRemoteHold = 3;

        public event UccSipRegistrationStateHandler SipRegistrationStateChangedEvent;
        public event UccSipCallHandler IncomingSipCallEvent;
        public event UccSipCallHandler SipCallStateChangedEvent;
        public event UccSipAudioStateHandler SipAudioStateChangedEvent;
        public event UccSipTlsStateHandler TlsStateChangedEvent;
        public event UccSipVideoStateHandler SipVideoStateChangedEvent;
        public event UccSipVideoMouseButtonHandler SipVideoWindowMouseButtonEvent;

        private class Account
        {
            public int Id;
            public string User, Server, Realm, Password;
            public int Port;
            public TcpClient Tcp;
            public StreamWriter Writer;
            public bool Registered;
            public bool Removed;
        }

        private class Call
        {
            public Account Account;
            public UccSipCallInfo Info;
            public bool Incoming;
        }

        private readonly object m_lock = new object();
        private readonly Dictionary<int, Account> m_accounts = new Dictionary<int, Account>();
        private readonly Dictionary<int, Call> m_calls = new Dictionary<int, Call>();
        private readonly BlockingCollection<Action> m_events = new BlockingCollection<Action>();
        private readonly List<UccSipAudioDevice> m_audioDevices = new List<UccSipAudioDevice>();
        private readonly List<UccSipVideoDevice> m_videoDevices = new List<UccSipVideoDevice>();
        private int m_nextAccountId;
        private int m_nextCallId;
        private string m_ownIp = string.Empty;
        private int m_microphoneId;
        private int m_speakersId;

        public UccSipUserAgent(int rtpStartPort, int rtpPortRange, int logLevel, bool logSipMessages, bool recordAudio,
            string userAgent, bool isHeadless, string loggerName, bool useDirectXVideo)
        {
            m_audioDevices.Add(new UccSipAudioDevice("Microphone") { DeviceId = 1, HasMicrophone = true, IsPluggedIn = true });
            m_audioDevices.Add(new UccSipAudioDevice("Speaker") { DeviceId = 2, HasSpeaker = true, IsPluggedIn = true });
            m_microphoneId = 1;
            m_speakersId = 2;

            var camera = new UccSipVideoDevice { DeviceId = 1, Name = "Camera", Driver = "camera", IsCaptureDevice = true };
            camera.VideoFormats.Add(new UccSipVideoFormat(640, 480));
            camera.VideoFormats.Add(new UccSipVideoFormat(1280, 720));
            var screen = new UccSipVideoDevice { DeviceId = 2, Name = "Screen 1", Driver = @"\\.\DISPLAY1", IsCaptureDevice = true, IsScreenCaptureDevice = true };
            screen.VideoFormats.Add(new UccSipVideoFormat(1920, 1080));
            m_videoDevices.Add(camera);
            m_videoDevices.Add(screen);

            new Thread(() =>
            {
                foreach (var raise in m_events.GetConsumingEnumerable())
                {
                    try { raise(); }
                    catch (Exception) { /* a subscriber's exception must not stop the event thread */ }
                }
            }) { IsBackground = true, Name = "SIP events" }.Start();
        }

        #region settings

        // Logging, codec and echo-cancelling settings: a media-less engine has nothing they would change.
        public void ConfigureLogging(int logLevel, bool logSipMessages, bool recordAudio)
        {
        }

        public void InitAudioCodecs(uint prioG722, uint prioALaw, uint prioULaw, uint prioOpus)
        {
        }

        public void InitVideoCodecs(uint prioH264)
        {
        }

        public void SetAec(bool enableSpeexAec, bool enableSpeexAgc, bool enableSpeexDenoise, bool enableWebRtcAec)
        {
        }

        /// <summary>Local address the registrar connections bind to; empty or unparsable means any.</summary>
        public void SetOwnIp(string ownIp)
        {
            m_ownIp = ownIp ?? string.Empty;
        }

        #endregion

        #region accounts

        public void AddAccount(string user, string serverAddress, string realm, string password, int port, ref int accountId)
        {
            var account = new Account { User = user, Server = serverAddress, Realm = realm, Password = password, Port = port };
            lock (m_lock)
            {
                account.Id = m_nextAccountId++;
                m_accounts[account.Id] = account;
            }
            accountId = account.Id;
            new Thread(() => RunAccount(account)) { IsBackground = true, Name = "SIP account " + account.Id }.Start();
        }

        public void RemoveAccount(int accountId)
        {
            Account account;
            lock (m_lock)
            {
                if (!m_accounts.TryGetValue(accountId, out account))
                    return;
                m_accounts.Remove(accountId);
                account.Removed = true;
                foreach (var call in m_calls.Values.Where(c => c.Account == account).ToList())
                    EndCall(call, true, EndReason(call), 0);
                Send(account, "UNREGISTER");
                account.Tcp?.Close();
                if (account.Registered)
                {
                    account.Registered = false;
                    RaiseRegistration(account.Id, false, (int)UccSipStatusCode.UCC_PJSIP_SC_OK, "OK");
                }
            }
        }

        public bool IsLoggedInAndCallActive()
        {
            lock (m_lock)
            {
                return m_accounts.Values.Any(a => a.Registered) && m_calls.Count > 0;
            }
        }

        private void RunAccount(Account account)
        {
            while (true)
            {
                TcpClient tcp = null;
                try
                {
                    IPAddress ownIp;
                    tcp = IPAddress.TryParse(m_ownIp, out ownIp) ? new TcpClient(new IPEndPoint(ownIp, 0)) : new TcpClient();
                    if (!tcp.ConnectAsync(account.Server, account.Port).Wait(ConnectTimeoutMilliseconds))
                        throw new TimeoutException();
                    var stream = tcp.GetStream();
                    lock (m_lock)
                    {
                        if (account.Removed)
                        {
                            tcp.Close();
                            return;
                        }
                        account.Tcp = tcp;
                        account.Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                        Send(account, "REGISTER", account.User, account.Realm, account.Password);
                    }
                    var reader = new StreamReader(stream, new UTF8Encoding(false));
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lock (m_lock)
                        {
                            if (account.Removed)
                                return;
                            Handle(account, line.Split('\t'));
                        }
                    }
                }
                catch (Exception)
                {
                    // unreachable registrar or broken connection: reported below
                }

                lock (m_lock)
                {
                    tcp?.Close();
                    if (account.Removed)
                        return;
                    account.Tcp = null;
                    account.Writer = null;
                    foreach (var call in m_calls.Values.Where(c => c.Account == account).ToList())
                        EndCall(call, false, (int)UccSipStatusCode.UCC_PJSIP_SC_REQUEST_TIMEOUT, 0);
                    account.Registered = false;
                    RaiseRegistration(account.Id, false, (int)UccSipStatusCode.UCC_PJSIP_SC_REQUEST_TIMEOUT, "Request Timeout");
                }
                for (int waited = 0; waited < RetryMilliseconds && !account.Removed; waited += 100)
                    Thread.Sleep(100);
                if (account.Removed)
                    return;
            }
        }

        /// <summary>One message from the registrar; called under m_lock.</summary>
        private void Handle(Account account, string[] f)
        {
            string Field(int i) => f.Length > i ? f[i] : string.Empty;
            int code;
            if (f[0] == "REGISTERED")
            {
                int.TryParse(Field(1), out code);
                account.Registered = code == (int)UccSipStatusCode.UCC_PJSIP_SC_OK;
                RaiseRegistration(account.Id, account.Registered, code, Field(2));
                return;
            }
            if (f[0] == "INVITE")
            {
                var call = new Call
                {
                    Account = account,
                    Incoming = true,
                    Info = new UccSipCallInfo
                    {
                        PjSuaAccId = account.Id,
                        PjSuaCallId = m_nextCallId++,
                        SipCallId = Field(1),
                        PjSuaCallState = CallStates.UCC_PJSIP_INV_STATE_INCOMING,
                        AssertedIdentityHeaderValue = Field(2),
                        UciCallId = Field(3),
                        UciCallIdSwitchPhone = Field(4),
                        AutoAnswer = Field(5) == "1",
                        AlertInfoHeaderValue = Field(6)
                    }
                };
                m_calls[call.Info.PjSuaCallId] = call;
                var incoming = call.Info.Snapshot();
                Raise(() => IncomingSipCallEvent?.Invoke(incoming));
                // A call marked for auto answer is taken at once; any other call alerts.
                if (call.Info.AutoAnswer)
                {
                    Answer(call);
                    return;
                }
                Send(account, "RINGING", call.Info.SipCallId);
                SetState(call, CallStates.UCC_PJSIP_INV_STATE_EARLY, (int)UccSipStatusCode.UCC_PJSIP_SC_RINGING);
                return;
            }
            var found = m_calls.Values.FirstOrDefault(c => c.Account == account && c.Info.SipCallId == Field(1));
            if (found == null)
                return;
            if (!string.IsNullOrEmpty(Field(2)) && (f[0] == "RINGING" || f[0] == "ANSWER"))
                found.Info.UciCallId = Field(2);
            switch (f[0])
            {
                case "RINGING":
                    if (!found.Incoming && found.Info.PjSuaCallState == CallStates.UCC_PJSIP_INV_STATE_CALLING)
                        SetState(found, CallStates.UCC_PJSIP_INV_STATE_EARLY, (int)UccSipStatusCode.UCC_PJSIP_SC_RINGING);
                    break;
                case "ANSWER":
                    if (!found.Incoming && found.Info.PjSuaCallState < CallStates.UCC_PJSIP_INV_STATE_CONNECTING)
                        Connect(found);
                    break;
                case "BYE":
                    int.TryParse(Field(2), out code);
                    int cause;
                    int.TryParse(Field(3), out cause);
                    EndCall(found, false, code, cause);
                    break;
                case "HOLD":
                case "RESUME":
                    if (found.Info.PjSuaCallState == CallStates.UCC_PJSIP_INV_STATE_CONFIRMED)
                        SetAudioState(found, f[0] == "HOLD" ? AudioRemoteHold : AudioActive);
                    break;
                case "VIDEO":
                    int width, height;
                    int.TryParse(Field(3), out width);
                    int.TryParse(Field(4), out height);
                    found.Info.ReceivingVideo = Field(2) == "1";
                    RaiseVideo(found, width, height, found.Info.ReceivingVideo);
                    break;
            }
        }

        #endregion

        #region calls

        /// <summary>Places a call to target (number@realm) through a connected account; returns the call id.</summary>
        public int PlaceCall(int accountId, string target, bool videoCall)
        {
            lock (m_lock)
            {
                Account account;
                if (!m_accounts.TryGetValue(accountId, out account) || account.Writer == null)
                    throw new InvalidOperationException($"SIP account {accountId} has no connection to its registrar");
                var call = new Call
                {
                    Account = account,
                    Info = new UccSipCallInfo
                    {
                        PjSuaAccId = accountId,
                        PjSuaCallId = m_nextCallId++,
                        SipCallId = Guid.NewGuid().ToString("N") + "@" + account.Realm,
                        PjSuaCallState = CallStates.UCC_PJSIP_INV_STATE_CALLING
                    }
                };
                m_calls[call.Info.PjSuaCallId] = call;
                Send(account, "INVITE", call.Info.SipCallId, target, videoCall ? "1" : "0");
                RaiseState(call);
                return call.Info.PjSuaCallId;
            }
        }

        public void AnswerIncomingCall(int accountId, int callId)
        {
            lock (m_lock)
            {
                var call = GetCall(callId);
                if (!call.Incoming || call.Info.PjSuaCallState >= CallStates.UCC_PJSIP_INV_STATE_CONNECTING)
                    throw new InvalidOperationException($"SIP call {callId} is not an alerting incoming call");
                Answer(call);
            }
        }

        /// <summary>Ends a call in any state: declines an alerting incoming call, cancels an outgoing one.</summary>
        public void HangupCall(int accountId, int callId)
        {
            lock (m_lock)
            {
                Call call;
                if (m_calls.TryGetValue(callId, out call))
                    EndCall(call, true, EndReason(call), 0);
            }
        }

        public void PlayDtmf(int callId, string dtmfDigits)
        {
            lock (m_lock)
            {
                var call = GetActiveCall(callId);
                if (string.IsNullOrEmpty(dtmfDigits) || dtmfDigits.Any(d => "0123456789*#ABCD".IndexOf(char.ToUpperInvariant(d)) < 0))
                    throw new ArgumentException($"Not DTMF digits: '{dtmfDigits}'", nameof(dtmfDigits));
                Send(call.Account, "DTMF", call.Info.SipCallId, dtmfDigits);
            }
        }

        /// <summary>The knocking tone of a second call; played into an active call (no media here).</summary>
        public void Play2ndCallNotification(int accountId, int callId)
        {
            lock (m_lock)
            {
                GetActiveCall(callId);
            }
        }

        public void SetTxLevel(int callId, float level)
        {
            lock (m_lock)
            {
                GetCall(callId).Info.TxLevel = CheckLevel(level);
            }
        }

        public void SetRxLevel(int callId, float level)
        {
            lock (m_lock)
            {
                GetCall(callId).Info.RxLevel = CheckLevel(level);
            }
        }

        /// <summary>Signal levels of a running call; without media they are 0.</summary>
        public bool GetSignalLevel(int callId, ref uint txLevel, ref uint rxLevel)
        {
            lock (m_lock)
            {
                txLevel = 0;
                rxLevel = 0;
                return IsMediaRunning(callId);
            }
        }

        public bool GetRtpStats(int callId, ref uint txPackets, ref uint rxPackets, ref uint txLoss, ref uint rxLoss)
        {
            lock (m_lock)
            {
                txPackets = rxPackets = txLoss = rxLoss = 0;
                return IsMediaRunning(callId);
            }
        }

        public bool GetVideoRtpStats(int callId, ref uint txPackets, ref uint rxPackets, ref uint txLoss, ref uint rxLoss)
        {
            lock (m_lock)
            {
                txPackets = rxPackets = txLoss = rxLoss = 0;
                Call call;
                return m_calls.TryGetValue(callId, out call) && call.Info.TransmittingVideo;
            }
        }

        private void Answer(Call call)
        {
            Send(call.Account, "ANSWER", call.Info.SipCallId);
            Connect(call);
        }

        private void Connect(Call call)
        {
            SetState(call, CallStates.UCC_PJSIP_INV_STATE_CONNECTING, (int)UccSipStatusCode.UCC_PJSIP_SC_OK);
            SetState(call, CallStates.UCC_PJSIP_INV_STATE_CONFIRMED, (int)UccSipStatusCode.UCC_PJSIP_SC_OK);
            SetAudioState(call, AudioActive);
        }

        private static int EndReason(Call call)
        {
            if (call.Info.PjSuaCallState >= CallStates.UCC_PJSIP_INV_STATE_CONNECTING)
                return (int)UccSipStatusCode.UCC_PJSIP_SC_OK;
            return call.Incoming ? (int)UccSipStatusCode.UCC_PJSIP_SC_DECLINE : (int)UccSipStatusCode.UCC_PJSIP_SC_REQUEST_TERMINATED;
        }

        private void EndCall(Call call, bool local, int reason, int hangupCause)
        {
            if (local)
                Send(call.Account, "BYE", call.Info.SipCallId);
            m_calls.Remove(call.Info.PjSuaCallId);
            call.Info.AsteriskHangupCauseCode = hangupCause;
            call.Info.PjSuaAudioState = AudioNone;
            call.Info.TransmittingVideo = false;
            SetState(call, CallStates.UCC_PJSIP_INV_STATE_DISCONNECTED, reason);
        }

        private void SetState(Call call, int state, int reason)
        {
            call.Info.PjSuaCallState = state;
            call.Info.PjSuaCallReason = reason;
            RaiseState(call);
        }

        private void SetAudioState(Call call, int audioState)
        {
            call.Info.PjSuaAudioState = audioState;
            int accountId = call.Info.PjSuaAccId;
            string sipCallId = call.Info.SipCallId;
            Raise(() => SipAudioStateChangedEvent?.Invoke(accountId, sipCallId, audioState, false));
        }

        private Call GetCall(int callId)
        {
            Call call;
            if (!m_calls.TryGetValue(callId, out call))
                throw new ArgumentException($"No SIP call {callId}", nameof(callId));
            return call;
        }

        private Call GetActiveCall(int callId)
        {
            var call = GetCall(callId);
            if (call.Info.PjSuaCallState != CallStates.UCC_PJSIP_INV_STATE_CONNECTING && call.Info.PjSuaCallState != CallStates.UCC_PJSIP_INV_STATE_CONFIRMED)
                throw new InvalidOperationException($"SIP call {callId} is not connected");
            return call;
        }

        private bool IsMediaRunning(int callId)
        {
            Call call;
            return m_calls.TryGetValue(callId, out call) && call.Info.PjSuaCallState == CallStates.UCC_PJSIP_INV_STATE_CONFIRMED;
        }

        private static float CheckLevel(float level)
        {
            if (level < 0.0f || float.IsNaN(level))
                throw new ArgumentOutOfRangeException(nameof(level));
            return level;
        }

        #endregion

        #region video

        public void AddVideo(int callId, int captureId)
        {
            lock (m_lock)
            {
                var call = GetActiveCall(callId);
                SetVideo(call, true, GetVideoDevice(captureId).DeviceId);
            }
        }

        public void ChangeVideoCaptureDevice(int callId, int captureId)
        {
            lock (m_lock)
            {
                var call = GetCall(callId);
                if (!call.Info.TransmittingVideo)
                    throw new InvalidOperationException($"SIP call {callId} sends no video");
                SetVideo(call, true, GetVideoDevice(captureId).DeviceId);
            }
        }

        /// <summary>Stops sending video; with sendStillImage the peer would get a still picture (no media here).</summary>
        public void RemoveVideo(int callId, bool sendStillImage)
        {
            lock (m_lock)
            {
                SetVideo(GetCall(callId), false, -1);
            }
        }

        public void SetDefaultVideoFormat(int width, int height, int fpsNum, int fpsDenum, uint bpsAverage, uint bpsMax, bool isScreenCapture)
        {
            CheckVideoFormat(width, height, fpsNum, fpsDenum);
        }

        public void ChangeVideoFormat(int callId, int width, int height, int fpsNum, int fpsDenum, uint bpsAverage, uint bpsMax, bool isScreenCapture)
        {
            lock (m_lock)
            {
                GetCall(callId);
                CheckVideoFormat(width, height, fpsNum, fpsDenum);
            }
        }

        /// <summary>Opens the preview of a capture device and reports its size; there is no window, so the handle is 0.</summary>
        public int ShowPreviewWindow(int captureDeviceId, ref int width, ref int height)
        {
            lock (m_lock)
            {
                var device = GetVideoDevice(captureDeviceId);
                width = device.VideoFormats[0].Width;
                height = device.VideoFormats[0].Height;
                return 0;
            }
        }

        public void ClosePreviewWindow(int captureDeviceId)
        {
            lock (m_lock)
            {
                GetVideoDevice(captureDeviceId);
            }
        }

        public void ClosePreviewWindow()
        {
        }

        /// <summary>Sets what the call sends and tells the peer (VIDEO with the device's first format).</summary>
        private void SetVideo(Call call, bool transmitting, int captureDevice)
        {
            call.Info.TransmittingVideo = transmitting;
            call.Info.VideoCaptureDevice = captureDevice;
            var format = transmitting ? GetVideoDevice(captureDevice).VideoFormats[0] : new UccSipVideoFormat(0, 0);
            Send(call.Account, "VIDEO", call.Info.SipCallId, transmitting ? "1" : "0", format.Width.ToString(), format.Height.ToString());
            RaiseVideo(call, 0, 0, false);
        }

        /// <summary>The call's video state; a peer's VIDEO counts as received RTP data. There is no window: the handle is 0.</summary>
        private void RaiseVideo(Call call, int width, int height, bool justReceivedRtpData)
        {
            int accountId = call.Info.PjSuaAccId;
            string sipCallId = call.Info.SipCallId;
            bool receiving = call.Info.ReceivingVideo;
            int captureDevice = call.Info.VideoCaptureDevice;
            bool transmitting = call.Info.TransmittingVideo;
            Raise(() => SipVideoStateChangedEvent?.Invoke(accountId, sipCallId, 0, width, height, receiving, captureDevice, transmitting, justReceivedRtpData));
        }

        /// <summary>Capture device by id; 0 is the default camera.</summary>
        private UccSipVideoDevice GetVideoDevice(int captureId)
        {
            var device = captureId == 0
                ? m_videoDevices.First(d => d.IsCaptureDevice && !d.IsScreenCaptureDevice)
                : m_videoDevices.FirstOrDefault(d => d.DeviceId == captureId && d.IsCaptureDevice);
            if (device == null)
                throw new ArgumentException($"No video capture device {captureId}", nameof(captureId));
            return device;
        }

        private static void CheckVideoFormat(int width, int height, int fpsNum, int fpsDenum)
        {
            if (width <= 0 || height <= 0 || fpsNum <= 0 || fpsDenum <= 0)
                throw new ArgumentException($"Invalid video format {width}x{height} at {fpsNum}/{fpsDenum} fps");
        }

        #endregion

        #region devices

        public void GetAvailableVoiceDevices(ref List<UccSipAudioDevice> audioDevices)
        {
            lock (m_lock)
            {
                audioDevices = m_audioDevices.Select(d => d.Copy()).ToList();
            }
        }

        public void GetAvailableVideoDevices(ref List<UccSipVideoDevice> videoDevices)
        {
            lock (m_lock)
            {
                videoDevices = m_videoDevices.Select(d => d.Copy()).ToList();
            }
        }

        /// <summary>Selects the devices calls use; 0 means the default one of each kind.</summary>
        public void SetVoiceDevices(int microphoneId, int speakersId)
        {
            lock (m_lock)
            {
                m_microphoneId = GetAudioDevice(microphoneId, true).DeviceId;
                m_speakersId = GetAudioDevice(speakersId, false).DeviceId;
            }
        }

        public void GetCurrentVoiceDevices(ref int microphoneId, ref int speakersId)
        {
            lock (m_lock)
            {
                microphoneId = m_microphoneId;
                speakersId = m_speakersId;
            }
        }

        /// <summary>Enumerates the devices again; the stand-in's list does not change.</summary>
        public void RefreshVoiceAndVideoDevices()
        {
        }

        public void SystestPlayTone(int audioDevice)
        {
            lock (m_lock)
            {
                GetAudioDevice(audioDevice, false);
            }
        }

        /// <summary>True when the play device has a speaker and the record device a microphone.</summary>
        public bool SystestAudioDeviceTest(int playDevice, int recordDevice, ref UccSipAudioTestResult testResult)
        {
            lock (m_lock)
            {
                testResult = testResult ?? new UccSipAudioTestResult();
                return m_audioDevices.Any(d => (playDevice == 0 || d.DeviceId == playDevice) && d.HasSpeaker)
                    && m_audioDevices.Any(d => (recordDevice == 0 || d.DeviceId == recordDevice) && d.HasMicrophone);
            }
        }

        /// <summary>
        /// Plays a wave (a whole RIFF file in memory) on a speaker device, 0 meaning the default one.
        /// No media here: the wave and the device are checked, nothing sounds; the caller keeps time.
        /// </summary>
        public void PlayWave(byte[] wave, int deviceId)
        {
            if (wave == null || wave.Length < 12 || Encoding.ASCII.GetString(wave, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wave, 8, 4) != "WAVE")
                throw new ArgumentException("Not a wave file", nameof(wave));
            lock (m_lock)
            {
                GetAudioDevice(deviceId, false);
            }
        }

        private UccSipAudioDevice GetAudioDevice(int deviceId, bool microphone)
        {
            var device = m_audioDevices.FirstOrDefault(d => (deviceId == 0 || d.DeviceId == deviceId) && (microphone ? d.HasMicrophone : d.HasSpeaker));
            if (device == null)
                throw new ArgumentException($"No {(microphone ? "microphone" : "speaker")} device {deviceId}", nameof(deviceId));
            return device;
        }

        #endregion

        #region helpers

        private static void Send(Account account, params string[] fields)
        {
            try
            {
                account.Writer?.WriteLine(string.Join("\t", fields.Select(x => (x ?? string.Empty).Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '))));
            }
            catch (Exception)
            {
                // a broken connection is reported by the account's reader
            }
        }

        private void Raise(Action raise)
        {
            m_events.Add(raise);
        }

        private void RaiseRegistration(int accountId, bool registered, int code, string text)
        {
            Raise(() => SipRegistrationStateChangedEvent?.Invoke(accountId, registered, code, text));
        }

        private void RaiseState(Call call)
        {
            var snapshot = call.Info.Snapshot();
            Raise(() => SipCallStateChangedEvent?.Invoke(snapshot));
        }

        #endregion
    }
}
