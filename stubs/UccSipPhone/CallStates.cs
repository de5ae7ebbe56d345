// Stand-in for the SIP engine's call-state and status-code constants (namespace UccSipPhone).
// One state set under the three names the callers use; the numbers are those of the open pjsip
// invite session states, which the callers also compare as plain ints (0..6).
namespace UccSipPhone
{
    public static class CallStates
    {
        public const int UCC_PJSIP_INV_STATE_NULL = 0;
        public const int UCC_PJSIP_INV_STATE_CALLING = 1;
        public const int UCC_PJSIP_INV_STATE_INCOMING = 2;
        public const int UCC_PJSIP_INV_STATE_EARLY = 3;
        public const int UCC_PJSIP_INV_STATE_CONNECTING = 4;
        public const int UCC_PJSIP_INV_STATE_CONFIRMED = 5;
        public const int UCC_PJSIP_INV_STATE_DISCONNECTED = 6;
    }

    public enum pjsip_inv_state_
    {
        PJSIP_INV_STATE_NULL = CallStates.UCC_PJSIP_INV_STATE_NULL,
        PJSIP_INV_STATE_CALLING = CallStates.UCC_PJSIP_INV_STATE_CALLING,
        PJSIP_INV_STATE_INCOMING = CallStates.UCC_PJSIP_INV_STATE_INCOMING,
        PJSIP_INV_STATE_EARLY = CallStates.UCC_PJSIP_INV_STATE_EARLY,
        PJSIP_INV_STATE_CONNECTING = CallStates.UCC_PJSIP_INV_STATE_CONNECTING,
        PJSIP_INV_STATE_CONFIRMED = CallStates.UCC_PJSIP_INV_STATE_CONFIRMED,
        PJSIP_INV_STATE_DISCONNECTED = CallStates.UCC_PJSIP_INV_STATE_DISCONNECTED
    }

    public enum sip_inv_state
    {
        SIP_INV_STATE_NULL = CallStates.UCC_PJSIP_INV_STATE_NULL,
        SIP_INV_STATE_CALLING = CallStates.UCC_PJSIP_INV_STATE_CALLING,
        SIP_INV_STATE_INCOMING = CallStates.UCC_PJSIP_INV_STATE_INCOMING,
        SIP_INV_STATE_EARLY = CallStates.UCC_PJSIP_INV_STATE_EARLY,
        SIP_INV_STATE_CONNECTING = CallStates.UCC_PJSIP_INV_STATE_CONNECTING,
        SIP_INV_STATE_CONFIRMED = CallStates.UCC_PJSIP_INV_STATE_CONFIRMED,
        SIP_INV_STATE_DISCONNECTED = CallStates.UCC_PJSIP_INV_STATE_DISCONNECTED
    }

    /// <summary>SIP status codes (RFC 3261) the engine reports as call reasons and registration results.</summary>
    public enum UccSipStatusCode
    {
        UCC_PJSIP_SC_RINGING = 180,
        UCC_PJSIP_SC_OK = 200,
        UCC_PJSIP_SC_REQUEST_TIMEOUT = 408,
        UCC_PJSIP_SC_REQUEST_TERMINATED = 487,
        UCC_PJSIP_SC_SERVICE_UNAVAILABLE = 503,
        UCC_PJSIP_SC_DECLINE = 603
    }
}
