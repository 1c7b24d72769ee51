/*
 * Building tool modes: place or remove a single block, line, or plane.
 */
namespace Medieval.GameSystems.Building
{
    enum MyBuildingMode
    {
        None,
        Block,
        Line,
        Plane,
        RemoveBlock,
        RemoveLine,
        RemovePlane,
    }
}
