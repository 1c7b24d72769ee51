// Stand-in for the engine's Sandbox.Definitions: planet generator, voxel mining and voxel hand definitions, kept as data.
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_PlanetGeneratorDefinition : MyObjectBuilder_DefinitionBase
    {
        public string FolderName;
        public float? SuggestedRadius;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_PlanetGeneratorDefinition))]
    public class MyPlanetGeneratorDefinition : MyDefinitionBase
    {
        public string FolderName;
        public float? SuggestedRadius;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_PlanetGeneratorDefinition)builder;
            FolderName = ob.FolderName;
            SuggestedRadius = ob.SuggestedRadius;
        }
    }

    public class MyObjectBuilder_VoxelMiningDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_VoxelMiningDefinition))]
    public class MyVoxelMiningDefinition : MyDefinitionBase
    {
        public class MiningEntry
        {
            public int Volume = 1;
            public readonly Dictionary<MyDefinitionId, int> MinedItems = new Dictionary<MyDefinitionId, int>();
        }

        public readonly Dictionary<int, MiningEntry> MiningEntries = new Dictionary<int, MiningEntry>();
    }

    public class MyObjectBuilder_VoxelHandDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_VoxelHandDefinition))]
    public class MyVoxelHandDefinition : MyVisualDefinitionBase
    {
    }
}
