// Stand-in for the engine's VRage.Collections: a list whose additions and removals wait for ApplyChanges.
using System.Collections;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class CachingList<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();
        private readonly List<T> m_toAdd = new List<T>();
        private readonly List<T> m_toRemove = new List<T>();

        public int Count => m_items.Count;

        public void Add(T item) => m_toAdd.Add(item);

        public void Remove(T item) => m_toRemove.Add(item);

        public void ApplyChanges()
        {
            m_items.AddRange(m_toAdd);
            m_toAdd.Clear();
            foreach (var item in m_toRemove)
                m_items.Remove(item);
            m_toRemove.Clear();
        }

        public List<T>.Enumerator GetEnumerator() => m_items.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
