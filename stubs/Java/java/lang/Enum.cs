// Stand-in for IKVM's java.lang.Enum: the base of Java enum constants (one instance per constant, compared with ==).
namespace java.lang
{
    public abstract class Enum
    {
        private readonly string m_name;
        private readonly int m_ordinal;

        protected Enum(string name, int ordinal)
        {
            m_name = name;
            m_ordinal = ordinal;
        }

        public int ordinal() { return m_ordinal; }

        public override string ToString() { return m_name; }

        public string toString() { return m_name; }
    }
}
