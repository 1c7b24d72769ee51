// Stand-in for the engine's VRage.Collections: CollectionExtensions, null-or-empty tests on collections.
using System.Collections.Generic;

namespace VRage.Collections
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;
    }
}
