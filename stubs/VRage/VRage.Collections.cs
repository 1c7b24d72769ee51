// Stand-in for the engine's VRage.Collections: read-only views over lists, sets, dictionaries and collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VRage.Collections
{
    public struct ListReader<T> : IReadOnlyList<T>
    {
        public static readonly ListReader<T> Empty = new ListReader<T>(new List<T>());

        private readonly List<T> m_list;

        public ListReader(List<T> list) => m_list = list;

        public static implicit operator ListReader<T>(List<T> list) => new ListReader<T>(list);

        public int Count => m_list?.Count ?? 0;
        public T this[int index] => m_list[index];
        public T ItemAt(int index) => m_list[index];
        public bool Contains(T item) => m_list != null && m_list.Contains(item);

        public List<T>.Enumerator GetEnumerator() => (m_list ?? Empty.m_list).GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct HashSetReader<T> : IReadOnlyCollection<T>
    {
        private static readonly HashSet<T> EmptySet = new HashSet<T>();

        private readonly HashSet<T> m_set;

        public HashSetReader(HashSet<T> set) => m_set = set;

        public static implicit operator HashSetReader<T>(HashSet<T> set) => new HashSetReader<T>(set);

        public int Count => m_set?.Count ?? 0;
        public bool Contains(T item) => m_set != null && m_set.Contains(item);
        public bool Overlaps(IEnumerable<T> other) => m_set != null && m_set.Overlaps(other);

        public HashSet<T>.Enumerator GetEnumerator() => (m_set ?? EmptySet).GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct DictionaryReader<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        private static readonly Dictionary<TKey, TValue> EmptyDictionary = new Dictionary<TKey, TValue>();

        private readonly Dictionary<TKey, TValue> m_dictionary;

        public DictionaryReader(Dictionary<TKey, TValue> dictionary) => m_dictionary = dictionary;

        public static implicit operator DictionaryReader<TKey, TValue>(Dictionary<TKey, TValue> dictionary) => new DictionaryReader<TKey, TValue>(dictionary);

        private Dictionary<TKey, TValue> Dictionary => m_dictionary ?? EmptyDictionary;

        public int Count => Dictionary.Count;
        public TValue this[TKey key] => Dictionary[key];
        public Dictionary<TKey, TValue>.KeyCollection Keys => Dictionary.Keys;
        public Dictionary<TKey, TValue>.ValueCollection Values => Dictionary.Values;
        public bool ContainsKey(TKey key) => Dictionary.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => Dictionary.TryGetValue(key, out value);

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => Dictionary.GetEnumerator();
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct CollectionReader<T> : IReadOnlyCollection<T>
    {
        private readonly ICollection<T> m_collection;

        public CollectionReader(ICollection<T> collection) => m_collection = collection;

        public static implicit operator CollectionReader<T>(HashSet<T> collection) => new CollectionReader<T>(collection);
        public static implicit operator CollectionReader<T>(List<T> collection) => new CollectionReader<T>(collection);
        public static implicit operator CollectionReader<T>(T[] collection) => new CollectionReader<T>(collection);

        public int Count => m_collection?.Count ?? 0;
        public bool Contains(T item) => m_collection != null && m_collection.Contains(item);

        public IEnumerator<T> GetEnumerator() => (m_collection ?? Enumerable.Empty<T>()).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
