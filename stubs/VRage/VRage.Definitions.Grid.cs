// Stand-in for the engine's VRage.Definitions.Grid: the grid family definition and the grid tags (large, small, blueprint, ghost).
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace VRage.Definitions.Grid
{
    public class MyObjectBuilder_GridFamilyDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_GridFamilyDefinition))]
    public class MyGridFamilyDefinition : MyDefinitionBase
    {
        public static readonly MyStringHash LargeGridTag = MyStringHash.GetOrCompute("LargeGrid");
        public static readonly MyStringHash SmallGridTag = MyStringHash.GetOrCompute("SmallGrid");
        public static readonly MyStringHash BlueprintGridTag = MyStringHash.GetOrCompute("BlueprintGrid");
        public static readonly MyStringHash GhostGridTag = MyStringHash.GetOrCompute("GhostGrid");
    }
}
