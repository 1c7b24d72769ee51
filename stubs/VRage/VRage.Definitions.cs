// Stand-in for the engine's VRage.Definitions: the voxel material definition and its builder, model dummy specs.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_VoxelMaterialDefinition))]
    public class MyVoxelMaterialDefinition : MyDefinitionBase
    {
    }

    // A model dummy named "Dummy", or "Subpart/Dummy" for a dummy on a named subpart.
    public struct MyDummySpec
    {
        public readonly string SubpartName;
        public readonly string Name;

        public MyDummySpec(string spec)
        {
            var slash = spec?.LastIndexOf('/') ?? -1;
            SubpartName = slash < 0 ? null : spec.Substring(0, slash);
            Name = slash < 0 ? spec : spec.Substring(slash + 1);
        }
    }
}
