/*
 * Tells whether a call is inbound or outbound.
 */
namespace Cyteren.Tsp.Telephony
{
    using Cyteren.Tsp;
    public enum CallOrigin
    {
        Inbound = 0x80,
        Outbound = 1
    }
}
