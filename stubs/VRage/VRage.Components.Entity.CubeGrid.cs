// Stand-in for the engine's VRage.Components.Entity.CubeGrid: the grid components (made from their builders by [MyComponent]); the grid data component, which keeps a grid's blocks by id and by cell (cell p spans p to p + 1 cell sizes from the grid's origin) and finds their neighbours and changes their models, the grid's bounds following its blocks (a grid closed with its last block when asked; a merged grid's blocks keep their place in the world, their entities going with them); the connectivity component, which connects neighbouring blocks as they are added and drops their connections as they go; the grid's block entities (made from the block's container definition, if it has one, their block components given the grid and block, their model components the block's model) among its children, saved with the grid and restored with their blocks; a grid drawn by its grid render component, which keeps per-block visibility as set; per-block physics flags kept as set; a block's fracturing into its model's pieces, chipped off as loose pieces or removed (the block leaving the grid with its last).
using System;
using System.Collections.Generic;
using System.Linq;
using Havok;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Block;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Scene;
using VRageMath;

namespace VRage.Components.Entity.CubeGrid
{
    public delegate void MyGridMergeHandler(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks);

    [MyComponent(typeof(MyObjectBuilder_GridDataComponent))]
    public class MyGridDataComponent : MyEntityComponent
    {
        private static readonly Vector3I[] s_neighbourOffsets =
        {
            new Vector3I(1, 0, 0), new Vector3I(-1, 0, 0), new Vector3I(0, 1, 0),
            new Vector3I(0, -1, 0), new Vector3I(0, 0, 1), new Vector3I(0, 0, -1),
        };

        private readonly Dictionary<BlockId, MyBlock> m_blocks = new Dictionary<BlockId, MyBlock>();
        private readonly Dictionary<Vector3I, List<MyBlock>> m_cells = new Dictionary<Vector3I, List<MyBlock>>();

        public static event Action<MyGridDataComponent, MyBlock> BlockBuilt;

        public event Action<MyBlock, MyGridDataComponent> BlockAdded;
        public event Action<MyBlock, MyGridDataComponent> BeforeBlockRemoved;
        public event Action<MyBlock, MyGridDataComponent> BlockRemoved;

        // A grid component's following of the blocks: told of each block there and of each added or removed later.
        internal void Follow(Action<MyBlock, MyGridDataComponent> added, Action<MyBlock, MyGridDataComponent> removed)
        {
            BlockAdded += added;
            BlockRemoved += removed;
            foreach (var block in Blocks)
                added(block, this);
        }

        internal void Unfollow(Action<MyBlock, MyGridDataComponent> added, Action<MyBlock, MyGridDataComponent> removed)
        {
            BlockAdded -= added;
            BlockRemoved -= removed;
        }
        public event MyGridMergeHandler BeforeMerge;
        public event MyGridMergeHandler AfterMerge;

        public MyGridDataComponentDefinition Definition { get; private set; }
        public float Size => Definition?.Size ?? 1f;
        public MyDefinitionId GridFamilyId { get; set; }
        public long CoordinateSystem { get; private set; }
        public Vector3I Min { get; private set; } = Vector3I.MaxValue;
        public Vector3I Max { get; private set; } = Vector3I.MinValue;
        public int BlockCount => m_blocks.Count;
        public Dictionary<BlockId, MyBlock>.ValueCollection Blocks => m_blocks.Values;

        public BoundingBox LocalBoundingBox => m_blocks.Count == 0
            ? new BoundingBox(Vector3.Zero, Vector3.Zero)
            : new BoundingBox((Vector3)Min * Size, ((Vector3)Max + 1) * Size);

        public OrientedBoundingBoxD WorldBoundingBox => new OrientedBoundingBoxD((BoundingBoxD)LocalBoundingBox, WorldMatrix);

        private MatrixD WorldMatrix => Entity?.PositionComp?.WorldMatrix ?? MatrixD.Identity;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            Definition = definition as MyGridDataComponentDefinition;
            // A grid's family is found by its grid data definition's id.
            GridFamilyId = definition?.Id ?? default;
        }

        // A grid is drawn by a grid render component.
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            if (Container.Get<MyRenderComponentBase>() == null)
                Container.Add(new MyRenderComponentGrid());
        }

        public void SetCoordSystem(long coordSystemId) => CoordinateSystem = coordSystemId;

        public bool AddBlock(MyBlock block, bool raiseBuilt = false, bool standAlone = false)
        {
            if (block == null || m_blocks.ContainsKey(block.Id))
                return false;
            if (!block.Id.IsValid())
                block.Id = MyBlock.Create<MyBlock>(block.DefinitionId).Id;
            m_blocks.Add(block.Id, block);
            foreach (var cell in block.GetBlockGridCoords())
            {
                if (!m_cells.TryGetValue(cell, out var list))
                    m_cells[cell] = list = new List<MyBlock>(1);
                list.Add(block);
                Min = Vector3I.Min(Min, cell);
                Max = Vector3I.Max(Max, cell);
            }
            if (Entity != null)
                Entity.PositionComp.LocalAABB = LocalBoundingBox;
            BlockAdded?.Invoke(block, this);
            if (raiseBuilt)
                BlockBuilt?.Invoke(this, block);
            return true;
        }

        public bool RemoveBlock(MyBlock block, bool raiseRemoved = true, bool close = false)
        {
            if (block == null || !m_blocks.ContainsKey(block.Id))
                return false;
            BeforeBlockRemoved?.Invoke(block, this);
            m_blocks.Remove(block.Id);
            foreach (var cell in block.GetBlockGridCoords())
                if (m_cells.TryGetValue(cell, out var list) && list.Remove(block) && list.Count == 0)
                    m_cells.Remove(cell);
            RecomputeBounds();
            if (Entity != null)
                Entity.PositionComp.LocalAABB = LocalBoundingBox;
            BlockRemoved?.Invoke(block, this);
            if (close && m_blocks.Count == 0)
                Entity?.Close();
            return true;
        }

        public bool RemoveBlock(BlockId id, bool raiseRemoved = true) => RemoveBlock(GetBlock(id), raiseRemoved);

        private void RecomputeBounds()
        {
            Min = Vector3I.MaxValue;
            Max = Vector3I.MinValue;
            foreach (var cell in m_cells.Keys)
            {
                Min = Vector3I.Min(Min, cell);
                Max = Vector3I.Max(Max, cell);
            }
        }

        public MyBlock GetBlock(BlockId id) => m_blocks.TryGetValue(id, out var block) ? block : null;

        public bool TryGetBlock(BlockId id, out MyBlock block) => m_blocks.TryGetValue(id, out block);

        public bool Contains(BlockId id) => m_blocks.ContainsKey(id);

        public MyBlock GetAnyBlock(Vector3I position) => m_cells.TryGetValue(position, out var list) && list.Count > 0 ? list[0] : null;

        public bool IsAnyBlockAt(Vector3I position) => m_cells.ContainsKey(position);

        public MyBlock GetFirstBlock()
        {
            foreach (var block in m_blocks.Values)
                return block;
            return null;
        }

        public void GetBlocks(Vector3I position, List<MyBlock> result)
        {
            if (m_cells.TryGetValue(position, out var list))
                result.AddRange(list);
        }

        public void GetBlocks(List<MyBlock> result) => result.AddRange(m_blocks.Values);

        public void GetBlocks<T>(Vector3I position, ICollection<T> result)
        {
            if (m_cells.TryGetValue(position, out var list))
                foreach (var block in list)
                    if (block is T t)
                        result.Add(t);
        }

        public void GetBlocks<T>(Vector3I position, List<BlockId> result) where T : MyBlock
        {
            if (m_cells.TryGetValue(position, out var list))
                foreach (var block in list)
                    if (block is T)
                        result.Add(block.Id);
        }

        public void GetBlocks<T>(ICollection<T> result)
        {
            foreach (var block in m_blocks.Values)
                if (block is T t)
                    result.Add(t);
        }

        public void GetBlocksInRange(Vector3I min, Vector3I max, List<MyBlock> result)
        {
            foreach (var block in m_blocks.Values)
            {
                var p = block.Position;
                if (p.X >= min.X && p.Y >= min.Y && p.Z >= min.Z && p.X <= max.X && p.Y <= max.Y && p.Z <= max.Z && !result.Contains(block))
                    result.Add(block);
            }
        }

        public void GetBlocksInRange(Vector3I min, Vector3I max, HashSet<MyBlock> result)
        {
            var list = new List<MyBlock>();
            GetBlocksInRange(min, max, list);
            result.UnionWith(list);
        }

        public void GetBlocksInBoundingBox(ref BoundingBoxD worldBox, List<MyBlock> result)
        {
            foreach (var block in m_blocks.Values)
                if (worldBox.Contains(GetBlockWorldMatrix(block).Translation) != ContainmentType.Disjoint)
                    result.Add(block);
        }

        public void GetBlocksInBoundingBox(ref OrientedBoundingBoxD worldBox, List<MyBlock> result)
        {
            foreach (var block in m_blocks.Values)
            {
                var point = GetBlockWorldMatrix(block).Translation;
                if (worldBox.Contains(ref point) != ContainmentType.Disjoint)
                    result.Add(block);
            }
        }

        public void GetBlocksInSphere(BoundingSphereD worldSphere, List<MyBlock> result)
        {
            foreach (var block in m_blocks.Values)
                if (worldSphere.Contains(GetBlockWorldMatrix(block).Translation) != ContainmentType.Disjoint)
                    result.Add(block);
        }

        public void GetBlocksInSphere(BoundingSphereD worldSphere, HashSet<MyBlock> result)
        {
            var list = new List<MyBlock>();
            GetBlocksInSphere(worldSphere, list);
            result.UnionWith(list);
        }

        public void GetNeighbors(MyBlock block, List<MyBlock> result, bool checkNeighbouringEdges = false)
        {
            foreach (var cell in block.GetBlockGridCoords())
                foreach (var offset in s_neighbourOffsets)
                    if (m_cells.TryGetValue(cell + offset, out var list))
                        foreach (var neighbour in list)
                            if (neighbour != block && !result.Contains(neighbour))
                                result.Add(neighbour);
        }

        public void GetNeighbors(List<Vector3I> cells, List<MyBlock> result, MyBlock ignoredBlock, bool checkNeighbouringEdges = false)
        {
            var occupied = new HashSet<Vector3I>(cells);
            foreach (var cell in cells)
                foreach (var offset in s_neighbourOffsets)
                    if (!occupied.Contains(cell + offset) && m_cells.TryGetValue(cell + offset, out var list))
                        foreach (var neighbour in list)
                            if (neighbour != ignoredBlock && !result.Contains(neighbour))
                                result.Add(neighbour);
        }

        public void GetNeighbors(MyBlock block, HashSet<MyBlock> result, bool checkNeighbouringEdges = false)
        {
            var list = new List<MyBlock>();
            GetNeighbors(block, list, checkNeighbouringEdges);
            result.UnionWith(list);
        }

        // The line walked from cell to cell across their faces: the first cell holding a block, and the distance to where the line enters it.
        public MyBlock GetFirstBlockInLine(LineD localLine, ref double distance)
        {
            var direction = localLine.To - localLine.From;
            var length = direction.Length();
            if (length <= 0)
                return null;
            direction /= length;
            var from = localLine.From / Size;
            var cell = Vector3I.Floor(from);
            var step = new Vector3I(Math.Sign(direction.X), Math.Sign(direction.Y), Math.Sign(direction.Z));
            // Along each axis, the distance to the cell's next face and between two faces.
            double Next(double at, int index, int sign, double along) => sign == 0 ? double.PositiveInfinity : ((sign > 0 ? index + 1 : index) - at) * Size / along;
            double Across(double along) => along == 0 ? double.PositiveInfinity : Size / Math.Abs(along);
            var next = new Vector3D(Next(from.X, cell.X, step.X, direction.X), Next(from.Y, cell.Y, step.Y, direction.Y), Next(from.Z, cell.Z, step.Z, direction.Z));
            var across = new Vector3D(Across(direction.X), Across(direction.Y), Across(direction.Z));
            for (double t = 0; t <= length;)
            {
                if (m_cells.TryGetValue(cell, out var list) && list.Count > 0)
                {
                    distance = t;
                    return list[0];
                }
                if (next.X <= next.Y && next.X <= next.Z)
                {
                    t = next.X;
                    cell.X += step.X;
                    next.X += across.X;
                }
                else if (next.Y <= next.Z)
                {
                    t = next.Y;
                    cell.Y += step.Y;
                    next.Y += across.Y;
                }
                else
                {
                    t = next.Z;
                    cell.Z += step.Z;
                    next.Z += across.Z;
                }
            }
            return null;
        }

        public Matrix GetGridPositionLocalMatrix(Vector3I position, MyBlockOrientation orientation)
        {
            orientation.GetMatrix(out var matrix);
            matrix.Translation = ((Vector3)position + 0.5f) * Size;
            return matrix;
        }

        public MyTransform GetGridPositionLocalTransform(Vector3I position, MyBlockOrientation orientation) => Transform(GetGridPositionLocalMatrix(position, orientation));

        private static MyTransform Transform(Matrix matrix) => new MyTransform(ref matrix);

        public MatrixD GetGridPositionWorldMatrix(Vector3I position) => GetGridPositionWorldMatrix(position, MyBlockOrientation.Identity);

        public MatrixD GetGridPositionWorldMatrix(Vector3I position, MyBlockOrientation orientation) => (MatrixD)GetGridPositionLocalMatrix(position, orientation) * WorldMatrix;

        public Matrix GetBlockLocalMatrix(MyBlock block) => GetGridPositionLocalMatrix(block.Position, block.Orientation);

        public MyTransform GetBlockLocalTransform(MyBlock block) => Transform(GetBlockLocalMatrix(block));

        public MatrixD GetBlockWorldMatrix(MyBlock block, bool restrict = false, bool ignoreAtmosphereScaling = true) => (MatrixD)GetBlockLocalMatrix(block) * WorldMatrix;

        public BoundingBox GetGridLocalBounds(Vector3I min, Vector3I max) => new BoundingBox((Vector3)min * Size, ((Vector3)max + 1) * Size);

        public OrientedBoundingBoxD GetBlockWorldBounds(MyBlock block)
        {
            var box = new BoundingBoxD(new Vector3D(-Size * 0.5), new Vector3D(Size * 0.5));
            return new OrientedBoundingBoxD(box, GetBlockWorldMatrix(block));
        }

        public void ChangeModel(MyBlock block, string model) => ChangeModel(block, VRage.Game.Models.MyModels.GetModelOnlyData(model));

        public void ChangeModel(MyBlock block, VRage.Game.Models.MyModel model)
        {
            var old = block.Model?.AssetName;
            block.Model = model;
            block.RaiseModelChanged(old, model?.AssetName);
        }

        public void Merge(MyGridDataComponent other)
        {
            var thisBlocks = new List<MyBlock>(m_blocks.Values);
            var otherBlocks = new List<MyBlock>(other.m_blocks.Values);
            BeforeMerge?.Invoke(this, other, thisBlocks, otherBlocks);
            // The other grid's blocks keep their place in the world: their cells and orientation are taken into this grid's.
            // A block's entity goes with it, whole: a child of this grid, its block components moved to this grid's block.
            var relative = (Matrix)(other.WorldMatrix * MatrixD.Invert(WorldMatrix));
            var otherHierarchy = other.Container.Get<MyGridHierarchyComponent>();
            foreach (var block in otherBlocks)
            {
                var blockEntity = otherHierarchy?.GetBlockEntity(block.Id);
                if (blockEntity != null)
                    Container.Get<MyGridHierarchyComponent>().AddChild(blockEntity);
                other.RemoveBlock(block);
                block.Orientation.GetMatrix(out var orientation);
                block.Orientation = new MyBlockOrientation(Base6Directions.GetClosestDirection(Vector3.TransformNormal(orientation.Forward, relative)), Base6Directions.GetClosestDirection(Vector3.TransformNormal(orientation.Up, relative)));
                block.Position = Vector3I.Floor(Vector3.Transform(((Vector3)block.Position + 0.5f) * other.Size, relative) / Size);
                AddBlock(block);
                if (blockEntity == null)
                    continue;
                blockEntity.PositionComp.SetWorldMatrix(GetBlockWorldMatrix(block));
                foreach (var blockComponent in blockEntity.Components.OfType<MyBlockComponent>())
                    blockComponent.SetBlock(this, block);
            }
            AfterMerge?.Invoke(this, other, thisBlocks, otherBlocks);
        }

        public override bool IsSerialized => true;

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_GridDataComponent)base.Serialize(copy);
            builder.CoordinateSystem = CoordinateSystem;
            foreach (var block in m_blocks.Values)
                builder.Blocks.Add(block.Serialize());
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            if (!(builder is MyObjectBuilder_GridDataComponent ob))
                return;
            CoordinateSystem = ob.CoordinateSystem;
            foreach (var blockBuilder in ob.Blocks)
            {
                var block = MyBlock.Factory.CreateInstance(blockBuilder.TypeId) ?? new MyBlock();
                block.Deserialize(blockBuilder);
                AddBlock(block);
            }
        }
    }

    public struct GridBlockTuple
    {
        public static readonly GridBlockTuple Null = default;

        public readonly MyGridDataComponent GridData;
        public readonly MyBlock Block;

        public GridBlockTuple(MyGridDataComponent gridData, MyBlock block)
        {
            GridData = gridData;
            Block = block;
        }

        public bool IsValid => GridData != null && Block != null;

        public Vector3D BlockWorldPosition => GridData.GetBlockWorldMatrix(Block).Translation;

        public bool TryGetBlockEntity(out MyEntity entity)
        {
            entity = GridData?.Container?.Get<MyGridHierarchyComponent>()?.GetBlockEntity(Block.Id);
            return entity != null;
        }
    }
}

namespace VRage.Components.Entity.CubeGrid
{
    [MyComponent(typeof(VRage.ObjectBuilders.Components.Grid.MyObjectBuilder_GridConnectivityComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    public class MyGridConnectivityComponent : MyEntityComponent
    {
        public delegate bool AdjacencyResolverDelegate(MyBlock block1, MyBlock block2, out BoundingBox connectionBox);
        public delegate void GridSplitHandler(MyEntity originalEntity, MyEntity splitEntity, List<MyBlock> blocksMoved);
        public delegate void BlocksConnectedHandler(BlockAdjacency adjacency1, BlockAdjacency adjacency2, ref BoundingBox connectionBox);

        public class BlockAdjacency
        {
            public readonly MyBlock Self;
            public readonly List<BlockAdjacencyConnection> Connections = new List<BlockAdjacencyConnection>();

            public BlockAdjacency(MyBlock self) => Self = self;
        }

        public struct BlockAdjacencyConnection
        {
            public BlockAdjacency Adjacency;
            public BoundingBox BoundingBox;
        }

        private readonly Dictionary<BlockId, BlockAdjacency> m_adjacency = new Dictionary<BlockId, BlockAdjacency>();
        private MyGridDataComponent m_gridData;
        private int m_splitDetectionSuspended;

        public event GridSplitHandler BeforeGridSplit;
        public event GridSplitHandler AfterGridSplit;
        public event BlocksConnectedHandler OnBlocksConnected;

        public AdjacencyResolverDelegate AdjacencyResolver { get; set; }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            m_gridData = Container.Get<MyGridDataComponent>();
            m_gridData?.Follow(OnBlockAdded, OnBlockRemoved);
        }

        public override void OnBeforeRemovedFromContainer()
        {
            m_gridData?.Unfollow(OnBlockAdded, OnBlockRemoved);
            m_gridData = null;
            m_adjacency.Clear();
            base.OnBeforeRemovedFromContainer();
        }

        public BlockAdjacency GetBlockAdjacency(MyBlock block)
        {
            if (!m_adjacency.TryGetValue(block.Id, out var adjacency))
                m_adjacency[block.Id] = adjacency = new BlockAdjacency(block);
            return adjacency;
        }

        public bool AreNeighbours(MyBlock block1, MyBlock block2)
            => m_adjacency.TryGetValue(block1.Id, out var adjacency) && adjacency.Connections.Exists(c => c.Adjacency.Self == block2);

        public void ConnectBlocks(MyBlock block1, MyBlock block2, ref BoundingBox connectionBox)
        {
            var adjacency1 = GetBlockAdjacency(block1);
            var adjacency2 = GetBlockAdjacency(block2);
            adjacency1.Connections.Add(new BlockAdjacencyConnection { Adjacency = adjacency2, BoundingBox = connectionBox });
            adjacency2.Connections.Add(new BlockAdjacencyConnection { Adjacency = adjacency1, BoundingBox = connectionBox });
            OnBlocksConnected?.Invoke(adjacency1, adjacency2, ref connectionBox);
        }

        public void SuspendSplitDetection() => m_splitDetectionSuspended++;

        public void ResumeSplitDetection() => m_splitDetectionSuspended = Math.Max(0, m_splitDetectionSuspended - 1);

        private void OnBlockAdded(MyBlock block, MyGridDataComponent gridData)
        {
            GetBlockAdjacency(block);
            var neighbours = new List<MyBlock>();
            gridData.GetNeighbors(block, neighbours);
            foreach (var neighbour in neighbours)
            {
                if (AreNeighbours(block, neighbour))
                    continue;
                BoundingBox box;
                if (AdjacencyResolver != null)
                {
                    if (!AdjacencyResolver(block, neighbour, out box))
                        continue;
                }
                else
                    box = gridData.GetGridLocalBounds(block.Position, block.Position).Intersect(gridData.GetGridLocalBounds(neighbour.Position, neighbour.Position));
                ConnectBlocks(block, neighbour, ref box);
            }
        }

        private void OnBlockRemoved(MyBlock block, MyGridDataComponent gridData)
        {
            if (!m_adjacency.TryGetValue(block.Id, out var adjacency))
                return;
            foreach (var connection in adjacency.Connections)
                connection.Adjacency.Connections.RemoveAll(c => c.Adjacency == adjacency);
            m_adjacency.Remove(block.Id);
        }
    }

    public class MyRenderComponentGrid : MyRenderComponentBase
    {
        private readonly HashSet<BlockId> m_hiddenBlocks = new HashSet<BlockId>();
        private readonly Dictionary<BlockId, float> m_blockDithering = new Dictionary<BlockId, float>();

        public void SetBlockVisibility(BlockId blockId, bool visible)
        {
            if (visible)
                m_hiddenBlocks.Remove(blockId);
            else
                m_hiddenBlocks.Add(blockId);
        }

        public void SetBlockVisibility(MyBlock block, bool visible) => SetBlockVisibility(block.Id, visible);

        public void SetBlockDithering(BlockId blockId, float dithering) => m_blockDithering[blockId] = dithering;

        /// <summary>
        /// The body is empty in this stub, so no highlight is ever shown, unlike the engine's grid
        /// render component, which highlights the given block in that color for that duration.
        /// </summary>
        public void HighlightBlock(MyBlock block, Color color, float duration)
        {
        }

        public void Highlight(Color? color, float thickness)
        {
            if (color.HasValue)
                base.Highlight(color.Value, thickness);
        }

        public uint GetBlockRenderObjectID(MyBlock block) => GetRenderObjectID();
    }

    [MyComponent(typeof(MyObjectBuilder_GridHierarchyComponent))]
    public class MyGridHierarchyComponent : MyHierarchyComponent
    {
        private readonly Dictionary<BlockId, MyObjectBuilder_EntityBase> m_savedEntities = new Dictionary<BlockId, MyObjectBuilder_EntityBase>();
        private MyGridDataComponent m_gridData;

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            m_gridData = Container.Get<MyGridDataComponent>();
            m_gridData?.Follow(OnBlockAdded, OnBlockRemoved);
        }

        public override void OnBeforeRemovedFromContainer()
        {
            m_gridData?.Unfollow(OnBlockAdded, OnBlockRemoved);
            base.OnBeforeRemovedFromContainer();
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            foreach (var child in Children.ToList())
                if (child.Entity != null && !child.Entity.InScene)
                    Entity.Scene.ActivateEntity(child.Entity);
        }

        // A block whose definition names a container of its own is an entity too: a child of its grid, at the block's place, with the block's model;
        // the one saved with the grid for the block, if any, comes back with its state.
        private void OnBlockAdded(MyBlock block, MyGridDataComponent gridData)
        {
            var definition = MyDefinitionManager.Get<MyContainerDefinition>(block.DefinitionId, false);
            if (Entity?.Scene == null || GetBlockEntity(block.Id) != null || definition == null)
                return;
            m_savedEntities.TryGetValue(block.Id, out var saved);
            m_savedEntities.Remove(block.Id);
            var blockEntity = new MyEntity { Scene = Entity.Scene };
            blockEntity.Components.GetOrAdd<MyBlockComponent>().SetBlock(gridData, block);
            blockEntity.InitFromDefinition(definition, saved);
            // Its model component, given no model of its own, shows the block's.
            if (blockEntity.Components.Get<VRage.Game.Components.MyModelComponent>() is { Model: null } modelComponent)
                modelComponent.SetModel(block.Model);
            foreach (var blockComponent in blockEntity.Components.OfType<MyBlockComponent>())
                blockComponent.SetBlock(gridData, block);
            AddChild(blockEntity);
            blockEntity.PositionComp.SetWorldMatrix(gridData.GetBlockWorldMatrix(block));
            if (Entity.InScene)
                Entity.Scene.ActivateEntity(blockEntity);
        }

        private void OnBlockRemoved(MyBlock block, MyGridDataComponent gridData) => GetBlockEntity(block.Id)?.Close();

        public override bool IsSerialized => true;

        // The block entities, each with its block's id.
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_GridHierarchyComponent)base.Serialize(copy);
            foreach (var child in Children)
                if (child.Entity?.Components.Get<MyBlockComponent>() is { } blockComponent)
                    builder.BlockToEntityMap.Add(new MyObjectBuilder_GridHierarchyComponent.BlockToEntity { BlockId = blockComponent.BlockId.Value, Entity = child.Entity.GetObjectBuilder(copy) });
            return builder;
        }

        // The saved block entities are kept for their blocks; one made new for a block already in the grid gives way to the saved one.
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            if (!(builder is MyObjectBuilder_GridHierarchyComponent ob))
                return;
            foreach (var entry in ob.BlockToEntityMap)
            {
                var blockId = new BlockId(entry.BlockId);
                m_savedEntities[blockId] = entry.Entity;
                if (m_gridData?.GetBlock(blockId) is not { } block)
                    continue;
                if (GetBlockEntity(blockId) is { } made)
                {
                    made.Close();
                    RemoveChild(made);
                }
                OnBlockAdded(block, m_gridData);
            }
        }

        public MyEntity GetBlockEntity(BlockId blockId)
        {
            foreach (var child in Children)
                if (child.Entity?.Components.Get<MyBlockComponent>()?.BlockId == blockId)
                    return child.Entity;
            return null;
        }
    }

    [MyComponent(typeof(MyObjectBuilder_GridHierarchyIdsComponent))]
    public class MyGridHierarchyIdsComponent : MyEntityComponent
    {
        public bool TryGetEntityId(BlockId blockId, ref EntityId entityId)
        {
            var blockEntity = Container?.Get<MyGridHierarchyComponent>()?.GetBlockEntity(blockId);
            if (blockEntity == null)
                return false;
            entityId = blockEntity.Id;
            return true;
        }
    }

    // A block made fractured has its model's parts as its pieces (a piece's index its shape key): a piece chipped off is let go as a
    // loose piece (made from the container EntityBase/FracturePiece, its part's model where it was, with a dynamic body), one removed
    // is gone; the block leaves the grid with its last piece.
    [MyComponent(typeof(VRage.ObjectBuilders.Components.Grid.MyObjectBuilder_GridBlockFracturingComponent))]
    public class MyGridBlockFracturingComponent : MyEntityComponent
    {
        public void ConvertToFracturedBlock(MyBlock block)
        {
            if (!(block.Model is VRage.Models.MyFracturedCompoundModel))
                Container.Get<MyGridDataComponent>().ChangeModel(block, VRage.Models.MyFracturedModelFactory.Static.Create(this, block.Model, false));
        }

        public void ChipOffFracturedPieces(MyBlock block, List<int> pieces, bool tryNoCollide, out bool wasRemoved) => ChipOffFracturedPieces(block, pieces, tryNoCollide, out wasRemoved, null);

        // No pieces named: all of them (a block with none goes).
        public void ChipOffFracturedPieces(MyBlock block, List<int> pieces, bool storeAsJetpackTool, out bool wasRemoved, List<MyEntity> chippedPieces)
        {
            wasRemoved = false;
            foreach (var index in pieces ?? Enumerable.Range(0, (block.Model as VRage.Models.MyFracturedCompoundModel)?.ModelPartCount ?? 0).ToList())
            {
                if (ChipOffFracturedPiece(block, index, storeAsJetpackTool, out var removed) is { } piece)
                    chippedPieces?.Add(piece);
                wasRemoved |= removed;
            }
            if (pieces == null && !wasRemoved)
                wasRemoved = Container.Get<MyGridDataComponent>().RemoveBlock(block);
        }

        public MyEntity ChipOffFracturedPiece(MyBlock block, int fpIndex, bool tryNoCollide, out bool wasRemoved)
        {
            wasRemoved = false;
            if (!HasPiece(block, fpIndex, out var model) || Entity.Scene is not { } scene)
                return null;
            var part = model.ModelPartsList[fpIndex];
            var piece = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "FracturePiece"));
            piece.Components.GetOrAdd<MyModelComponent>().SetModel(part.Model);
            piece.PositionComp.SetWorldMatrix((MatrixD)part.Matrix * Container.Get<MyGridDataComponent>().GetBlockWorldMatrix(block));
            var body = new Sandbox.Engine.Physics.MyPhysicsBody(piece, VRage.Components.Physics.RigidBodyFlag.RBF_DEFAULT);
            piece.Physics = body;
            scene.ActivateEntity(piece);
            body.Release();
            wasRemoved = RemoveFracturedPiece(block, fpIndex, tryNoCollide);
            return piece;
        }

        public MyEntity ChipOffFracturedPiece(MyBlock block, uint shapeKey, bool storeAsJetpackTool, out bool wasRemoved) => ChipOffFracturedPiece(block, (int)shapeKey, storeAsJetpackTool, out wasRemoved);

        public bool RemoveFracturedPiece(MyBlock block, int fpIndex, bool tryNoCollide)
        {
            if (!HasPiece(block, fpIndex, out var model))
                return false;
            model.ModelPartsList[fpIndex] = new VRage.Models.MyModelPart(null, model.ModelPartsList[fpIndex].Matrix);
            model.SetPartEnabled(fpIndex, false);
            return model.EnabledModelPartsCount == 0 && Container.Get<MyGridDataComponent>().RemoveBlock(block);
        }

        public bool RemoveFracturedPiece(MyBlock block, uint shapeKey) => RemoveFracturedPiece(block, (int)shapeKey, false);

        private static bool HasPiece(MyBlock block, int index, out VRage.Models.MyFracturedCompoundModel model)
        {
            model = block.Model as VRage.Models.MyFracturedCompoundModel;
            return model != null && index >= 0 && index < model.ModelPartCount && model.ModelPartsList[index].Model != null;
        }

        public void RemoveInvalidGridConnections(MyBlock block)
        {
        }
    }

    [MyComponent(typeof(VRage.ObjectBuilders.Components.Grid.MyObjectBuilder_GridPhysicsShapeComponent))]
    public class MyGridPhysicsShapeComponent : MyEntityComponent
    {
        private readonly HashSet<BlockId> m_disabledBlocks = new HashSet<BlockId>();

        public void SetBlockEnabled(BlockId blockId, bool enabled)
        {
            if (enabled)
                m_disabledBlocks.Remove(blockId);
            else
                m_disabledBlocks.Add(blockId);
        }

        /// <summary>
        /// This stub leaves the mass and inertia at zero and only places the element at the block's
        /// local matrix, unlike the engine, which computes them from the block's physics shape; the
        /// block and the physicsShape argument are ignored.
        /// </summary>
        public HkMassElement ComputeBlockMassElement(MyBlock block, Matrix blockLocalMatrix, MyGridPhysicsShapeComponent physicsShape)
            => new HkMassElement { Tranform = blockLocalMatrix };
    }
}
