/*
 * Upgrades saved world data from before version 0.6.0 by renaming block and item subtypes through
 * the replacement maps m_blockReplacement and m_itemReplacement. The sector-level fixes walk
 * blocks, inventories and fractured pieces through iterator helpers and change the builders in
 * place. Only subtype names are rewritten for blocks and fracture definitions, while inventory
 * items are rebuilt whole. A grid overload applies the same block renaming to one grid, reaching
 * into compound blocks.
 */
using System.Collections.Generic;
using System.IO;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Library.Utils;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components;
using VRage.ObjectBuilders.Inventory;
using VRage.Utils;
using Sandbox.Definitions;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.Entities;
using Sandbox.Game.World;

namespace Medieval.World
{
    /// <summary>
    /// Class, which allows loading older versions.
    /// </summary>
	public partial class MyMedievalSessionCompatHelper : MySessionCompatHelper
    {
        /// <summary>
        /// Lazily yields every component container paired with the definition id that owns it. A
        /// plain entity uses its EntityDefinitionId when set and otherwise its own id. A grid
        /// yields its blocks' containers and those of blocks nested in compound blocks.
        /// </summary>
        private IEnumerable<MyTuple<MyObjectBuilder_ComponentContainer, MyDefinitionId>> IterateAllContainers(IEnumerable<MyObjectBuilder_EntityBase> entities)
        {
            foreach (MyObjectBuilder_EntityBase entity in entities)
            {
                var grid = entity as MyObjectBuilder_CubeGrid;
                if (grid == null)
                {
                    // Entities without a container yield nothing.
                    if (entity.ComponentContainer != null)
                        yield return new MyTuple<MyObjectBuilder_ComponentContainer, MyDefinitionId>(entity.ComponentContainer, entity.EntityDefinitionId ?? entity.GetId());
                }
                else
                {
                    foreach (var block in grid.CubeBlocks)
                    {
                        if (block.ComponentContainer != null)
                        {
                            yield return new MyTuple<MyObjectBuilder_ComponentContainer, MyDefinitionId>(block.ComponentContainer, block.GetId());
                        }

                        // A compound block can yield its own container and then one per inner
                        // block, so a single grid entry may produce several pairs.
                        var compoundBlock = block as MyObjectBuilder_CompoundCubeBlock;
                        if (compoundBlock != null)
                        {
                            foreach (var cblock in compoundBlock.Blocks)
                            {
                                if (cblock.ComponentContainer != null)
                                {
                                    yield return new MyTuple<MyObjectBuilder_ComponentContainer, MyDefinitionId>(cblock.ComponentContainer, cblock.GetId());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the sector objects down to fractured pieces, in sector order, and skips every
        /// other kind.
        /// </summary>
        private IEnumerable<MyObjectBuilder_FracturedPiece> IterateAllFractures(MyObjectBuilder_Sector sector)
        {
            foreach (var sobj in sector.SectorObjects)
            {
                MyObjectBuilder_FracturedPiece fracture = sobj as MyObjectBuilder_FracturedPiece;
                if (fracture != null)
                {
                    yield return fracture;
                }
            }
        }

        /// <summary>
        /// Builds a new base block builder with the same subtype and copies only the listed fields
        /// onto it; any field not assigned here is left at the new object's default.
        /// </summary>
        private MyObjectBuilder_CubeBlock CreateBlockDataCopy(MyObjectBuilder_CubeBlock block)
        {
            // The builder type comes from the generic argument rather than from the source block,
            // so type-specific data of a derived block builder is not carried over.
            MyObjectBuilder_CubeBlock ret = MyObjectBuilderSerializer.CreateNewObject<MyObjectBuilder_CubeBlock>(block.SubtypeName);

            ret.EntityId = block.EntityId;
            ret.Min = block.Min;
            ret.Orientation = block.Orientation;
            ret.IntegrityPercent = block.IntegrityPercent;
            ret.BuildPercent = block.BuildPercent;
            ret.BlockOrientation = block.BlockOrientation;
            ret.ConstructionStockpile = block.ConstructionStockpile;
            ret.ColorMaskHSV = block.ColorMaskHSV;
            ret.MultiBlockDefinition = block.MultiBlockDefinition;
            ret.MultiBlockId = block.MultiBlockId;
            ret.ComponentContainer = block.ComponentContainer;

            return ret;
        }

        private void RemoveLegacyComponents(MyObjectBuilder_CubeGrid grid)
        {

        }
        
        #region 0.6.0
        /// <summary>
        /// Each item is passed by ref and may come back as a different object.
        /// </summary>
        private void FixInventory_0_6_0(MyObjectBuilder_Inventory inventory)
        {
            var items = inventory.Items;
            for(int i = items.Count - 1; i >= 0; --i)
            {
                var item = items[i];
                FixInventoryItem_0_6_0(ref item);
                // The ref call only rebinds the local variable, so the result must be stored back
                // into the list or the replacement is lost.
                items[i] = item;
            }
        }

        private void FixInventoryItem_0_6_0(ref MyObjectBuilder_InventoryItem item)
        {
            MyDefinitionId itemId = item.GetId();
            MyDefinitionId newId;
            var blockItem = item as MyObjectBuilder_BlockItem;
            // Block items are looked up as CubeBlock ids built from their SubtypeId, so they
            // follow the same rename as placed blocks. This check runs first, so a block item that
            // matches here is never also tried against the item map.
            if (blockItem != null && m_blockReplacement.TryGetValue(new MyDefinitionId(typeof(MyObjectBuilder_CubeBlock), blockItem.SubtypeId), out newId))
            {
                // The item is recreated from the new id and the old Amount only; for example, a
                // block item with amount 5 whose subtype is mapped becomes a fresh item of newId
                // with amount 5.
                item = MyInventoryItem.Create(newId, item.Amount).Serialize();
            }
            else if (m_itemReplacement.TryGetValue(itemId, out newId))
            {
                item = MyInventoryItem.Create(newId, item.Amount).Serialize();
            }
        }

        /// <summary>
        /// Only the subtype name changes; the block keeps its type id and every other field.
        /// </summary>
        private void FixBlocks_0_6_0(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            foreach (var block in IterateAllBlocks(sector))
            {
                MyDefinitionId newId;
                if(m_blockReplacement.TryGetValue(block.GetId(), out newId))
                {
                    block.SubtypeName = newId.SubtypeName;
                }
            }
        }

        /// <summary>
        /// Applies the item fix to each inventory the sector yields.
        /// </summary>
        private void FixItems_0_6_0(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            foreach (var inventory in IterateAllInventories(sector))
            {
                FixInventory_0_6_0(inventory);
            }
        }

        private void FixFracturePieces_0_6_0(MyObjectBuilder_Checkpoint checkpoint, MyObjectBuilder_Sector sector)
        {
            foreach (var fracture in IterateAllFractures(sector))
            {
                // The fixed list is built separately and swapped in afterwards, so the order and
                // count of definitions stay the same.
                List<SerializableDefinitionId> fixedBlockDefinitions = new List<SerializableDefinitionId>();
                foreach (var blockDef in fracture.BlockDefinitions)
                {
                    MyDefinitionId newId;
                    if(m_blockReplacement.TryGetValue(blockDef, out newId))
                    {
                        // The original TypeId is kept and only the subtype comes from the
                        // replacement.
                        SerializableDefinitionId fixedBlockDef = new SerializableDefinitionId(blockDef.TypeId, newId.SubtypeName);
                        fixedBlockDefinitions.Add(fixedBlockDef);
                    }
                    else
                    {
                        fixedBlockDefinitions.Add(blockDef);
                    }
                }
                // Block definitions found in the replacement map are renamed; a definition with
                // no replacement is kept as it is.
                fracture.BlockDefinitions.Clear();
                fracture.BlockDefinitions.AddRange(fixedBlockDefinitions);
            }
        }

        /// <summary>
        /// Per-grid variant of the block rename: compound blocks are not looked up themselves, only
        /// the blocks inside them are renamed.
        /// </summary>
        private void FixBlocks_0_6_0(MyObjectBuilder_CubeGrid grid)
        {
            for(int i = 0; i < grid.CubeBlocks.Count; ++i)
            {
                var block = grid.CubeBlocks[i];
                // The check is on the exact TypeId, so only builders whose type id is the compound
                // block type take this branch.
                if (block.TypeId == typeof(MyObjectBuilder_CompoundCubeBlock))
                {
                    var compoundBlock = (MyObjectBuilder_CompoundCubeBlock)block;
                    for(int j = 0; j < compoundBlock.Blocks.Count; ++j)
                    {
                        var innerBlock = compoundBlock.Blocks[j];
                        MyDefinitionId newId;
                        if (m_blockReplacement.TryGetValue(innerBlock.GetId(), out newId))
                        {
                            innerBlock.SubtypeName = newId.SubtypeName;
                        }
                    }
                }
                else
                {
                    MyDefinitionId newId;
                    // Non-compound blocks are matched by their full definition id, and blocks with
                    // no entry in the map stay unchanged.
                    if (m_blockReplacement.TryGetValue(block.GetId(), out newId))
                    {
                        block.SubtypeName = newId.SubtypeName;
                    }
                }
            }
        }
        #endregion
    }
}
