// Stand-in for the engine's VRage.Game: ArrayExtensions, the null-or-empty test on arrays.
namespace VRage.Game
{
    public static class ArrayExtensions
    {
        public static bool IsNullOrEmpty<T>(this T[] array) => array == null || array.Length == 0;
    }
}
