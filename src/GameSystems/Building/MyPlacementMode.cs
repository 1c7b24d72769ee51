/*
 * Placement modes for the building system.
 */
namespace Medieval.GameSystems.Building
{
    enum MyPlacementMode
    {
        Block,
        Scene,
        CenterMatch
    }
}
