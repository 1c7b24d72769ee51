// Stand-in for the engine's VRage.Collections: CachingList, a list whose additions and removals wait until ApplyChanges, so it can be changed while enumerated.
using System.Collections;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class CachingList<T> : IEnumerable<T>
    {
        private readonly List<T> m_list = new List<T>();
        private readonly List<T> m_additions = new List<T>();
        private readonly List<T> m_removals = new List<T>();

        public int Count => m_list.Count;

        public T this[int index] => m_list[index];

        public void Add(T item)
        {
            if (!m_removals.Remove(item))
                m_additions.Add(item);
        }

        public void Remove(T item)
        {
            if (!m_additions.Remove(item))
                m_removals.Add(item);
        }

        public void ApplyChanges()
        {
            m_list.AddRange(m_additions);
            m_additions.Clear();
            foreach (var item in m_removals)
                m_list.Remove(item);
            m_removals.Clear();
        }

        public List<T>.Enumerator GetEnumerator() => m_list.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
