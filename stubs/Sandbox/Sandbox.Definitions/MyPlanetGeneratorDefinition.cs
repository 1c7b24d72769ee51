// Stand-in for the engine's Sandbox.Definitions: planet generator (with its material layers by depth), voxel mining (items per voxel material) and voxel hand definitions, kept as data.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VRage.Components;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions
{
    public class MyObjectBuilder_PlanetGeneratorDefinition : MyObjectBuilder_DefinitionBase
    {
        public string FolderName;
        public float? SuggestedRadius;

        public class MaterialLayer
        {
            [XmlAttribute] public string Material;
            [XmlAttribute] public float Depth;
        }

        // Below the surface: each layer's material down to its depth (in metres), the last one below.
        [XmlElement("Layer")]
        public List<MaterialLayer> Layers;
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
            Layers = ob.Layers?.Select(layer => new KeyValuePair<string, float>(layer.Material, layer.Depth)).ToList() ?? Layers;
        }

        public List<KeyValuePair<string, float>> Layers = new List<KeyValuePair<string, float>>();
    }

    public class MyObjectBuilder_VoxelMiningDefinition : MyObjectBuilder_DefinitionBase
    {
        public class MinedItem
        {
            [XmlAttribute] public string Type;
            [XmlAttribute] public string Subtype;
            [XmlAttribute] public int Amount = 1;
        }

        [System.Xml.Serialization.XmlType("VoxelMiningEntry")]
        public class Entry
        {
            [XmlAttribute] public string VoxelMaterial;
            [XmlAttribute] public int Volume = 1;
            [XmlElement("MinedItem")] public List<MinedItem> MinedItems;
        }

        // Per voxel material: the content units (255 a full voxel) that give the mined items once.
        [XmlElement("Entry")]
        public List<Entry> Entries;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_VoxelMiningDefinition))]
    [MyDependency(typeof(MyVoxelMaterialDefinition))]
    public class MyVoxelMiningDefinition : MyDefinitionBase
    {
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            foreach (var entry in ((MyObjectBuilder_VoxelMiningDefinition)builder).Entries ?? new List<MyObjectBuilder_VoxelMiningDefinition.Entry>())
            {
                var mining = new MiningEntry { Volume = entry.Volume };
                foreach (var item in entry.MinedItems ?? new List<MyObjectBuilder_VoxelMiningDefinition.MinedItem>())
                    mining.MinedItems[new MyDefinitionId(VRage.ObjectBuilder.MyObjectBuilderType.Parse(item.Type), item.Subtype)] = item.Amount;
                MiningEntries[MyDefinitionManager.Get<MyVoxelMaterialDefinition>(entry.VoxelMaterial).Index] = mining;
            }
        }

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
