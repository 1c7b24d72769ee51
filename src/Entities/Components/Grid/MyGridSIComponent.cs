/*
 * Tracks structural stress for a grid's blocks by pairing connected blocks and registering each
 * pair with the session-wide structural integrity system, then reading back the constraint
 * impulses that system reports. Connectivity events build pair requests; a static grid registers
 * them at once, but while m_needsCompat is set (restored by Deserialize) they are queued until
 * both grids' voxel support and small/large components report being compated. EvaluateSI turns
 * constraint impulses into a per-block stress value, and Update compares it with a breaching
 * threshold and, on the server, spawns destruction effects at intervals. Removing blocks, leaving
 * the scene, turning dynamic or merging grids unregisters entries, and the debug members draw the
 * stored stress.
 */
using Havok;
using Medieval.Definitions.Components.Grid;
using Medieval.Entities.Block;
using Medieval.GameSystems.StructuralIntegrity;
using Medieval.ObjectBuilders.Components.Grid;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Grid;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Interfaces;
using VRage.Components.Physics;
using VRage.Definitions.Block;
using VRage.Definitions.Inventory;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Utils;
using VRage.ModAPI;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.Entities.Components.Grid
{
    [MyComponent(typeof(MyObjectBuilder_GridSIComponent))]
    [MyDependency(typeof(MyGridSmallLargeComponent))]
    [MyDependency(typeof(MyGridVoxelSupportComponent))]
    [MyDependency(typeof(MyGridDataComponent))]
    [MyDependency(typeof(MyGridRigidBodyComponent))]
    [MyForwardDependency(typeof(MyGridConnectivityComponent))]
    public class MyGridSIComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent, IComponent, IStructuralIntegrityComponent
    {
        /// <summary>
        /// Debug switches read only by DebugDraw; they choose whether material text and stress text
        /// with coloured boxes appear.
        /// </summary>
        public static bool DebugShowMaterial = false;
        public static bool DebugShowStress = false;
        
        /// <summary>
        /// Set in Init; Update reads its DestructionParticleEffect name.
        /// </summary>
        MyGridSIComponentDefinition m_definition;

        [Automatic]
        private readonly MyGridConnectivityComponent m_gridConnectivity;

        [Automatic]
        private readonly MyGridVoxelSupportComponent m_voxelSupport;

        [Automatic]
        private readonly MyGridSmallLargeComponent m_smallLargeConnection;

        [Automatic]
        private readonly MyGridPhysicsShapeComponent m_gridPhysicsShape;

        [Automatic]
        private readonly MyGridDataComponent m_gridData;

        [Automatic]
        private readonly MyGridDestructionComponent m_gridDestruction;

        [Automatic]
        private readonly MyGridRigidBodyComponent m_gridPhysics;

        /// <summary>
        /// A key exists only for blocks that took part in a registered or queued pair.
        /// OnBlockRemoved uses a missing key to skip unregistering, and Update, EvaluateSI and
        /// DebugDraw iterate these keys.
        /// </summary>
        private Dictionary<MyBlock, MyStructuralData> m_blockToConstraintData = new Dictionary<MyBlock, MyStructuralData>();

        /// <summary>
        /// Pair requests waiting for compat. OnVoxelSupportCompated sets this to null once it
        /// drains or the grid is dynamic, so readers such as OnBlockRemoved must null-check it.
        /// </summary>
        private List<MySIEntityPairRequest> m_compatCreationList = new List<MySIEntityPairRequest>();

        private MyStructuralIntegritySystem m_siSystem;

        /// <summary>
        /// Counts Update calls down to the next damage pass. It starts at 0, so the first
        /// qualifying server Update runs a pass and then one runs every m_dealDmgCounterMax calls,
        /// 10 by default.
        /// </summary>
        private int m_dealDmgCounter;
        private int m_dealDmgCounterMax = 10;

        /// <summary>
        /// While true, new pairs are queued instead of registered, and OnPhysicsChanged does not
        /// unregister blocks. It is cleared together with m_compatCreationList.
        /// </summary>
        private bool m_needsCompat;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyGridSIComponentDefinition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // EvaluateSI returns early while this is null, so it must be fetched before evaluation
            // runs.
            m_siSystem = MySession.Static.Components.Get<MyStructuralIntegritySystem>();
            m_gridConnectivity.OnBlocksConnected += OnBlocksConnected;
            m_gridData.BlockAdded += OnBlockAdded;
            m_gridData.BlockRemoved += OnBlockRemoved;
            m_gridData.BeforeMerge += BeforeGridsMerge;
            // OnVoxelSupportCompated detaches itself from this event on its first call.
            m_voxelSupport.OnVoxelSupportCompated += OnVoxelSupportCompated;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // Physics changes are only watched once the entity is in the scene.
            m_gridPhysics.OnPhysicsChanged += OnPhysicsChanged;
        }

        /// <summary>
        /// Runs when this grid's or another grid's voxel support or small/large component reports
        /// being compated. For a static grid it walks the queue backwards, so removing at index i
        /// does not skip entries. A pair is registered only once the other grid's components are
        /// compated; otherwise the handler subscribes to the missing component's event and leaves
        /// the request queued, to be retried on the next call.
        /// </summary>
        private void OnVoxelSupportCompated()
        {
            m_voxelSupport.OnVoxelSupportCompated -= OnVoxelSupportCompated;

            if (!m_needsCompat)
                return;

            if (m_gridPhysics.IsStatic)
            {
                for (int i = m_compatCreationList.Count - 1; i >= 0; i--)
                {
                    MySIEntityPairRequest request = m_compatCreationList[i];

                    // The owning grid of each entity is reached through the ParentSIComponent that
                    // CreateBlockSI stored.
                    var voxelSupport1 = request.Entity1.ParentSIComponent.Entity.Get<MyGridVoxelSupportComponent>();
                    var voxelSupport2 = request.Entity2.ParentSIComponent.Entity.Get<MyGridVoxelSupportComponent>();
                    if (request.Entity1.ParentSIComponent == this)
                    {
                        if (!voxelSupport2.IsCompated)
                            voxelSupport2.OnVoxelSupportCompated += OnVoxelSupportCompated;
                        else
                        {
                            var smallLargComp1 = request.Entity1.ParentSIComponent.Entity.Get<MyGridSmallLargeComponent>();
                            var smallLargComp2 = request.Entity2.ParentSIComponent.Entity.Get<MyGridSmallLargeComponent>();

                            if (request.Entity1.ParentSIComponent == this)
                            {
                                if (!smallLargComp2.IsCompated)
                                {
                                    smallLargComp2.OnSmallLargeCompated += OnVoxelSupportCompated;
                                    continue;
                                }
                            }
                            else
                            {
                                if (!smallLargComp1.IsCompated)
                                {
                                    smallLargComp1.OnSmallLargeCompated += OnVoxelSupportCompated;
                                    continue;
                                }
                            }

                            //Compat all request entity block
                            var conection1 = smallLargComp1.GetBlockConnections(request.Entity1.SiEntityId);
                            var conection2 = smallLargComp2.GetBlockConnections(request.Entity2.SiEntityId);

                            // A side becomes static if its block is in voxel or has any
                            // small/large connection. For example, a block out of voxel with 2
                            // connections is static, while a null or empty connection list with no
                            // voxel leaves it dynamic.
                            request.Entity1.Static = voxelSupport1.IsInVoxel(request.Entity1.SiEntityId) || ((conection1 != null) && conection1.Count > 0);
                            request.Entity2.Static = voxelSupport2.IsInVoxel(request.Entity2.SiEntityId) || ((conection2 != null) && conection2.Count > 0);

                            // Once the pair is resolved, the handler is detached from all four
                            // components of both grids.
                            voxelSupport2.OnVoxelSupportCompated -= OnVoxelSupportCompated;
                            voxelSupport1.OnVoxelSupportCompated -= OnVoxelSupportCompated;

                            smallLargComp2.OnSmallLargeCompated -= OnVoxelSupportCompated;
                            smallLargComp1.OnSmallLargeCompated -= OnVoxelSupportCompated;

                            // The request leaves the queue before registration, so a later call
                            // cannot register it twice.
                            m_compatCreationList.Remove(m_compatCreationList[i]);
                            m_siSystem.RegisterSIEntity(request);
                        }
                    }
                    else
                    {
                        // Taken when this component owns Entity2 or neither entity. It waits on
                        // Entity1's grid instead.
                        if (!voxelSupport1.IsCompated)
                        {
                            voxelSupport1.OnVoxelSupportCompated += OnVoxelSupportCompated;
                            continue;
                        }
                        else
                        {
                            var smallLargComp1 = request.Entity1.ParentSIComponent.Entity.Get<MyGridSmallLargeComponent>();
                            var smallLargComp2 = request.Entity2.ParentSIComponent.Entity.Get<MyGridSmallLargeComponent>();

                            if (request.Entity1.ParentSIComponent == this)
                            {
                                if (!smallLargComp2.IsCompated)
                                {
                                    smallLargComp2.OnSmallLargeCompated += OnVoxelSupportCompated;
                                    continue;
                                }
                            }
                            else
                            {
                                if (!smallLargComp1.IsCompated)
                                {
                                    smallLargComp1.OnSmallLargeCompated += OnVoxelSupportCompated;
                                    continue;
                                }
                            }

                            var conection1 = smallLargComp1.GetBlockConnections(request.Entity1.SiEntityId);
                            var conection2 = smallLargComp2.GetBlockConnections(request.Entity2.SiEntityId);

                            request.Entity1.Static = voxelSupport1.IsInVoxel(request.Entity1.SiEntityId) || ((conection1 != null) && conection1.Count > 0);
                            request.Entity2.Static = voxelSupport2.IsInVoxel(request.Entity2.SiEntityId) || ((conection2 != null) && conection2.Count > 0);

                            voxelSupport2.OnVoxelSupportCompated -= OnVoxelSupportCompated;
                            voxelSupport1.OnVoxelSupportCompated -= OnVoxelSupportCompated;

                            smallLargComp2.OnSmallLargeCompated -= OnVoxelSupportCompated;
                            smallLargComp1.OnSmallLargeCompated -= OnVoxelSupportCompated;

                            m_compatCreationList.Remove(m_compatCreationList[i]);
                            m_siSystem.RegisterSIEntity(request);
                        }
                    }
                }
            }
            else
            {
                // A dynamic grid gets no SI entries, so queued pairs are discarded and compat mode
                // ends. OnPhysicsChanged can then unregister blocks.
                m_compatCreationList.Clear();
                m_compatCreationList = null;
                m_needsCompat = false;
                return;
            }

            // Once every queued pair is registered, compat mode ends and later connections
            // register directly in CreateAndRegisterBlocks.
            if (m_compatCreationList.Count == 0)
            {
                m_compatCreationList = null;
                m_needsCompat = false;
            }
        }

        /// <summary>
        /// Only the other grid's SI entries are dropped, through its own OnBlockRemoved; this
        /// grid's entries stay. finalGridData, thisBlocks and otherBlocks are not read.
        /// </summary>
        private void BeforeGridsMerge(MyGridDataComponent finalGridData, MyGridDataComponent otherGridData, List<MyBlock> thisBlocks, List<MyBlock> otherBlocks)
        {
            var siComp = otherGridData.Container.Get<MyGridSIComponent>();
            if (siComp == null)
                return;

            foreach (var otherBlock in otherGridData.Blocks)
                siComp.OnBlockRemoved(otherBlock, null);
        }

        private void OnBlockAdded(MyBlock block, MyGridDataComponent gridData)
        {
            // Pairs are created from connectivity events in OnBlocksConnected, not per added
            // block.
            if (!MySession.Static.Settings.EnableStructuralSimulation)
                return;
        }

        /// <summary>
        /// When the grid turns dynamic outside compat mode, every block is unregistered.
        /// CreateAndRegisterBlocks also refuses dynamic grids, so none are re-added.
        /// </summary>
        private void OnPhysicsChanged(MyPhysicsComponentBase obj)
        {
            //Become non static
            if (!m_gridPhysics.IsStatic && !m_needsCompat)
            {
                foreach (var block in m_gridData.Blocks)
                    OnBlockRemoved(block, null);
            }
        }

        /// <summary>
        /// Generated blocks and blocks without a stress record are ignored, so each record leads to
        /// at most one unregister. If the block appears in a queued pair, those pairs are dropped
        /// and nothing is unregistered, because queued pairs never reached the system. For example,
        /// with queue (A,B),(A,C), removing A drops both and returns.
        /// </summary>
        private void OnBlockRemoved(MyBlock block, MyGridDataComponent gridData)
        {
            if (block is MyGeneratedBlock)
                return;

            if (!m_blockToConstraintData.Remove(block))
                return;

            if (m_compatCreationList != null && m_compatCreationList.Count > 0)
            {
                bool removed = false;
                for (int i = m_compatCreationList.Count - 1; i >= 0; i--)
                {
                    var request = m_compatCreationList[i];
                    // True when either entity of the request carries this block's id.
                    if (!(request.Entity1.SiEntityId != block.Id && request.Entity2.SiEntityId != block.Id))
                    {
                        m_compatCreationList.Remove(request);
                        removed = true;
                    }
                }

                if (removed)
                    return;
            }

            MySIEntityRemoveRequest req = new MySIEntityRemoveRequest()
            {
                ParentSIComponent = this,
                SiEntityId = block.Id,
            };
            m_siSystem.UnregisterSIEntity(req);
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();
            // Leaving the scene unregisters every block of the grid, mirroring removal one block
            // at a time.
            foreach (var block in m_gridData.Blocks)
            {
                OnBlockRemoved(block, null);
            }
        }

        /// <summary>
        /// Both blocks belong to this grid. The pivot is the centre of the grid-local connection
        /// box moved into world space by the entity's world matrix.
        /// </summary>
        private void OnBlocksConnected(MyGridConnectivityComponent.BlockAdjacency blockAdjacency1, MyGridConnectivityComponent.BlockAdjacency blockAdjacency2, ref BoundingBox connectionBB)
        {
            if (!MySession.Static.Settings.EnableStructuralSimulation)
                return;

            var block1 = blockAdjacency1.Self;
            var block2 = blockAdjacency2.Self;
            Vector3 worldCenterOfMass = Vector3.Transform(connectionBB.Center, Entity.WorldMatrix);
            CreateAndRegisterBlocks(Matrix.CreateWorld(worldCenterOfMass), block1, m_gridData, block2, m_gridData);
        }

        /// <summary>
        /// Exits for generated blocks or for a dynamic grid outside compat mode. It then builds
        /// both entity data records and makes sure each block has a stress record in the SI
        /// component of its own grid. Finally it either registers the pair or queues it for compat.
        /// </summary>
        private void CreateAndRegisterBlocks(
    Matrix worldPivotTrans,
    MyBlock block1, MyGridDataComponent gridData1,
    MyBlock block2, MyGridDataComponent gridData2)
        {
            if (block1 is MyGeneratedBlock || block2 is MyGeneratedBlock)
                return;

            // Fetched before the static check and used only on the direct-registration path.
            var support1 = gridData1.Container.Get<MyGridVoxelSupportComponent>();
            var support2 = gridData2.Container.Get<MyGridVoxelSupportComponent>();
            if (!m_needsCompat && !m_gridPhysics.IsStatic)
                return;

            var creationEntity1 = CreateBlockSI(block1, gridData1);
            var creationEntity2 = CreateBlockSI(block2, gridData2);

            MySIEntityPairRequest creationRequest = new MySIEntityPairRequest()
            {
                Entity1 = creationEntity1,
                Entity2 = creationEntity2,
                WorldPivotTrans = worldPivotTrans
            };

            bool differentGrids = gridData1 != gridData2;
            if(!m_blockToConstraintData.ContainsKey(block1))
            {
                MyStructuralData data1 = new MyStructuralData();
                m_blockToConstraintData.Add(block1, data1);
            }

            if(differentGrids)
            {
                var otherGridSi = gridData2.Container.Get<MyGridSIComponent>();
                if(otherGridSi != null)
                {
                    if (!otherGridSi.m_blockToConstraintData.ContainsKey(block2))
                    {
                        MyStructuralData data2 = new MyStructuralData();
                        otherGridSi.m_blockToConstraintData.Add(block2, data2);
                    }
                }
            }
            else
            {
                if (!m_blockToConstraintData.ContainsKey(block2))
                {
                    MyStructuralData data2 = new MyStructuralData();
                    m_blockToConstraintData.Add(block2, data2);
                }
            }

            if (!m_needsCompat)
            {
                // Outside compat mode, the static flag comes from voxel contact alone. The compat
                // path also counts small/large connections.
                bool isInVoxel = support1.IsInVoxel(creationRequest.Entity1.SiEntityId);
                creationRequest.Entity1.Static = isInVoxel;

                bool otherInVoxel = support2.IsInVoxel(creationRequest.Entity2.SiEntityId);
                creationRequest.Entity2.Static = otherInVoxel;
				
                m_siSystem.RegisterSIEntity(creationRequest);
            }
            else
            {
                m_compatCreationList.Add(creationRequest);
            }
        }

        /// <summary>
        /// Builds the data the SI system needs for one block: the block's mass element from the
        /// grid's physics shape, a world position at its centre of mass, the grid's rotation rather
        /// than the block's, and the grid's SI component as parent, which is null if the grid has
        /// none.
        /// </summary>
        private static MySIEntityData CreateBlockSI(MyBlock block, MyGridDataComponent gridData)
        {
            var blockLocalMatrix = gridData.GetBlockLocalMatrix(block);
            var physicsShape = gridData.Container.Get<MyGridPhysicsShapeComponent>();
            HkMassElement hkMassElement = physicsShape.ComputeBlockMassElement(block, blockLocalMatrix, physicsShape);
            MatrixD blockWorldMatrix = gridData.GetBlockWorldMatrix(block, restrict: true);
            MatrixD worldMatrix = gridData.Entity.PositionComp.WorldMatrix;

            MySIEntityData data = new MySIEntityData()
            {
                MassElement = hkMassElement,
                Position = Vector3.Transform((hkMassElement.Tranform.Translation - blockLocalMatrix.Translation) + hkMassElement.Properties.CenterOfMass, blockWorldMatrix),
                Rotation = Quaternion.CreateFromForwardUp((Vector3)worldMatrix.Forward, (Vector3)worldMatrix.Up),
                ParentSIComponent = (gridData.Container.Get<MyGridSIComponent>()),
                SiEntityId = block.Id
            };

            return data;
        }

        /// <summary>
        /// Marks blocks whose latest stress exceeds BreachingStress times Mass. With breaching
        /// stress 50 and mass 20 the threshold is 1000, so a stress of 1200 marks the block.
        /// Clients stop after marking. On the server, every m_dealDmgCounterMax calls each marked
        /// block gets a destruction particle effect at a random point in its model box.
        /// </summary>
        [FixedUpdate(true)]
        public void Update()
        {
            if (!MySession.Static.Settings.EnableStructuralSimulation)
                return;

            // Rebuilt on every call, so only the current stress decides which blocks are marked.
            List<MyBlock> blocksToBreach = new List<MyBlock>();

            foreach (var keyVal in m_blockToConstraintData)
            {
                float breachingStressForceNewton = keyVal.Key.Definition.PhysicalMaterial.BreachingStress * keyVal.Key.Definition.Mass;
                if (keyVal.Value.CurrentStress > breachingStressForceNewton)
                {
                    blocksToBreach.Add(keyVal.Key);
                }
            }

            if (!Sync.IsServer)
                return;

            m_dealDmgCounter--;
            if(m_dealDmgCounter <= 0)
			{
                m_dealDmgCounter = m_dealDmgCounterMax;
	            foreach (var block in blocksToBreach)
	            {
	                //Apply some stress to blocks elsewhere in the same block
	                var physBlock = m_gridData.GetBlock(block.Id);
					if(physBlock != null)
	                {
						BoundingBox b = block.Model.BoundingBox;
	                    // Each coordinate is drawn within the model box's half extents, so the
	                    // point stays inside a box of that size centred on the block's origin.
	                    float x = MyRandom.Instance.NextFloat(-b.HalfExtents.X, b.HalfExtents.X);
	                    float y = MyRandom.Instance.NextFloat(-b.HalfExtents.Y, b.HalfExtents.Y);
	                    float z = MyRandom.Instance.NextFloat(-b.HalfExtents.Z, b.HalfExtents.Z);

                        var randomDir = new Vector3(x, y, z);
				
	                    var w = m_gridData.GetBlockWorldMatrix(block, false);
						// A world matrix translated by the random offset, multiplied into the
						// block's world matrix, puts the effect at that offset in block space.
						w = MatrixD.CreateWorld((Vector3D)randomDir) * w;
						MyHitInfo hit = new MyHitInfo()
						{
							Normal = Vector3.One,
							Position = w.Translation
						};
						
						MyDamageInformation info = new MyDamageInformation(1000.0f, (MyDamageType)MyDamageType.Unknown, null, hit);
						
						MyParticleEffect effect;
						
						if (Sandbox.Game.Entities.MyParticlesManager.TryCreateParticleEffect(m_definition.DestructionParticleEffect, out effect))
						{
	                        effect.WorldMatrix = w;
						}
					                
						if (MyDebugDrawSettings.DEBUG_DRAW_STRUCTURAL_INTEGRITY)
						{
							// Marks each effect point as a small red sphere when structural debug
							// drawing is on.
							MyRenderProxy.DebugDrawSphere(hit.Position, 0.1f, Color.Red, 1.0f, false, false, true, false);
						}	
	                }
	            }
			}
        }

        /// <summary>
        /// For every block with a rigid body in the SI system, each in-world constraint's impulse
        /// is split along the direction from the body to its own pivot (A or B). The parallel part
        /// is axial and the remainder bending, each scaled by the material multiplier, and the
        /// largest of each is kept. For example, direction (1,0,0), impulse (3,4,0) and multipliers
        /// 1 give axial 3, bending 4 and stress 4. Blocks without a body or SI data keep their
        /// previous values.
        /// </summary>
        public void EvaluateSI()
        {
            if (!MySession.Static.Settings.EnableStructuralSimulation)
                return;

            // Without the system from OnAddedToContainer there are no bodies to read.
            if (m_siSystem == null)
                return;

            foreach (var keyVal in m_blockToConstraintData)
            {
                var worldID = keyVal.Key.Id;
                HkRigidBody thisRB = m_siSystem.GetRigidBody(worldID);
                if (thisRB == null)
                    continue;

                float axialStressMult = keyVal.Key.Definition.PhysicalMaterial.AxialStressMultiplier;
                float bendingStressMult = keyVal.Key.Definition.PhysicalMaterial.BendingStressMultiplier;

                var siRB = m_siSystem.GetSIRigidBodyData(thisRB);
                if (siRB == null)
                    continue;

                float maxAxialStress = 0.0f;
                float maxBendingStress = 0.0f;
                foreach (var constraint in siRB.Constraints)
                {
                    if (!constraint.Constraint.InWorld)
                        continue;

                    Vector3 worldA = default(Vector3), worldB = default(Vector3);
                    constraint.Constraint.GetPivotsInWorld(ref worldA, ref worldB);
                    Vector3 worldPos;
                    // The pivot on this block's side is chosen by matching the body to the
                    // constraint's RigidBodyA.
                    if (thisRB == constraint.Constraint.RigidBodyA)
                        worldPos = worldA;
                    else
                        worldPos = worldB;

                    Vector3 effectivePos = worldPos - thisRB.Position;
                    effectivePos.Normalize();
                    Vector3 rejectVec = Vector3.Reject(constraint.NetImpulseApplied, effectivePos);
                    Vector3 parralelVec = constraint.NetImpulseApplied - rejectVec;

                    rejectVec *= bendingStressMult;
                    parralelVec *= axialStressMult;

                    float bending = rejectVec.Length();
                    if (bending > maxBendingStress)
                        maxBendingStress = bending;

                    float axial = parralelVec.Length();
                    if (axial > maxAxialStress)
                        maxAxialStress = axial;
                }

                // Stress is the larger of the two maxima; both components are also stored for
                // DebugDraw's text.
                keyVal.Value.CalculateStress(Math.Max(maxBendingStress, maxAxialStress));
                keyVal.Value.CurrentBendingStress = maxBendingStress;
                keyVal.Value.CurrentAxialStress = maxAxialStress;
            }
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var result = base.Serialize(copy) as MyObjectBuilder_GridSIComponent;
            // Only the compat flag is saved, so a grid saved while pairs still waited reloads with
            // compat mode on.
            result.NeedsCompat = m_needsCompat;
            return result;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            MyObjectBuilder_GridSIComponent compBuilder = builder as MyObjectBuilder_GridSIComponent;
            // The builder is assumed to be a MyObjectBuilder_GridSIComponent; the as-cast result
            // is used without a check.
            m_needsCompat = compBuilder.NeedsCompat;
        }

        public override bool IsSerialized { get { return true; } }

        #region Debugging

        /// <summary>
        /// Per-block stress record. CurrentStress holds only the latest value that CalculateStress
        /// was given.
        /// </summary>
        // The block's stress against the stress that breaches it, as the debug draw colours it; 0 for a block with no stress data.
        public float GetNormalizedLoadForBlock(BlockId blockId)
        {
            // Stress divided by the breaching threshold. For example, stress 500 with threshold
            // 1000 gives 0.5. A block the grid no longer returns, or one without a record, gives
            // 0.
            MyBlock block = m_gridData.GetBlock(blockId);
            if (block == null || !m_blockToConstraintData.TryGetValue(block, out MyStructuralData data))
                return 0;
            return data.CurrentStress / (block.Definition.PhysicalMaterial.BreachingStress * block.Definition.Mass);
        }

        private class MyStructuralData
        {
            static int Sample_Cnt = 256;
            private float m_sum;
            private int m_currentElem;
            private readonly float[] m_samples = new float[Sample_Cnt];
            private bool m_ready = false;
            private float m_currentImpulse;

            internal float CurrentStress { get { return m_currentImpulse; } }

            /// <summary>
            /// Written by EvaluateSI and read only by DebugDraw's text.
            /// </summary>
            internal float CurrentAxialStress { get; set; }
            internal float CurrentBendingStress { get; set; }

            internal void CalculateStress(float newDeltaImpulse)
            {
                m_currentImpulse = newDeltaImpulse;
            }
        }

        /// <summary>
        /// Draws only blocks still in the grid with positive stress. Stress text appears only above
        /// the breaching threshold, but a box is drawn whenever stress display is on. The box is
        /// coloured red by the stress ratio and green by one minus it, so 250 of 1000 gives
        /// (0.25,0.75,0). It is inflated by 3% of the grid size.
        /// </summary>
        public void DebugDraw()
        {
            if (MyDebugDrawSettings.DEBUG_DRAW_STRUCTURAL_INTEGRITY)
            {
                foreach (var keyVal in m_blockToConstraintData)
                {
                    float stressToBreach = keyVal.Key.Definition.PhysicalMaterial.BreachingStress * keyVal.Key.Definition.Mass;
                    if (m_gridData.GetBlock(keyVal.Key.Id) != null && keyVal.Value.CurrentStress > 0.0f)
                    {
                        Matrix localMatrix = m_gridData.GetBlockLocalMatrix(keyVal.Key);
                        MatrixD worldMatrix = localMatrix * this.Entity.PositionComp.WorldMatrix;

                        StringBuilder builder = new StringBuilder();
                        if (DebugShowMaterial)
                            builder.AppendLine("Material: " + keyVal.Key.Definition.PhysicalMaterial);

                        if(DebugShowStress)
						{
							if (keyVal.Value.CurrentStress > stressToBreach)
                            {
                                builder.AppendLine("Stress: " + keyVal.Value.CurrentStress + "/" + stressToBreach);
                                builder.AppendLine("Bending Stress: " + keyVal.Value.CurrentBendingStress);
                                builder.AppendLine("Axial Stress: " + keyVal.Value.CurrentAxialStress);
                            }

                            Color color = new Color(keyVal.Value.CurrentStress / stressToBreach, 1.0f - keyVal.Value.CurrentStress / stressToBreach, 0f, 1.0f);
				            BoundingBoxD box = keyVal.Key.Model.BoundingBox;
                            var vec = Vector3.Clamp(keyVal.Key.Definition.Size - Vector3I.One, Vector3.Zero, Vector3.One);
							box.Inflate(0.03 * m_gridData.Size);

                            // Override model bounding box
                            MySimpleObjectDraw.DrawTransparentBox(ref worldMatrix, ref box, ref color, MySimpleObjectRasterizer.Solid, 1, 0.01f,
                                lineMaterial: new MyStringId?(MyStringId.GetOrCompute("Square")),
                                onTopMaterial: new MyStringId?(MyStringId.GetOrCompute("Square")),
                                depthRead: false);
						}


                        // Drawn at the block origin even when the builder is empty.
                        MyRenderProxy.DebugDrawText3D(worldMatrix.Translation, builder.ToString(), Color.White, 0.5f, true);
                    }
                }
            }
        }

        public void DebugDrawConstraint(float impulseApplied, float breachImpulse, Vector3D constrainPos)
        {
            // Colour uses the absolute impulse, so -300 against 600 gives (0.5,0.5,0).
            Color color = new Color(Math.Abs(impulseApplied) / breachImpulse, 1 - Math.Abs(impulseApplied) / breachImpulse, 0f);
            var lineColor = color.ToVector4();

            MyRenderProxy.DebugDrawSphere(constrainPos, 0.1f, color, 1.0f, false, true, true, false);
            // Invariant culture keeps the number's format the same on every machine locale.
            MyRenderProxy.DebugDrawText3D(constrainPos, impulseApplied.ToString(CultureInfo.InvariantCulture), color, 0.6f, true);
        }

        public void DebugDrawRigidBody(HkRigidBody rb)
        {
            // Shows the body's axes and a cyan arrow along its gravity, scaled to a tenth.
            var matrix = rb.GetRigidBodyMatrix();
            MyRenderProxy.DebugDrawAxis(matrix, 1f, false, false);
            MyRenderProxy.DebugDrawArrow3D(matrix.Translation, matrix.Translation + rb.Gravity * 0.1f, Color.Cyan, depthRead: false, lineWidth: 0.1f);
        }

        #endregion

        /// <summary>
        /// One readiness flag for each entity of a pair.
        /// </summary>
        private struct MyReadyStatus
        {
            public bool Entity1Ready;
            public bool Entity2Ready;
        }
    }

    public static class MyMedievalGridExtensions
    {
        /// <summary>
        /// Looks the item definition up by the block's subtype id alone.
        /// </summary>
        public static bool HasBlockItemDefinition(this MyBlockDefinition blockDef)
        {
            return MyDefinitionManager.Get<MyBlockItemDefinition>(blockDef.Id.SubtypeId) != null;
        }

        /// <summary>
        /// On a miss, blockItemDef is null and false is returned.
        /// </summary>
        public static bool TryGetBlockItemDefinition(this MyBlockDefinition blockDef, out MyBlockItemDefinition blockItemDef)
        {
            blockItemDef = MyDefinitionManager.Get<MyBlockItemDefinition>(blockDef.Id.SubtypeId);
            return blockItemDef != null;
        }
    }
}
