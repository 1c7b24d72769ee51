// Stand-in for the engine's VRage.Collections: an array of slots handed out by index and freed for reuse.
using System;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class MyFreeList<T>
    {
        private readonly T m_default;
        private readonly Queue<int> m_free = new Queue<int>();
        private T[] m_items;
        private bool[] m_used;

        public MyFreeList(int capacity = 16, T defaultValue = default)
        {
            m_default = defaultValue;
            m_items = new T[Math.Max(capacity, 1)];
            m_used = new bool[m_items.Length];
            for (int i = 0; i < m_items.Length; i++)
                m_items[i] = defaultValue;
        }

        public int Count { get; private set; }
        public int UsedLength { get; private set; }

        public ref T this[int index] => ref m_items[index];

        public T[] GetInternalArray() => m_items;

        public bool IsValidKey(int index) => index >= 0 && index < UsedLength && m_used[index];

        public int Allocate()
        {
            int index;
            while (m_free.Count > 0)
            {
                index = m_free.Dequeue();
                if (!m_used[index])
                {
                    Take(index);
                    return index;
                }
            }
            index = UsedLength;
            Take(index);
            return index;
        }

        public int Allocate(T value)
        {
            int index = Allocate();
            m_items[index] = value;
            return index;
        }

        public int Allocate(ref T value) => Allocate(value);

        public bool AllocateIndex(int index)
        {
            if (index < 0 || index < UsedLength && m_used[index])
                return false;
            for (int i = UsedLength; i < index; i++)
                m_free.Enqueue(i);
            Take(index);
            return true;
        }

        public void Free(int index)
        {
            if (!IsValidKey(index))
                return;
            m_used[index] = false;
            m_items[index] = m_default;
            Count--;
            m_free.Enqueue(index);
        }

        public void Clear()
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                m_items[i] = m_default;
                m_used[i] = false;
            }
            m_free.Clear();
            Count = 0;
            UsedLength = 0;
        }

        private void Take(int index)
        {
            if (index >= m_items.Length)
            {
                int old = m_items.Length;
                int size = Math.Max(old * 2, index + 1);
                Array.Resize(ref m_items, size);
                Array.Resize(ref m_used, size);
                for (int i = old; i < size; i++)
                    m_items[i] = m_default;
            }
            m_used[index] = true;
            Count++;
            UsedLength = Math.Max(UsedLength, index + 1);
        }
    }
}
