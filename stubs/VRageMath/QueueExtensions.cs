// Stand-in for the engine's VRageMath (QueueExtensions): a list's backing array and dequeuing without throwing.
using System.Collections.Generic;
using System.Reflection;

namespace VRageMath
{
    public static class QueueExtensions
    {
        public static T[] GetInternalArray<T>(this List<T> list) =>
            (T[])typeof(List<T>).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(list) ?? list.ToArray();

        public static bool TryDequeue<T>(this Queue<T> queue, out T item)
        {
            if (queue.Count == 0)
            {
                item = default;
                return false;
            }
            item = queue.Dequeue();
            return true;
        }
    }
}
