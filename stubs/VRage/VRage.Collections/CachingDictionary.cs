// Stand-in for the engine's VRage.Collections: a dictionary whose writes and removals wait for ApplyChanges.
using System.Collections;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class CachingDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> m_items = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TKey, TValue> m_toSet = new Dictionary<TKey, TValue>();
        private readonly HashSet<TKey> m_toRemove = new HashSet<TKey>();

        public int Count => m_items.Count;

        public TValue this[TKey key]
        {
            get => m_items[key];
            set
            {
                m_toRemove.Remove(key);
                m_toSet[key] = value;
            }
        }

        public bool TryGetValue(TKey key, out TValue value) => m_items.TryGetValue(key, out value);

        public void Remove(TKey key)
        {
            m_toSet.Remove(key);
            m_toRemove.Add(key);
        }

        public void ApplyAdditionsAndModifications()
        {
            foreach (var pair in m_toSet)
                m_items[pair.Key] = pair.Value;
            m_toSet.Clear();
        }

        public void ApplyChanges()
        {
            ApplyAdditionsAndModifications();
            foreach (var key in m_toRemove)
                m_items.Remove(key);
            m_toRemove.Clear();
        }

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => m_items.GetEnumerator();

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
