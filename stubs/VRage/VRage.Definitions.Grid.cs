// Stand-in for the engine's VRage.Definitions.Grid: the grid family definition (its size tag and the container definitions of its final, ghost and blueprint grids) and the grid tags.
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace VRage.Definitions.Grid
{
    public class MyObjectBuilder_GridFamilyDefinition : MyObjectBuilder_DefinitionBase
    {
        public string SizeTag;
        public SerializableDefinitionId FinalGridDefinitionId;
        public SerializableDefinitionId GhostGridDefinitionId;
        public SerializableDefinitionId GhostGridPastingDefinitionId;
        public SerializableDefinitionId BlueprintGridDefinitionId;
        public SerializableDefinitionId BlueprintGhostGridDefinitionId;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_GridFamilyDefinition))]
    public class MyGridFamilyDefinition : MyDefinitionBase
    {
        public static readonly MyStringHash LargeGridTag = MyStringHash.GetOrCompute("LargeGrid");
        public static readonly MyStringHash SmallGridTag = MyStringHash.GetOrCompute("SmallGrid");
        public static readonly MyStringHash BlueprintGridTag = MyStringHash.GetOrCompute("BlueprintGrid");
        public static readonly MyStringHash GhostGridTag = MyStringHash.GetOrCompute("GhostGrid");

        public MyStringHash SizeTag;
        public MyDefinitionId FinalGridDefinitionId;
        public MyDefinitionId GhostGridDefinitionId;
        public MyDefinitionId GhostGridPastingDefinitionId;
        public MyDefinitionId BlueprintGridDefinitionId;
        public MyDefinitionId BlueprintGhostGridDefinitionId;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_GridFamilyDefinition)builder;
            SizeTag = MyStringHash.GetOrCompute(ob.SizeTag);
            FinalGridDefinitionId = ob.FinalGridDefinitionId;
            GhostGridDefinitionId = ob.GhostGridDefinitionId;
            GhostGridPastingDefinitionId = ob.GhostGridPastingDefinitionId;
            BlueprintGridDefinitionId = ob.BlueprintGridDefinitionId;
            BlueprintGhostGridDefinitionId = ob.BlueprintGhostGridDefinitionId;
        }
    }
}
