// Part of the Smack stand-in: the java.util.Collection and Iterator handed out by packets and multi-user chats.
using System.Collections.Generic;

namespace org.jivesoftware.smack
{
    internal sealed class JavaCollection : java.util.Collection
    {
        private readonly List<object> m_items;

        internal JavaCollection(List<object> items)
        {
            m_items = items;
        }

        public java.util.Iterator iterator() => new JavaIterator(m_items.GetEnumerator());

        private sealed class JavaIterator : java.util.Iterator
        {
            private List<object>.Enumerator m_enumerator;
            private bool m_hasNext;

            internal JavaIterator(List<object>.Enumerator enumerator)
            {
                m_enumerator = enumerator;
                m_hasNext = m_enumerator.MoveNext();
            }

            public bool hasNext() => m_hasNext;

            public object next()
            {
                if (!m_hasNext) throw new System.InvalidOperationException("no more elements");
                var current = m_enumerator.Current;
                m_hasNext = m_enumerator.MoveNext();
                return current;
            }
        }
    }
}
