// Stand-in for the engine's VRage.Library.Collections: a dictionary of lists, a pool of reusable collections, and dictionary and sequence helpers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VRage.Library.Collections
{
    public static class MyCollectionExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default) =>
            dictionary.TryGetValue(key, out var value) ? value : defaultValue;

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public class MyListDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, List<TValue>>>
    {
        private readonly Dictionary<TKey, List<TValue>> m_dictionary;

        public MyListDictionary() => m_dictionary = new Dictionary<TKey, List<TValue>>();

        public MyListDictionary(IEqualityComparer<TKey> comparer) => m_dictionary = new Dictionary<TKey, List<TValue>>(comparer);

        public int Count => m_dictionary.Count;
        public Dictionary<TKey, List<TValue>>.KeyCollection Keys => m_dictionary.Keys;
        public Dictionary<TKey, List<TValue>>.ValueCollection Values => m_dictionary.Values;
        public List<TValue> this[TKey key] => m_dictionary[key];

        public void Add(TKey key, TValue value)
        {
            if (!m_dictionary.TryGetValue(key, out var list))
                m_dictionary.Add(key, list = new List<TValue>());
            list.Add(value);
        }

        public bool Remove(TKey key) => m_dictionary.Remove(key);

        public bool TryGet(TKey key, out List<TValue> list) => m_dictionary.TryGetValue(key, out list);

        public void Clear() => m_dictionary.Clear();

        public Dictionary<TKey, List<TValue>>.Enumerator GetEnumerator() => m_dictionary.GetEnumerator();
        IEnumerator<KeyValuePair<TKey, List<TValue>>> IEnumerable<KeyValuePair<TKey, List<TValue>>>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class PoolManager
    {
        private static class Pool<T> where T : class, new()
        {
            public static readonly Stack<T> Items = new Stack<T>();
        }

        public static T Get<T>() where T : class, new()
        {
            lock (Pool<T>.Items)
                return Pool<T>.Items.Count > 0 ? Pool<T>.Items.Pop() : new T();
        }

        public static ReturnHandle<T> Get<T>(out T item) where T : class, new()
        {
            item = Get<T>();
            return new ReturnHandle<T>(item);
        }

        public static void Return<T>(ref T item) where T : class, new()
        {
            if (item == null)
                return;
            item.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(item, null);
            lock (Pool<T>.Items)
                Pool<T>.Items.Push(item);
            item = null;
        }

        public struct ReturnHandle<T> : IDisposable where T : class, new()
        {
            private T m_item;

            public ReturnHandle(T item) => m_item = item;

            public void Dispose() => Return(ref m_item);
        }
    }
}
