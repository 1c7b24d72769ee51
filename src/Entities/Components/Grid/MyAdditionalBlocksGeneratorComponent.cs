/*
 * Keeps server-side generated child blocks in step with the grid blocks whose additional-blocks
 * definitions call for them. Added blocks get their generated items created at once, removed
 * blocks lose their children, and the neighbours of a removed block are re-tested so that items it
 * was suppressing can come back. Re-testing goes through GenerateAdditionalBlocks. It uses
 * TestDummiesForBlock to record, per parent block and item key, whether each item should exist,
 * judged by compound overlap of the item's dummy model with real blocks and with other parents'
 * generated items. RegenerateModels then creates, swaps or removes generated blocks to match.
 * Merges and splits set a processing flag that mutes block events, and a suspend counter queues
 * blocks for a later Regenerate call.
 */
using Medieval.Definitions.Block;
using Medieval.Definitions.BlockGeneration;
using Medieval.Entities.Block;
using ObjectBuilders.Components;
using Sandbox.Definitions;
using Sandbox.Engine.Utils;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.Multiplayer;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.Profiler;
using VRage.Utils;
using VRageMath;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Medieval.Entities.Components.Grid
{
    /// <summary>
    /// Grid component bound to its object builder. It declares dependencies on the building,
    /// connectivity, voxel support and small/large grid components. Building and connectivity are
    /// used directly through the injected fields below.
    /// </summary>
    [MyComponent( typeof( MyObjectBuilder_AdditionalBlocksGeneratorComponent ) )]
    [MyDependency( typeof( MyGridBuildingComponent ) )]
    [MyDependency( typeof( MyGridConnectivityComponent ) )]
    [MyDependency( typeof( MyGridVoxelSupportComponent ) )]
    [MyDependency(typeof(MyGridSmallLargeComponent))]
    public class MyAdditionalBlocksGeneratorComponent : MyEntityComponent
    {
		public override string DebugName => "Additional Model Generator";
        /// <summary>
        /// Injected by the container. OnAddedToContainer logs and stops if it is missing, and the
        /// later methods use it without a null check.
        /// </summary>
        [Automatic] private readonly MyGridDataComponent m_gridData = null;
		[Automatic] private readonly MyGridConnectivityComponent m_gridConnectivity = null;
		[Automatic] private readonly MyGridBuildingComponent m_gridBuilding = null;
		/// <summary>
		/// True while a merge or split is moving blocks. The add and remove handlers return at
		/// once, so moved blocks are not treated as newly built or destroyed.
		/// </summary>
		private bool m_processing;
        /// <summary>
        /// Nesting counter driven by SuspendGeneration and ResumeGeneration. Any value above zero
        /// makes block events queue into m_blocksToRegen instead of generating. Two suspends need
        /// two resumes before events act again.
        /// </summary>
        private int m_suspendCtr = 0;
        /// <summary>
        /// Loaded from the saved builder. When true, the first fixed update after entering the
        /// scene runs a full generation pass over every block. The flag is then cleared, so it is
        /// saved as false from then on.
        /// </summary>
        private bool m_needsCompat = false;
        /// <summary>
        /// Blocks collected while generation is suspended, from added events, removed events and,
        /// on merge, the other grid's queue. Regenerate consumes and clears it.
        /// </summary>
        private List<MyBlock> m_blocksToRegen = new List<MyBlock>();

		/// <summary>
		/// Scratch map for one generation pass, from parent block to item key to the recorded
		/// change. It is cleared at the start and end of each pass, so decisions never carry over
		/// from one pass to the next.
		/// </summary>
		private Dictionary<MyBlock, Dictionary<MyStringId, MyGeneratedBlockChange>> m_genBlocksModified = new Dictionary<MyBlock, Dictionary<MyStringId, MyGeneratedBlockChange>>();

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			// Without grid data nothing is hooked up, and the component stays inert.
			if(m_gridData == null)
			{
				MyLog.Default.Error($"'{nameof(MyAdditionalBlocksGeneratorComponent)}' requires '{nameof(MyGridDataComponent)}' to function propertly");
				return;
			}

			// Only the server subscribes to grid events, so generated blocks are created and
			// removed there alone.
			if(!Sync.IsServer)
				return;

			// When the ENABLE_GENERATED_BLOCKS switch is off, no grid event is hooked.
			if(!MyFakes.ENABLE_GENERATED_BLOCKS)
				return;

			// Removal is hooked before the block leaves the grid, so its children and neighbours
			// can still be looked up.
			m_gridData.BlockAdded += GridOnBlockAdded;
			m_gridData.BeforeBlockRemoved += GridOnBlockRemoved;
			// The merge and split handlers bracket block moves by setting and clearing
			// m_processing.
			m_gridData.BeforeMerge += OnGridBeforeMerge;
			m_gridData.AfterMerge += OnGridAfterMerge;
			m_gridConnectivity.BeforeGridSplit += BeforeGridSplit;
			m_gridConnectivity.AfterGridSplit += OnAfterGridSplit;
		}

		public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // The compat pass is deferred to a fixed update instead of running here, after the
            // entity has joined the scene.
            if(m_needsCompat)
            {
                AddFixedUpdate(CompatGeneratedBlocks);
            }
        }

        /// <summary>
        /// Runs once: every path through it removes it from the fixed update.
        /// </summary>
        [FixedUpdate( false, -1 )] 
        private void CompatGeneratedBlocks()
        {
            // A closed or missing entity simply drops the pending compat work.
            if(Entity == null || Entity.MarkedForClose)
            {
                m_needsCompat = false;
                RemoveFixedUpdate(CompatGeneratedBlocks);
                return;
            }

            // Iterates a copy of the grid's block list, because the pass adds and removes
            // generated blocks in the grid while it runs. Passing blockAdded true also re-tests
            // neighbours and overlaps with other parents' generated blocks.
            GenerateAdditionalBlocks(m_gridData, new List<MyBlock>(m_gridData.Blocks), true);

            m_needsCompat = false;
            RemoveFixedUpdate(CompatGeneratedBlocks);
        }

		/// <summary>
		/// Clears the processing flag on both the original grid and the newly split grid's
		/// component, ending the silence set in BeforeGridSplit. The moved blocks are not re-tested
		/// here.
		/// </summary>
		private void OnAfterGridSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
		{
			m_processing = false;
			var comp = splitEntity.Get<MyAdditionalBlocksGeneratorComponent>();
            if(comp != null)
			{
				comp.m_processing = false;
			}
		}

		/// <summary>
		/// Mutes block events on both grids while the split moves blocks. The handlers then neither
		/// delete nor regenerate children for blocks that are only changing grid.
		/// </summary>
		private void BeforeGridSplit(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved)
		{
			m_processing = true;
			var comp = splitEntity?.Get<MyAdditionalBlocksGeneratorComponent>();
			if(comp != null)
			{
				comp.m_processing = true;
			}
		}

        /// <summary>
        /// Ends the merge started in OnGridBeforeMerge. While suspended, the other grid's queued
        /// blocks are folded into this queue without duplicates, so a later Regenerate covers them.
        /// Otherwise the blocks that came from the other grid are re-tested against their new
        /// surroundings.
        /// </summary>
        private void OnGridAfterMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            if(m_suspendCtr > 0)
            {
                var comp = otherGridData.Entity.Get<MyAdditionalBlocksGeneratorComponent>();
                if(comp != null)
                {
                    foreach(var block in comp.m_blocksToRegen)
                    {
                        if(!m_blocksToRegen.Contains(block))
                        {
                            m_blocksToRegen.Add(block);
                        }
                    }
                }

                m_processing = false;
                return;
            }

            ProfilerShort.Begin("Additional Blocks - Generate");
            // Only otherBlocks is passed. With blockAdded true, their neighbours from this grid
            // are re-tested as well, which covers overlaps created at the seam of the merge.
            GenerateAdditionalBlocks(finalGridData, otherBlocks, true);
            ProfilerShort.End();
            m_processing = false;
        }

        /// <summary>
        /// Set before blocks move, so add and remove events raised during the merge are ignored.
        /// </summary>
        private void OnGridBeforeMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            m_processing = true;
        }

        /// <summary>
        /// Re-evaluates the generated items of a set of blocks and applies the result. With
        /// blockAdded true the blocks are new in their place: each block's own changes are applied
        /// at once, its neighbours outside the set are re-tested, and other parents' generated
        /// blocks that now overlap it are marked for removal. With false, only the given blocks are
        /// re-tested. ignoreBlock is treated as absent by every overlap test.
        /// </summary>
        private void GenerateAdditionalBlocks(MyGridDataComponent gridData, List<MyBlock> blocks, bool blockAdded, MyBlock ignoreBlock = null)
        {
            List<MyBlock> tempBlocks;
            // Pooled scratch list reused by every lookup below. Callees clear it before use, and
            // it goes back to the pool at the end.
            PoolManager.Get(out tempBlocks);

            m_genBlocksModified.Clear();
            foreach(var block in blocks)
            {
                // Generated blocks never own items; only their parents are tested.
                if(block is MyGeneratedBlock)
                    continue;

                // Only functional blocks have their items tested. Other blocks are skipped
                // entirely, and so are their neighbours.
                bool functional = m_gridBuilding.IsBlockFunctional(block.Id);

                if(functional)
                {
			        ProfilerShort.Begin("Additional Blocks - Test for dummies Block");
                    TestDummiesForBlock(gridData, block, tempBlocks, m_genBlocksModified, ignoreBlock);
			        ProfilerShort.End();

                    // The definition's CheckNeighbouringEdges value is forwarded to GetNeighbors.
                    // Blocks with any other definition type use false.
                    bool checkNeighbouringEdges = false;
                    MyBuildableBlockDefinition buildableBlockDefinition;
                    if((buildableBlockDefinition = block.Definition as MyBuildableBlockDefinition) != null)
                        checkNeighbouringEdges = buildableBlockDefinition.CheckNeighbouringEdges;

			        ProfilerShort.Begin("Additional Blocks - Get block neighbours");
                    List<MyBlock> results = new List<MyBlock>();
                    gridData.GetNeighbors(block, results, checkNeighbouringEdges);
			        ProfilerShort.End();

                    if(blockAdded) //compount overlap test
                    {
                        Dictionary<MyStringId, MyGeneratedBlockChange> genBlocksChanges;
                        // Applies this block's own decisions right away. The same entries stay in
                        // the map and are applied again at the end, where an existing block with
                        // the right definition is left as it is.
                        if(m_genBlocksModified.TryGetValue(block, out genBlocksChanges)) //block needs to regen
                        {
                            RegenerateModels(block, genBlocksChanges, gridData, tempBlocks);
                        }

                        //neighbours
                        tempBlocks.Clear();
                        // Neighbours inside the set are handled by their own iteration, so only
                        // outside ones are tested here. Their decisions join the map and are
                        // applied in the final pass.
                        foreach(var neighbour in results)
                        {
                            if(neighbour is MyGeneratedBlock)
                                continue;

                            if(blocks.Contains(neighbour))
                                continue;

                            bool functionalNeighbour = m_gridBuilding.IsBlockFunctional(neighbour.Id);

                            if(functionalNeighbour)
                            {
					            ProfilerShort.Begin("Additional Blocks - Test for dummies neighbour");
                                TestDummiesForBlock(gridData, neighbour, tempBlocks, m_genBlocksModified, ignoreBlock);
					            ProfilerShort.End();
                            }

                        }

                        //Mark gen blocks for regen
                        tempBlocks.Clear();
                        // Looks at other parents' generated blocks in this block's cell. An
                        // offset-placed one (GenBlock flag) that compound-overlaps the new block
                        // has its item recorded as removed on its own parent.
                        gridData.GetBlocks(block.Position, tempBlocks);
			            ProfilerShort.Begin("Additional Blocks - Block to gen block test");
                        foreach(var generatedBlock in tempBlocks) 
                        {
                            if(generatedBlock == ignoreBlock)
                                continue;

                            MyGeneratedBlock genBlock = generatedBlock as MyGeneratedBlock;

                            if(genBlock == null || genBlock.ParentBlock == block.Id)
                                continue;

                            // Items sitting in their parent's own cell carry no GenBlock flag and
                            // are not tested against the new block.
                            if(!genBlock.GenBlockType.HasFlag(GeneratedBlockType.GenBlock))
                                continue;

				            if(MyGridBuildingComponent.IsCompoundOverlap(block, gridData, generatedBlock, gridData))
                            {
                                // The parent and the item are found through the ParentBlock id and
                                // Key that were stored on the generated block when it was created.
                                MyBlock otherBlock = gridData.GetBlock(genBlock.ParentBlock);
                                MyAdditionalBlocksDefinition otherBlockDef = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(otherBlock.DefinitionId);
						        MyGeneratedBlockItem genBlockItem = otherBlockDef.GeneratedBlockItems[genBlock.Key];

                                UpdateModifiedGenBlocks(otherBlock, false, genBlock.Key, genBlockItem, null, m_genBlocksModified);
                            }
                        }
			            ProfilerShort.End();
                    }
                }
            }

            // Applies every recorded change, including those for neighbours and for other parents
            // marked above.
            RegenerateModels(m_genBlocksModified, gridData, tempBlocks);

            m_genBlocksModified.Clear();
            tempBlocks.Clear();

            PoolManager.Return(ref tempBlocks);
        }

        /// <summary>
        /// Applies a whole change map. For each parent block it runs the same per-item steps as the
        /// single-block overload below, turning each recorded change into a create, a definition
        /// swap, a removal or nothing.
        /// </summary>
        private void RegenerateModels(Dictionary<MyBlock, Dictionary<MyStringId, MyGeneratedBlockChange>> genBlocksModified, MyGridDataComponent gridData, List<MyBlock> tempBlocks)
        {
            foreach(var item in genBlocksModified)
            {
                MyAdditionalBlocksDefinition agbd = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(item.Key.DefinitionId);

                if(agbd == null)
                    return;

                //From Definition to world orientation
                Matrix blockMatrix = gridData.GetBlockLocalMatrix(item.Key);
                // Only forward and up are taken, so the rotation carries no translation; the block
                // position is added separately.
                Quaternion orientation = Quaternion.CreateFromForwardUp(blockMatrix.Forward, blockMatrix.Up);

                foreach(var gItem in item.Value)
                {
                    MyGeneratedBlockItem gbItem;
                    if(agbd.GeneratedBlockItems.TryGetValue(gItem.Key, out gbItem))
                    {
                        Vector3I blockPosition = Vector3I.Zero;
                        if(gbItem.BlockPosition != null)
                        {
                            blockPosition = gbItem.BlockPosition.Value;
                        }

                        //Rotate position to block's orientation
                        tempBlocks.Clear();
                        // The item offset is turned into the parent's frame and then shifted to
                        // the parent's cell, giving the cell the item occupies.
                        blockPosition = Vector3I.Transform(blockPosition, orientation);
                        blockPosition += item.Key.Position;
                        gridData.GetBlocks(blockPosition, tempBlocks);

                        bool generateNewModel = true;
                        //Do we already have generated block here?
                        foreach(var otherBlock in tempBlocks)
                        {
                            MyGeneratedBlock generatedBlock = otherBlock as MyGeneratedBlock;

                            if(generatedBlock == null)
                                continue;

                            if(generatedBlock.ParentBlock != item.Key.Id)
                                continue;

                            if(generatedBlock.Key != gItem.Key)
                                continue;

                            if(gItem.Value.Action == ActionType.Generate || gItem.Value.Action == ActionType.Replace)
                            {
                                if(!m_gridConnectivity.AreNeighbours(item.Key, generatedBlock))
                                {
                                    BoundingBox connectionBox = BoundingBox.CreateInvalid();
                                    m_gridConnectivity.ConnectBlocks(item.Key, generatedBlock, ref connectionBox);
                                }

                                if(generatedBlock.DefinitionId == gItem.Value.ProducedDefId)
                                {
                                    //Nothing to do...
                                    generateNewModel = false;
                                    break;
                                }
                                else
                                {
                                    gridData.RemoveBlock(otherBlock, true);
                                    break;
                                }
                            }
                            else if(gItem.Value.Action == ActionType.Remove || gItem.Value.Action == ActionType.Replace)
                            {
                                gridData.RemoveBlock(otherBlock, true);
                                //Placing the new one later in the code, right now we have free space for it
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }

                        if(generateNewModel)
                        {
                            if(gItem.Value.Action == ActionType.Generate || gItem.Value.Action == ActionType.Replace)
                            {
                                MyGeneratedBlock generatedBlock = CreateGeneratedBlock(item.Key, gItem.Key, gItem.Value);
                                if(!m_gridConnectivity.AreNeighbours(item.Key, generatedBlock))
                                {
                                    BoundingBox connectionBox = BoundingBox.CreateInvalid();
                                    m_gridConnectivity.ConnectBlocks(item.Key, generatedBlock, ref connectionBox);
                                }
                            }
                        }

                    }
                }
           }
        }

        /// <summary>
        /// Turns one block's recorded changes into grid edits. For each item it finds the item's
        /// cell and looks there for a generated block with the same parent id and item key. For
        /// Generate or Replace, a match is kept if its definition already equals ProducedDefId and
        /// is removed otherwise. For Remove, the match is deleted, and any other action changes
        /// nothing. A new block is created only for Generate or Replace.
        /// </summary>
        private void RegenerateModels(MyBlock block, Dictionary<MyStringId, MyGeneratedBlockChange> genBlocksChanges, MyGridDataComponent gridData, List<MyBlock> tempBlocks)
        {
            MyAdditionalBlocksDefinition agbd = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(block.DefinitionId);

            if(agbd == null)
                return;

            //From Definition to world orientation
            Matrix blockMatrix = gridData.GetBlockLocalMatrix(block);
            Quaternion orientation = Quaternion.CreateFromForwardUp(blockMatrix.Forward, blockMatrix.Up);

            foreach(var item in genBlocksChanges)
            {
                MyGeneratedBlockItem gbItem;
                // Keys that are not in the definition are skipped silently.
                if(agbd.GeneratedBlockItems.TryGetValue(item.Key, out gbItem))
                {
                    Vector3I blockPosition = Vector3I.Zero;
                    if(gbItem.BlockPosition != null)
                    {
                        blockPosition = gbItem.BlockPosition.Value;
                    }

                    //Rotate position to block's orientation
                    tempBlocks.Clear();
                    // Example: offset (0,0,1) on a block at (5,2,3) whose orientation turns +Z
                    // into +X lands at (1,0,0)+(5,2,3) = (6,2,3). With no offset, the item sits in
                    // the parent's own cell.
                    blockPosition = Vector3I.Transform(blockPosition, orientation);
                    blockPosition += block.Position;
                    gridData.GetBlocks(blockPosition, tempBlocks);

                    // Stays true unless a match with the right definition is found. With no match
                    // at all, a Generate or Replace item is created fresh.
                    bool generateNewModel = true;
                    //Do we already have generated block here?
                    foreach(var otherBlock in tempBlocks)
                    {
                        MyGeneratedBlock generatedBlock = otherBlock as MyGeneratedBlock;

                        if(generatedBlock == null)
                            continue;

                        // Parent id and key together identify one item instance, so other parents'
                        // items in the same cell are left alone.
                        if(generatedBlock.ParentBlock != block.Id)
                            continue;

                        if(generatedBlock.Key != item.Key)
                            continue;

                        if(item.Value.Action == ActionType.Generate || item.Value.Action == ActionType.Replace)
                        {
                            // Reconnecting happens before the definition check, so even a block
                            // that is kept ends up linked to its parent in connectivity.
                            if(!m_gridConnectivity.AreNeighbours(block, generatedBlock))
                            {
                                BoundingBox connectionBox = BoundingBox.CreateInvalid();
                                m_gridConnectivity.ConnectBlocks(block, generatedBlock, ref connectionBox);
                            }

                            if(generatedBlock.DefinitionId == item.Value.ProducedDefId)
                            {
                                //Nothing to do...
                                generateNewModel = false;
                                break;
                            }
                            else
                            {
                                // Wrong definition: the block is removed, generateNewModel stays
                                // true, and the replacement is created below in the freed cell.
                                gridData.RemoveBlock(otherBlock, true);
                                break;
                            }
                        }
                        else if(item.Value.Action == ActionType.Remove || item.Value.Action == ActionType.Replace)
                        {
                            gridData.RemoveBlock(otherBlock, true);
                            //Placing the new one later in the code, right now we have free space for it
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if(generateNewModel)
                    {
                        // A Remove with no existing block creates nothing.
                        if(item.Value.Action == ActionType.Generate || item.Value.Action == ActionType.Replace)
                        {
                            // The new block is linked to its parent, so connectivity treats the
                            // two as neighbours.
                            MyGeneratedBlock generatedBlock = CreateGeneratedBlock(block, item.Key, item.Value);
                            if(!m_gridConnectivity.AreNeighbours(block, generatedBlock))
                            {
                                BoundingBox connectionBox = BoundingBox.CreateInvalid();
                                m_gridConnectivity.ConnectBlocks(block, generatedBlock, ref connectionBox);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flushes the blocks queued while generation was suspended. Every queued block, whether it
        /// came from an add or a remove event, goes through one pass with blockAdded true. This
        /// method does not look at the suspend counter.
        /// </summary>
        public void Regenerate()
        {
            if(m_blocksToRegen.Count == 0)
            {
                return;
            }

            GenerateAdditionalBlocks(m_gridData, m_blocksToRegen, true);

            m_blocksToRegen.Clear();
        }

        /// <summary>
        /// With remove true, this runs the removal handler, which still honours m_processing and
        /// the suspend counter. Otherwise the block is appended to the queue, and the whole queue,
        /// including anything queued earlier, is processed immediately regardless of suspension and
        /// then cleared.
        /// </summary>
        public void Regenerate(MyBlock block, bool remove = false)
        {
            if(remove)
            {
                GridOnBlockRemoved(block, m_gridData);
            }
            else
            {
                m_blocksToRegen.Add(block);
                GenerateAdditionalBlocks(m_gridData, m_blocksToRegen, true);
                m_blocksToRegen.Clear();
            }
        }

        /// <summary>
        /// Each call must be matched by ResumeGeneration.
        /// </summary>
        public void SuspendGeneration()
        {
            m_suspendCtr++;
        }

        /// <summary>
        /// Reaching zero does not flush m_blocksToRegen by itself; only Regenerate does.
        /// </summary>
        public void ResumeGeneration()
        {
            m_suspendCtr--;
        }

        /// <summary>
        /// Decides, for every generated item of block1, whether it should exist, and records the
        /// decision in genBlockModified through UpdateModifiedGenBlocks. An offset item is first
        /// tested against the real blocks in its target cell. If nothing overlaps, items that
        /// declare PositionsToCheck are tested against other parents' items aimed at the same
        /// cells. An item that overlaps nothing is recorded as an add.
        /// </summary>
        private void TestDummiesForBlock(MyGridDataComponent gridData, MyBlock block1, List<MyBlock> tempBlocks, Dictionary<MyBlock, Dictionary<MyStringId, MyGeneratedBlockChange>> genBlockModified, MyBlock ignoreBlock = null)
        {
            MyAdditionalBlocksDefinition agbd = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(block1.DefinitionId);

            if(agbd == null)
                return;

            //From Definition to world orientation
            Matrix block1Matrix = gridData.GetGridPositionLocalMatrix(block1.Position, block1.Orientation);
            Quaternion orientation = Quaternion.CreateFromForwardUp(block1Matrix.Forward, block1Matrix.Up);

            foreach (var block in agbd.GeneratedBlockItems)
            {
			    // Rotation stores yaw in Y, pitch in X and roll in Z, passed here in that argument
			    // order.
			    var blockLocalMatrix = Matrix.CreateFromYawPitchRoll(block.Value.Rotation.Y, block.Value.Rotation.X, block.Value.Rotation.Z);
                Matrix blockMatrix;

                // An unknown generated definition is logged, and the item gets no record, so this
                // pass neither creates nor removes it.
                MyGeneratedBlockDefinition generatedBlockDef = MyDefinitionManager.Get<MyGeneratedBlockDefinition>(block.Value.BlockDefintionId);

                if (generatedBlockDef == null)
                {
                    MyLog.Default.Error("Generated block defintiion does not exist: " + block.Value.BlockDefintionId + ". Be sure that type and subtype are correct in block definition");
                    continue;
                }

                // Only the dummies are loaded; they are what the compound-overlap test compares.
                MyModel blockModel = MyModels.GetModelOnlyDummies(generatedBlockDef.Model);

                bool compoundOverlap = false;

				ProfilerShort.Begin("Additional Blocks - Gen block to Block");
                if (block.Value.BlockPosition != null)
                {
					// Offsets are in cells and are scaled to metres, so (0,1,0) on a grid of size
					// s becomes a translation of (0,s,0). The product applies the item rotation,
					// then that translation, then the parent's grid-local placement.
					var blockPositionMatrix = Matrix.CreateWorld(block.Value.BlockPosition.Value * gridData.Size);

					blockMatrix = blockLocalMatrix * blockPositionMatrix * block1Matrix;

                    // The same offset, rotated and added to the parent's cell, gives the cell
                    // whose occupants are tested.
                    Vector3I blockPos = Vector3I.Transform(block.Value.BlockPosition.Value, orientation);
                    blockPos = block1.Position + blockPos;
                    tempBlocks.Clear();
                    gridData.GetBlocks(blockPos, tempBlocks);

                    bool overlap = false;
                    foreach(var otherBlock in tempBlocks)
                    {
                        if(otherBlock == ignoreBlock)
                            continue;

                        // The parent itself and generated blocks are not obstacles here. Conflicts
                        // between generated items are handled by PositionsToCheck below.
                        if(block1 == otherBlock || otherBlock is MyGeneratedBlock)
                            continue;

                        Matrix otherBlockMatrix = gridData.GetBlockLocalMatrix(otherBlock);

                        // compoundOverlap gathers the result across the whole item so later checks
                        // can be skipped, and the loop stops at the first hit.
                        compoundOverlap |= overlap = MyGridBuildingComponent.IsCompoundOverlap(blockModel, blockMatrix, otherBlock.Model, otherBlockMatrix, null);

                        if(overlap)
                            break;
                    }

                    // A hit records a removal and a clear cell records an add, so every offset
                    // item has a record before the PositionsToCheck step.
                    if(overlap)
                    {
                        UpdateModifiedGenBlocks(block1, false, block.Key, block.Value, null, genBlockModified);
                    }
                    else
                    {
                        UpdateModifiedGenBlocks(block1, true, block.Key, block.Value, null, genBlockModified);
                    }
                }
                else //there is no collision possible with genblock on always in the middle so matrix is the same
                {
					// Items without an offset sit in the parent's cell and skip the real-block
					// test. blockMatrix is still needed for the PositionsToCheck comparison.
					blockMatrix = blockLocalMatrix * block1Matrix;
                }
				ProfilerShort.End();

                // A real-block overlap has already decided the item; only clear items go on to be
                // compared with other generated items.
                if(!compoundOverlap)
                {
                    // The continue also skips the final add. An item with neither an offset nor
                    // PositionsToCheck therefore gets no record here, and in this component it is
                    // created only by GridOnBlockAdded.
                    if(block.Value.PositionsToCheck == null || block.Value.PositionsToCheck.Count == 0)
                        continue;

				    ProfilerShort.Begin("Additional Blocks - Gen block to Gen block");
                    foreach (var blockPostionOffset in block.Value.PositionsToCheck)
                    {
                        // PositionsToCheck offsets are relative to the item's own cell, so the
                        // item's offset is added before rotating into the grid.
                        Vector3I posToCheck = blockPostionOffset;
                        if(block.Value.BlockPosition != null)
                        {
                            posToCheck += block.Value.BlockPosition.Value;
                        }

                        Vector3I blockPos = Vector3I.Transform(posToCheck, orientation);
                        blockPos = block1.Position + blockPos;
                        tempBlocks.Clear();
                        gridData.GetBlocks(blockPos, tempBlocks);
                        // Deduplication is per cell: a parent reached both directly and through
                        // its generated blocks is tested once for each cell.
                        List<MyBlock> usedBlocks = new List<MyBlock>();
                        foreach(var otherBlock in tempBlocks)
                        {
                            MyBlock otherBlockUsed = otherBlock;

                            MyGeneratedBlock otherGenBlock;
                            // A generated block stands for its parent, whose definition holds the
                            // items to compare against. An orphan with no parent in the grid is
                            // skipped.
                            if((otherGenBlock = otherBlock as MyGeneratedBlock) != null)
                            {
                                otherBlockUsed = gridData.GetBlock(otherGenBlock.ParentBlock);
                                if(otherBlockUsed == null)
                                    continue;
                            }

                            if(usedBlocks.Contains(otherBlockUsed))
                                continue;

                            usedBlocks.Add(otherBlockUsed);

                            // Deduplication happens before the ignore and self checks, so those
                            // blocks are rejected only once.
                            if(ignoreBlock != null && ignoreBlock == otherBlockUsed)
                                continue;

                            if(block1 == otherBlockUsed)
                                continue;

                            MyAdditionalBlocksDefinition otherGenAgbd = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(otherBlockUsed.DefinitionId);

                            if(otherGenAgbd == null)
                                continue;

                            //From Definition to world orientation
                            Matrix otherBlockMatrix = gridData.GetGridPositionLocalMatrix(otherBlockUsed.Position, otherBlockUsed.Orientation);
                            Quaternion orientationOtherBlock = Quaternion.CreateFromForwardUp(otherBlockMatrix.Forward, otherBlockMatrix.Up);

                            // The candidates are the other parent's items that also declare
                            // PositionsToCheck and whose own target cell is this cell.
                            foreach(var otherBlock2 in otherGenAgbd.GeneratedBlockItems)
                            {
                                if (otherBlock2.Value.PositionsToCheck == null || otherBlock2.Value.PositionsToCheck.Count == 0)
                                    continue;

                                Vector3I otherPosition = Vector3I.Zero;
                                if(otherBlock2.Value.BlockPosition != null)
                                {
                                    otherPosition = otherBlock2.Value.BlockPosition.Value;
                                }

                                Vector3I otherGenBlockPos = Vector3I.Transform(otherPosition, orientationOtherBlock);
                                otherGenBlockPos = otherBlockUsed.Position + otherGenBlockPos;

                                // Example: this item checks cell (6,2,3). Another block at (7,2,3)
                                // with identity orientation has an item at offset (-1,0,0), which
                                // also targets (6,2,3), so the two models are tested for overlap.
                                if(blockPos != otherGenBlockPos)
                                    continue;

                                MyGeneratedBlockDefinition generatedBlockDef2 = MyDefinitionManager.Get<MyGeneratedBlockDefinition>(otherBlock2.Value.BlockDefintionId);

                                MyModel blockModel2 = MyModels.GetModelOnlyDummies(generatedBlockDef2.Model);

							    var blockLocalMatrix2 = Matrix.CreateFromYawPitchRoll(otherBlock2.Value.Rotation.Y, otherBlock2.Value.Rotation.X, otherBlock2.Value.Rotation.Z);

                                Matrix resultMatrix2 = blockLocalMatrix2;

                                if(otherBlock2.Value.BlockPosition != null)
                                {
					                var blockPositionMatrix = Matrix.CreateWorld(otherBlock2.Value.BlockPosition.Value * gridData.Size);

					                // Same placement rule as for this item: rotation, then the
					                // scaled offset, then the other parent's grid-local matrix.
					                resultMatrix2 = blockLocalMatrix2 * blockPositionMatrix * otherBlockMatrix;
                                }
                                else
                                {
					                resultMatrix2 *= otherBlockMatrix;
                                }

				                ProfilerShort.Begin("Additional Blocks - Compound Overlap test");
                                bool overlap = MyGridBuildingComponent.IsCompoundOverlap(blockModel, blockMatrix, blockModel2, resultMatrix2, null);
				                ProfilerShort.End();

                                ProfilerShort.Begin("Additional Blocks - Update modifications");
							    // hasItem asks whether this item lists the other item's tag. An
							    // overlap with a listed tag is recorded as an add carrying that
							    // tag, and any other overlap as a removal carrying it. An empty
							    // tag string never counts as listed.
							    bool hasItem = false;
                                //Handle situation where sh one needs to be removed only when other one is being removed
                                if(!string.IsNullOrEmpty(generatedBlockDef2.GeneratedBlockTag.String))
                                {
                                    hasItem = block.Value.HasItem(generatedBlockDef2.GeneratedBlockTag);
                                }
                            
                                if(overlap && hasItem)
                                {
                                    UpdateModifiedGenBlocks(block1, true, block.Key, block.Value, generatedBlockDef2.GeneratedBlockTag, genBlockModified);
                                }
                                else if(overlap)
                                {
                                    UpdateModifiedGenBlocks(block1, false, block.Key, block.Value, generatedBlockDef2.GeneratedBlockTag, genBlockModified);
                                }
				                ProfilerShort.End();

                                // Any overlap here, tagged or not, blocks the plain add below.
                                compoundOverlap |= overlap;
                            }
                        }
                    }
				    ProfilerShort.End();
                }

                // Nothing overlapped at all, so a plain add is recorded with no collision tag.
                if (!compoundOverlap)
                {
                    UpdateModifiedGenBlocks(block1, true, block.Key, block.Value, null, genBlockModified);
                }
            }
        }

        /// <summary>
        /// Merges one decision into the map, keyed by parent block and then item key, creating
        /// either level on first use. A new entry starts from the item and is updated with the
        /// decision. An existing entry is updated again unless its Action is already Remove, so
        /// once an item reads Remove in a pass, later adds for it leave it unchanged.
        /// </summary>
        private static void UpdateModifiedGenBlocks(MyBlock block, bool recordAdd, MyStringId changedItemKey, MyGeneratedBlockItem changedItem, MyStringId? collisionBlockItem, Dictionary<MyBlock, Dictionary<MyStringId, MyGeneratedBlockChange>> genBlockModified)
        {
            Dictionary<MyStringId, MyGeneratedBlockChange> modifications;
            if(!genBlockModified.TryGetValue(block, out modifications))
            {
                modifications = new Dictionary<MyStringId, MyGeneratedBlockChange>();
                var mod = new MyGeneratedBlockChange(changedItem);
                mod.Update(collisionBlockItem, recordAdd);
                modifications.Add(changedItemKey, mod);
                genBlockModified.Add(block, modifications);
            }
            else
            {
                MyGeneratedBlockChange item;
                if(!modifications.TryGetValue(changedItemKey, out item))
                {
                    item = new MyGeneratedBlockChange(changedItem);
                    item.Update(collisionBlockItem, recordAdd);
                    modifications.Add(changedItemKey, item);
                }
                else //Do not change the one with record remove
                {
                    if(item.Action != ActionType.Remove)
                    {
                        item.Update(collisionBlockItem, recordAdd);
                    }
                }
            }
        }

        public override void OnBeforeRemovedFromContainer()
        {
            m_gridData.BlockAdded -= GridOnBlockAdded;
            m_gridData.BeforeBlockRemoved -= GridOnBlockRemoved;

            base.OnBeforeRemovedFromContainer();
        }

        /// <summary>
        /// Runs before the block leaves the grid. It deletes every generated child of the removed
        /// block, then re-tests the block's neighbours with it ignored, so items it was suppressing
        /// by overlap can return. Generated blocks and blocks without an additional-blocks
        /// definition cause nothing.
        /// </summary>
        private void GridOnBlockRemoved(MyBlock myBlock, MyGridDataComponent gridData)
        {
            if(m_processing)
            {
                return;
            }

            if(m_suspendCtr > 0)
            {
                // Queued while suspended; nothing is deleted now.
                m_blocksToRegen.Add(myBlock);
                return;
            }

            if(myBlock.Definition is MyGeneratedBlockDefinition)
                return;

            MyAdditionalBlocksDefinition agbd = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(myBlock.DefinitionId);
            if(agbd == null)
                return;

            List<MyBlock> tempBlocks;
            PoolManager.Get(out tempBlocks);

            // The candidates are the parent's own cell plus each offset item's cell, appended into
            // one list without clearing between calls.
            m_gridData.GetBlocks(myBlock.Position, tempBlocks);

            Matrix blockMatrix = m_gridData.GetBlockLocalMatrix(myBlock);
            Quaternion orientation = Quaternion.CreateFromForwardUp(blockMatrix.Forward, blockMatrix.Up);

            foreach(var item in agbd.GeneratedBlockItems)
            {
                if(item.Value.BlockPosition != null)
                {
                    Vector3I blockPosition = Vector3I.Transform(item.Value.BlockPosition.Value, orientation);
                    m_gridData.GetBlocks(myBlock.Position + blockPosition, tempBlocks);
                }
            }

            foreach(var block in tempBlocks)
            {
                MyGeneratedBlock generatedBlock = block as MyGeneratedBlock;

                if(generatedBlock == null)
                    continue;

                // Only children whose ParentBlock is this block are removed. Other parents'
                // generated blocks sharing these cells stay.
                if(generatedBlock.ParentBlock != myBlock.Id)
                    continue;

                m_gridData.RemoveBlock(generatedBlock, true);
            }

            bool checkNeighbouringEdges = false;
            MyBuildableBlockDefinition buildableBlockDefinition;
            if((buildableBlockDefinition = myBlock.Definition as MyBuildableBlockDefinition) != null)
                checkNeighbouringEdges = buildableBlockDefinition.CheckNeighbouringEdges;
            
            List<MyBlock> neighbours;
            PoolManager.Get(out neighbours);

            m_gridData.GetNeighbors(myBlock, neighbours, checkNeighbouringEdges);

            tempBlocks.Clear();
            m_genBlocksModified.Clear();
            // With blockAdded false, only the neighbours themselves are re-tested. myBlock is
            // treated as absent in every overlap check, since it is still in the grid at this
            // point.
            GenerateAdditionalBlocks(m_gridData, neighbours, false, myBlock);
            m_genBlocksModified.Clear();

            PoolManager.Return(ref tempBlocks);
            PoolManager.Return(ref neighbours);
        }

        /// <summary>
        /// Creates every item of a newly added block outright, without any overlap test, and links
        /// each child to the parent in connectivity. Overlap-driven changes are left to later
        /// passes through GenerateAdditionalBlocks.
        /// </summary>
        private void GridOnBlockAdded(MyBlock myBlock, MyGridDataComponent gridData)
        {
			ProfilerShort.Begin("Generated Blocks - OnBlockAdded");
            // try/finally pairs the profiler Begin with an End on each of the early returns.
            try
            {
                if(m_processing)
                {
                    return;
                }

                if(m_suspendCtr > 0)
                {
                    m_blocksToRegen.Add(myBlock);
                    return;
                }

                if(myBlock.Definition is MyGeneratedBlockDefinition)
                    return;

                MyAdditionalBlocksDefinition agbd = MyDefinitionManager.Get<MyAdditionalBlocksDefinition>(myBlock.DefinitionId);
                if(agbd == null)
                    return;

                foreach(var block in agbd.GeneratedBlockItems)
                {
                    MyGeneratedBlockChange change = new MyGeneratedBlockChange(block.Value);
                    // This is the same call UpdateModifiedGenBlocks makes for a clear item, so the
                    // change carries the add decision into CreateGeneratedBlock.
                    change.Update(null, true);
                    var newBlock = CreateGeneratedBlock(myBlock, block.Key, change);
                    // A null result means the definition was missing and has already been logged.
                    if(newBlock != null && !m_gridConnectivity.AreNeighbours(myBlock, newBlock))
                    {
                        BoundingBox connectionBox = BoundingBox.CreateInvalid();
                        m_gridConnectivity.ConnectBlocks(myBlock, newBlock, ref connectionBox);
                    }
                }
            }
            finally 
            {
			    ProfilerShort.End();
            }
        }

        /// <summary>
        /// Builds and adds one generated block for parentBlock. Its cell is the item offset rotated
        /// by the parent's orientation plus the parent's position, or the parent's own cell when
        /// there is no offset. GenBlockType records the placement kind: GenBlock for offset items
        /// and None otherwise, plus GenGen when PositionsToCheck is not empty. Key and ParentBlock
        /// are what the other methods use to find this block again.
        /// </summary>
        private MyGeneratedBlock CreateGeneratedBlock(MyBlock parentBlock, MyStringId genBlockKey, MyGeneratedBlockChange generatedBlockChange)
        {
            // Created in the component's scene. A null result is logged, and null is returned
            // before anything is added.
            MyGeneratedBlock block = MyBlock.Create<MyGeneratedBlock>(generatedBlockChange.ProducedDefId, Scene);

            if(block == null)
            {
                MyLog.Default.Error("Generated block definition:" + generatedBlockChange.ProducedDefId + " does not exist. Check sbc.");
                return null;
            }

            Quaternion blockOrientation;
		    parentBlock.Orientation.GetQuaternion(out blockOrientation);

            Vector3I position;
            if(generatedBlockChange.BlockPosition != null)
            {
                position = Vector3I.Transform(generatedBlockChange.BlockPosition.Value, blockOrientation);
                position += parentBlock.Position;

                block.GenBlockType = GeneratedBlockType.GenBlock;
            }
            else
            {
                position = parentBlock.Position;

                block.GenBlockType = GeneratedBlockType.None;
            }

            if(generatedBlockChange.PositionsToCheck != null && generatedBlockChange.PositionsToCheck.Count > 0)
            {
                block.GenBlockType |= GeneratedBlockType.GenGen;
            }

		    // The quaternion product applies the item rotation in the parent's frame, and the
		    // result is converted to a MyBlockOrientation below.
		    Quaternion localOrientation = blockOrientation * Quaternion.CreateFromYawPitchRoll(generatedBlockChange.Rotation.Y, generatedBlockChange.Rotation.X, generatedBlockChange.Rotation.Z);

		    var settedOrientation = new MyBlockOrientation(ref localOrientation);

            block.Key = genBlockKey;
            block.Position = position;
            block.Orientation = settedOrientation;
            block.ParentBlock = parentBlock.Id;
            block.GeneratedBlockItem = generatedBlockChange.GeneratedBlockItem;

            // All fields are set before AddBlock, so anything reacting to the addition already
            // sees the parent link and the key.
            m_gridData.AddBlock(block, true);

            return block;
        }

        /// <summary>
        /// Only the compat flag is written; once the compat pass has run, it is saved as false.
        /// </summary>
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = base.Serialize(copy) as MyObjectBuilder_AdditionalBlocksGeneratorComponent;
            builder.NeedsCompat = m_needsCompat;
            return builder;
        }

        /// <summary>
        /// Reads the compat flag, then restores connectivity links between loaded generated blocks
        /// and their parents.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            m_needsCompat = (builder as MyObjectBuilder_AdditionalBlocksGeneratorComponent).NeedsCompat;

            GenerateConnectivity();
        }

        /// <summary>
        /// For each generated block whose parent is still in the grid, connects the pair unless
        /// connectivity already reports them as neighbours. Generated blocks with no parent in the
        /// grid are left unlinked.
        /// </summary>
        private void GenerateConnectivity()
        {
            List<MyGeneratedBlock> genBlocks = new List<MyGeneratedBlock>();
            m_gridData.GetBlocks<MyGeneratedBlock>(genBlocks);

            foreach(MyGeneratedBlock block in genBlocks)
            {
                MyBlock parent = m_gridData.GetBlock(block.ParentBlock);
                if(parent != null)
                {
                    if(!m_gridConnectivity.AreNeighbours(parent, block))
                    {
                        BoundingBox connectionBox = BoundingBox.CreateInvalid();
                        m_gridConnectivity.ConnectBlocks(parent, block, ref connectionBox);
                    }
                }
            }
        }

        /// <summary>
        /// Whether entity component is serialized when entity is serialized.
        /// </summary>
        public override bool IsSerialized => true;
    }
}
