// Stand-in for IKVM's java.util.AbstractList: the shared body of ArrayList and LinkedList.
namespace java.util
{
    public abstract class AbstractList : List, System.Collections.IEnumerable
    {
        private readonly System.Collections.Generic.List<object> m_items = new System.Collections.Generic.List<object>();

        public int size() { return m_items.Count; }

        public object get(int index) { return m_items[index]; }

        public bool add(object o) { m_items.Add(o); return true; }

        public System.Collections.IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
    }
}
