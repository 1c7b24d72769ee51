// Stand-in for the engine's VRage.Collections: MyBinaryHeap, a min-heap of values ordered by key, whose values can be found, re-keyed and removed.
using System.Collections;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class MyBinaryHeap<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly List<KeyValuePair<TKey, TValue>> m_items;
        private readonly IComparer<TKey> m_comparer = Comparer<TKey>.Default;

        public MyBinaryHeap(int initialCapacity = 128) => m_items = new List<KeyValuePair<TKey, TValue>>(initialCapacity);

        public int Count => m_items.Count;

        public void Insert(TValue value, TKey key)
        {
            m_items.Add(new KeyValuePair<TKey, TValue>(key, value));
            Up(m_items.Count - 1);
        }

        public TKey MinKey() => m_items[0].Key;

        public TValue RemoveMin()
        {
            TValue value = m_items[0].Value;
            RemoveAt(0);
            return value;
        }

        public bool Remove(TValue value, IEqualityComparer<TValue> comparer = null)
        {
            int index = IndexOf(value, comparer);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public bool GetKey(TValue value, ref TKey key, IEqualityComparer<TValue> comparer = null)
        {
            int index = IndexOf(value, comparer);
            if (index < 0)
                return false;
            key = m_items[index].Key;
            return true;
        }

        public void UpdateKey(TValue value, TKey key, IEqualityComparer<TValue> comparer = null)
        {
            int index = IndexOf(value, comparer);
            if (index < 0)
                return;
            m_items[index] = new KeyValuePair<TKey, TValue>(key, value);
            Down(Up(index));
        }

        private int IndexOf(TValue value, IEqualityComparer<TValue> comparer)
        {
            comparer ??= EqualityComparer<TValue>.Default;
            for (int i = 0; i < m_items.Count; i++)
                if (comparer.Equals(m_items[i].Value, value))
                    return i;
            return -1;
        }

        private void RemoveAt(int index)
        {
            int last = m_items.Count - 1;
            m_items[index] = m_items[last];
            m_items.RemoveAt(last);
            if (index < m_items.Count)
                Down(Up(index));
        }

        private int Up(int index)
        {
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (m_comparer.Compare(m_items[index].Key, m_items[parent].Key) >= 0)
                    break;
                Swap(index, parent);
                index = parent;
            }
            return index;
        }

        private void Down(int index)
        {
            while (true)
            {
                int smallest = index, left = index * 2 + 1, right = left + 1;
                if (left < m_items.Count && m_comparer.Compare(m_items[left].Key, m_items[smallest].Key) < 0)
                    smallest = left;
                if (right < m_items.Count && m_comparer.Compare(m_items[right].Key, m_items[smallest].Key) < 0)
                    smallest = right;
                if (smallest == index)
                    return;
                Swap(index, smallest);
                index = smallest;
            }
        }

        public List<KeyValuePair<TKey, TValue>>.Enumerator GetEnumerator() => m_items.GetEnumerator();

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Swap(int a, int b) => (m_items[a], m_items[b]) = (m_items[b], m_items[a]);
    }
}
