/*
 * Maps each hit region to a single-bit flag, shifting one left by its value.
 */
namespace Medieval.Definitions.Components
{
    public static class HitRegionExtensions
    {
        public static HitRegionFlags ToFlags(this HitRegion region) => (HitRegionFlags)(1 << (sbyte)region);
    }
}
