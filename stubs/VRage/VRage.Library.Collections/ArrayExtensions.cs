// Stand-in for the engine's VRage.Library.Collections: ArrayExtensions, the null-or-empty test on arrays.
namespace VRage.Library.Collections
{
    public static class ArrayExtensions
    {
        public static bool IsNullOrEmpty<T>(this T[] array) => array == null || array.Length == 0;
    }
}
