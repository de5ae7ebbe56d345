// Stand-in for IKVM's java.lang.Integer (a boxed Java int).
namespace java.lang
{
    public sealed class Integer
    {
        private readonly int m_value;

        public Integer(int value) { m_value = value; }

        public int intValue() { return m_value; }

        public static Integer valueOf(int value) { return new Integer(value); }

        public override string ToString() { return m_value.ToString(); }
    }
}
