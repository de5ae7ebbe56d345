/*
 * Lists the states a call can be in.
 */
namespace Cyteren.Tsp.Telephony
{
    using Cyteren.Tsp;
    /// <summary>
    /// Each value is a distinct single bit from 1 to 0x8000, so no two states share a bit.
    /// </summary>
    public enum CallState
    {
        Accepted = 4,
        Busy = 0x40,
        Conferenced = 0x800,
        Connected = 0x100,
        Dialing = 0x10,
        DialTone = 8,
        Disconnected = 0x4000,
        Idle = 1,
        OnHold = 0x400,
        OnHoldPendConf = 0x1000,
        OnHoldPendTransfer = 0x2000,
        Offering = 2,
        Proceeding = 0x200,
        RingBack = 0x20,
        SpecialInfo = 0x80,
        Unknown = 0x8000
    }
}
