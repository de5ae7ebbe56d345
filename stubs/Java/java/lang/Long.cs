// Stand-in for IKVM's java.lang.Long (a boxed Java long).
namespace java.lang
{
    public sealed class Long
    {
        private readonly long m_value;

        public Long(long value) { m_value = value; }

        public long longValue() { return m_value; }

        public static Long valueOf(long value) { return new Long(value); }

        public override string ToString() { return m_value.ToString(); }
    }
}
