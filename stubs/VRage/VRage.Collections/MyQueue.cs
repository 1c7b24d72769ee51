// Stand-in for the engine's VRage.Collections: MyQueue, a first-in first-out queue that can also remove an item from its middle.
using System.Collections.Generic;

namespace VRage.Collections
{
    public class MyQueue<T>
    {
        private readonly LinkedList<T> m_items = new LinkedList<T>();

        public int Count => m_items.Count;

        public void Enqueue(T item) => m_items.AddLast(item);

        public T Dequeue()
        {
            T item = m_items.First.Value;
            m_items.RemoveFirst();
            return item;
        }

        public bool Remove(T item) => m_items.Remove(item);
    }
}
