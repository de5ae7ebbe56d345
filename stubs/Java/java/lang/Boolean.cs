// Stand-in for IKVM's java.lang.Boolean (a boxed Java boolean).
namespace java.lang
{
    public sealed class Boolean
    {
        private readonly bool m_value;

        public Boolean(bool value) { m_value = value; }

        public bool booleanValue() { return m_value; }

        /// <summary>
        /// Returns a new instance on each call, unlike Java, which returns the shared Boolean.TRUE
        /// or Boolean.FALSE.
        /// </summary>
        public static Boolean valueOf(bool value) { return new Boolean(value); }

        public override string ToString() { return m_value ? "true" : "false"; }
    }
}
