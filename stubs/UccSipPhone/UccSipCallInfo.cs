// Stand-in for the SIP engine's call info (namespace UccSipPhone): one snapshot of a call as the
// engine reports it with IncomingSipCallEvent and SipCallStateChangedEvent. The client keeps the
// first snapshot it gets and folds later ones in with Update.
using System;

namespace UccSipPhone
{
    public class UccSipCallInfo
    {
        // Engine side: set by the engine for each event.
        public int PjSuaAccId { get; set; } = -1;
        public int PjSuaCallId { get; set; } = -1;
        public string SipCallId { get; set; } = string.Empty;
        public int PjSuaCallState { get; set; } = CallStates.UCC_PJSIP_INV_STATE_NULL;
        public int PjSuaCallReason { get; set; }
        public int PjSuaAudioState { get; set; }
        public bool IsUsingSrtp { get; set; }
        public int AsteriskHangupCauseCode { get; set; }
        public bool AutoAnswer { get; set; }
        public string AlertInfoHeaderValue { get; set; } = string.Empty;
        public string AssertedIdentityHeaderValue { get; set; } = string.Empty;
        public string UciCallId { get; set; } = string.Empty;
        public string UciCallIdSwitchPhone { get; set; } = string.Empty;
        public DateTime TimestampCreated { get; set; } = DateTime.Now;
        public float TxLevel { get; set; } = 1.0f;
        public float RxLevel { get; set; } = 1.0f;
        public int PeerVideoWindowHandle { get; set; }
        public int PeerVideoWidth { get; set; }
        public int PeerVideoHeight { get; set; }
        public bool ReceivingVideo { get; set; }
        public bool ReceivedVideoRtp { get; set; }
        public bool TransmittingVideo { get; set; }
        public int VideoCaptureDevice { get; set; } = -1;

        // Client side: kept by the client on its stored copy.
        public bool Accepted { get; set; }
        public bool ReceivedIncomingSipCallEvent { get; set; }

        public bool Disconnected => PjSuaCallState == CallStates.UCC_PJSIP_INV_STATE_DISCONNECTED;

        /// <summary>Takes the engine side of a newer snapshot of the same call; the client side stays.</summary>
        public void Update(UccSipCallInfo other)
        {
            if (other == null || ReferenceEquals(other, this))
                return;
            PjSuaAccId = other.PjSuaAccId;
            PjSuaCallId = other.PjSuaCallId;
            PjSuaCallState = other.PjSuaCallState;
            PjSuaCallReason = other.PjSuaCallReason;
            PjSuaAudioState = other.PjSuaAudioState;
            IsUsingSrtp |= other.IsUsingSrtp;
            AsteriskHangupCauseCode = other.AsteriskHangupCauseCode;
            AutoAnswer = other.AutoAnswer;
            if (!string.IsNullOrEmpty(other.AssertedIdentityHeaderValue))
                AssertedIdentityHeaderValue = other.AssertedIdentityHeaderValue;
            if (string.IsNullOrEmpty(UciCallId))
                UciCallId = other.UciCallId;
            TxLevel = other.TxLevel;
            RxLevel = other.RxLevel;
            TransmittingVideo = other.TransmittingVideo;
            VideoCaptureDevice = other.VideoCaptureDevice;
        }

        internal UccSipCallInfo Snapshot()
        {
            return (UccSipCallInfo)MemberwiseClone();
        }

        public override string ToString()
        {
            return $"SIP call {SipCallId} (pjsua call {PjSuaCallId}, account {PjSuaAccId}), state {PjSuaCallState}, reason {PjSuaCallReason}, UCI call {UciCallId}";
        }
    }
}
