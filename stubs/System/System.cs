// Stand-in for the engine's System extensions: a string search with a chosen comparison.
namespace System
{
    public static class StringExtensions
    {
        public static bool Contains(this string text, string value, StringComparison comparison) => text.IndexOf(value, comparison) >= 0;
    }
}
