// Stand-in for the engine's VRage.Collections: CachingDictionary, a dictionary whose writes and removals wait until they are applied, so it can be changed while enumerated.
using System.Collections;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class CachingDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> m_dictionary = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TKey, TValue> m_additions = new Dictionary<TKey, TValue>();
        private readonly List<TKey> m_removals = new List<TKey>();

        public int Count => m_dictionary.Count;

        public TValue this[TKey key]
        {
            get => m_additions.TryGetValue(key, out var value) ? value : m_dictionary[key];
            set
            {
                m_removals.Remove(key);
                m_additions[key] = value;
            }
        }

        public bool TryGetValue(TKey key, out TValue value) => m_additions.TryGetValue(key, out value) || m_dictionary.TryGetValue(key, out value);

        public void Remove(TKey key, bool apply = false)
        {
            m_additions.Remove(key);
            if (!m_removals.Contains(key))
                m_removals.Add(key);
            if (apply)
                ApplyRemovals();
        }

        public void ApplyAdditionsAndModifications()
        {
            foreach (var pair in m_additions)
                m_dictionary[pair.Key] = pair.Value;
            m_additions.Clear();
        }

        public void ApplyRemovals()
        {
            foreach (var key in m_removals)
                m_dictionary.Remove(key);
            m_removals.Clear();
        }

        public void ApplyChanges()
        {
            ApplyAdditionsAndModifications();
            ApplyRemovals();
        }

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => m_dictionary.GetEnumerator();

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
