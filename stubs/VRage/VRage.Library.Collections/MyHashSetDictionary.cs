// Stand-in for the engine's VRage.Library.Collections: a dictionary of hash sets.
using System.Collections.Generic;

namespace VRage.Library.Collections
{
    public class MyHashSetDictionary<TKey, TValue> : Dictionary<TKey, HashSet<TValue>>
    {
        private readonly IEqualityComparer<TValue> m_valueComparer;

        public MyHashSetDictionary() : this(null, null) { }

        public MyHashSetDictionary(IEqualityComparer<TKey> keyComparer) : this(keyComparer, null) { }

        public MyHashSetDictionary(IEqualityComparer<TKey> keyComparer, IEqualityComparer<TValue> valueComparer)
            : base(keyComparer ?? EqualityComparer<TKey>.Default)
        {
            m_valueComparer = valueComparer ?? EqualityComparer<TValue>.Default;
        }

        public HashSet<TValue> GetOrAdd(TKey key)
        {
            if (!TryGetValue(key, out var set))
                this[key] = set = new HashSet<TValue>(m_valueComparer);
            return set;
        }

        public bool TryGet(TKey key, out HashSet<TValue> values) => TryGetValue(key, out values);

        public bool Contains(TKey key) => ContainsKey(key);

        public void Add(TKey key, TValue value) => GetOrAdd(key).Add(value);

        public void Add(TKey key, IEnumerable<TValue> values) => GetOrAdd(key).UnionWith(values);

        public bool Remove(TKey key, TValue value)
        {
            if (!TryGetValue(key, out var set) || !set.Remove(value))
                return false;
            if (set.Count == 0)
                Remove(key);
            return true;
        }
    }
}
