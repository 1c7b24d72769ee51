// Stand-in for the engine's VRage.ObjectBuilders.Components.Entity.Grid: object builders of the grid data component (its blocks, their ids remapped) and of the grid hierarchy component (entities attached to blocks).
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Block;

namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    public class MyObjectBuilder_GridDataComponent : MyObjectBuilder_EntityComponent, VRage.Scene.IMyRemappable
    {
        [XmlArrayItem("Block")]
        public List<MyObjectBuilder_Block> Blocks = new List<MyObjectBuilder_Block>();

        public long CoordinateSystem;

        public void Remap(VRage.Scene.MyRemapperEditable remapper)
        {
            foreach (var block in Blocks)
                block.Id = remapper.RemapObject(VRage.Entity.Block.MyBlock.SceneType, block.Id);
        }
    }

    public class MyObjectBuilder_GridHierarchyComponent : MyObjectBuilder_EntityComponent
    {
        public struct BlockToEntity
        {
            public ulong BlockId;
            public MyObjectBuilder_EntityBase Entity;
        }

        public List<BlockToEntity> BlockToEntityMap = new List<BlockToEntity>();
    }

    public class MyObjectBuilder_GridHierarchyIdsComponent : MyObjectBuilder_EntityComponent
    {
        public List<ulong> BlockIds = new List<ulong>();

        public MyObjectBuilder_GridHierarchyIdsComponent() { }

        public MyObjectBuilder_GridHierarchyIdsComponent(MyObjectBuilder_GridHierarchyComponent hierarchy)
        {
            if (hierarchy != null)
                foreach (var entry in hierarchy.BlockToEntityMap)
                    BlockIds.Add(entry.BlockId);
        }
    }
}
