/*
 * Grid building component definition made entirely of optional settings. These are MyRotationMode
 * flags, merge-when-dynamic, CreatesLCS and snap switches, voxel placement, and a construction
 * particle effect name. Every value type here is nullable, so an omitted setting stays null.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.Block;
using VRage.ObjectBuilders.Definitions.Grid;

namespace Medieval.ObjectBuilders.Definitions.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridBuildingComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public MyRotationMode? Rotation;
    public bool? MergeWhenDynamic;
    public bool? CreatesLCS;
    public bool? ShouldSnap;
    public PlacementSettings? VoxelPlacement;
    public string ConstructionParticleEffect;
  }
}
