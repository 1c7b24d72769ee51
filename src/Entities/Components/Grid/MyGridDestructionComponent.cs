/*
 * Turns physics contacts and direct damage calls into block destruction on a grid, working on the
 * server and replaying the results on clients. On the server, OnContactPointCallback adds contact
 * damage into one pending damage record, counting at most one contact per attacker, and schedules
 * ApplyAccumulatedDamage, which hands that record to DoDamage. DoDamage builds a fracture queue
 * around the hit point, and PropagateDamage spends an integer damage budget across the queued
 * pieces. Each block it reaches is first worn down to its critical integrity, then has pieces
 * chipped off or is removed. Every chip-off and removal is recorded in a MyDestructionMsg that is
 * broadcast once at the end, and ProcessDestructionClient applies that message on clients.
 */
using Medieval.Definitions.Block;
using Medieval.Definitions.Components.Grid;
using Medieval.Entities.Block;
using Medieval.Entities.Components.Grid.Destruction;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Interfaces;
using VRage.Components.Physics;
using VRage.Definitions.Block;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Models;
using VRage.Network;
using VRage.Physics;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Grid
{
    /// <summary>
    /// The dependency attributes name the components that the [Automatic] fields below receive;
    /// this component reads and changes blocks only through them.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_GridDestructionComponent))]
    [MyDefinitionRequired(typeof(MyGridBuildingComponentDefinition))]
    [MyDependency(typeof(MyGridDataComponent))]
    [MyDependency(typeof(MyGridConnectivityComponent))]
    [MyDependency(typeof(MyGridBlockFracturingComponent))]
    [MyDependency(typeof(MyGridRigidBodyComponent))]
    [MyDependency(typeof(MyGridBuildingComponent))]
    [ReplicatedComponent]
    public class MyGridDestructionComponent : MyEntityComponent, IMyDamageReceiver, IMyEventProxy, IMyEventOwner
    {
        /// <summary>
        /// Snapshot of a block taken the first time damage reaches it, before it is converted to a
        /// fractured block or removed; the set of snapshots is handed to HandleDestructionEffects.
        /// </summary>
        public struct DestructionInfo
        {
            public BlockId BlockId;

            public MyBlock Block;

            /// <summary>
            /// Captured at first damage, so the matrix stays available even if the block is removed
            /// later in the same pass.
            /// </summary>
            public MatrixD BlockWorldMatrix;

            public MyBlockDefinition Definition;
        }

        /// <summary>
        /// For generated child blocks, PropagateDamage invokes this with the parent block rather
        /// than the child.
        /// </summary>
        public delegate void BlockDestroyedDelegate(MyBlock block);
        /// <summary>
        /// Collects every chip-off and removal made during one PropagateDamage pass so that clients
        /// can repeat them in ProcessDestructionClient.
        /// </summary>
        internal class MyDestructionMsg
        {
            /// <summary>
            /// Per block, the indices of the pieces chipped off, in the order they were chipped;
            /// indices are stored as bytes.
            /// </summary>
            public Dictionary<BlockId, List<byte>> ChipOffSet = new Dictionary<BlockId, List<byte>>(BlockId.Comparer);

            /// <summary>
            /// A set, so a block that is recorded as destroyed several times in one pass is sent
            /// only once.
            /// </summary>
            public HashSet<BlockId> DestroySet = new HashSet<BlockId>(BlockId.Comparer);

            /// <summary>
            /// Narrowed from the double-precision hit position; clients use it only as an
            /// approximate origin for piece impulses.
            /// </summary>
            public Vector3? DamageApproxPosition;

            public Vector3? DamageVelocity;

            public MyStringHash DamageType;

            public MyDestructionMsg()
            {
            }

            public MyDestructionMsg(in MyDamageInformation di)
            {
                // Without hit info, position and velocity stay null, and clients then skip the
                // energy transfer for chipped pieces.
                if (di.HitInfo.HasValue)
                {
                    DamageApproxPosition = (Vector3?)(Vector3)di.HitInfo.Value.Position;
                    DamageVelocity = di.HitInfo.Value.Velocity;
                }
                DamageType = di.Type;
            }

            public void AddChipOffEvent(BlockId blockId, byte fracturedPieceIndex)
            {
                if (!ChipOffSet.TryGetValue(blockId, out List<byte> value))
                {
                    // The list for a block is created on its first chip-off, with a small initial
                    // capacity.
                    value = new List<byte>(4);
                    ChipOffSet.Add(blockId, value);
                }
                value.Add(fracturedPieceIndex);
            }

            public void AddDestroyEvent(BlockId blockId)
            {
                DestroySet.Add(blockId);
            }
        }

        /// <summary>
        /// Passed by reference to TryCalculateGridDamageInfo for every contact event; it is the
        /// same instance for all grids.
        /// </summary>
        private static readonly DamageSettings GridDamageSettings = new DamageSettings
        {
            ImpactEnergyReduction = 0.25f,
            SeparatingVelocityThreshold = 15f,
            ImpactEnergyThreshold = 0f
        };

        [Automatic]
        private readonly MyGridDataComponent m_gridDataComp;

        [Automatic]
        private readonly MyGridConnectivityComponent m_gridConnectivityComponent;

        [Automatic]
        private readonly MyGridBlockFracturingComponent m_gridBlockFracturingComp;

        [Automatic]
        private readonly MyGridRigidBodyComponent m_gridRigidBodyComp;

        [Automatic]
        private readonly MyGridBuildingComponent m_gridBuildingComp;

        private MyGridDestructionComponentDefinition m_definition;

        /// <summary>
        /// Read only in OnAddedToContainer, so setting it affects only components added to a
        /// container afterwards.
        /// </summary>
        public static bool ForceDisabled = false;

        /// <summary>
        /// Summed contact damage waiting for the next scheduled ApplyAccumulatedDamage; null means
        /// nothing is pending and no callback has been scheduled.
        /// </summary>
        private MyDamageInformation? m_accumulatedDamage;

        /// <summary>
        /// Attackers whose contact has already been counted since the last apply; it is accessed
        /// only under its own lock.
        /// </summary>
        private HashSet<MyEntity> m_attackerCache = new HashSet<MyEntity>();

        /// <summary>
        /// Persisted through Serialize and Deserialize; while it is true, DoDamage returns false
        /// without doing anything.
        /// </summary>
        public bool IsIndestructible { get; set; }

        public event BlockDestroyedDelegate OnBlockDestroyed;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyGridDestructionComponentDefinition)definition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // The component removes itself at once, so a disabled grid never subscribes to
            // contacts or takes damage through it.
            if (ForceDisabled)
            {
                ((MyComponentBase<MyEntityComponentContainer>)this).Container.Remove((MyEntityComponent)this);
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Contact damage is computed only on the server; clients change blocks only through
            // ProcessDestructionClient.
            if (Sync.IsServer)
            {
                m_gridRigidBodyComp.ContactPointCallback += OnContactPointCallback;
            }
        }

        public override void OnRemovedFromScene()
        {
            // Unsubscribing runs on clients as well; removing a handler that was never added
            // leaves the delegate unchanged.
            m_gridRigidBodyComp.ContactPointCallback -= OnContactPointCallback;
            base.OnRemovedFromScene();
        }

        public override bool IsSerialized => true;

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            // The builder must be a MyObjectBuilder_GridDestructionComponent; any other type makes
            // the cast yield null, and the next line then throws.
            MyObjectBuilder_GridDestructionComponent myObjectBuilder_GridDestructionComponent = builder as MyObjectBuilder_GridDestructionComponent;
            IsIndestructible = myObjectBuilder_GridDestructionComponent.IsIndestructible;
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_EntityComponent myObjectBuilder_EntityComponent = base.Serialize(copy);
            (myObjectBuilder_EntityComponent as MyObjectBuilder_GridDestructionComponent).IsIndestructible = IsIndestructible;
            return myObjectBuilder_EntityComponent;
        }

        /// <summary>
        /// Walks the fracture queue while the damage budget lasts, lowering integrities, converting
        /// and chipping blocks, then checks connectivity and effects and broadcasts the collected
        /// message.
        /// </summary>
        private void PropagateDamage(MyGridDestructionFractureQueue fq, MyDamageInformation di)
        {
            List<MyFracturedCompoundModel.ConnectedGraphComponent> graphComponents = null;
            // Without a hit point nothing is damaged and no message is sent.
            if (!di.HitInfo.HasValue)
            {
                return;
            }
            // The budget is truncated to an integer, so an amount of 12.9 gives 12, and any amount
            // below 1 gives 0; in that case the loop does nothing, but an empty message is still
            // broadcast.
            int damageBudget = (int)di.Amount;
            MyDestructionMsg msg = new MyDestructionMsg(in di);
            List<MyGeneratedBlock> generatedChildren = PoolManager.Get<List<MyGeneratedBlock>>();
            Dictionary<BlockId, DestructionInfo> damagedBlocks = PoolManager.Get<Dictionary<BlockId, DestructionInfo>>();
            // Split detection and block generation are held back until all removals of this pass
            // are finished, and are resumed near the end in the reverse order.
            m_gridConnectivityComponent.SuspendSplitDetection();
            MyAdditionalBlocksGeneratorComponent myAdditionalBlocksGeneratorComponent = ((MyComponentBase<MyEntityComponentContainer>)this).Container.Get<MyAdditionalBlocksGeneratorComponent>();
            myAdditionalBlocksGeneratorComponent?.SuspendGeneration();
            while (damageBudget > 0 && fq.TryGetNextFracture(out MyGridDestructionFractureQueue.FracturedPieceNode node))
            {
                // The first node beyond DamagePropagationDistance ends the whole pass, not just
                // that node.
                if (node.DistanceFromImpact > m_definition.DamagePropagationDistance)
                {
                    break;
                }
                // Generated blocks are never damaged as nodes of their own; they are handled below
                // through their parent block.
                if (node.Block is MyGeneratedBlock)
                {
                    continue;
                }
                BlockId id = node.Block.Id;
                // A structural state is created when the block has none yet, so the integrity
                // reads below always have a state to work on.
                MyBlockStructuralState myBlockStructuralState = m_gridBuildingComp.GetBlockState(id);
                if (myBlockStructuralState == null)
                {
                    myBlockStructuralState = m_gridBuildingComp.CreateBlockState(node.Block.Id, true);
                }
                // This branch runs only on the first visit to a block; later nodes of the same
                // block go straight to the chip-off step.
                if (!damagedBlocks.ContainsKey(id))
                {
                    damagedBlocks.Add(id, new DestructionInfo
                    {
                        BlockId = id,
                        Block = node.Block,
                        Definition = node.Block.Definition,
                        BlockWorldMatrix = m_gridDataComp.GetBlockWorldMatrix(node.Block)
                    });
                    TryDamageBlockToCriticalLevel(node.Block, myBlockStructuralState, node.DistanceFromImpact, ref damageBudget);
                    // When the critical-level step uses up the budget, the block stays recorded in
                    // damagedBlocks but is not converted to a fractured block.
                    if (damageBudget <= 0)
                    {
                        break;
                    }
                    MyGridConnectivityComponent.BlockAdjacency blockAdjacency = m_gridConnectivityComponent.GetBlockAdjacency(node.Block);
                    generatedChildren.Clear();
                    // The generated children of this block are gathered into a separate list
                    // before any of them are removed.
                    foreach (MyGridConnectivityComponent.BlockAdjacencyConnection connection in blockAdjacency.Connections)
                    {
                        if (connection.Adjacency.Self is MyGeneratedBlock myGeneratedBlock && myGeneratedBlock.ParentBlock == id)
                        {
                            generatedChildren.Add(myGeneratedBlock);
                        }
                    }
                    foreach (MyGeneratedBlock item in generatedChildren)
                    {
                        m_gridBlockFracturingComp.ConvertToFracturedBlock(item);
                        this.OnBlockDestroyed?.Invoke(node.Block);
                        // Under the fractured-piece soft limit the child breaks into pieces and is
                        // removed only if the chipping empties it; over the limit it is removed
                        // outright. In both removal cases a destroy event is recorded.
                        if (MyDestructionHelper.ShouldSpawnFp(includeFixed: true, m_definition.FPCountSoftLimit, m_definition.IncludeGenBlocksInFPLimit))
                        {
                            m_gridBlockFracturingComp.ChipOffFracturedPieces(item, null, tryNoCollide: true, out bool wasRemoved);
                            if (wasRemoved)
                            {
                                msg.AddDestroyEvent(item.Id);
                                m_gridDataComp.RemoveBlock(item);
                            }
                        }
                        else
                        {
                            msg.AddDestroyEvent(item.Id);
                            m_gridDataComp.RemoveBlock(item);
                        }
                    }
                    m_gridBlockFracturingComp.ConvertToFracturedBlock(node.Block);
                }
                // Runs for every node, including the first visit, after that block has been
                // converted to a fractured block.
                TryDamageBlockChipOffPiece(node, myBlockStructuralState, ref damageBudget, in di, msg);
            }
            // After the pass, each damaged block that still exists with a fractured model is
            // checked for connectivity; when it has fewer than two connected parts, its invalid
            // grid connections are removed. The graphComponents list is reused across blocks.
            foreach (KeyValuePair<BlockId, DestructionInfo> damagedEntry in damagedBlocks)
            {
                if (!(m_gridDataComp.GetBlock(damagedEntry.Key) is MyBlock myBlock) || !(myBlock.Model is MyFracturedCompoundModel myFracturedCompoundModel))
                {
                    continue;
                }
                myFracturedCompoundModel.CheckConnectivity(ref graphComponents);
                if (!((graphComponents?.Count ?? 0) >= 2))
                {
                    m_gridBlockFracturingComp.RemoveInvalidGridConnections(myBlock);
                }
            }
            MyDestructionHelper.HandleDestructionEffects(m_gridDataComp, damagedBlocks);
            if (myAdditionalBlocksGeneratorComponent != null)
            {
                myAdditionalBlocksGeneratorComponent.ResumeGeneration();
                myAdditionalBlocksGeneratorComponent.Regenerate();
            }
            m_gridConnectivityComponent.ResumeSplitDetection();
            // The pooled collections go back to the pool; msg is not pooled and is handed over to
            // the broadcast.
            PoolManager.Return<Dictionary<BlockId, DestructionInfo>>(ref damagedBlocks);
            PoolManager.Return<List<MyGeneratedBlock>>(ref generatedChildren);
            // Raised only after every removal of the pass has been made, so clients receive the
            // whole pass in one reliable message.
            MyMultiplayer.RaiseEvent(this, x => x.ProcessDestructionClient, msg, default(EndpointId));
        }

        /// <summary>
        /// Example: with MaxIntegrity 1000, CriticalIntegrityRatio 0.5 and ActualIntegrity 800, 300
        /// integrity lies above critical. With a budget of 500, 300 is deducted and 200 remains.
        /// The 300 is then scaled by distance before it is applied, so a reduced value leaves the
        /// block above critical even though the budget was charged the full 300.
        /// </summary>
        private void TryDamageBlockToCriticalLevel(MyBlock block, MyBlockStructuralState blockState, float distanceFromImpact, ref int remainingDamage)
        {
            MyBuildableBlockDefinition myBuildableBlockDefinition = block.Definition as MyBuildableBlockDefinition;
            if (myBuildableBlockDefinition == null)
            {
                return;
            }
            int integrityAboveCritical = (int)((float)blockState.ActualIntegrity - myBuildableBlockDefinition.CriticalIntegrityRatio * (float)myBuildableBlockDefinition.MaxIntegrity);
            // A block already at or below critical integrity uses no budget in this step.
            if (integrityAboveCritical <= 0)
            {
                return;
            }
            int criticalDamage = Math.Min(integrityAboveCritical, remainingDamage);
            remainingDamage -= criticalDamage;
            criticalDamage = m_definition.GetModifiedDamageAtDistance(criticalDamage, distanceFromImpact);
            uint reducedIntegrity = blockState.ActualIntegrity - (uint)criticalDamage;
            m_gridBuildingComp.SetActualIntegrity(block.Id, reducedIntegrity);
        }

        /// <summary>
        /// Works out how much integrity one fractured piece holds, damages it, and chips the piece
        /// off once its share is used up. Blocks without a fractured model lose integrity directly,
        /// and a block that reaches zero integrity is removed.
        /// </summary>
        private void TryDamageBlockChipOffPiece(MyGridDestructionFractureQueue.FracturedPieceNode fpNode, MyBlockStructuralState blockState, ref int remainingDamage, in MyDamageInformation di, MyDestructionMsg destructionMsg)
        {
            MyBlock block = fpNode.Block;
            BlockId blockId = block.Id;
            uint newIntegrity = blockState.ActualIntegrity;
            if (block.Model is MyFracturedCompoundModel myFracturedCompoundModel)
            {
                int fpIntegrity;
                int enabledModelPartsCount = myFracturedCompoundModel.EnabledModelPartsCount;
                // The last enabled part holds all of the remaining integrity.
                if (enabledModelPartsCount <= 1)
                {
                    fpIntegrity = (int)blockState.ActualIntegrity;
                }
                else if (block.Definition is MyBuildableBlockDefinition myBuildableBlockDefinition)
                {
                    // The critical integrity is split over all model parts, not only the enabled
                    // ones: MaxIntegrity 1000, ratio 0.5 and 5 parts give 100 per piece.
                    fpIntegrity = (int)(myBuildableBlockDefinition.CriticalIntegrityRatio * (float)myBuildableBlockDefinition.MaxIntegrity / (float)myFracturedCompoundModel.ModelPartCount);
                }
                else
                {
                    // When the block is not buildable, the current integrity is shared evenly
                    // among the enabled parts.
                    fpIntegrity = (int)(blockState.ActualIntegrity / enabledModelPartsCount);
                }
                int pieceDamage = Math.Min(remainingDamage, fpIntegrity);
                remainingDamage -= pieceDamage;
                // The distance scaling is applied to the budget as it stood before this piece,
                // then capped at the piece share. Example: with a budget of 500 and a share of
                // 100, pieceDamage is 100, the budget falls to 400, and the scaled value of 500 is
                // capped at 100.
                pieceDamage = Math.Min(m_definition.GetModifiedDamageAtDistance(remainingDamage + pieceDamage, fpNode.DistanceFromImpact), fpIntegrity);
                newIntegrity = blockState.ActualIntegrity - (uint)pieceDamage;
                // A piece is chipped off when it takes its full share, or when the remaining
                // integrity is no more than the other enabled parts hold. Example: with a share of
                // 100 and 3 enabled parts, a new integrity of 200 is at most 2 × 100, so the piece
                // is chipped.
                if (pieceDamage >= fpIntegrity || (long)newIntegrity <= (long)fpIntegrity * (long)(enabledModelPartsCount - 1))
                {
                    bool wasRemoved;
                    if (MyDestructionHelper.ShouldSpawnFp(includeFixed: false, m_definition.FPCountSoftLimit, tryNoCollide: true))
                    {
                        MyEntity myEntity = m_gridBlockFracturingComp.ChipOffFracturedPiece(block, fpNode.FpIndex, tryNoCollide: true, out wasRemoved);
                        if (myEntity != null && di.HitInfo.HasValue)
                        {
                            TransferEnergyToFracturePiece(myEntity, di.HitInfo.Value.Position, di.HitInfo.Value.Velocity);
                        }
                    }
                    else
                    {
                        wasRemoved = m_gridBlockFracturingComp.RemoveFracturedPiece(block, fpNode.FpIndex, tryNoCollide: true);
                    }
                    // Recorded whether the piece was spawned as an entity or just removed, so
                    // clients replay the same index.
                    destructionMsg.AddChipOffEvent(block.Id, (byte)fpNode.FpIndex);
                    if (wasRemoved)
                    {
                        destructionMsg.AddDestroyEvent(block.Id);
                        this.OnBlockDestroyed?.Invoke(fpNode.Block);
                        m_gridDataComp.RemoveBlock(fpNode.Block);
                    }
                }
            }
            else
            {
                // Without a fractured model, the budget lowers the integrity of the whole block,
                // at most down to zero.
                int blockDamage = Math.Min(remainingDamage, (int)blockState.ActualIntegrity);
                remainingDamage -= blockDamage;
                newIntegrity = blockState.ActualIntegrity - (uint)blockDamage;
            }
            // newIntegrity is unsigned, so this holds only at exactly zero. The existence check
            // avoids a second removal when the chip-off above already removed the block.
            if (newIntegrity <= 0)
            {
                if (m_gridDataComp.GetBlock(blockId) != null)
                {
                    destructionMsg.AddDestroyEvent(blockId);
                    this.OnBlockDestroyed?.Invoke(fpNode.Block);
                    m_gridDataComp.RemoveBlock(fpNode.Block);
                }
            }
            else if (newIntegrity < blockState.ActualIntegrity && m_gridDataComp.GetBlock(blockId) != null)
            {
                m_gridBuildingComp.SetActualIntegrity(block.Id, newIntegrity);
            }
        }

        /// <summary>
        /// Pushes a spawned piece away from the hit point. The linear impulse points from the hit
        /// toward the piece center, and the angular impulse comes from the offset between the hit
        /// and the piece's center of mass.
        /// </summary>
        private void TransferEnergyToFracturePiece(MyEntity fracturedPiece, in Vector3D dmgPosition, in Vector3 dmgVelocity)
        {
            if (fracturedPiece.Physics == null)
            {
                return;
            }
            BoundingBox boundingBox = fracturedPiece.Model.BoundingBox;
            Vector3D source = (Vector3D)boundingBox.Center;
            MatrixD worldMatrix = fracturedPiece.PositionComp.WorldMatrix;
            Vector3D pieceCenter = Vector3D.Transform(ref source, ref worldMatrix);
            Vector3D hitToPiece = pieceCenter - dmgPosition;
            float hitDistance = (float)hitToPiece.Length();
            Vector3 weightedVelocity = dmgVelocity;
            Vector3 impulseVelocity;
            Vector3 hitVelocity = dmgVelocity;
            // Both thresholds guard the division and the normalization below against zero lengths.
            if (hitDistance > 1E-10f && hitVelocity.LengthSquared() > 1E-10f)
            {
                Vector3 hitDirection = dmgVelocity;
                Vector3 pieceDirection = (Vector3)(hitToPiece / (double)hitDistance);
                // Normalize turns the vector into a unit vector and returns its former length,
                // which here is the hit speed.
                float speed = hitDirection.Normalize();
                float damage = m_definition.GetModifiedDamageAtDistance(speed, hitDistance);
                float weight = MathHelper.Clamp(hitDirection.Dot(in pieceDirection), 0f, 1f);
                // The alignment w is reshaped to 3w − 3w², which is zero for pieces straight ahead
                // of or sideways to the hit and largest at w = 0.5, giving 0.75.
                weight = 3f * weight - 3f * weight * weight;
                impulseVelocity = damage * weight * pieceDirection;
                weightedVelocity = dmgVelocity * weight;
            }
            else
            {
                // The fallback impulse uses a quarter of the hit velocity, while weightedVelocity
                // keeps the full velocity for the angular term.
                impulseVelocity = dmgVelocity * 0.25f;
            }
            // The impulse scales with the piece mass, so heavier pieces receive proportionally
            // larger impulses.
            Vector3 linearImpulse = impulseVelocity * fracturedPiece.Physics.Mass * 0.3f;
            Vector3D impulsePosition = dmgPosition;
            // The offset of the hit from the center of mass, crossed with the weighted momentum
            // and multiplied by 10, gives the spin.
            Vector3 angularImpulse = Vector3.Cross((Vector3)(dmgPosition - MyPhysicsComponentHelper.GetCenterOfMassWorld(fracturedPiece.Physics)), weightedVelocity * fracturedPiece.Physics.Mass) * 10f;
            linearImpulse *= m_definition.LinearImpulseMulti;
            angularImpulse *= m_definition.AngularImpulseMulti;
            _ = fracturedPiece.PositionComp.WorldAABB;
            fracturedPiece.Physics.AddForce(MyPhysicsForceType.APPLY_WORLD_IMPULSE_AND_WORLD_ANGULAR_IMPULSE, linearImpulse, (Vector3D?)impulsePosition, (Vector3?)angularImpulse);
            // Restitution is set on the piece's rigid body after the impulse has been applied.
            fracturedPiece.Physics.RigidBody.Restitution = 0.5f;
        }

        /// <summary>
        /// Clients apply chip-offs first and destroyed blocks second, mirroring what the server
        /// did; the server ignores the broadcast.
        /// </summary>
        [Event(null, 486)]
        [Reliable]
        [Broadcast]
        private void ProcessDestructionClient(MyDestructionMsg msg)
        {
            if (Sync.IsServer)
            {
                return;
            }
            foreach (KeyValuePair<BlockId, List<byte>> item in msg.ChipOffSet)
            {
                MyBlock block = m_gridDataComp.GetBlock(item.Key);
                if (block == null)
                {
                    continue;
                }
                // The block must be in fractured form before piece indices from the server can be
                // chipped off it.
                m_gridBlockFracturingComp.ConvertToFracturedBlock(block);
                foreach (byte pieceIndex in item.Value)
                {
                    bool wasRemoved;
                    if (MyDestructionHelper.ShouldSpawnFp(includeFixed: false, m_definition.FPCountSoftLimit, tryNoCollide: true))
                    {
                        MyEntity myEntity = m_gridBlockFracturingComp.ChipOffFracturedPiece(block, pieceIndex, tryNoCollide: true, out wasRemoved);
                        // When no entity comes back, the rest of that iteration is skipped,
                        // including the removal check.
                        if (myEntity == null)
                        {
                            continue;
                        }
                        if (msg.DamageApproxPosition.HasValue && msg.DamageVelocity.HasValue)
                        {
                            TransferEnergyToFracturePiece(myEntity, (Vector3D)msg.DamageApproxPosition.Value, msg.DamageVelocity.Value);
                        }
                    }
                    else
                    {
                        wasRemoved = m_gridBlockFracturingComp.RemoveFracturedPiece(block, pieceIndex, tryNoCollide: true);
                    }
                    if (wasRemoved)
                    {
                        m_gridDataComp.RemoveBlock(block);
                    }
                }
            }
            // Blocks already removed while the chip-offs were replayed return null here and are
            // skipped.
            foreach (BlockId destroyedId in msg.DestroySet)
            {
                MyBlock destroyedBlock = m_gridDataComp.GetBlock(destroyedId);
                if (destroyedBlock != null)
                {
                    // Under the soft limit the whole block breaks into colliding pieces; over it,
                    // the block simply disappears.
                    if (MyDestructionHelper.ShouldSpawnFp(includeFixed: true, m_definition.FPCountSoftLimit, m_definition.IncludeGenBlocksInFPLimit))
                    {
                        m_gridBlockFracturingComp.ConvertToFracturedBlock(destroyedBlock);
                        m_gridBlockFracturingComp.ChipOffFracturedPieces(destroyedBlock, null, tryNoCollide: false, out bool _);
                    }
                    else
                    {
                        m_gridDataComp.RemoveBlock(destroyedBlock);
                    }
                }
            }
        }

        public event DamageTakenDelegate DamageTaken;

        /// <summary>
        /// Returns true only on the server, for a live and destructible entity whose damage carries
        /// a hit point, after the damage has been propagated and the events raised.
        /// </summary>
        public bool DoDamage(MyDamageInformation di)
        {
            if (!di.HitInfo.HasValue)
            {
                return false;
            }
            if (base.Entity == null || base.Entity.Closed)
            {
                return false;
            }
            if (IsIndestructible || !MySession.Static.Settings.DestructibleBlocks)
            {
                return false;
            }
            if (!Sync.IsServer)
            {
                return false;
            }
            // The queue's sphere is centered on the hit point with a radius of half of
            // m_gridDataComp.Size.
            double size = (double)m_gridDataComp.Size * 0.5;
            // The last argument is true for every damage type except Weapon; the using block
            // disposes the queue after propagation.
            using (MyGridDestructionFractureQueue fq = new MyGridDestructionFractureQueue(new BoundingSphereD(di.HitInfo.Value.Position, size), m_gridDataComp, m_gridConnectivityComponent, di.Type != MyDamageType.Weapon))
            {
                PropagateDamage(fq, di);
            }
            MyDamageSystem.Static.RaiseAfterDamageApplied(base.Entity, di);
            this.DamageTaken?.Invoke(di);
            return true;
        }

        /// <summary>
        /// Runs once for each accumulation period. The attacker cache is cleared first, even when
        /// the entity is closing, so new contacts can start counting again.
        /// </summary>
        [UpdateAttribute(false)]
        private void ApplyAccumulatedDamage(long deltaFrames)
        {
            lock (m_attackerCache)
            {
                m_attackerCache.Clear();
            }
            if (base.Entity == null || base.Entity.MarkedForClose)
            {
                return;
            }
            if (m_accumulatedDamage.HasValue)
            {
                // Pending damage is cleared even when DoDamage refuses it, for example on an
                // indestructible grid.
                DoDamage(m_accumulatedDamage.Value);
                m_accumulatedDamage = null;
            }
        }

        private void OnContactPointCallback(ref MyPhysics.MyContactPointEvent e)
        {
            if (!Sync.IsServer)
            {
                return;
            }
            MyDamageInformation damageInfo = default(MyDamageInformation);
            // Contacts that TryCalculateGridDamageInfo rejects add nothing and schedule nothing.
            if (MyDestructionConstants.TryCalculateGridDamageInfo(ref e, in GridDamageSettings, base.Entity, ref damageInfo))
            {
                lock (m_attackerCache)
                {
                    // Each attacker adds the damage of only its first contact in a period; its
                    // later contacts are ignored until the cache is cleared.
                    if (m_attackerCache.Contains(damageInfo.Attacker))
                    {
                        return;
                    }
                    else
                    {
                        m_attackerCache.Add(damageInfo.Attacker);
                    }
                }
                // Later contacts add only Amount; the hit point, type and attacker come from the
                // first contact. Example: contacts worth 40 and 25 from two attackers lead to one
                // DoDamage call of 65 at the first contact's position.
                if (m_accumulatedDamage.HasValue)
                {
                    MyDamageInformation value = m_accumulatedDamage.Value;
                    value.Amount += damageInfo.Amount;
                    m_accumulatedDamage = value;
                }
                else
                {
                    m_accumulatedDamage = damageInfo;
                    // Scheduled only when nothing is pending, so each accumulation period has
                    // exactly one apply callback.
                    AddScheduledCallback(ApplyAccumulatedDamage, 1L);
                }
            }
        }
    }
}
