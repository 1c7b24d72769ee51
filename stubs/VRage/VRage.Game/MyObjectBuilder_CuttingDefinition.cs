// Stand-in for the engine's VRage.Game: the object builders of the cutting, banner pattern and voxel material definitions.
using VRage.ObjectBuilders;

namespace VRage.Game
{
    public class MyObjectBuilder_CuttingDefinition : MyObjectBuilder_DefinitionBase
    {
        public enum MyCuttingPrefabSpawnCondition
        {
            Always,
            OnCut,
            Never,
        }

        public class MyCuttingGroupPrefab
        {
            public SerializableDefinitionId Item;
            public int Amount;
        }

        public class MyCuttingGroup
        {
            public string Name;
            public bool IsRoot;
            public string[] SourceBreakableShapes;
            public MyCuttingPrefabSpawnCondition SpawnCondition;
            public MyCuttingGroupPrefab[] SpawnPrefabs;
        }

        public class MyCuttingGroupConnection
        {
            public string GroupA;
            public string GroupB;
            public float BoostPriority;
        }

        public SerializableDefinitionId EntityId;
        public MyCuttingGroup[] CuttingGroups;
        public MyCuttingGroupConnection[] CuttingGroupsConnections;
    }

    public class MyObjectBuilder_BannerPatternsDefinition : MyObjectBuilder_DefinitionBase
    {
        public class Pattern
        {
            public string Name;
            public string Path;
            public string Description;
        }

        public int? LayerIndex;
        public Pattern[] Patterns;
    }

    public class MyObjectBuilder_VoxelMaterialDefinition : MyObjectBuilder_DefinitionBase
    {
    }
}
