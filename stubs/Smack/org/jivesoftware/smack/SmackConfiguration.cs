// Stand-in for Smack's org.jivesoftware.smack.SmackConfiguration: process-wide settings.
namespace org.jivesoftware.smack
{
    public static class SmackConfiguration
    {
        /// <summary>Milliseconds to wait for a reply to a request.</summary>
        internal const int PacketReplyTimeout = 5000;

        internal static int KeepAliveInterval = 30000;

        /// <summary>Milliseconds between the whitespace keep-alives a logged-in connection sends (0 or less: none).</summary>
        public static void setKeepAliveInterval(int milliseconds) => KeepAliveInterval = milliseconds;
    }
}
