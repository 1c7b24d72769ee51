// Stand-in for the engine's VRageMath (ListExtensions): binary search for the interval of a sorted list that a value falls into, removal by swapping in the last item.
using System;
using System.Collections.Generic;

namespace VRageMath
{
    public static class ListExtensions
    {
        public static void RemoveAtFast<T>(this List<T> list, int index)
        {
            int last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }

        public static int BinaryIntervalSearch<T>(this IList<T> list, T value) where T : IComparable<T> =>
            list.BinaryIntervalSearch(x => value.CompareTo(x));

        public static int BinaryIntervalSearch<T>(this IList<T> list, Func<T, int> compare)
        {
            int low = 0, high = list.Count;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (compare(list[middle]) >= 0)
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }

        public static int BinaryIntervalSearch<T>(this IList<T> list, Func<T, bool> isPast)
        {
            int low = 0, high = list.Count;
            while (low < high)
            {
                var middle = (low + high) / 2;
                if (isPast(list[middle]))
                    low = middle + 1;
                else
                    high = middle;
            }
            return low;
        }
    }
}
