/*
 * Runs a separate Havok world on worker threads to estimate structural loads. Each SI entity
 * becomes a small sphere body and each connection a fixed constraint, and the impulses those
 * constraints carry are sampled per body. Other threads queue add and remove requests under
 * lock(this). Each worker Update applies the queue, refreshes gravity, steps the world by
 * SI_SIMULATION_STEP, samples constraint impulses and schedules the next Update, forming one chain
 * of steps. Bodies are grouped into one MyStructuralIntegrityJob per grid SI component, and the
 * main-thread fixed update polls those jobs so each component's EvaluateSI runs once its bodies
 * settle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using VRage;
using VRage.Components;
using VRage.Engine;
using VRage.Entities.Gravity;
using VRage.ParallelWorkers;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRage.Entity.Block;
using Medieval.ObjectBuilders.GameSystems.StructuralIntegrity;
using System.Linq.Expressions;
using Medieval.Entities.Components.Grid;
using Sandbox.Game.World;
using Havok;
using VRageRender;
using VRage.Logging;
using VRage.Components.Entity;

namespace Medieval.GameSystems.StructuralIntegrity
{
    [MySessionComponent(typeof(MyObjectBuilder_StructuralIntegritySystem))]
    public class MyStructuralIntegritySystem : MySessionComponent, IComponentDebugDraw
    {
        /// <summary>
        /// A fixed time step in seconds, passed to StepSimulation on each worker Update regardless
        /// of frame time.
        /// </summary>
        public const float SI_SIMULATION_STEP = 0.008f;
        private List<MySIEntityPairRequest> m_siEntityReqestsAdd = new List<MySIEntityPairRequest>();
        private List<MySIEntityRemoveRequest> m_siEntityRequestsRemove = new List<MySIEntityRemoveRequest>();
        /// <summary>
        /// Pending add and remove requests in arrival order. RegisterSIEntity and
        /// UnregisterSIEntity fill it under the lock, and it is emptied at the start of a worker
        /// step.
        /// </summary>
        private List<IMySIEntityRequest> m_siEntitiesRequests = new List<IMySIEntityRequest>();
        /// <summary>
        /// One job per grid component; a job is dropped as soon as its last body is removed.
        /// </summary>
        private Dictionary<MyGridSIComponent, MyStructuralIntegrityJob> m_siEntityCompToRbBodyData = new Dictionary<MyGridSIComponent, MyStructuralIntegrityJob>();
        /// <summary>
        /// Keyed by SI entity id, plus a derived id for the anchor body of each static entity.
        /// </summary>
        private Dictionary<ulong, MyRigidBodyData> m_siEntityToRigidBody = new Dictionary<ulong, MyRigidBodyData>();
        /// <summary>
        /// Reverse lookup from a Havok body to its record. A body only enters it when its first
        /// constraint is created in UpdateConstraintCache.
        /// </summary>
        private Dictionary<HkRigidBody, MyRigidBodyData> m_rigidBodyToRbData = new Dictionary<HkRigidBody, MyRigidBodyData>();
        private long m_msLimit = 16;
        private WorkHandle m_simulationWorkHandle;
        private bool m_close = false;
        private HkShape m_dummyShape;
        private HkWorld m_siWorld;
        private Stopwatch m_timer;
        private long m_msPassed = 0;
        /// <summary>
        /// m_frameCtr counts worker steps; m_lastFrameCntPerSec holds the count from the last
        /// window of just over one second.
        /// </summary>
        private int m_frameCtr = 0;
        private int m_lastFrameCntPerSec;

        public static bool ShowRBodyConstraintData = false;
        public static bool ShowRBodyTransform = false;
        public static bool ShowRBodyGravity = false;
        public static bool ShowRBodyActive = false;
        public static bool ShowRBodyStatic = false;

        protected override void OnLoad()
        {
            base.OnLoad();

            // Shared by every body created here and released once in OnUnload.
            m_dummyShape = new HkSphereShape(0.05f);
            m_siWorld = new HkWorld(false, 100000, Single.MaxValue, false, 20, 0.6f);
            // Between steps the world stays marked for write; Update unmarks it only around
            // StepSimulation.
            m_siWorld.MarkForWrite();
            m_siWorld.VisualDebuggerEnabled = true;

            // All bodies are created on layer 1, so they never collide with each other and
            // interact with each other only through constraints.
            m_siWorld.DisableCollisionsBetween(1,1);
        }

        protected override void OnSessionReady()
        {
            base.OnSessionReady();
            // Registers main-thread polling of the jobs. The worker chain is started once here and
            // reschedules itself at the end of each Update.
            AddFixedUpdate(MainTreadSynchUpdate);
            m_simulationWorkHandle = Workers.Do(Update);
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            lock (this)
            {
                // Set under the same lock that Update checks before rescheduling, so no new step
                // is queued after this point.
                m_close = true;
            }

            RemoveFixedUpdate(MainTreadSynchUpdate);

            // Waits for the last scheduled step before the world it uses is disposed.
            m_simulationWorkHandle.Wait();
            foreach (var rBody in m_siWorld.RigidBodies)
            {
                rBody.Dispose();
            }
            m_siWorld.Dispose();
            m_siWorld = null;

            m_dummyShape.RemoveReference();
        }

        private void MainTreadSynchUpdate()
        {
            lock (this)
            {
                // Runs on the main thread. Each job gets its component's EvaluateSI as the action
                // to call when its bodies settle.
                foreach (var siEntityToRBody in m_siEntityCompToRbBodyData)
                {
                    siEntityToRBody.Value.Update(siEntityToRBody.Key.EvaluateSI);
                }
            }
        }

        public void Update()
        {
            // Returning here also skips the rescheduling at the end of Update, which ends the
            // chain of worker steps.
            if (!MySession.Static.Settings.EnableStructuralSimulation)
                return;

            if (m_timer == null)
            {
                m_timer = new Stopwatch();
                m_timer.Start();
            }

            m_siWorld.UnmarkForWrite();
            ProfilerShort.Begin("SI - Add RBodies");
            lock (this)
            {
                // Requests are applied before gravity and stepping, so new bodies take part in
                // this same step.
                UpdateEntitiesQueue();
            }

            ProfilerShort.BeginNextBlock("SI - Update Gravity");
            UpdateRigidBodiesGravity();

            ProfilerShort.BeginNextBlock("SI - Simulation Step");
            m_siWorld.StepSimulation(SI_SIMULATION_STEP);
            ProfilerShort.End();

            m_siWorld.MarkForWrite();
            // Sampling runs after the step, so it reads the impulses from the step just taken.
            UpdateRigidBodyData();

            lock (this)
            {
                // Each step queues the next one on a worker unless OnUnload has set m_close.
                if (!m_close)
                    m_simulationWorkHandle = Workers.Do(Update);
            }

            m_msPassed = m_timer.ElapsedMilliseconds;
            m_frameCtr++;
            // Example: 130 steps counted when 1003 ms have elapsed stores 130 and starts a new
            // window.
            if (m_msPassed > 1000)
            {
                m_msPassed = 0;
                m_timer.Restart();
                m_lastFrameCntPerSec = m_frameCtr;
                m_frameCtr = 0;
            }
        }

        private void UpdateRigidBodyData()
        {
            // Iterates the values of m_siEntityToRigidBody, which include the anchor bodies.
            foreach (var rbData in m_siEntityToRigidBody.Values)
            {
                rbData.UpdateConstraintInfo();
            }
        }

        /// <summary>
        /// Applies all pending requests in two passes. The first pass collects, without duplicates,
        /// every grid component the requests touch: both parents of an add, the parent of a removed
        /// entity, and the parents of every body constrained to it. Those components' bodies are
        /// reset to their original poses before any change is made, so the altered structure
        /// settles again from rest. ResetRigidBodies skips components that have no job yet.
        /// </summary>
        private void UpdateEntitiesQueue()
        {
            List<MyGridSIComponent> parentSIComponents = new List<MyGridSIComponent>();
            foreach (var siEntityReq in m_siEntitiesRequests)
            {
                if (siEntityReq.RequestType == MyRequestType.Add)
                {
                    MySIEntityPairRequest entityPairReq = (MySIEntityPairRequest)siEntityReq;
                    if (!parentSIComponents.Contains(entityPairReq.Entity1.ParentSIComponent))
                        parentSIComponents.Add(entityPairReq.Entity1.ParentSIComponent);
                    if (!parentSIComponents.Contains(entityPairReq.Entity2.ParentSIComponent))
                        parentSIComponents.Add(entityPairReq.Entity2.ParentSIComponent);
                }
                else if (siEntityReq.RequestType == MyRequestType.Remove)
                {
                    MySIEntityRemoveRequest removeEntityReq = (MySIEntityRemoveRequest)siEntityReq;
                    if (!parentSIComponents.Contains(removeEntityReq.ParentSIComponent))
                        parentSIComponents.Add(removeEntityReq.ParentSIComponent);

                    MyRigidBodyData rBodyData;
                    if (m_siEntityToRigidBody.TryGetValue(removeEntityReq.SiEntityId.Value, out rBodyData))
                    {
                        // The neighbour is whichever side of the constraint is not this body. The
                        // indexer lookup relies on CreateSIConstraint having registered both
                        // bodies in m_rigidBodyToRbData.
                        foreach (var constraintData in rBodyData.Constraints)
                        {
                            MyRigidBodyData neighbourBodyData;
                            if (constraintData.Constraint.RigidBodyA != rBodyData.RigidBody)
                            {
                                neighbourBodyData = m_rigidBodyToRbData[constraintData.Constraint.RigidBodyA];
                            }
                            else
                            {
                                neighbourBodyData = m_rigidBodyToRbData[constraintData.Constraint.RigidBodyB];
                            }

                            if (!parentSIComponents.Contains(neighbourBodyData.ParentSIComponent))
                                parentSIComponents.Add(neighbourBodyData.ParentSIComponent);
                        }
                    }
                }
            }

            foreach (var parentSIComponent in parentSIComponents)
            {
                ResetRigidBodies(parentSIComponent);
            }

            // The second pass applies requests in arrival order, so a remove queued after an add
            // of the same entity finds its body.
            foreach (var siEntityReq in m_siEntitiesRequests)
            {
                if (siEntityReq.RequestType == MyRequestType.Add)
                {
                    MySIEntityPairRequest entityPairReq = (MySIEntityPairRequest)siEntityReq;
                    UpdateEntitesToAdd(entityPairReq);
                }
                else if (siEntityReq.RequestType == MyRequestType.Remove)
                {
                    MySIEntityRemoveRequest removeEntityReq = (MySIEntityRemoveRequest)siEntityReq;
                    UpdateEntitiesToRemove(removeEntityReq);
                }
            }

            m_siEntitiesRequests.Clear();
        }

        /// <summary>
        /// Tears down a body in order. It drops the body from its job, deleting the job when empty,
        /// and from both maps. It then detaches each of its constraints from the body on the other
        /// side and from the world. It does the same for the anchor body if one exists, and finally
        /// removes and disposes the Havok body.
        /// </summary>
        private void UpdateEntitiesToRemove(MySIEntityRemoveRequest request)
        {
            MyRigidBodyData rBodyData;
            // An unknown id is logged and ignored, and nothing else changes.
            if (!m_siEntityToRigidBody.TryGetValue(request.SiEntityId.Value, out rBodyData))
            {
                MyLog.Default.Error("SI Entity id: " + request.SiEntityId.Value + "does not exist, and it is tried to be removed.");
                return;
            }

            //Remove parent's RigidBodyData
            MyStructuralIntegrityJob siJob;
            if (m_siEntityCompToRbBodyData.TryGetValue(request.ParentSIComponent, out siJob))
            {
                siJob.RemoveRigidBodyData(rBodyData);
                if (siJob.IsEmpty)
                {
                    m_siEntityCompToRbBodyData.Remove(request.ParentSIComponent);
                }
            }
            //Remove from the queue the regular rb
            m_siEntityToRigidBody.Remove(request.SiEntityId.Value);
            m_rigidBodyToRbData.Remove(rBodyData.RigidBody);

            //Remove the constraints from the other rb's
            foreach (var constraint in rBodyData.Constraints)
            {
                MyRigidBodyData otherRBodyData;

                if (constraint.Constraint.RigidBodyA != rBodyData.RigidBody)
                    otherRBodyData = m_rigidBodyToRbData[constraint.Constraint.RigidBodyA];
                else
                    otherRBodyData = m_rigidBodyToRbData[constraint.Constraint.RigidBodyB];

                // The body's constraint list includes the link to its anchor body, so that
                // constraint is removed here as well.
                otherRBodyData.RemoveConstraint(constraint);
                m_siWorld.RemoveConstraint(constraint.Constraint);
            }

            //Check for secondary rb for static bodies
            string secondId = request.SiEntityId.Value.ToString();
            // The anchor key is derived as in UpdateEntitesToAdd: for entity id 42 the string
            // "42C" is passed to ConstructId.
            secondId += "C";
            long secondIdInt = MyEntityIdentifier.ConstructId(MyEntityIdentifier.ObjectType.Entity, secondId);
            MyRigidBodyData secondaryRiD;
            if (m_siEntityToRigidBody.TryGetValue((ulong)secondIdInt, out secondaryRiD))
            {
                m_siEntityToRigidBody.Remove((ulong)secondIdInt);
                m_rigidBodyToRbData.Remove(secondaryRiD.RigidBody);
                // The anchor is also removed from its job.
                MyStructuralIntegrityJob anchorJob;
                if (m_siEntityCompToRbBodyData.TryGetValue(secondaryRiD.ParentSIComponent, out anchorJob))
                {
                    anchorJob.RemoveRigidBodyData(secondaryRiD);
                    if (anchorJob.IsEmpty)
                    {
                        m_siEntityCompToRbBodyData.Remove(secondaryRiD.ParentSIComponent);
                    }
                }
                // The anchor is removed from the world and disposed along with its entity.
                m_siWorld.RemoveRigidBody(secondaryRiD.RigidBody);
                secondaryRiD.RigidBody.Dispose();
            }

            m_siWorld.RemoveRigidBody(rBodyData.RigidBody);
            rBodyData.RigidBody.Dispose();
        }

        /// <summary>
        /// Makes sure both entities of a pair have bodies, creating each one that is not yet
        /// registered, then links the two with a fixed constraint at the request's pivot.
        /// </summary>
        private void UpdateEntitesToAdd(MySIEntityPairRequest request)
        {
            MyRigidBodyData rBodyData1;
            MyRigidBodyData rBodyData2;
            if (!m_siEntityToRigidBody.TryGetValue(request.Entity1.SiEntityId.Value, out rBodyData1))
            {
                MySIEntityData fixedRbDataCopy1 = request.Entity1;

                //Deactivation of adding an SI entity
                fixedRbDataCopy1.Static = false;

                // The entity's own body is created dynamic; a static entity is held in place
                // instead by the anchor body created below.
                rBodyData1 = CreateRigidBodyAndAdd(fixedRbDataCopy1);

                m_siEntityToRigidBody.Add(request.Entity1.SiEntityId.Value, rBodyData1);

                if (request.Entity1.Static)
                {
                    MySIEntityData tripContainingCopy = request.Entity1;
                    // Example: gravity (0, -9.81, 0) normalizes to (0, -1, 0). The anchor then
                    // sits 2.5 units below the entity, and the joint pivot 1.25 units below,
                    // halfway between them.
                    Vector3 direction = MyGravityProviderSystem.CalculateNaturalGravityInPoint(request.Entity1.Position, true);
                    direction.Normalize();
                    tripContainingCopy.Position = request.Entity1.Position + (direction * 2.5f);
                    MyRigidBodyData surroundingRigidBodyData = CreateRigidBodyAndAdd(tripContainingCopy);
                    string secondId = request.Entity1.SiEntityId.Value.ToString();
                    secondId += "C";
                    // Registered under a derived id so UpdateEntitiesToRemove can find and remove
                    // the anchor along with its entity.
                    long secondIdInt = MyEntityIdentifier.ConstructId(MyEntityIdentifier.ObjectType.Entity, secondId);
                    m_siEntityToRigidBody.Add((ulong)secondIdInt, surroundingRigidBodyData);

                    Matrix transform = Matrix.CreateWorld(request.Entity1.Position + (direction * 1.25f));
                    CreateSIConstraint(rBodyData1, surroundingRigidBodyData, transform);
                }
            }

            // Same steps as above, for the second entity of the pair.
            if (!m_siEntityToRigidBody.TryGetValue(request.Entity2.SiEntityId.Value, out rBodyData2))
            {
                MySIEntityData fixedRbDataCopy2 = request.Entity2;

                //Deactivation of adding an SI entity
                fixedRbDataCopy2.Static = false;

                rBodyData2 = CreateRigidBodyAndAdd(fixedRbDataCopy2);

                m_siEntityToRigidBody.Add(request.Entity2.SiEntityId.Value, rBodyData2);

                if (request.Entity2.Static)
                {
                    MySIEntityData tripContainingCopy = request.Entity2;
                    Vector3 direction = MyGravityProviderSystem.CalculateNaturalGravityInPoint(request.Entity2.Position, true);
                    direction.Normalize();
                    tripContainingCopy.Position = request.Entity2.Position + (direction * 2.5f);
                    MyRigidBodyData surroundingRigidBodyData = CreateRigidBodyAndAdd(tripContainingCopy);
                    string secondId = request.Entity2.SiEntityId.Value.ToString();
                    secondId += "C";
                    long secondIdInt = MyEntityIdentifier.ConstructId(MyEntityIdentifier.ObjectType.Entity, secondId);
                    m_siEntityToRigidBody.Add((ulong)secondIdInt, surroundingRigidBodyData);

                    Matrix transform = Matrix.CreateWorld(request.Entity2.Position + (direction * 1.25f));
                    CreateSIConstraint(rBodyData2, surroundingRigidBodyData, transform);
                }
            }

            // No constraint is made when both bodies are fixed.
            if (!rBodyData1.RigidBody.IsFixed || !rBodyData2.RigidBody.IsFixed)
                CreateSIConstraint(rBodyData1, rBodyData2, request.WorldPivotTrans);
        }

        private void UpdateRigidBodiesGravity()
        {
            // Components whose entity is gone or marked for close keep their bodies but no longer
            // get gravity updates.
            foreach (var rBodies in m_siEntityCompToRbBodyData)
            {
                if (rBodies.Key.Entity != null && !rBodies.Key.Entity.MarkedForClose)
                    rBodies.Value.UpdateGravity();
            }
        }

        private void ResetRigidBodies(MyGridSIComponent parentSIComponent)
        {
            MyStructuralIntegrityJob siJob;
            if (m_siEntityCompToRbBodyData.TryGetValue(parentSIComponent, out siJob))
            {
                siJob.Reset();
            }
        }

        private HkRigidBody CreateRigidBody(MySIEntityData siEntityCreationData)
        {
            // Every body uses the shared 0.05 sphere shape; only pose, motion type and mass come
            // from the entity data.
            HkRigidBodyCinfo rigidBodyCi = new HkRigidBodyCinfo()
            {
                Position = siEntityCreationData.Position,
                Rotation = siEntityCreationData.Rotation,
                MotionType = siEntityCreationData.Static ? HkMotionType.Fixed : HkMotionType.Dynamic,
                Shape = m_dummyShape,
                QualityType = siEntityCreationData.Static ? HkCollidableQualityType.Fixed : HkCollidableQualityType.Moving,
                AngularDamping = 0.8f,
                LinearDamping = 5,
            };
            // Mass properties of a solid sphere of radius 0.05 with the entity's mass.
            HkMassProperties mProps = HkInertiaTensorComputer.ComputeSphereVolumeMassProperties(0.05f, siEntityCreationData.MassElement.Properties.Mass);
            // Deactivation starts disabled, so the body keeps simulating until
            // MyRigidBodyData.UpdateConstraintInfo finds its impulses stable. Layer 1 is the layer
            // whose self-collision OnLoad disables.
            HkRigidBody rigidBodyH = new HkRigidBody(rigidBodyCi) { EnableDeactivation = false, Layer = 1 } ;
            rigidBodyH.SetMassProperties(ref mProps);
            
            return rigidBodyH;
        }

        public MyRigidBodyData CreateRigidBodyAndAdd(MySIEntityData siEntityCreationData)
        {
            HkRigidBody rigidBodyH = CreateRigidBody(siEntityCreationData);
            // The creation pose is stored as the pose that Reset returns to.
            MyRigidBodyData rigidBodyData = new MyRigidBodyData(siEntityCreationData.Position, siEntityCreationData.Rotation, siEntityCreationData.ParentSIComponent) { RigidBody = rigidBodyH };

            MyStructuralIntegrityJob siJob;
            // Adding to a job marks it as waiting, so EvaluateSI fires once the component settles
            // again. The caller puts the record into m_siEntityToRigidBody.
            if (m_siEntityCompToRbBodyData.TryGetValue(siEntityCreationData.ParentSIComponent, out siJob))
            {
                siJob.AddRigidBodyData(rigidBodyData);
            }
            else
            {
                siJob = new MyStructuralIntegrityJob();
                siJob.AddRigidBodyData(rigidBodyData);
                m_siEntityCompToRbBodyData.Add(siEntityCreationData.ParentSIComponent, siJob);
            }

            m_siWorld.AddRigidBody(rigidBodyH);
            rigidBodyH.ForceActivate();
            return rigidBodyData;
        }

        /// <summary>
        /// Reads the map under the lock that the worker thread holds while changing it.
        /// </summary>
        public bool IsSIEntityRegistered(ulong siEntityId)
        {
            lock (this)
            {
                return m_siEntityToRigidBody.ContainsKey(siEntityId);
            }
        }

        /// <summary>
        /// Only queued here; the request is applied at the start of the next worker step.
        /// </summary>
        public void RegisterSIEntity(MySIEntityPairRequest entityPairReq)
        {
            lock (this)
            {
                m_siEntitiesRequests.Add(entityPairReq);
            }
        }

        /// <summary>
        /// Like RegisterSIEntity, the removal waits for the next worker step.
        /// </summary>
        public void UnregisterSIEntity(MySIEntityRemoveRequest siEntityRemoveReq)
        {
            lock (this)
            {
                m_siEntitiesRequests.Add(siEntityRemoveReq);
            }
        }

        /// <summary>
        /// Joins two bodies with a fixed constraint. Its pivot is the translation of
        /// worldPivotTrans with identity orientation, so any rotation in that matrix is ignored.
        /// One MyConstraintData instance is shared by the lists of both bodies.
        /// </summary>
        public void CreateSIConstraint(MyRigidBodyData rb1, MyRigidBodyData rb2, Matrix worldPivotTrans)
        {
            HkFixedConstraintData sphereConstraintData = new HkFixedConstraintData();
            Matrix rbTrans1 = rb1.RigidBody.GetRigidBodyMatrix();
            Matrix rbTrans2 = rb2.RigidBody.GetRigidBodyMatrix();
            Matrix transA = Matrix.CreateWorld(worldPivotTrans.Translation);
            sphereConstraintData.SetInWorldSpace(ref rbTrans1,ref rbTrans2,ref transA);
            HkConstraint hConstraint = new HkConstraint(rb1.RigidBody, rb2.RigidBody, sphereConstraintData);
            m_siWorld.AddConstraint(hConstraint);
            MyRigidBodyData.MyConstraintData constraint = new MyRigidBodyData.MyConstraintData();
            constraint.Constraint = hConstraint;
            constraint.NetImpulseApplied = Vector3.Zero;
            UpdateConstraintCache(rb1, constraint);
            UpdateConstraintCache(rb2, constraint);
        }

        private void UpdateConstraintCache(MyRigidBodyData rbData, MyRigidBodyData.MyConstraintData constraint)
        {
            // A body is registered in the reverse map the first time it gets a constraint; later
            // constraints are added through the registered record.
            if (!m_rigidBodyToRbData.ContainsKey(rbData.RigidBody))
            {
                rbData.AddConstraint(constraint);
                m_rigidBodyToRbData.Add(rbData.RigidBody, rbData);
            }
            else
            {
                m_rigidBodyToRbData[rbData.RigidBody].AddConstraint(constraint);
            }
        }

        public void UnregisterSIConstraint(HkConstraint constraint)
        {
            m_siWorld.RemoveConstraint(constraint);
        }

        /// <summary>
        /// Returns null when the id has no body.
        /// </summary>
        public HkRigidBody GetRigidBody(BlockId siEntityId)
        {
            lock (this)
            {
                MyRigidBodyData rBodyData;
                if (!m_siEntityToRigidBody.TryGetValue(siEntityId.Value, out rBodyData))
                {
                    return null;
                }
                return rBodyData.RigidBody;
            }
        }

        public MyRigidBodyData GetSIRigidBodyData(HkRigidBody rb)
        {
            lock (this)
            {
                // Also returns null for a body that exists but has no constraint yet, since only
                // UpdateConstraintCache fills this map.
                if (m_rigidBodyToRbData.ContainsKey(rb))
                    return m_rigidBodyToRbData[rb];
                return null;
            }
        }

        public void DebugDraw()
        {
            if (MyDebugDrawSettings.DEBUG_DRAW_STRUCTURAL_INTEGRITY)
            {
                lock (this)
                {
                    // Draws from a copy of the values, so only bodies with at least one constraint
                    // appear.
                    var list = new List<MyRigidBodyData>(m_rigidBodyToRbData.Values);
                    foreach (var rbodyData in list)
                    {
                        Matrix rigidBodyMatrix = rbodyData.RigidBody.GetRigidBodyMatrix();
                        if (ShowRBodyTransform)
                        {
                            MyRenderProxy.DebugDrawAxis(rigidBodyMatrix, 0.3f, false);
                            MyRenderProxy.DebugDrawSphere(rigidBodyMatrix.Translation, 0.05f, Color.White, 1, false);
                            MyRenderProxy.DebugDrawSphere(rbodyData.RigidBody.CenterOfMassWorld, 0.05f, Color.DarkBlue, 1, false);
                        }
                        if (ShowRBodyGravity)
                            MyRenderProxy.DebugDrawArrow3D(rigidBodyMatrix.Translation, rigidBodyMatrix.Translation + (rbodyData.RigidBody.Gravity * 0.1f), Color.Cyan, null, false);

                        StringBuilder debugText = new StringBuilder();
                        if (ShowRBodyActive)
                            debugText.AppendLine("IsActive: " + rbodyData.RigidBody.IsActive);

                        if (ShowRBodyStatic)
                            debugText.AppendLine("IsFixedOrKeyframed: " + rbodyData.RigidBody.IsFixedOrKeyframed);

                        // Text is drawn for every body, and it is empty when both text options are
                        // off.
                        MyRenderProxy.DebugDrawText3D(rigidBodyMatrix.Translation, debugText.ToString(), Color.White, 0.8f, true);
                        if (ShowRBodyConstraintData)
                        {
                            Vector3 pivotA = Vector3.Zero;
                            Vector3 pivotB = Vector3.Zero;
                            Vector3 netAppliedForce = Vector3.Zero;

                            foreach (var constraint in rbodyData.Constraints)
                            {
                                constraint.Constraint.GetPivotsInWorld(ref pivotA, ref pivotB);

                                MyRenderProxy.DebugDrawSphere(pivotA, 0.1f, Color.Green, 1, false, true);
                                MyRenderProxy.DebugDrawSphere(pivotB, 0.1f, Color.Green, 1, false, true);
                                Vector3 impulse = Vector3.Zero;
                                constraint.Constraint.GetImpulseApplied(ref impulse);
                                netAppliedForce += impulse;
                                // The arrow shows the direction of the averaged impulse at unit
                                // length; the text below gives its size.
                                Vector3 norm = constraint.NetImpulseApplied;
                                norm.Normalize();
                                MyRenderProxy.DebugDrawArrow3D(pivotA, pivotA + norm, Color.DarkViolet, Color.DarkViolet, false);
                                MyRenderProxy.DebugDrawLine3D(rigidBodyMatrix.Translation, pivotA, Color.Blue, Color.Red, false);
                                MyRenderProxy.DebugDrawText3D(pivotA, "Impulse: " + constraint.NetImpulseApplied.Length(), Color.DarkGoldenrod, 0.5f, false);
                            }
                        }
                    }
                    // Worker steps per second from the last completed window.
                    MyRenderProxy.DebugDrawText2D(new Vector2(0, 20), "FrameCnt/S: " + m_lastFrameCntPerSec, Color.Wheat, 1);
                }
            }
        }
    }

    /// <summary>
    /// An add request for a pair of entities. RequestType is fixed to Add, which
    /// UpdateEntitiesQueue relies on when it casts.
    /// </summary>
    public struct MySIEntityPairRequest : IMySIEntityRequest
    {
        public MyRequestType RequestType 
        {
            get
            {
                return MyRequestType.Add;
            }
        }
        public MySIEntityData Entity1;
        public MySIEntityData Entity2;
        /// <summary>
        /// Only its translation is used, as the pivot of the constraint between the pair.
        /// </summary>
        public Matrix WorldPivotTrans;
        public Matrix LocalPivotTrans2;
    }

    /// <summary>
    /// RequestType is fixed to Remove. ParentSIComponent selects the job the body leaves, and
    /// SiEntityId also yields the anchor key.
    /// </summary>
    public struct MySIEntityRemoveRequest : IMySIEntityRequest
    {
        public MyRequestType RequestType
        {
            get
            {
                return MyRequestType.Remove;
            }
        }
        public BlockId SiEntityId;
        public MyGridSIComponent ParentSIComponent;
    }
}
