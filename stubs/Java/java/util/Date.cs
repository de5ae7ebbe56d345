// Stand-in for IKVM's java.util.Date: milliseconds since 1970-01-01 UTC.
namespace java.util
{
    public class Date
    {
        private readonly long m_time;

        public Date(long time) { m_time = time; }

        public long getTime() { return m_time; }

        /// <summary>
        /// Prints UTC, unlike Java's local-time text.
        /// </summary>
        public override string ToString() { return System.DateTimeOffset.FromUnixTimeMilliseconds(m_time).UtcDateTime.ToString("u"); }
    }
}
