/*
 * Connects block definitions to the inventory. It turns block definition ids into inventory block
 * items, supplies their item definitions, and turns such items back into grids in the world. The
 * two attributes register it for both block builder types. Blocks whose grid family is tagged
 * large grid get no item definition, and no entity is ever turned into an item here.
 */
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions;
using VRage.Definitions.Block;
using VRage.Definitions.Grid;
using VRage.Definitions.Inventory;
using VRage.Entity.Block;
using VRage.Game.Components;
using VRage.ObjectBuilders;
using VRage.Entity;
using VRage.Game.Entity;
using VRage.Game;
using VRageMath;
using VRage;
using VRage.Components;
using VRage.Logging;
using VRage.Scene;
using VRage.ObjectBuilders.Block;
using VRage.Serialization;
using VRage.Core;
using VRage.Session;

namespace Medieval.Inventory
{
[MyInventoryItemAdapter(typeof(MyObjectBuilder_Block))]
[MyInventoryItemAdapter(typeof(MyObjectBuilder_CubeBlock))]
public class MyBlockItemAdapter : IMyInventoryItemAdapter
{
    /// <summary>
    /// Both branches build the same item, so block and cube block ids are handled alike. An id
    /// whose type derives from neither gives null.
    /// </summary>
    public MyInventoryItem TryAdapt(MyDefinitionId definitionId) {
        if (typeof(MyObjectBuilder_Block).IsAssignableFrom(definitionId.TypeId)) {
            var adapter = new MyInventoryBlockItem();
            adapter.Init(definitionId);
            return adapter;
        }
        if (typeof(MyObjectBuilder_CubeBlock).IsAssignableFrom(definitionId.TypeId)) {
            var adapter = new MyInventoryBlockItem();
            adapter.Init(definitionId);
            return adapter;
        }
        return null;
    }
    
    /// <summary>
    /// Returns null only when the block's grid family carries the large grid tag. An id with no
    /// block definition, or a block with no grid family, still goes on to GetOrCreateDefinition.
    /// </summary>
    public MyInventoryItemDefinition TryGetDefinition(MyDefinitionId definition) {
        var def = MyDefinitionManager.Get<MyBlockDefinition>(definition);
        if (def != null) {
            MyGridFamilyDefinition familydef = MyDefinitionManager.Get<MyGridFamilyDefinition>(def.GridDataDefinitionId);
            if (familydef != null && familydef.SizeTag == MyGridFamilyDefinition.LargeGridTag) {
                return null;
            }
        }
    	return MyInventoryBlockItem.GetOrCreateDefinition(definition);
    }

    public MyInventoryItem TryAdapt(IMyObject entity)
    {
        return null;
    }

    /// <summary>
    /// Returns null for items that are not block items, for an unknown block definition, or for a
    /// missing grid family, which is also logged. Otherwise it builds one single-block grid for
    /// each unit of Amount, all at the same world matrix.
    /// </summary>
    public MyEntity TryMakeEntity(MyInventoryItem item, MatrixD worldMatrix) {
        var asBlockAmount = item as MyInventoryBlockItem;
        if (asBlockAmount == null) {
            return null;
        }

        if (!MyDefinitionManager.TryGet<MyBlockDefinition>(asBlockAmount.DefinitionId, out var blockDef)) {
            return null;
        }

        if (!MyDefinitionManager.TryGet<MyGridFamilyDefinition>(blockDef.GridDataDefinitionId, out var gridFamilyDef)) {
            MyLog.Default.Error("Grid Family does not exist. Cant create grid for block {0}", asBlockAmount.DefinitionId);
            return null;
        }
        
        MyEntity lastGrid = null;
        for (var i = 0; i < item.Amount; i++) {
            var scene = MySession.Static.Scene;
            // The grid is created from the family's final grid definition, then placed and
            // activated before its block is added.
            var grid = scene.CreateEntity(gridFamilyDef.FinalGridDefinitionId);
            grid.WorldMatrix = worldMatrix;
            
            scene.ActivateEntity(grid);
            
            var gridData = grid.Components.Get<MyGridDataComponent>();
            var block = MyBlock.Create<MyBlock>(asBlockAmount.DefinitionId, scene);
            // Integer division shifts the block so it sits around the grid origin. Size (1,1,1)
            // gives (0,0,0), and size (3,2,4) gives (1,1,2) - (3,2,4) + (1,1,1) = (-1,0,-1).
            block.Position = blockDef.Size/2 - blockDef.Size + Vector3I.One;
            gridData.AddBlock(block, standAlone: true);

            // The first grid created is kept and returned, and any later grids stay in the scene.
            // With an Amount of zero or less, no grid is made and null is returned.
            if (lastGrid == null)
                lastGrid = grid;
        }

        return lastGrid;
    }
}
}
