/*
 * Per-grid record pairing a ghost grid with its source builder and support flag.
 */
using VRage.Game.Entity;
using VRage.ObjectBuilders;
namespace Medieval.GameSystems.Building;

internal class MyGridBuildingState
{
	internal MyObjectBuilder_EntityBase OriginalGridOb;

	internal MyEntity GhostGrid;

	internal bool CanBeSupported;
}
