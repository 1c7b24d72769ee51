// Stand-in for the engine's VRage.Definitions: the voxel material definition and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions
{
    public class MyObjectBuilder_VoxelMaterialDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_VoxelMaterialDefinition))]
    public class MyVoxelMaterialDefinition : MyDefinitionBase
    {
    }
}
