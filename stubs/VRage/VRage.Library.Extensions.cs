// Stand-in for the engine's VRage.Library.Extensions: case-insensitive comparison of string builders and moving a list item to another index.
using System;
using System.Collections.Generic;
using System.Text;

namespace VRage.Library.Extensions
{
    public static class MyLibraryExtensions
    {
        public static int CompareToIgnoreCase(this StringBuilder self, StringBuilder other) =>
            string.Compare(self?.ToString(), other?.ToString(), StringComparison.OrdinalIgnoreCase);

        public static void Move<T>(this List<T> list, int fromIndex, int toIndex)
        {
            T item = list[fromIndex];
            list.RemoveAt(fromIndex);
            list.Insert(toIndex, item);
        }
    }
}
