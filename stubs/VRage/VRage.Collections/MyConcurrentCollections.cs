// Stand-in for the engine's VRage.Collections: concurrent dictionary, hash set and queue (locked wrappers) and a singly linked list whose enumerator inserts and removes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VRage.Collections
{
    public class MyConcurrentDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> m_dictionary;

        public MyConcurrentDictionary() : this(null) { }

        public MyConcurrentDictionary(IEqualityComparer<TKey> comparer) { m_dictionary = new Dictionary<TKey, TValue>(comparer ?? EqualityComparer<TKey>.Default); }

        public int Count { get { lock (m_dictionary) return m_dictionary.Count; } }

        public TValue this[TKey key]
        {
            get { lock (m_dictionary) return m_dictionary[key]; }
            set { lock (m_dictionary) m_dictionary[key] = value; }
        }

        public List<TKey> Keys { get { lock (m_dictionary) return m_dictionary.Keys.ToList(); } }
        public List<TValue> Values { get { lock (m_dictionary) return m_dictionary.Values.ToList(); } }

        public bool TryGetValue(TKey key, out TValue value) { lock (m_dictionary) return m_dictionary.TryGetValue(key, out value); }
        public bool ContainsKey(TKey key) { lock (m_dictionary) return m_dictionary.ContainsKey(key); }
        public void Add(TKey key, TValue value) { lock (m_dictionary) m_dictionary.Add(key, value); }
        public bool TryAdd(TKey key, TValue value) { lock (m_dictionary) { if (m_dictionary.ContainsKey(key)) return false; m_dictionary.Add(key, value); return true; } }
        public bool Remove(TKey key) { lock (m_dictionary) return m_dictionary.Remove(key); }
        public bool Remove(TKey key, out TValue value) { lock (m_dictionary) return m_dictionary.TryGetValue(key, out value) && m_dictionary.Remove(key); }
        public void Clear() { lock (m_dictionary) m_dictionary.Clear(); }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { lock (m_dictionary) return m_dictionary.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MyConcurrentHashSet<T> : ISet<T>
    {
        private readonly HashSet<T> m_set;

        public MyConcurrentHashSet() : this(null) { }

        public MyConcurrentHashSet(IEqualityComparer<T> comparer) { m_set = new HashSet<T>(comparer ?? EqualityComparer<T>.Default); }

        public int Count { get { lock (m_set) return m_set.Count; } }

        public bool Add(T item) { lock (m_set) return m_set.Add(item); }
        public bool Contains(T item) { lock (m_set) return m_set.Contains(item); }
        public bool Remove(T item) { lock (m_set) return m_set.Remove(item); }
        public void Clear() { lock (m_set) m_set.Clear(); }

        bool ICollection<T>.IsReadOnly => false;
        void ICollection<T>.Add(T item) => Add(item);
        void ICollection<T>.CopyTo(T[] array, int index) { lock (m_set) m_set.CopyTo(array, index); }
        void ISet<T>.UnionWith(IEnumerable<T> other) { lock (m_set) m_set.UnionWith(other); }
        void ISet<T>.IntersectWith(IEnumerable<T> other) { lock (m_set) m_set.IntersectWith(other); }
        void ISet<T>.ExceptWith(IEnumerable<T> other) { lock (m_set) m_set.ExceptWith(other); }
        void ISet<T>.SymmetricExceptWith(IEnumerable<T> other) { lock (m_set) m_set.SymmetricExceptWith(other); }
        bool ISet<T>.IsSubsetOf(IEnumerable<T> other) { lock (m_set) return m_set.IsSubsetOf(other); }
        bool ISet<T>.IsSupersetOf(IEnumerable<T> other) { lock (m_set) return m_set.IsSupersetOf(other); }
        bool ISet<T>.IsProperSupersetOf(IEnumerable<T> other) { lock (m_set) return m_set.IsProperSupersetOf(other); }
        bool ISet<T>.IsProperSubsetOf(IEnumerable<T> other) { lock (m_set) return m_set.IsProperSubsetOf(other); }
        bool ISet<T>.Overlaps(IEnumerable<T> other) { lock (m_set) return m_set.Overlaps(other); }
        bool ISet<T>.SetEquals(IEnumerable<T> other) { lock (m_set) return m_set.SetEquals(other); }

        public IEnumerator<T> GetEnumerator() { lock (m_set) return m_set.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MyConcurrentQueue<T> : IEnumerable<T>
    {
        private readonly List<T> m_items = new List<T>();

        public int Count { get { lock (m_items) return m_items.Count; } }

        public void Enqueue(T item) { lock (m_items) m_items.Add(item); }

        public bool TryDequeue(out T item)
        {
            lock (m_items)
            {
                if (m_items.Count == 0)
                {
                    item = default;
                    return false;
                }
                item = m_items[0];
                m_items.RemoveAt(0);
                return true;
            }
        }

        public bool Contains(T item) { lock (m_items) return m_items.Contains(item); }
        public bool Remove(T item) { lock (m_items) return m_items.Remove(item); }
        public void Clear() { lock (m_items) m_items.Clear(); }

        public IEnumerator<T> GetEnumerator() { lock (m_items) return m_items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MySinglyLinkedList<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> m_list = new LinkedList<T>();

        public int Count => m_list.Count;

        public void Add(T item) => m_list.AddLast(item);

        public void Clear() => m_list.Clear();

        public Enumerator GetEnumerator() => new Enumerator(m_list);
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => m_list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_list.GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            private readonly LinkedList<T> m_list;
            private LinkedListNode<T> m_current;
            private bool m_started;

            internal Enumerator(LinkedList<T> list)
            {
                m_list = list;
                m_current = null;
                m_started = false;
            }

            public T Current => m_current.Value;
            object IEnumerator.Current => Current;
            public bool HasCurrent => m_current != null;

            public bool MoveNext()
            {
                m_current = m_started ? m_current?.Next : m_list.First;
                m_started = true;
                return m_current != null;
            }

            // Inserts before the current item, or at the end once the enumerator has passed the last one.
            public void InsertBeforeCurrent(T item)
            {
                if (m_current != null)
                    m_list.AddBefore(m_current, item);
                else
                    m_list.AddLast(item);
            }

            // Removes the current item and moves on to the next one.
            public void RemoveCurrent()
            {
                var next = m_current.Next;
                m_list.Remove(m_current);
                m_current = next;
            }

            public void Reset() => m_started = false;

            public void Dispose() { }
        }
    }
}
