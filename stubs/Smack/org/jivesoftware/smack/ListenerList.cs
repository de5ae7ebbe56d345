// Part of the Smack stand-in (no Smack type of its own): adds, removes and copies the listener lists the stand-in's
// classes keep, under the list's own lock.
using System.Collections.Generic;
using System.Linq;

namespace org.jivesoftware.smack
{
    internal static class ListenerList
    {
        internal static void Add<T>(List<T> list, T item)
        {
            lock (list) if (!list.Contains(item)) list.Add(item);
        }

        internal static void Remove<T>(List<T> list, T item)
        {
            lock (list) list.Remove(item);
        }

        internal static List<T> Snapshot<T>(List<T> list)
        {
            lock (list) return list.ToList();
        }
    }
}
