// Stand-in for the engine's VRage: CollectionExtensions, emptiness and index checks of collections.
using System.Collections.Generic;

namespace VRage
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        public static bool IsValidIndex<T>(this IList<T> list, int index) => index >= 0 && index < list.Count;
    }
}
