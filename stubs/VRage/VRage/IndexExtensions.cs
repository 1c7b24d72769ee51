// Stand-in for the engine's VRage: IndexExtensions, index check of lists.
using System.Collections.Generic;

namespace VRage
{
    public static class IndexExtensions
    {
        public static bool IsValidIndex<T>(this IList<T> list, int index) => index >= 0 && index < list.Count;
    }
}
