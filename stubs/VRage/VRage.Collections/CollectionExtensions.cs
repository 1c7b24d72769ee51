// Stand-in for the engine's VRage.Collections: CollectionExtensions, null-or-empty tests on collections, bounds-checked array reads.
using System.Collections.Generic;

namespace VRage.Collections
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        public static bool TryGetValue<T>(this T[] array, int index, out T value)
        {
            bool found = array != null && index >= 0 && index < array.Length;
            value = found ? array[index] : default;
            return found;
        }
    }
}
