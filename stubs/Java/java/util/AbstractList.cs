// Stand-in for IKVM's java.util.AbstractList: the shared body of ArrayList and LinkedList.
namespace java.util
{
    public abstract class AbstractList : List, System.Collections.IEnumerable
    {
        private readonly System.Collections.Generic.List<object> m_items = new System.Collections.Generic.List<object>();

        public int size() { return m_items.Count; }

        /// <summary>
        /// An index out of range gives ArgumentOutOfRangeException, not Java's
        /// IndexOutOfBoundsException.
        /// </summary>
        public object get(int index) { return m_items[index]; }

        public bool add(object o) { m_items.Add(o); return true; }

        public Iterator iterator() { return new EnumeratorIterator(m_items.GetEnumerator()); }

        public System.Collections.IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }

        private sealed class EnumeratorIterator : Iterator
        {
            private System.Collections.Generic.List<object>.Enumerator m_enumerator;
            private bool m_hasNext;

            internal EnumeratorIterator(System.Collections.Generic.List<object>.Enumerator enumerator)
            {
                m_enumerator = enumerator;
                m_hasNext = m_enumerator.MoveNext();
            }

            public bool hasNext() { return m_hasNext; }

            public object next()
            {
                // Java throws NoSuchElementException here; this stub throws
                // InvalidOperationException.
                if (!m_hasNext) throw new System.InvalidOperationException("no more elements");
                var current = m_enumerator.Current;
                m_hasNext = m_enumerator.MoveNext();
                return current;
            }
        }
    }
}
