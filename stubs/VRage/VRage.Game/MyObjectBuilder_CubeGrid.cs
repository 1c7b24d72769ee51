// Stand-in for the engine's VRage.Game: the legacy grid object builders read by old saves (grid, its cube blocks and compound blocks), kept for the session compat helper.
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ConstructionStockpile : MyObjectBuilder_Base
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CubeBlock : MyObjectBuilder_Base
    {
        public struct MySubBlockId
        {
            public string SubGridName;
            public long SubGridId;
            public SerializableVector3I SubBlockPosition;
        }

        public long EntityId;
        public SerializableVector3I Min;
        public Quaternion Orientation = Quaternion.Identity;
        public MyBlockOrientation BlockOrientation = MyBlockOrientation.Identity;
        public float IntegrityPercent = 1f;
        public float BuildPercent = 1f;
        public MyObjectBuilder_ConstructionStockpile ConstructionStockpile;
        public SerializableVector3 ColorMaskHSV;
        public SerializableDefinitionId? MultiBlockDefinition;
        public int MultiBlockId;
        public MyObjectBuilder_ComponentContainer ComponentContainer;

        public MyDefinitionId GetId() => new MyDefinitionId(TypeId, SubtypeId);
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CompoundCubeBlock : MyObjectBuilder_CubeBlock
    {
        [XmlArrayItem("Block")]
        public List<MyObjectBuilder_CubeBlock> Blocks = new List<MyObjectBuilder_CubeBlock>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CubeGrid : MyObjectBuilder_EntityBase
    {
        public MyCubeSize GridSizeEnum;
        public bool IsStatic;
        public long LocalCoordSys;
        [XmlArrayItem("MyObjectBuilder_CubeBlock")]
        public List<MyObjectBuilder_CubeBlock> CubeBlocks = new List<MyObjectBuilder_CubeBlock>();
    }
}
