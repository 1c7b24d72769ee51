// Stand-in for the engine's VRage.Collections: MyFreeList, an array of slots handed out by index, whose freed slots are reset to the default value and reused.
using System;
using System.Collections.Generic;

namespace VRage.Collections
{
    public class MyFreeList<T>
    {
        private readonly T m_default;
        private readonly Stack<int> m_freeIndices = new Stack<int>();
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

        public int UsedLength { get; private set; }

        public int Count { get; private set; }

        public ref T this[int index] => ref m_items[index];

        public T[] GetInternalArray() => m_items;

        public bool IsValidKey(int index) => index >= 0 && index < UsedLength && m_used[index];

        public int Allocate()
        {
            int index;
            do
                index = m_freeIndices.Count > 0 ? m_freeIndices.Pop() : UsedLength;
            while (index < UsedLength && m_used[index]);
            Claim(index);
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
            if (index < 0 || IsValidKey(index))
                return false;
            for (int i = UsedLength; i < index; i++)
            {
                EnsureCapacity(i);
                m_freeIndices.Push(i);
            }
            Claim(index);
            return true;
        }

        public void Free(int index)
        {
            if (!IsValidKey(index))
                return;
            m_used[index] = false;
            m_items[index] = m_default;
            m_freeIndices.Push(index);
            Count--;
        }

        public void Clear()
        {
            for (int i = 0; i < UsedLength; i++)
            {
                m_items[i] = m_default;
                m_used[i] = false;
            }
            m_freeIndices.Clear();
            UsedLength = 0;
            Count = 0;
        }

        private void Claim(int index)
        {
            EnsureCapacity(index);
            m_used[index] = true;
            UsedLength = Math.Max(UsedLength, index + 1);
            Count++;
        }

        private void EnsureCapacity(int index)
        {
            if (index < m_items.Length)
                return;
            int oldLength = m_items.Length;
            int newLength = Math.Max(oldLength * 2, index + 1);
            Array.Resize(ref m_items, newLength);
            Array.Resize(ref m_used, newLength);
            for (int i = oldLength; i < newLength; i++)
                m_items[i] = m_default;
        }
    }
}
