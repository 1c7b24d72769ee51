/*
 * Static settings: a DrawText flag and a closest-distance threshold that defaults to 4.
 */
namespace Medieval.GameSystems.StructuralIntegrity;

public static class MyAdvancedStaticSimulator
{
    public static bool DrawText;

    public static float ClosestDistanceThreshold = 4f;
}
