/*
 * Lets players carry or drag physical entities and keeps the server and all clients in step
 * through networked events. Local input handlers send requests (start, stop, rotate, change
 * distance) to the server. The server checks that the sender matches the player, applies the
 * change, and broadcasts it, while each peer keeps per-player state in m_manipulationData. Carried
 * entities have their physics deactivated and are placed every fixed update at the head matrix
 * times a stored head-space matrix. Dragged entities are tied by a malleable rope constraint to a
 * kinematic MyCharacterDragPhysicsBody that follows the character. Mass, radius and collision
 * checks decide when pickup and dropping are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObjectBuilders.GameSystems;
using Havok;
using Medieval.Definitions.Session;
using Medieval.Entities.Components.Mechanical;
using Medieval.GameSystems.Building;
using Sandbox;
using Sandbox.Definitions.Components.Character;
using Sandbox.Engine.Physics;
using Sandbox.Engine.Utils;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Entities.Gravity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Game.ModAPI;
using VRage.GUI.Crosshair;
using VRage.Input;
using VRage.Input.Input;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Network;
using VRage.Scene;
using VRage.Serialization;
using VRage.Session;
using VRageMath;
using VRageRender;
using VRageRender.Messages;
using Color = VRageMath.Color;
using MyStringHash = VRage.Utils.MyStringHash;
using System.Diagnostics.CodeAnalysis;

namespace Medieval.GameSystems {
    /// <summary>
    /// A session component that lets players carry and drag physical entities, synchronized between the server and the clients.
    /// </summary>
    [StaticEventOwner]
    [UpdateBefore(typeof(MyPhysicsUpdateProxy))]
    [MySessionComponent(typeof(MyObjectBuilder_ManipulationComponent))]
    public partial class MyManipulationComponent : MySessionComponent, IMyCrosshairStateInfo {
        /// <summary>
        /// A struct describing a manipulated entity
        /// </summary>
        private partial struct ManipulationInfo {
            /// <summary>
            /// The entity to be manipulated
            /// </summary>
            [NoSerialize]
            public MyEntity Entity;
            /// <summary>
            /// EntityId of the manipulated entity
            /// </summary>
            public EntityId EntityId;
            /// <summary>
            /// Manipulation matrix of the entity
            /// </summary>
            public MatrixD ManipulationMatrix;
            /// <summary>
            /// Grab point
            /// </summary>
            public Vector3 HoldPoint;
            /// <summary>
            /// Whether or not this object is held
            /// </summary>
            public bool Holding;

            /// <param name="entityId">EntityId of the manipulated entity</param>
            /// <param name="manipulationMatrix">Manipulation matrix of the entity</param>
            /// <param name="holdPoint">Grab point</param>
            /// <param name="holding">Whether or not this object is held</param>
            public ManipulationInfo(ulong entityId, in MatrixD manipulationMatrix, Vector3 holdPoint, bool holding) {
                // Built from a bare id, so the entity reference starts null;
                // StartManipulationInternal_Implementation and UpdateManipulationInfos later look
                // it up in the scene by EntityId.
                Entity = null;
                EntityId = (EntityId)entityId;
                ManipulationMatrix = manipulationMatrix;
                HoldPoint = holdPoint;
                Holding = holding;
            }

            /// <param name="entity">The entity to be manipulated</param>
            /// <param name="manipulationMatrix">Manipulation matrix of the entity</param>
            /// <param name="holdPoint">Grab point</param>
            /// <param name="holding">Whether or not this object is held</param>
            public ManipulationInfo(MyEntity entity, in MatrixD manipulationMatrix, Vector3 holdPoint, bool holding) {
                Entity = entity;
                // The id is read from the entity itself, so the serialized EntityId always matches
                // the reference, which is not serialized.
                EntityId = entity.Id;
                ManipulationMatrix = manipulationMatrix;
                HoldPoint = holdPoint;
                Holding = holding;
            }
        }

        /// <summary>
        /// A helper class containing the list of manipulated objects + ropes, including the manipulaton physics body.
        /// </summary>
        private class ManipulationData {
            /// <summary>
            /// Objects[0] is treated as the main object by the drag body's Update; for a
            /// single-entity drag it is the only entry.
            /// </summary>
            public readonly List<ManipulationInfo> Objects;
            public readonly List<MyRopeConstraint> Ropes;
            /// <summary>
            /// Index-parallel with Ropes: AddRopes appends to both lists together, and Update and
            /// Clear walk them by the same index, so neither list may be changed on its own.
            /// </summary>
            private readonly List<uint> m_ropeRenders;
            /// <summary>
            /// Set only for drag manipulation, by StartManipulatingEntity; it stays null while
            /// entities are carried.
            /// </summary>
            public MyCharacterDragPhysicsBody DragBody;

            /// <param name="infos">The list that this object will own. This list is not being copied.</param>
            public ManipulationData(List<ManipulationInfo> infos) {
                // When this object is created in StartManipulationInternal_Implementation, the
                // received list becomes Objects itself, so the later removals and writes on that
                // list also change Objects.
                Objects = infos;
                Ropes = new List<MyRopeConstraint>();
                m_ropeRenders = new List<uint>();
            }

            public ManipulationData() {
                Objects = new List<ManipulationInfo>();
                Ropes = new List<MyRopeConstraint>();
                m_ropeRenders = new List<uint>();
            }

            /// <summary>
            /// Runs every fixed update for each manipulating player. Ropes and their renders are
            /// matched by position, which is why the shared index is advanced once per rope.
            /// </summary>
            public void Update() {
                int index = 0;
                foreach(var item in Ropes) {
                    var r = m_ropeRenders[index++];
                    // A rope stretched past its definition's MaximumLength gets a red highlight
                    // with thickness 4. Otherwise -1 is passed, the same thickness
                    // SetManipulationHighlight uses when no colour is given.
                    if(item.CurrentLength > item.Definition.MaximumLength) {
                        MyRenderProxy.UpdateModelHighlight(r, null, null, Color.Red, 4);
                    }
                    else {
                        MyRenderProxy.UpdateModelHighlight(r, null, null, Color.Red, -1);
                    }

                    // Moves the rope render to the rope's current endpoints after the highlight
                    // has been chosen.
                    item.UpdateRender(r);
                }
            }

            /// <summary>
            /// Called with the ropes gathered from the held group, or one at a time for ropes
            /// resolved from network ids. The set prevents duplicates only within a single call.
            /// </summary>
            public void AddRopes(HashSet<MyRopeConstraint> ropes) {
                foreach(var rope in ropes) {
                    // Each end's attachment point is taken as seen from the other end, so the
                    // render spans the two actual anchor points.
                    var ropeRender = rope.Definition.CreateRender(rope.Left.GetAttachmentPositionWorld(rope.Right), rope.Right.GetAttachmentPositionWorld(rope.Left));
                    MyRenderProxy.UpdateRenderEntity(ropeRender, null, null, 0.5f);
                    m_ropeRenders.Add(ropeRender);
                    Ropes.Add(rope);
                }
            }

            /// <summary>
            /// Stops the drag body before the lists are cleared, so its constraint, rope line and
            /// entity event handlers are released first.
            /// </summary>
            public void Clear() {
                if(DragBody != null) {
                    DragBody.StopDraggingImmediate(null);
                    DragBody = null;
                }
                // Render ids are removed while the index-parallel list still holds them. Clearing
                // first would lose the ids and leave the render objects behind.
                for(int i = 0; i < Ropes.Count; i++) {
                    MyRenderProxy.RemoveRenderObject(m_ropeRenders[i]);
                }
                
                Objects.Clear();
                m_ropeRenders.Clear();
                Ropes.Clear();
            }
        }

        /// <summary>
        /// Represents a dampening physics body for manipulation.
        /// </summary>
        public class MyCharacterDragPhysicsBody : Sandbox.Engine.Physics.MyPhysicsBody {
            /// <summary>
            /// Owning component; used to read the player's ManipulationData and to send synced stop
            /// requests.
            /// </summary>
            private MyManipulationComponent m_parent;
            private MyPlayer.PlayerId m_playerId;
            /// <summary>
            /// Rope constraint whose LinearLimit is the distance at grab time; it is wrapped by
            /// m_malleableData and disposed in StopDraggingImmediate.
            /// </summary>
            private HkRopeConstraintData m_ropeData;
            /// <summary>
            /// Wraps the rope data; Update rescales its Strength every tick from the break
            /// indicator and the object's speed toward the character.
            /// </summary>
            private HkMalleableConstraintData m_malleableData;
            private HkConstraint m_constraint;
            private MyEntity m_draggedEntity;
            /// <summary>
            /// Line render for the rope; null before CreateDragConstraintData and after
            /// StopDraggingImmediate.
            /// </summary>
            private uint? m_ropeObjectId;
            /// <summary>
            /// Clamped to 0..1 in Update. Reaching 1 makes the server stop the player's
            /// manipulation in UpdateBeforeSimulation.
            /// </summary>
            private float m_breakIndicator;
            private MyManipulationComponentDefinition m_definition;

            /// <summary>
            /// The dragged grid.
            /// </summary>
            public MyEntity DraggedEntity {
                get {
                    return m_draggedEntity;
                }
            }

            /// <summary>
            /// The dragging constraint.
            /// </summary>
            public HkConstraint DragConstraint {
                get {
                    return m_constraint;
                }
            }

            /// <summary>
            /// A value between zero and one, one means max strength of the rope and zero means you can not break it.
            /// </summary>
            public float BreakIndicator {
                get {
                    return m_breakIndicator;
                }
            }

            /// <param name="parent">The parent component that owns this.</param>
            /// <param name="entity">Entity that this will be attached to.</param>
            /// <param name="flags">Physics body flags, see: <see cref="VRage.Components.Physics.RigidBodyFlag"/></param>
            public MyCharacterDragPhysicsBody(MyManipulationComponent parent, MyEntity entity, RigidBodyFlag flags) : base(entity, flags) {
                // The definition is captured once here, so all drag limits stay fixed for this
                // body's lifetime.
                m_parent = parent;
                m_definition = parent.Definition;
            }

            /// <summary>
            /// Left empty, so world position changes and motion callbacks do not move this body;
            /// Update places it explicitly instead.
            /// </summary>
            public override void OnWorldPositionChanged(object source) { }

            public override void OnMotion(HkRigidBody rbo, float step, bool fromParent) { }

            /// <summary>
            /// Runs once per fixed update from UpdateBeforeSimulation for each player with a drag
            /// body. It returns early when the character has no enabled physics or no controlling
            /// player. While the constraint is in the world, it recomputes the break indicator and
            /// the constraint strength, then moves this kinematic body to the character's position.
            /// </summary>
            public void Update() {
                if (Entity?.Physics?.Enabled != true)
                    return;

                bool hasController = MyPlayers.Static.GetControllingPlayer(Entity) != null;
                //no player is controlling the character, deactivate self.
                if (!hasController)
                    return;

                // Before the constraint is created or after it leaves the world, only the
                // repositioning below runs.
                if (m_constraint != null && m_constraint.InWorld) {
                    // A missing or empty entry counts as a broken link; see the else branch below.
                    if (m_parent.m_manipulationData.TryGetValue(m_playerId, out var data) && data.Objects.Count > 0) {
                        var main = data.Objects[0];
                        var entity = main.Entity;

                        //compute hold point position
                        var holdPointPos = Vector3D.Transform(main.HoldPoint, entity.PositionComp.WorldMatrix);
                        //localized position to head, this will later give us an info regarding where the object should be pushed to.
                        var localizedPos = (holdPointPos - entity.PositionComp.WorldMatrix.Translation) / entity.PositionComp.WorldMatrix.Scale + entity.PositionComp.WorldMatrix.Translation;
                        // Vector3D.Up transformed as a point gives the spot one unit along the
                        // character's up axis from its origin. This is the near end of the rope
                        // and the point the object is pulled toward.
                        var upPos = Vector3D.Transform(Vector3D.Up, Entity.PositionComp.WorldMatrix);
                        // The unit direction from the scaled hold point toward the character's
                        // rope end, used to measure how fast the object already moves toward the
                        // character.
                        var localizedUp = (Vector3)(upPos - localizedPos);
                        localizedUp.Normalize();
                        // Positive when the object moves toward the character, negative when it
                        // moves away.
                        var dotProductResult = Vector3.Dot(localizedUp, entity.Physics.LinearVelocity);
                        // Example: with MaximumDragVelocity 5, an object approaching at 3 gives
                        // (5-3)/5 = 0.4, and one approaching at 5 or faster gives 0. One moving
                        // away at 2 gives 7/5 = 1.4, since the value is not capped at 1.
                        var velocityScale = Math.Max(0, m_definition.MaximumDragVelocity - dotProductResult) / m_definition.MaximumDragVelocity;

                        Vector3 impulseApplied = Vector3.Zero;
                        // The impulse the solver applied through the constraint in the last step;
                        // it measures how hard the rope is pulling.
                        m_constraint.GetImpulseApplied(ref impulseApplied);
                        float impulseAppliedLength = impulseApplied.Length();
                        // The rope's current length, measured the same way the line render is
                        // drawn (scaled hold point to the character's rope end).
                        var currentLength = (float)(localizedPos - upPos).Length();
                        // Takes the larger of the stretch ratio and the load ratio. Example:
                        // LinearLimit 2, current length 3, MaximumDragLength 4 gives 0.25; impulse
                        // 10 with MaximumDragAcceleration 20 gives 0.5; the indicator is 0.5.
                        m_breakIndicator = Math.Max((currentLength - m_ropeData.LinearLimit) / m_definition.MaximumDragLength, impulseAppliedLength / m_definition.MaximumDragAcceleration);
                        m_breakIndicator = MathHelper.Clamp(m_breakIndicator, 0, 1);

                        // Strength grows with stretch or load and fades as the object already
                        // approaches the character. Example: multiplier 10, indicator 0.5,
                        // velocity scale 0.4 gives 2.
                        m_malleableData.Strength = m_definition.DragStrengthMultiplier * m_breakIndicator * velocityScale;

                        if(m_ropeObjectId.HasValue) {
                            var colorBrak = Color.Yellow;
                            // Yellow is used only when no rope data exists; otherwise the colour
                            // moves from green at indicator 0 to red at 1.
                            if(m_ropeData != null)
                                colorBrak = Color.Lerp(Color.Green, Color.Red, m_breakIndicator);

                            // Alpha is forced to 0 for the highlight, as SetManipulationHighlight
                            // also does.
                            colorBrak.A = 0;
                            if(VRage.Utils.MyDebugDrawSettings.ENABLE_DEBUG_DRAW) {
                                MyRenderProxy.DebugDrawText3D(entity.PositionComp.GetPosition(), m_breakIndicator.ToString(), Color.Red, 1f, false);
                            }

                            // Stretches the rope render between the scaled hold point and the
                            // character's rope end.
                            MyRenderProxy.UpdateLineBasedObject(m_ropeObjectId.Value, localizedPos, upPos, LineObjectUvLayout.Stretch);
                            MyRenderProxy.UpdateModelHighlight(m_ropeObjectId.Value, null, null, colorBrak, 5, 0, -1);
                        }

                        if(m_ropeData != null) {
                            m_ropeData.Update(m_constraint);
                        }
                    }
                    else {
                        // With no drag data left, the indicator is forced to 1 so the server stops
                        // the manipulation on the next check. Returning here also skips
                        // repositioning this body.
                        m_breakIndicator = 1;
                        return;
                    }
                }

                // Re-enables this body if it was deactivated while the character's physics is
                // still running.
                if ((!Enabled) && Entity.Physics.Enabled) {
                    Activate();
                }

                // Every tick the body is placed at the character's position, converted to physics
                // cluster space, with identity rotation. Because the body is kinematic, this is
                // what drags the constrained object.
                if (Enabled) {
                    var matrix = Matrix.Identity;
                    //set the head position, since this body is meant to follow the head as much as possible.
                    matrix.Translation = MyPhysicsHelper.WorldToCluster(Entity.Physics, Entity.PositionComp.GetPosition());
                    if(RigidBody != null)
                        RigidBody.SetWorldMatrix(matrix);
                    if(RigidBody2 != null)
                        RigidBody2.SetWorldMatrix(matrix);
                }
            }

            /// <summary>
            /// Attempt to create a constraint withthe given entity.
            /// </summary>
            /// <param name="player">The holding player.</param>
            /// <param name="entity">The entity to attach with</param>
            public void CreateDragConstraintData(MyPlayer.PlayerId player, MyEntity entity, Vector3 holdPoint) {
                // Without a physics body there is nothing to constrain, so no state changes.
                var entityPhysicsBody = entity.Physics;

                if(entityPhysicsBody == null) {
                    return;
                }

                // The player id is stored so Update and the synced stop can find this player's
                // ManipulationData.
                m_playerId = player;
                m_draggedEntity = entity;
                m_ropeData = new HkRopeConstraintData();
                // Pivot at the hold point in the dragged entity's body space, and at this small
                // body's origin on the character side.
                m_ropeData.SetInBodySpaceInternal(holdPoint, Vector3.Zero);
                // Base rope strength from the definition; the malleable wrapper's Strength set
                // below is the value Update changes each tick.
                m_ropeData.Strength = m_definition.BaseDragStrength;

                m_malleableData = new HkMalleableConstraintData();
                m_malleableData.SetData(m_ropeData);
                m_malleableData.Strength = m_definition.DragStrengthMultiplier;

                // The hold point is moved to world space so the rope limit can be measured from
                // the character at grab time.
                Vector3D holdPointPos = Vector3D.Transform(holdPoint, entity.Physics.GetWorldMatrix());
                // The rope's allowed length starts as the current distance, so grabbing does not
                // immediately pull the object.
                m_ropeData.LinearLimit = (float)(holdPointPos - Entity.PositionComp.GetPosition()).Length();

                // May lower the malleable strength for a light grid in a heavy constraint group;
                // it has to run before the constraint is built from this data.
                UpdateConstraintStrength(entity, entityPhysicsBody, m_malleableData);

                // Links the dragged entity's rigid body to this body's rigid body through the
                // malleable wrapper.
                m_constraint = new HkConstraint(entityPhysicsBody.RigidBody, RigidBody, m_malleableData);
                AddConstraint(m_constraint);

                m_ropeObjectId = MyRenderProxy.CreateLineBasedObject("Textures\\Miscellaneous\\rope_cm.dds", "Textures\\Miscellaneous\\rope_ng.dds", "Textures\\Miscellaneous\\rope_add.dds");

                // On the server, the entity closing or its physics changing sends a synced stop,
                // so every peer drops the rope. On clients, only the local rope is torn down.
                if(Sync.IsServer) {
                    m_draggedEntity.OnMarkForClose += StopDraggingSynced;
                    m_draggedEntity.OnClosing += StopDraggingSynced;
                    if(m_draggedEntity.Physics != null) {
                        m_draggedEntity.Physics.OnPhysicsChanged += StopDraggingSyncedPhys;
                    }
                }
                else {
                    // StopDraggingImmediate removes the same handler set chosen here, based on
                    // Sync.IsServer, so subscribe and unsubscribe stay paired.
                    m_draggedEntity.OnMarkForClose += StopDraggingImmediate;
                    m_draggedEntity.OnClosing += StopDraggingImmediate;
                    if(m_draggedEntity.Physics != null) {
                        m_draggedEntity.Physics.OnPhysicsChanged += StopDraggingImmediatePhys;
                    }
                }
            }

            /// <summary>
            /// An update function for <see cref="m_malleableData"/> strength.
            /// </summary>
            public void UpdateConstraintStrength(MyEntity entity, MyPhysicsComponentBase entityPhysicsBody, HkMalleableConstraintData mcData) {
                // Only grid entities are adjusted; any other entity keeps the strength it already
                // has.
                if(entity.Components.Contains<MyGridDataComponent>()) {

                    // Also reports whether any grid in the group is static; static groups keep
                    // their strength unchanged.
                    var mass = MyManipulationComponent.CalculateGridGroupMass(entity, out bool hasStaticGrid);
                    if(!hasStaticGrid && entity.GetGroup<MyPhysicsConstraintGroup>() != null) {
                        // Share of this body's mass in the whole non-static group mass.
                        var ratio = MyManipulationComponent.GetRealMass(entityPhysicsBody.RigidBody.Mass) / mass;
                        if(ratio < 0.2f) {
                            // Interpolates from DragStrengthMultiplier at ratio 0 toward the
                            // current strength at ratio 1. Example: multiplier 10, current
                            // strength 2, ratio 0.1 gives 10 + 0.1 × (2 − 10) = 9.2.
                            var scale = m_definition.DragStrengthMultiplier + (ratio) * (mcData.Strength - m_definition.DragStrengthMultiplier);
                            mcData.Strength = scale;
                        }
                    }
                }
            }

            private void StopDraggingSyncedPhys(MyPhysicsComponentBase physicsComponent) {
                StopDraggingSynced(physicsComponent.Entity);
            }

            private void StopDraggingImmediatePhys(MyPhysicsComponentBase physicsComponent) {
                StopDraggingImmediate(physicsComponent.Entity);
            }

            /// <summary>
            /// Goes through the normal server request with NoForce, so the server still applies its
            /// drop check.
            /// </summary>
            private void StopDraggingSynced(MyEntity unused) {
                m_parent.StopManipulationSynced(m_playerId, ForceMode.NoForce);
            }

            /// <summary>
            /// Can be called more than once; the null checks make later calls skip work that is
            /// already done. Close ends this body once everything attached to it has been removed.
            /// </summary>
            public void StopDraggingImmediate(MyEntity unused) {
                if(m_ropeObjectId != null) {
                    MyRenderProxy.RemoveRenderObject(m_ropeObjectId.Value);
                    m_ropeObjectId = null;
                }

                // The constraint is removed from this body before it and its rope data are
                // disposed.
                if(m_constraint != null) {
                    RemoveConstraint(m_constraint);
                    m_constraint.Dispose();
                    m_ropeData.Dispose();
                    m_constraint = null;
                    m_ropeData = null;
                }

                // Unsubscribes the same handler set that CreateDragConstraintData subscribed on
                // this peer.
                if(m_draggedEntity != null && Sync.IsServer) {
                    m_draggedEntity.OnMarkForClose -= StopDraggingSynced;
                    m_draggedEntity.OnClosing -= StopDraggingSynced;
                    if(m_draggedEntity.Physics != null) {
                        m_draggedEntity.Physics.OnPhysicsChanged -= StopDraggingSyncedPhys;
                    }
                }
                else if(m_draggedEntity != null) {
                    m_draggedEntity.OnMarkForClose -= StopDraggingImmediate;
                    m_draggedEntity.OnClosing -= StopDraggingImmediate;
                    if(m_draggedEntity.Physics != null) {
                        m_draggedEntity.Physics.OnPhysicsChanged -= StopDraggingImmediatePhys;
                    }
                }

                m_draggedEntity = null;
                Close();
            }
        }

        /// <summary>
        /// Per-player manipulation state; having an entry is what IsManipulating tests. Entries are
        /// added when a start is processed and removed in StopManipulationInternal.
        /// </summary>
        private readonly Dictionary<MyPlayer.PlayerId, ManipulationData> m_manipulationData = new Dictionary<MyPlayer.PlayerId, ManipulationData>(MyPlayer.PlayerId.Comparer);
        /// <summary>
        /// Players whose manipulation must end, collected during the update loop. They are stopped
        /// after the loop, because stopping removes dictionary entries and the dictionary cannot
        /// change while it is being enumerated.
        /// </summary>
        private readonly HashSet<MyPlayer.PlayerId> m_toRemove = new HashSet<MyPlayer.PlayerId>(MyPlayer.PlayerId.Comparer);

        /// <summary>
        /// Holds the default definition until LoadDefinition replaces it.
        /// </summary>
        public MyManipulationComponentDefinition Definition {
            get; private set;
        } = MyManipulationComponentDefinition.Default;

        /// <summary>
        /// Tool-layer input context; OnToolbarSelectedSlotChanged pushes it when no toolbar item is
        /// active, so the primary and secondary tool actions reach this component.
        /// </summary>
        public MyInputContext InputContext { get; } = new MyInputContext("Manipulation Tool") {
            Layer = MyInputContextLayer.LayerTools
        };

        public delegate void EntityManipulatedDelegate(MyEntity entity, bool isHeld);

        /// <summary>
        /// Raised from StartManipulatingEntity and from SetManipulated with whether the entity is
        /// now held.
        /// </summary>
        public static event EntityManipulatedDelegate OnEntityManipulated = null;

        /// <summary>
        /// Kept from Deserialize until the first fixed update, then applied by InitFromOb and
        /// cleared.
        /// </summary>
        private MyObjectBuilder_ManipulationComponent m_savedOB;
        /// <summary>
        /// Set when the session is ready; until then StartManipulationInternal_Implementation
        /// rejects incoming starts.
        /// </summary>
        private static MyManipulationComponent m_static = null;
        private bool m_canHoldIcon;
        private bool m_canPullIcon;
        private bool m_canDropLocal;
        /// <summary>
        /// Shared, static ray-hit buffer, cleared before every cast in GetTargetEntity.
        /// </summary>
        private static readonly List<MyPhysicsSandbox.HitInfo> m_tmpHits = new List<MyPhysicsSandbox.HitInfo>();
        /// <summary>
        /// The latest distance change from input, already scaled by speed and step size.
        /// </summary>
        private double m_manipulationDistDelta;
        //used with the addition of rotating the manipulated object
        private MatrixD m_rotationInput = MatrixD.Identity;

        /// <summary>
        /// Returns whether or not a player is manipulating an object
        /// </summary>
        /// <param name="player">The player to test</param>
        public bool IsManipulating(MyPlayer.PlayerId player) {
            // The local player's state counts too, so this is true for carrying and dragging
            // alike.
            return m_manipulationData.ContainsKey(player);
        }

        protected override void LoadDefinition(MySessionComponentDefinition definition) {
            base.LoadDefinition(definition);
            // A definition of any other type makes this cast throw.
            Definition = (MyManipulationComponentDefinition)definition;
        }

        protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder) {
            // The "as" cast gives null for another builder type, and then InitFromOb never runs.
            base.Deserialize(objectBuilder);

            //we can't initialize the component quite yet, as the clipboard may not statically be set up yet, and the grids may not be ready yet (THAT'S VERY BAD).
            m_savedOB = objectBuilder as MyObjectBuilder_ManipulationComponent;
        }

        protected override void OnSessionReady() {
            base.OnSessionReady();

            // Published here so network events arriving earlier are rejected instead of using a
            // half-ready component.
            m_static = this;

            SetupInput();
        }

        protected override void OnLoad() {
            base.OnLoad();

            // Toolbar slot handlers move to whichever toolbar becomes current.
            MyLocalToolbar.CurrentToolbarChanged += ToolbarComponent_CurrentToolbarChanged;
        }

        protected override void OnUnload() {
            // Clears the per-player state on unload; nothing is sent over the network.
            m_static = null;
            m_manipulationData.Clear();
            // Passing the current toolbar as the old one unsubscribes its slot handlers before the
            // change handler itself is removed.
            ToolbarComponent_CurrentToolbarChanged(MyLocalToolbar.Current, null);
            MyLocalToolbar.CurrentToolbarChanged -= ToolbarComponent_CurrentToolbarChanged;

            base.OnUnload();
        }

        private void ToolbarComponent_CurrentToolbarChanged(MyToolbar last, MyToolbar current) {
            // Moves the slot handlers from the old toolbar to the new one; either side may be
            // null.
            if(last != null) {
                last.ItemActivated -= OnToolbarSelectedSlotChanged;
                last.ItemDeactivated -= OnToolbarSelectedSlotChanged;
            }
            if(current != null) {
                current.ItemActivated += OnToolbarSelectedSlotChanged;
                current.ItemDeactivated += OnToolbarSelectedSlotChanged;
            }
        }

        private void OnToolbarSelectedSlotChanged(MyToolbar myToolbar, MyToolbar.IndexArgs indexArgs) {
            // The controlled entity's targeting component drives the crosshair icons through
            // OnTargetEntityChanged.
            MyEntity e = MySession.Static.ControlledEntity;
            MyTargetingComponentBase targetingComponentBase = null;

            if(e != null)
                targetingComponentBase = e.Components.Get<MyTargetingComponentBase>();
            
            // A null toolbar is what UpdateBeforeSimulation passes. With no active item and no
            // active grid placer, the manipulation input and target tracking turn on.
            if(myToolbar == null || myToolbar.GetActiveItems<MyToolbarItem>().Any() == false) {
                var gridPlacer = MySession.Static.Components.Get<MyGridPlacer>();
                if(gridPlacer != null && gridPlacer.IsActive)
                    return;

                // Makes this component's actions receive input ahead of lower layers.
                InputContext.Push();

                if(targetingComponentBase != null)
                    targetingComponentBase.EntityChanged += OnTargetEntityChanged;
            }
            else {
                // An active toolbar item takes over, so target tracking and the crosshair icons
                // stop.
                if(targetingComponentBase != null)
                    targetingComponentBase.EntityChanged -= OnTargetEntityChanged;

                MyHud.Crosshair.RemoveFromOverlayUpdate(this);
            }
        }

        private void SetupInput() {
            // The primary action carries (press to grab, release to drop); the secondary action
            // drags with a rope (release toggles).
            InputContext.RegisterAction(MyStringHash.GetOrCompute("ToolPrimary"), MyInputStateFlags.AllKeysFlag, ManipulateObject);
            InputContext.RegisterAction(MyStringHash.GetOrCompute("ToolSecondary"), MyInputStateFlags.AllKeysFlag, AttachRopeToObject);
            // Each rotation key maps to one axis and sign; HandleRotation turns it into a per-tick
            // delta.
            InputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_VERTICAL_POSITIVE, MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleRotationEvent(ref evt, MyRotationAxes.Left));
            InputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_VERTICAL_NEGATIVE, MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleRotationEvent(ref evt, MyRotationAxes.Right));
            InputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_HORISONTAL_POSITIVE, MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleRotationEvent(ref evt, MyRotationAxes.Up));
            InputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_HORISONTAL_NEGATIVE, MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleRotationEvent(ref evt, MyRotationAxes.Down));
            InputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_ROLL_POSITIVE, MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleRotationEvent(ref evt, MyRotationAxes.Forward));
            InputContext.RegisterAction(MyControlsGeneral.CUBE_ROTATE_ROLL_NEGATIVE, MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleRotationEvent(ref evt, MyRotationAxes.Backward));
            // The two distance actions share one handler and differ only in the sign of the analog
            // value.
            InputContext.RegisterAction(MyStringHash.GetOrCompute("MoveFurther"), MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleDistanceInput(ref evt, evt.AnalogValue));
            InputContext.RegisterAction(MyStringHash.GetOrCompute("MoveCloser"), MyInputStateFlags.IsPressed, (ref MyInputContext.ActionEvent evt) => HandleDistanceInput(ref evt, -evt.AnalogValue));
        }

        private void HandleRotationEvent(ref MyInputContext.ActionEvent action, MyRotationAxes axis) {
            // Leaving the event uncaptured when nothing is manipulated lets other contexts use the
            // same keys.
            if(!HandleRotation(axis))
                action.Captured = false;
        }

        private bool HandleRotation(MyRotationAxes axis) {
            // Only the local human player rotates through input.
            if(MySession.Static.LocalHumanPlayer == null)
                return false;

            if(!m_manipulationData.TryGetValue(MySession.Static.LocalHumanPlayer.Id, out ManipulationData data))
                return false;

            //compute the rotation matrix
            MatrixD yawMatrix = MatrixD.Identity;
            // Only one of the three matrices differs from identity per call, because each event
            // carries a single axis.
            MatrixD pitchMatrix = MatrixD.Identity;
            MatrixD rollMatrix = MatrixD.Identity;
            // Per-tick angle. Example: RotationSpeed 1.5 rad/s at a 1/60 s step gives 0.025 rad.
            float amountRad = Definition.RotationSpeed * Simulation.StepSize;
            switch(axis) {
                case MyRotationAxes.Left:
                    yawMatrix = MatrixD.CreateRotationY(amountRad);
                    break;
                case MyRotationAxes.Right:
                    yawMatrix = MatrixD.CreateRotationY(-amountRad);
                    break;
                case MyRotationAxes.Up:
                    pitchMatrix = MatrixD.CreateRotationX(amountRad);
                    break;
                case MyRotationAxes.Down:
                    pitchMatrix = MatrixD.CreateRotationX(-amountRad);
                    break;
                case MyRotationAxes.Forward:
                    rollMatrix = MatrixD.CreateRotationZ(amountRad);
                    break;
                case MyRotationAxes.Backward:
                    rollMatrix = MatrixD.CreateRotationZ(-amountRad);
                    break;
            }

            // Roll, then pitch, then yaw; with one non-identity factor, the order only matters for
            // readability.
            m_rotationInput = rollMatrix * pitchMatrix * yawMatrix;
            // An axis outside the switch leaves identity, so nothing is applied or sent.
            if(m_rotationInput == MatrixD.Identity)
                return false;

            // Applied locally at once for responsiveness. The rotation flag is always true here,
            // since the identity case already returned.
            CalculateRotationAndDistanceInfos(data.Objects, m_manipulationDistDelta, m_rotationInput, false, m_rotationInput != MatrixD.Identity, Sync.MyId);
            // Zero distance is sent, so receivers apply only the rotation.
            SendRotationAndDistanceData(m_rotationInput, 0);
            return true;
        }

        private void AttachRopeToObject(ref MyInputContext.ActionEvent action) {
            // Input is ignored while paused or while any screen other than gameplay has focus.
            if(MySandboxGame.IsPaused)
                return;

            //don't handle input if a screen is open
            if(!(MyScreenManager.GetScreenWithFocus() is MyGuiScreenGamePlay))
                return;

            MyEntity character = MySession.Static.LocalCharacter;
            if(MySession.Static.LocalHumanPlayer == null) {
                //if the local player isn't set when this code is executed, then something is wrong.
                MyLog.Default.Error("Local player was not set and yet he tried to attach rope!!");
                return;
            }
            // Head matrix for distance limits; the ray itself starts at the active camera.
            MyPlayer.PlayerId localIdentityId = MySession.Static.LocalHumanPlayer.Id;
            MatrixD headMatrix = MyCameraHeadHelper.GetLocalCharacterHeadMatrix();

            //release rope
            if(action.Flags.HasFlag(MyInputStateFlags.ButtonRelease)) {
                // Acts only on release, so each release toggles between starting and stopping a
                // drag.
                if(IsManipulating(localIdentityId)) {
                    // Stopping waits until CanDropEntity allowed it in the last update.
                    if(m_canDropLocal) {
                        //the player has manipulated something already, so we send a release request
                        StopManipulationSynced();
                    }
                }
                else {
                    // Aims with the active camera so third-person views still target what the
                    // crosshair shows.
                    Vector3D hitPosition;
                    MatrixD worldMatrix = MySector.ActiveCamera.GetWorldMatrix();
                    MyEntity entityToManipulate = GetTargetEntity(character, ref headMatrix, ref worldMatrix, out hitPosition);

                    if(entityToManipulate != null && !entityToManipulate.MarkedForClose && entityToManipulate.PositionComp != null) {
                        // The hit point is converted into the entity's local space, so it stays on
                        // the same spot while the entity moves.
                        Vector3 holdPoint = (Vector3)Vector3D.Transform(hitPosition, entityToManipulate.PositionComp.WorldMatrixNormalizedInv);
                        // False here means drag rules, which skip the mass and radius limits of
                        // carrying.
                        if(CanPickupEntity(entityToManipulate, false)) {
                            StartManipulationSynced(entityToManipulate, holdPoint, false);
                        }
                    }
                }
            }
        }

        private void ManipulateObject(ref MyInputContext.ActionEvent action) {
            if(MySandboxGame.IsPaused)
                return;

            //don't handle input if a screen is open
            if(!(MyScreenManager.GetScreenWithFocus() is MyGuiScreenGamePlay))
                return;
            
            MyEntity character = MySession.Static.LocalCharacter;
            if(character == null || MySession.Static.LocalHumanPlayer == null) {
                //if the local player isn't set when this code is executed, then something is wrong.
                return;
            }
            MyPlayer.PlayerId localIdentityId = MySession.Static.LocalHumanPlayer.Id;
            MatrixD headMatrix = MyCameraHeadHelper.GetLocalCharacterHeadMatrix();

            //grab pressed, check if we can grab.
            if(action.Flags.HasFlag(MyInputStateFlags.ButtonPress)) {
                Vector3D hitPosition;
                MatrixD worldMatrix = MySector.ActiveCamera.GetWorldMatrix();
                MyEntity entityToManipulate = GetTargetEntity(character, ref headMatrix, ref worldMatrix, out hitPosition);
                if(entityToManipulate != null) {
                    // Same local-space conversion as in AttachRopeToObject.
                    Vector3 holdPoint = (Vector3)Vector3D.Transform(hitPosition, entityToManipulate.PositionComp.WorldMatrixNormalizedInv);
                    // Carrying applies the mass and bounding-radius limits before the server
                    // request is sent; the server checks again.
                    if(CanPickupEntity(entityToManipulate, true)) {
                        StartManipulationSynced(entityToManipulate, holdPoint, true);
                        return;
                    }
                }
            }
            else if(action.Flags.HasFlag(MyInputStateFlags.ButtonRelease) && IsManipulating(localIdentityId) && m_canDropLocal) {//drop released
                StopManipulationSynced();
            }
        }

        private void HandleDistanceInput(ref MyInputContext.ActionEvent action, float value) {
            if(MySession.Static.LocalHumanPlayer == null) {
                action.Captured = false;
                return;
            }

            if(!m_manipulationData.TryGetValue(MySession.Static.LocalHumanPlayer.Id, out ManipulationData data)) {
                action.Captured = false;
                return;
            }

            // Example: analog value 1 and DistanceAdjustSpeed 2 at a 1/60 s step give about 0.033
            // per tick.
            m_manipulationDistDelta = value * Definition.DistanceAdjustSpeed * Simulation.StepSize;
            // A zero delta returns with the input still captured, because a manipulation is
            // active.
            if(m_manipulationDistDelta == 0)
                return;

            // The rotation flag is false, so the stored rotation matrix passed here is not
            // applied.
            CalculateRotationAndDistanceInfos(data.Objects, m_manipulationDistDelta, m_rotationInput, true, false, Sync.MyId);
            //sync to all clients
            SendRotationAndDistanceData(MatrixD.Identity, m_manipulationDistDelta);
        }

        protected override MyObjectBuilder_SessionComponent Serialize() {
            // Writes every player's objects, so manipulation survives save and load and InitFromOb
            // can restore it.
            var ob = base.Serialize() as MyObjectBuilder_ManipulationComponent;
            //save the manipulation infos.
            //before we make this OB, the manipulation data should be empty, as we keep the references only on the server
            ob.PlayerManipulationInfos = new List<MyObjectBuilder_ManipulationComponent.PlayerManipulationInfo>();
            // Only ids and plain values are written, never entity references.
            foreach(var info in m_manipulationData) {
                var playerInfo = new MyObjectBuilder_ManipulationComponent.PlayerManipulationInfo();
                playerInfo.SteamId = info.Key.SteamId;
                playerInfo.SerialId = info.Key.SerialId;
                playerInfo.ManipulationInfos = new List<MyObjectBuilder_ManipulationComponent.ManipulationInfo>();
                foreach(var item in info.Value.Objects) {
                    MyObjectBuilder_ManipulationComponent.ManipulationInfo infoBuilder;
                    infoBuilder = new MyObjectBuilder_ManipulationComponent.ManipulationInfo();
                    infoBuilder.EntityId = item.EntityId.Value;
                    // Forward, Up and Translation are enough to rebuild the head-space matrix on
                    // load.
                    infoBuilder.Forward = item.ManipulationMatrix.Forward;
                    infoBuilder.Up = item.ManipulationMatrix.Up;
                    infoBuilder.Translation = item.ManipulationMatrix.Translation;
                    infoBuilder.HoldPoint = item.HoldPoint;
                    infoBuilder.Holding = item.Holding;
                    playerInfo.ManipulationInfos.Add(infoBuilder);
                }
                ob.PlayerManipulationInfos.Add(playerInfo);
            }

            return ob;
        }

        private void InitFromOb() {
            // Builders without a player list restore nothing.
            if(m_savedOB.PlayerManipulationInfos == null)
                return;

            foreach(var playerInfo in m_savedOB.PlayerManipulationInfos) {
                // Players not present in this session are skipped, and their saved objects are
                // dropped.
                var playerId = new MyPlayer.PlayerId(playerInfo.SteamId, playerInfo.SerialId);
                if(MyPlayers.Static.GetPlayer(playerId) == null)
                    continue;

                // Pooled scratch list for the converted infos.
                var pooledInfos = PoolManager.Get<List<ManipulationInfo>>();
                for(int i = 0; i < playerInfo.ManipulationInfos.Count; i++) {
                    var info = playerInfo.ManipulationInfos[i];
                    pooledInfos.Add(new ManipulationInfo(in info));
                }

                // Called directly, not over the network. A new list is passed because
                // ManipulationData keeps the list it receives, and the pooled one goes back to the
                // pool right after.
                StartManipulationInternal_Implementation(playerId, new List<ManipulationInfo>(pooledInfos), playerInfo.Ropes);
                PoolManager.Return(ref pooledInfos);
            }

            // Cleared so the restore runs only once.
            m_savedOB = null;
        }

        /// <summary>
        /// Fixed update that the class orders before the physics update proxy, so positions and
        /// constraint strengths set here apply in the coming physics step.
        /// </summary>
        [FixedUpdate(true, -1)]
        private void UpdateBeforeSimulation() {
            // Saved state is restored here instead of in Deserialize, so entities and players
            // exist by then.
            if(m_savedOB != null)
                InitFromOb();

            // Cleared at the start too, so removals queued in an earlier frame are never acted on
            // twice.
            m_toRemove.Clear();
            // If the input context fell off the stack and nothing else holds the tools layer, it
            // is handled as if no toolbar item were active, so the context is pushed again.
            if(!InputContext.InStack && MyGameInput.Static.FocusManager.Peek(MyInputContextLayer.LayerTools) == null) {
                OnToolbarSelectedSlotChanged(null, default(MyToolbar.IndexArgs));
            }

            // For each manipulating player, stale or dead players are queued for removal, and live
            // ones have their objects moved and ropes refreshed.
            foreach(var kv in m_manipulationData) {
                var identity = MyPlayers.Static.GetPlayer(kv.Key);
                // Only the server queues removals; clients keep their state until the server's
                // stop broadcast arrives.
                if(identity == null || identity.Identity == null) {
                    if(Sync.IsServer)
                        m_toRemove.Add(kv.Key);

                    continue;
                }

                var controlledEnt = identity.Identity.ControlledEntity;
                // A controlled entity that is missing or closing ends the manipulation.
                if(controlledEnt == null || controlledEnt.Closed || controlledEnt.MarkedForClose) {
                    if(Sync.IsServer)
                        m_toRemove.Add(kv.Key);

                    continue;
                }

                var characterStats = identity.Identity.ControlledEntity.Components.Get<MyEntityStatComponent>();
                // A dead character drops everything.
                if(characterStats != null && characterStats.IsDead()) {
                    if(Sync.IsServer)
                        m_toRemove.Add(kv.Key);
                }
                else {
                    // Places carried objects relative to the head; it can also queue this player
                    // when an object was closed.
                    UpdateManipulationInfos(kv.Key, kv.Value.Objects, controlledEnt);
                    kv.Value.Update();
                    if(kv.Value.DragBody != null) {
                        kv.Value.DragBody.Update();
                        // A fully broken rope ends the manipulation, and only the server decides
                        // this.
                        if(kv.Value.DragBody.BreakIndicator >= 1 && Session.IsServer) {
                            m_toRemove.Add(kv.Key);
                        }
                    }
                }
            }

            // ForceClose closes carried entities when they cannot be dropped; if they can be
            // dropped they are released normally.
            if(Session.IsServer) {
                foreach(var item in m_toRemove) {
                    StopManipulationSynced(item, ForceMode.ForceClose);
                }
            }

            // Cleared again so the set is empty until the next frame.
            m_toRemove.Clear();
            // Refreshes the local player's drop permission and highlight after positions are
            // updated.
            UpdateCanDrop();
        }

        private void UpdateManipulationInfos(MyPlayer.PlayerId playerId, List<ManipulationInfo> infos, MyEntity controlledEnt) {
            //get entity data in a local cache
            bool anigmaticComputed = false;
            // The smallest shrink factor over all carried objects; 1 means no shrinking.
            float holdLimitRatio = 1;
            MatrixD entityMatrix = default;
            // First pass: resolve entities, handle closed ones, and find how far positions must be
            // pulled in.
            for(int i = 0; i < infos.Count; i++) {
                var saved = infos[i];
                //if the entity is somehow null, try to get it again.
                if(saved.Entity == null) {
                    // Only clients look entities up again by id; on the server a null reference is
                    // just skipped.
                    if(Sync.IsServer || !Scene.TryGetEntity(saved.EntityId, out saved.Entity))
                        continue;

                    infos[i] = saved;
                }

                // On the server one closed or removed entity queues the whole player and stops
                // this pass, which also skips placement.
                if(saved.Entity.Closed || !saved.Entity.InScene) {
                    if(!Sync.IsServer)
                        continue;

                    m_toRemove.Add(playerId);
                    break;
                }

                // Dragged entities are moved by physics, not placed here.
                if(!saved.Holding)
                    continue;

                // The head matrix is read lazily, once, and only when at least one object is
                // carried.
                if(!anigmaticComputed) {
                    anigmaticComputed = true;
                    entityMatrix = MyCameraHeadHelper.GetHeadMatrix(controlledEnt);
                }

                // Natural gravity at the head position decides what "looking up" means.
                var gravityVector = MyGravityProviderSystem.CalculateNaturalGravityInPoint(entityMatrix.Translation, true);
                gravityVector.Normalize();
                // Looking up shortens reach. Example: HoldHeightFactor 0.5 and looking straight
                // against gravity give dot 1 and ratio 0.5; looking level or downward gives 1.
                var heightRatio = MathHelper.Lerp(1f, Definition.HoldHeightFactor, Math.Max(0, Vector3.Dot(entityMatrix.Forward, -gravityVector)));
                // Length of the hold point in the entity's local space.
                var holdPointLenght = saved.HoldPoint.Length();
                var maximumHoldDistance = heightRatio * Definition.MaximumHoldDistance;
                // Only hold points beyond the allowed reach shrink the placement.
                if(holdPointLenght > maximumHoldDistance) {
                    // Example: allowed reach 3, hold point length 4, MinimumHoldDistance 1 gives
                    // 3/4 = 0.75. The minimum guards the divisor for very small lengths.
                    holdLimitRatio = Math.Min(holdLimitRatio, maximumHoldDistance / Math.Max(Definition.MinimumHoldDistance, holdPointLenght));
                }
            }

            // Second pass: place every live object from its head-space matrix.
            if(anigmaticComputed) {
                for(int i = 0; i < infos.Count; i++) {
                    var saved = infos[i];
                    if(saved.Entity == null || saved.Entity.Closed || !saved.Entity.InScene)
                        continue;
                    // The head's rotation only; the head position is added back after scaling.
                    var headMatrix = entityMatrix;
                    headMatrix.Translation = Vector3D.Zero;
                    var resultMatrix = MatrixD.Multiply(saved.ManipulationMatrix, headMatrix);
                    // Pulls every object toward the head by the same ratio, so a group keeps its
                    // shape.
                    resultMatrix.Translation = resultMatrix.Translation * holdLimitRatio + entityMatrix.Translation;
                    var scale = saved.Entity.PositionComp.WorldMatrix.Scale;
                    // The stored matrices are normalized, so the entity's own scale is reapplied
                    // to avoid shrinking it to unit scale.
                    saved.Entity.PositionComp.SetWorldMatrix(MatrixD.Multiply(MatrixD.CreateScale(scale), resultMatrix), null, false);
                }
            }
        }

        private void UpdateCanDrop() {
            // Also runs while the session is being torn down, so missing statics end it quietly.
            if(MySession.Static == null)
                return;

            if(MySession.Static.LocalHumanPlayer == null)
                return;

            MyPlayer.PlayerId pid = MySession.Static.LocalHumanPlayer.Id;

            // The highlight is white (default) when dropping is allowed and red with a thicker
            // outline when it is blocked.
            if(IsManipulating(pid)) {
                m_canDropLocal = CanDropEntity(pid);
                if(m_canDropLocal) {
                    SetManipulationHighlight(pid);
                }
                else {
                    SetManipulationHighlight(pid, color: Color.Red);
                }
            }
        }

        private void SendRotationAndDistanceData(MatrixD rotationMatrix, double distanceDelta) {
            // Sends to the server with the local player's id; callers have already checked that a
            // local player exists.
            MyMultiplayer.RaiseEvent(this, s => s.ReceiveRotationAndDistanceData, rotationMatrix, distanceDelta, MySession.Static.LocalHumanPlayer.Id);
        }

        //delta represents the change from player input and additional manipulation data may be added
        //having a matrix for the delta rotation allows for all entities to be manipulated the same amount, regardless of their hold point
        //using a matrix, the rotation is treated relatively, rather than a set world rotation
        [Event, Reliable, Server]
        private void ReceiveRotationAndDistanceData(MatrixD rotationMatrix, double distanceDelta, MyPlayer.PlayerId playerId) {
            //Validate the sender of the event.
            if(Sync.IsServer) {
                // Events raised on the server itself skip this check; remote senders must match
                // the target player's SteamId.
                if(!VRage.Network.MyEventContext.Current.IsLocallyInvoked) {
                    // Only the SteamId is compared, so serial 0 stands in for any of the sender's
                    // serials.
                    MyPlayer.PlayerId sender = new MyPlayer.PlayerId(VRage.Network.MyEventContext.Current.Sender.Value, 0);
                    if(sender.SteamId != playerId.SteamId)
                        return;
                }
            }

            //use the player id
            MyPlayer player = MyPlayers.Static.GetPlayer(playerId);
            // Player-less or uncontrolled targets get no broadcast.
            if(player == null)
                return;

            if(player.Identity.ControlledEntity == null)
                return;

            // Relays to the other peers; the sender has already applied the change locally.
            MyMultiplayer.RaiseEvent(this, s => s.UpdateRotationAndDistanceDataClients, rotationMatrix, distanceDelta, playerId);
        }

        //for to all clients 
        [Event, Reliable, BroadcastExcept, Server]
        private void UpdateRotationAndDistanceDataClients(MatrixD rotationMatrix, double distanceDelta, MyPlayer.PlayerId playerId) {
            //ignore yourself
            if(MySession.Static.LocalHumanPlayer != null && playerId == MySession.Static.LocalHumanPlayer.Id)
                return;

            // A peer that holds no state for this player has nothing to move.
            if(!m_manipulationData.TryGetValue(playerId, out ManipulationData data)) {
                return;
            }

            // Receivers apply whichever part is non-trivial: a distance delta of 0 skips the
            // distance step and an identity matrix skips the rotation step.
            CalculateRotationAndDistanceInfos(data.Objects, distanceDelta, rotationMatrix, distanceDelta != 0, rotationMatrix != MatrixD.Identity, playerId.SteamId);
        }

        private void StartManipulationSynced(MyEntity manipulated, Vector3 holdPoint, bool holding) {
            // The request carries the hold point in entity-local space and whether the entity is
            // carried or dragged.
            MyMultiplayer.RaiseEvent(this, s => s.StartManipulationServer_Implementation, MySession.Static.LocalHumanPlayer.Id, manipulated.EntityId, holdPoint, holding);
        }

        /// <summary>
        /// Sends a request to all clients, stopping the manipulation of all entities
        /// </summary>
        public void StopManipulationSynced(MyPlayer.PlayerId? stoppingPlayerId = null, ForceMode forceMode = ForceMode.NoForce) {
            // Defaults to the local player, which requires one to exist.
            if(stoppingPlayerId == null)
                stoppingPlayerId = MySession.Static.LocalHumanPlayer.Id;

            // The server applies its drop check according to forceMode before broadcasting the
            // stop.
            MyMultiplayer.RaiseEvent(this, s => s.StopManipulationServer_Implementation, stoppingPlayerId.Value, forceMode);
        }

        [Event, Reliable, Server]
        private void StartManipulationServer_Implementation(MyPlayer.PlayerId manipulatingPlayerId, long entityId, Vector3 holdPoint, bool holding) {
            // One manipulation per player at a time; a second start is ignored until the first
            // stops.
            if(IsManipulating(manipulatingPlayerId))
                return;

            // The server repeats the pickup check, so a client cannot carry what it is not allowed
            // to.
            if(!Scene.TryGetEntity((EntityId)entityId, out MyEntity entity))
                return;

            //boolean is a little strict at the moment, so we let the server go through.
            if(Sync.IsServer && !CanPickupEntity(entity, holding)) {
                return;
            }

            //Validate the sender of the event.
            if(Sync.IsServer) {
                // Rejects requests made on behalf of another player's SteamId.
                if(!VRage.Network.MyEventContext.Current.IsLocallyInvoked) {
                    MyPlayer.PlayerId sender = new MyPlayer.PlayerId(VRage.Network.MyEventContext.Current.Sender.Value, 0);
                    if(sender.SteamId != manipulatingPlayerId.SteamId)
                        return;
                }
            }

            //check if we can actually get the player
            var identity = MyPlayers.Static.GetPlayer(manipulatingPlayerId);
            // The player must exist and control an entity, which is used for the head position and
            // the drag body.
            if(identity == null) {
                return;
            }

            if(identity.Identity.ControlledEntity == null)
                return;

            // Pooled sets are returned below, after processing has copied what it needs.
            HashSet<MyEntity> neighboringEntities = PoolManager.Get<HashSet<MyEntity>>();
            HashSet<MyRopeConstraint> ropes = PoolManager.Get<HashSet<MyRopeConstraint>>();
            //all child entities should be added as well
            if(holding) {
                //collect neighboring entities only if holding
                CollectNeighboringEntities(entity, neighboringEntities, ropes);
            }
            else {
                // A drag holds only the targeted entity; linked entities follow through physics.
                neighboringEntities.Add(entity);
            }

            //continue inner server logic
            ProcessManipulatedEntityList(identity.Identity.ControlledEntity, manipulatingPlayerId, neighboringEntities, ropes, holdPoint, holding);

            //dealloc stuff
            PoolManager.Return(ref neighboringEntities);
            // Both pooled sets go back before the sync, which reads only ManipulationData.
            PoolManager.Return(ref ropes);

            // Broadcasts the resulting objects and ropes so clients build the same state.
            SyncManipulationInfosToClients(manipulatingPlayerId);
        }

        /// <summary>
        /// Turns the collected entities into ManipulationInfos stored under the player and starts
        /// each entity.
        /// </summary>
        private void ProcessManipulatedEntityList(MyEntity controlledCharacter, MyPlayer.PlayerId playerId, HashSet<MyEntity> entities, HashSet<MyRopeConstraint> ropes, Vector3 holdPoint, bool holding) {
            //validity check
            if(entities.Count == 0)
                return;

            //the inverted head matrix
            MatrixD vectorMatrix = MyCameraHeadHelper.GetHeadMatrix(controlledCharacter);
            // The inverse head matrix turns world poses into head space, where they stay fixed
            // while the head moves.
            MatrixD headMatrixInv = MatrixD.Invert(vectorMatrix);

            //the first mine sweeper matrix used as the main matrix for distance calculations
            MatrixD mineSweeperMatrix = entities.First().PositionComp.WorldMatrix;
            // The first entity's normalized matrix brings the hold point back to world space.
            mineSweeperMatrix = MatrixD.Normalize(mineSweeperMatrix);

            //try to project the hold point from head space to world space
            Vector3D holdPointWorldLocal = Vector3D.Transform(holdPoint, mineSweeperMatrix);
            // Existing data means a start is already in progress for this player, so it is
            // reported and nothing changes.
            if(m_manipulationData.ContainsKey(playerId)) {
                MyLog.Default.Error("Hold data for the given player already exists! IdentityId: {0}", playerId.SteamId);
                return;
            }

            // Creates the player's entry that the loop below fills.
            if(!m_manipulationData.TryGetValue(playerId, out ManipulationData newData)) {
                m_manipulationData[playerId] = newData = new ManipulationData();
            }

            // Each entity stores its own local hold point and head-space pose, so a group keeps
            // its relative layout.
            foreach(var entity in entities) {
                //the manipulator only moves in Z axis
                Vector3 localHoldPoint = (Vector3)Vector3D.Transform(holdPointWorldLocal, entity.PositionComp.WorldMatrixNormalizedInv);
                //compute this item's manipulation matrix, this will not change for the entire duration of the entity being held, unless it's dropped
                var manipulationMatrix = MatrixD.Multiply(MatrixD.Normalize(entity.WorldMatrix), headMatrixInv);
                // The head-space matrix is fixed for the whole hold unless rotation or distance
                // input changes it.
                var manipulationInfo = new ManipulationInfo(entity, in manipulationMatrix, localHoldPoint, holding);
                // Added before StartManipulatingEntity so a drag body can find the player's entry.
                newData.Objects.Add(manipulationInfo);
                // The original hold point is passed on; a drag uses it as the rope pivot in the
                // target's body space.
                StartManipulatingEntity(playerId, controlledCharacter, entity, holdPoint, holding);
            }

            // Ropes inside the carried group get renders and a stretch highlight.
            newData.AddRopes(ropes);
        }

        private void SyncManipulationInfosToClients(MyPlayer.PlayerId manipulatingPlayerId) {
            //add data
            if(!m_manipulationData.TryGetValue(manipulatingPlayerId, out var data))
                return;

            // Ropes are sent as ConstraintIds, since constraint objects cannot travel over the
            // network.
            var ropes = PoolManager.Get<List<ConstraintId>>();
            foreach(var item in data.Ropes) {
                ropes.Add(item.Id);
            }

            // The infos carry entity ids; receivers resolve them back to entities.
            MyMultiplayer.RaiseEvent(this, s => s.StartManipulationInternal_Implementation, manipulatingPlayerId, data.Objects, ropes);
            PoolManager.Return(ref ropes);
        }

        [Event, Reliable, Broadcast]
        private void StartManipulationInternal_Implementation(MyPlayer.PlayerId playerId, List<ManipulationInfo> infos, List<ConstraintId> ropes) {
            // A null list means the event payload could not be read, so it is logged and ignored.
            if(infos == null) {
                MyLog.Default.Error("StartManipulationInternal_Implementation() infos is null, this means our data layer got fucked.");
                return;
            }

            // Rejects events that arrive before OnSessionReady has run.
            if(m_static == null) {
                MyLog.Default.Error("StartManipulationInternal_Implementation() m_static is null, this means this event arrived on the client before it initialized the manipulation component.");
                return;
            }

            //first, make sure we don't have stuff from previous manipulations lingering around.
            if(!Sync.IsServer) {
                // Clients drop any leftover state for this player first, so old and new objects
                // never mix.
                StopManipulationClient_Implementation(playerId, true);
            }

            //if the player doesn't exist, do not bother adding the entities.
            var player = MyPlayers.Static.GetPlayer(playerId);
            // Unknown players get no state at all.
            if(player == null)
                return;

            //the data containing entities being held/dragged.
            if(!m_manipulationData.TryGetValue(playerId, out ManipulationData data)) {
                // The received list is kept as Objects, so the filtering below edits it too.
                data = new ManipulationData(infos);
                m_manipulationData[playerId] = data;
            }
            else {
                // On the server an entry can already exist (for example from the drag body), so
                // the infos are appended.
                data.Objects.AddRange(infos);
            }

            //fill the actual entity references from ids.
            for(int i = infos.Count - 1; i >= 0; i--) {
                // Walks backward so RemoveAtFast, which swaps in the last element, never skips an
                // unvisited entry.
                var info = infos[i];
                // The id is resolved into the struct copy, which is written back below.
                Scene.TryGetEntity(info.EntityId, out info.Entity);

                // True when the entity was not found (null) or is closed; such entries are
                // dropped.
                if(info.Entity?.Closed != false) {
                    infos.RemoveAtFast(i);
                    continue;
                }

                infos[i] = info;
                // Entities are started only while the player controls something to attach to.
                if(player.Identity.ControlledEntity != null) {
                    StartManipulatingEntity(playerId, player.Identity.ControlledEntity, info.Entity, info.HoldPoint, info.Holding);
                }
            }

            // Rope ids that no longer resolve to a rope in this scene are skipped.
            for(int i = ropes.Count - 1; i >= 0; i--) {
                MyConstraint constraint = null;
                // Only rope constraints are added; other constraint kinds are ignored.
                if(ropes[i].TryGetObject(Scene, ref constraint)) {
                    if(constraint is MyRopeConstraint rope) {
                        data.AddRopes(new HashSet<MyRopeConstraint> { rope });
                    }
                }
            }
        }

        /// <summary>
        /// Handles the logic on the server, which also sends a request to all clients.
        /// </summary>
        [Event, Reliable, Server]
        private void StopManipulationServer_Implementation(MyPlayer.PlayerId playerId, ForceMode forceMode) {
            // Sender check as in the start request: remote callers may stop only their own
            // manipulation.
            if(Sync.IsServer) {
                if(!VRage.Network.MyEventContext.Current.IsLocallyInvoked) {
                    MyPlayer.PlayerId sender = new MyPlayer.PlayerId(VRage.Network.MyEventContext.Current.Sender.Value, 0);
                    if(sender.SteamId != playerId.SteamId)
                        return;
                }
            }

            // Nothing to stop if the player holds nothing.
            if(!m_manipulationData.TryGetValue(playerId, out var data))
                return;

            // Checked on every peer, but it only changes the outcome on the server.
            bool canDrop = CanDropEntity(playerId);
            bool forceClose = false;
            // When dropping is blocked: NoForce refuses the stop, ForceClose stops and closes the
            // carried entities, and ForceDrop stops without closing.
            if(Sync.IsServer && !canDrop) {
                if(forceMode == ForceMode.NoForce)
                    return;

                if(forceMode == ForceMode.ForceClose)
                    forceClose = true;
            }

            // Applied on the server first, then broadcast with the same close decision.
            StopManipulationInternal(ref playerId, data.Objects, forceClose);
            MyMultiplayer.RaiseEvent(this, s => s.StopManipulationClient_Implementation, playerId, forceClose);
        }

        /// <summary>
        /// Clients apply the server's decision, including whether carried entities close.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void StopManipulationClient_Implementation(MyPlayer.PlayerId playerId, bool closeEntities) {
            if(m_manipulationData == null)
                return;

            // Peers without state for this player do nothing.
            if(m_manipulationData.TryGetValue(playerId, out var data)) {
                StopManipulationInternal(ref playerId, data.Objects, closeEntities);
            }
        }   

        /// <summary>
        /// Releases carried entities, settles ropes, and removes the player's entry; it runs on the
        /// server and every client.
        /// </summary>
        private void StopManipulationInternal(ref MyPlayer.PlayerId playerId, List<ManipulationInfo> manipulationInfos, bool closeEntities) {
            // The highlight is reset with the default thickness -1 before the entities are
            // released.
            SetManipulationHighlight(playerId);

            //enable back collision
            foreach(var item in manipulationInfos) {
                // Only carried, live entities need their visuals and physics restored.
                MyEntity entity = item.Entity;
                // Closed or missing entities are skipped, as are dragged ones, which physics
                // already moves.
                if(item.Holding && entity != null && !entity.Closed) {
                    if(closeEntities || entity.Physics != null) {
                        SetTransparent(entity);
                        SetManipulated(item.Entity, false);

                        // Only the server closes entities; clients just restore visuals here.
                        if(closeEntities) {
                            if (Sync.IsServer)
                                MyEntities.Close(entity);
                        }
                        else if(entity.Physics != null) {
                            // Reactivating lets the dropped object fall from where it was held.
                            entity.Physics.Activate();
                        }
                    }
                }
            }

            // The entry may already be gone, for example after a client cleanup; the visuals above
            // still ran.
            if (!m_manipulationData.TryGetValue(playerId, out var identityData))
                return;

            // Ropes are settled only when no drag body exists, that is after carrying a group.
            if(identityData.DragBody == null) {
                //instead, remove the rope linkage stuff
                foreach(var rope in identityData.Ropes) {
                    float ropeLength = rope.CurrentLength;
                    // An overstretched rope unlinks its two ends; otherwise its maximum becomes
                    // the current length, so the dropped group keeps its arrangement.
                    if(ropeLength > rope.Definition.MaximumLength) {
                        Scene.Groups<MyPhysicsConstraintGroup>().Unlink(rope.Left, rope.Right);
                    }
                    else {
                        rope.MaxRopeLength = ropeLength;
                    }
                }
            }
            // Clear stops any drag body and frees the rope renders before the entry is removed.
            identityData.Clear();
            m_manipulationData.Remove(playerId);
        }

        /// <summary>
        /// Recalculate rotation and distance for Manipulation Infos
        /// </summary>
        /// <param name="manipulationInfos">Infos to calculate</param>
        /// <param name="manipulationDistDelta">Distance change delta</param>
        /// <param name="rotationMatrix">The delta matrix to be applied on objects</param>
        /// <param name="distanceInputHandled">Should distance be calculated?</param>
        /// <param name="rotationInputHandled">Should rotation be calculated?</param>
        private void CalculateRotationAndDistanceInfos(List<ManipulationInfo> manipulationInfos, double manipulationDistDelta, MatrixD rotationMatrix, bool distanceInputHandled, bool rotationInputHandled, ulong playerSteamId) {
            // Each struct is copied, changed in the copy, and written back at the end.
            for(int i = 0; i < manipulationInfos.Count; i++) {
                ManipulationInfo info = manipulationInfos[i];
                ManipulationInfo worker = info;
                // Distance is measured along the head's depth axis through the hold point.
                if(distanceInputHandled) {
                    Vector3D pointVec = info.HoldPoint;
                    // Depth of the hold point in front of the head, taken from the head-space Z.
                    double manipulationDist = Math.Abs(Vector3D.Transform(pointVec, info.ManipulationMatrix).Z);
                    // The new depth is clamped to MinimumHoldDistance..MaximumHoldDistance.
                    double computedDist = manipulationDist + manipulationDistDelta;
                    computedDist = MathHelper.Min(computedDist, Definition.MaximumHoldDistance);
                    computedDist = MathHelper.Max(computedDist, Definition.MinimumHoldDistance);
                    // Negative when the object moves away from the head, positive when it moves
                    // closer.
                    double distanceComputed = manipulationDist - computedDist;
                    // Vector3D.Forward is -Z, so this adds the difference to Z. Example: depth 2
                    // (Z = -2) and delta 0.5 give new depth 2.5 and difference -0.5, so Z becomes
                    // -2.5. With Max 3 and depth 2.9, the clamp keeps the move to -0.1.
                    worker.ManipulationMatrix.Translation -= Vector3D.Forward * distanceComputed;
                }

                //add rotation
                if(rotationInputHandled) {
                    // Rotation uses the copy, which already has any distance change.
                    Vector3D pointVec = worker.HoldPoint;
                    // The grab point in head space becomes the pivot.
                    Vector3D rotationPosition = Vector3D.Transform(pointVec, worker.ManipulationMatrix);
                    // Moves the pose so the pivot sits at the origin while keeping its
                    // orientation.
                    MatrixD resultMatrix = MatrixD.CreateWorld(worker.ManipulationMatrix.Translation - rotationPosition, worker.ManipulationMatrix.Forward, worker.ManipulationMatrix.Up);
                    //apply rotation relative to original position
                    resultMatrix = resultMatrix * rotationMatrix;
                    // Moves the pose back, so the object turns around the grab point and not
                    // around its own origin.
                    resultMatrix.Translation += rotationPosition;
                    worker.ManipulationMatrix = resultMatrix;
                }

                // Writing back is required because the list holds structs.
                manipulationInfos[i] = worker;
            }
        }

        /// <summary>
        /// Casts from the camera and returns the first entity hit that is not the caster, if it
        /// lies within reach of the head. hitPosition stays Vector3D.MaxValue when nothing
        /// qualifies.
        /// </summary>
        private MyEntity GetTargetEntity(MyEntity caster, ref MatrixD headMatrix, ref MatrixD cameraMatrix, out Vector3D hitPosition) {
            hitPosition = Vector3D.MaxValue;
            var from = cameraMatrix.Translation;
            var forward = cameraMatrix.Forward;

            var headPos = headMatrix.Translation;
            // The ray is lengthened by the camera-to-head distance, so a third-person camera
            // reaches as far as first person.
            var length = Vector3D.Distance(from, headPos);
            var p1 = from;
            var to = from + (length + Definition.MaximumHoldDistance) * forward;

            m_tmpHits.Clear();
            // The shared buffer is filled with the hits along the ray.
            MyPhysicsSandbox.CastRay(p1, to, m_tmpHits, 24);

            var gravityVector = MyGravityProviderSystem.CalculateNaturalGravityInPoint(headMatrix.Translation, true);
            gravityVector.Normalize();
            var vectorBetweenPosAndTo = to - headPos;
            vectorBetweenPosAndTo.Normalize();
            // Same height reduction as UpdateManipulationInfos, with the direction from head to
            // ray end: looking up shortens reach toward HoldHeightFactor × MaximumHoldDistance.
            var anime = MathHelper.Lerp(1f, Definition.HoldHeightFactor, Math.Max(0, Vector3.Dot(vectorBetweenPosAndTo, -gravityVector)));

            foreach(var item in m_tmpHits) {
                // Only the first hit that is not the caster counts; anything behind it is never
                // considered.
                if(item.HkHitInfo.GetHitEntity() != caster) {
                    hitPosition = item.Position;

                    //filter by distance
                    if(Vector3D.Distance(headPos, hitPosition) > anime * Definition.MaximumHoldDistance)
                        return null;

                    // The hit entity may be a child; callers check whether that entity can be
                    // picked up.
                    return item.HkHitInfo.GetHitEntity();
                }
            } 

            // No hit besides the caster means no target.
            return null;
        }

        //Collects neighboring entities into a set with a mechanism that only collects entities connected by <see cref="MyPhysicsConstraintGroup"/>
        //outRope can optionally be filled with all rope constraints collected.
        private static void CollectNeighboringEntities(MyEntity entity, HashSet<MyEntity> outEntities, HashSet<MyRopeConstraint> outRopes = null) {
            // Entities without a constraint group are returned alone.
            var group = entity.GetGroup<MyPhysicsConstraintGroup>();
            // The start entity is always added, even when it has no group.
            outEntities.Add(entity);
            if(group == null || group.EntityCount == 0)
                return;

            //queue is our path, hash is already evaluated entities.
            HashSet<MyPhysicsComponentBase> set = PoolManager.Get<HashSet<MyPhysicsComponentBase>>();
            // Breadth-first walk over the group; the set keeps each component from being queued
            // twice.
            Queue<MyPhysicsComponentBase> queue = PoolManager.Get<Queue<MyPhysicsComponentBase>>();
            // Starts from the entity's own physics component in the group.
            MyPhysicsComponentBase current = group.GetComponentFromParent(entity);
            queue.Enqueue(current);
            set.Add(current);
            while(queue.TryDequeue(out current)) {
                outEntities.Add(current.Entity);

                // Each link between neighbours may carry several constraints, which are checked
                // one by one.
                foreach(var neighbor in group.GetNeighbors(current)) {
                    var edges = group.GetChildEdges(new MyGroup.Edge(neighbor, current));
                    foreach(var edge in edges) {
                        MyConstraint constraint = null;
                        if(!group.TryGetLinkData(edge, ref constraint))
                            continue;

                        // Ropes are recorded but never followed, so an object tied only by rope is
                        // not carried along.
                        if(constraint is MyRopeConstraint rope) {
                            outRopes?.Add(rope);
                        }
                        else if(set.Add(neighbor)) {
                            // Rigid links pull the neighbour into the walk.
                            queue.Enqueue(neighbor);
                        }
                    }
                }
            }

            PoolManager.Return(ref set);
            PoolManager.Return(ref queue);
        }

        /// <summary>
        /// Starts manipulating an individual entity.
        /// </summary>
        /// <param name="character"></param>
        /// <param name="entityToManipulate"></param>
        /// <param name="holdPoint"></param>
        private void StartManipulatingEntity(MyPlayer.PlayerId playerId, MyEntity character, MyEntity entityToManipulate, Vector3 holdPoint, bool holding) {
            //check the holding bool, this is used for asteroids and drilling
            if(holding) {
                //Use the entity's rigid body
                if(entityToManipulate.Physics.Enabled) {
                    // Carried entities stop simulating while they are placed by hand each update.
                    entityToManipulate.Physics.Deactivate();
                }

                //zero out the velocity
                entityToManipulate.Physics.AngularVelocity = Vector3.Zero;
                // Zeroing velocity keeps leftover motion from the moment of grabbing from resuming
                // on release.
                entityToManipulate.Physics.LinearVelocity = Vector3.Zero;

                // A 0.4 dither makes the carried object partly see-through so it does not block
                // the view; 0 restores it on release.
                SetTransparent(entityToManipulate, 0.4f);
                // Marks the entity's grid blocks so their use detectors are not aimed at while it
                // is carried.
                SetManipulated(entityToManipulate, true);
            }
            else {
                //check for possible dragging interference.
                //the entity we are trying to drag, should never have physics null, it makes no sense.

                if(entityToManipulate.Physics == null) {
                    // A drag needs a physics body to constrain, so entities without one are
                    // ignored.
                    return;
                }

                // A new kinematic body on the character serves as the near end of the rope.
                MyCharacterDragPhysicsBody manipulatorBody = CreateCharacterVirtualPhysics(character);
                if(manipulatorBody == null)
                    return;

                // Builds the rope from the character's body to the target's hold point.
                manipulatorBody.CreateDragConstraintData(playerId, entityToManipulate, holdPoint);
                // The entry usually exists already, because the object list was stored before this
                // call.
                if(!m_manipulationData.TryGetValue(playerId, out ManipulationData data)) {
                    m_manipulationData[playerId] = data = new ManipulationData();
                }

                // Stored so the fixed update moves the body and stopping frees it.
                data.DragBody = manipulatorBody;
            }

            //call onmanipulate events
            if(OnEntityManipulated != null)
                OnEntityManipulated(entityToManipulate, holding);
        }

        /// <summary>
        /// Creates a virtual physics component on the given entity, see: <see cref="MyCharacterDragPhysicsBody"/>
        /// </summary>
        private MyCharacterDragPhysicsBody CreateCharacterVirtualPhysics(MyEntity character) {
            // No character means no body and no drag.
            if(character == null)
                return null;

            // Kinematic, so it is moved only by Update and is not pushed around by the rope.
            var manipulativeBody = new MyCharacterDragPhysicsBody(this, character, RigidBodyFlag.RBF_KINEMATIC);
            var characterPhysicsDef = character.Physics.Definition as MyCharacterPhysicsDefinition;
            // Mass comes from the character physics definition when the destruction setting is on,
            // otherwise from the live character body; the 0.1 sphere matches the shape below.
            HkMassProperties massProperties = HkInertiaTensorComputer.ComputeSphereVolumeMassProperties(0.1f, MyPerGameSettings.Destruction ? characterPhysicsDef.Mass : character.Physics.Mass);
            HkShape shape = new HkSphereShape(0.1f);
            // Deactivation is switched off so the body never sleeps and keeps following the
            // character.
            manipulativeBody.InitialSolverDeactivation = HkSolverDeactivation.Off;
            manipulativeBody.CreateFromCollisionObject(shape, Vector3.Zero, MatrixD.Identity, massProperties, 19);

            manipulativeBody.RigidBody.EnableDeactivation = false;
            // Tagged with MANIPULATED_OBJECT, the same property SetManipulated puts on block
            // detectors.
            manipulativeBody.RigidBody.SetProperty(HkCharacterRigidBody.MANIPULATED_OBJECT, 0f);
            // The body holds its own reference to the shape, so the local one is released.
            shape.RemoveReference();
            // Activated at once so the constraint acts from the first tick.
            manipulativeBody.Activate();

            return manipulativeBody;
        }

        /// <summary>
        /// Toggles the MANIPULATED_OBJECT property on a grid's block detectors and raises
        /// OnEntityManipulated.
        /// </summary>
        private void SetManipulated(MyEntity entity, bool value) {
            // Entities without a rigid body are left alone and raise no event.
            if(entity.Physics.RigidBody == null)
                return;

            // Raised before the grid checks, so non-grid entities also report the change.
            if(OnEntityManipulated != null)
                OnEntityManipulated(entity, value);

            var gridData = entity.Get<MyGridDataComponent>();
            //while manipulating, don't allow aiming at the CubeGrid
            var grid = entity.Get<MyGridHierarchyComponent>();
            if(gridData == null || grid == null) {
                return;
            }

            // Walks every block in the grid and reaches its block entity through the hierarchy
            // component.
            foreach(var item in gridData.Blocks) {
                var childEnt = grid.GetBlockEntity(item.Id);
                if(childEnt != null) {
                    var useObject = childEnt.Components.Get<MyUseObjectsComponentBase>();
                    if(useObject != null && useObject.DetectorPhysics != null) {
                        // Sets the property while carried and removes it on release.
                        if(value)
                            useObject.DetectorPhysics.RigidBody.SetProperty(HkCharacterRigidBody.MANIPULATED_OBJECT, 0f);
                        else
                            useObject.DetectorPhysics.RigidBody.RemoveProperty(HkCharacterRigidBody.MANIPULATED_OBJECT);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the entity to be partially transparent, recursively for all children entities.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="dithering"></param>
        private void SetTransparent(MyEntity entity, float dithering = 0f) {
            // Entities being closed are skipped, along with their children.
            if(entity.MarkedForClose)
                return;

            if(entity.Render != null) {
                // Entities without a render only pass the call on to their children.
                entity.Render.UpdateDithering(dithering);
            }

            // Recurses through the hierarchy so attached children get the same dithering.
            var children = entity.Hierarchy;
            if(children != null && children.ChildCount > 0) {
                foreach(var item in children.Children) {
                    SetTransparent(item.Entity, dithering);
                }
            }
        }

        /// <summary>
        /// Sets a highlight on held objects.
        /// </summary>
        /// <param name="LocalIdentityId">The identity id to test, this must always be the local player's</param>
        private void SetManipulationHighlight(MyPlayer.PlayerId LocalIdentityId, Color? color = null) {
            // Colours every carried object of one player; dragged ones are left alone.
            if(m_manipulationData == null)
                return;

            // A colour request uses thickness 10; no colour means the default thickness -1.
            int thickness = color.HasValue ? 10 : -1;
            if(m_manipulationData.TryGetValue(LocalIdentityId, out var data)) {

                // White is used when no colour is given.
                Color resolvedColor = color ?? Color.White;

                //force alpha to 0
                resolvedColor.A = 0;

                // Only carried, live entities are highlighted.
                foreach(var item in data.Objects) {
                    if(item.Holding) {
                        MyEntity entity = item.Entity;
                        if(entity != null && !entity.MarkedForClose) {
                            entity.Render.Highlight(resolvedColor, thickness);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only carrying has limits here; a drag is always allowed.
        /// </summary>
        private bool CanManipulateEntity(MyEntity entity, bool hold) {
            if(hold) {
                // Too heavy to carry.
                if(GetRealMass(entity.Physics.Mass) > Definition.MaximumHeldMass)
                    return false;

                // Too large to carry, judged by the radius of the world bounding sphere.
                if(entity.PositionComp.WorldVolume.Radius > Definition.MaximumHeldVolumeRadius)
                    return false;
            }

            // A drag, or a carry within limits.
            return true;
        }

        /// <param name="grid">The target grid, this should be the top grid, the top most grid in the physical constraint group.</param>
        /// <returns><see langword="true"/> if the held entity is manipulatable, otherwise <see langword="false"/>.</returns>
        private bool CanManipulateGridGroup(MyEntity grid, bool hold) {
            // A grid without a constraint group is judged alone.
            if(grid.GetGroup<MyPhysicsConstraintGroup>() == null) {
                return CanManipulateEntity(grid, hold);
            }

            // The pooled set goes back when the method returns, on every return path.
            using var _ = PoolManager.Get(out HashSet<MyEntity> neighbors);
            CollectNeighboringEntities(grid, neighbors);

            // Grows to cover every top-level grid in the group.
            BoundingSphereD? wrappingSphere = null;
            float mass = 0;
            // Counts top-level grids only; other linked entities add no mass or size.
            foreach(var item in neighbors) {
                //I'm judging only top level entities, for sub-grids
                if(!item.IsTopLevel)
                    continue;

                if(!item.Components.Contains<MyGridDataComponent>())
                    continue;

                // A static or physics-less grid in the group blocks both carrying and dragging.
                if(item.Physics == null || item.Physics.IsStatic)
                    return false;

                // Checked after each grid, so the loop exits as soon as the limit is crossed.
                // Example: grids of 300 and 400 with a limit of 600 fail on the second grid at
                // 700.
                mass += GetRealMass(item.Physics.Mass);
                if(hold && mass > Definition.MaximumHeldMass) {
                    return false;
                }

                // The first grid seeds the sphere and later grids widen it.
                if(wrappingSphere == null) {
                    wrappingSphere = item.PositionComp.WorldVolume;
                }
                else {
                    wrappingSphere = wrappingSphere.Value.Include(item.PositionComp.WorldVolume);
                }

                // Fails once the combined sphere becomes larger than the carry radius.
                if(hold && wrappingSphere.Value.Radius > Definition.MaximumHeldVolumeRadius)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds up masses of the entire grid group.
        /// </summary>
        /// <param name="grid">The grid</param>
        /// <returns>The total mass of the grid group.</returns>
        private static float CalculateGridGroupMass(MyEntity grid, out bool hasStaticGrid) {
            // Sums the non-static masses in the grid's constraint group and reports whether any
            // member is static.
            hasStaticGrid = false;
            var physicGroup = grid.GetGroup<MyPhysicsConstraintGroup>();
            if(physicGroup == null) {
                // Without a group, the grid alone decides both the static flag and the mass.
                hasStaticGrid = grid.Physics == null || grid.Physics.IsStatic;
                return GetRealMass(grid.Physics.Mass);
            }

            float retVal = 0;
            // Static members are flagged and left out of the sum, and members without physics are
            // ignored.
            foreach(var entity in physicGroup.Entities) {
                if(entity.Physics != null) {
                    if(entity.Physics.IsStatic) {
                        hasStaticGrid = true;
                        continue;
                    }
                    retVal += entity.Physics.Mass;
                }
            }

            // The converted total is returned, used by UpdateConstraintStrength for its mass
            // ratio.
            retVal = GetRealMass(retVal);
            return retVal;
        }

        //Converts the physical mass into an in-game mass. (kilograms -> ?)
        private static float GetRealMass(float physicsMass) {
            // Returns the value unchanged, so definition mass limits are compared with physics
            // masses directly.
            return physicsMass;
        }

        /// <summary>
        /// Decides whether the local or server side allows carrying (hold true) or dragging (hold
        /// false) this entity; the checks run from cheapest to most costly.
        /// </summary>
        private bool CanPickupEntity(MyEntity entity, bool hold) {
            //No physics, cannot be manipulated.
            if(entity.Physics == null || entity.Physics.RigidBody == null || entity.Physics.IsStatic)
                return false;

            //cannot move a player character, unless... 
            if(entity.HasTag(MyCharacterExtensions.CharacterTag) || entity.HasTag(MyAIManager.EntityTagAI))
                return false;

            //again, cannot move a player character
            if(MyIdentities.Static.GetIdentityFromEntity(entity) != null)
                return false;

            // Entities parented to a block are rejected.
            if(entity.Parent != null && entity.Parent.Components.Get<MyBlockComponent>() != null)
                return false;

            // Inventory bags are rejected.
            if(entity is MyInventoryBagEntity)
                return false;

            // Disabled physics cannot be moved.
            if(!entity.Physics.Enabled)
                return false;

            // Ragdolls are rejected.
            if(entity.Physics is MyRagdollPhysics)
                return false;

            // Grids are judged together with their whole constraint group; other entities are
            // judged alone.
            if(entity.Get<MyGridDataComponent>() != null) {
                if(!CanManipulateGridGroup(entity, hold))
                    return false;
            }
            else if(!CanManipulateEntity(entity, hold))
                return false;

            return true;
        }

        /// <param name="playerId">The player with a manipulated entity</param>
        private bool CanDropEntity(MyPlayer.PlayerId playerId) {
            // False with no state; UpdateCanDrop calls this only while the player is manipulating.
            if(!m_manipulationData.TryGetValue(playerId, out var data))
                return false;

            // Covers the carried objects, each one as half its bounding radius around its origin.
            BoundingSphereD? wrapSphere = null;
            foreach(var item in data.Objects) {
                // Missing entities or physics allow the drop at once, since there is nothing to
                // test.
                if(item.Entity == null)
                    return true;

                if(item.Entity.Physics == null)
                    return true;

                if(item.Entity.Physics.RigidBody == null)
                    return true;

                BoundingSphereD newSphere;
                //only Holding entities need scanning
                if(item.Holding) {
                    // The sphere is centred on the entity position rather than the bounds centre.
                    newSphere = item.Entity.PositionComp.WorldVolume;
                    newSphere.Center = item.Entity.PositionComp.GetPosition();
                    // Halved so a small overlap near the edges does not block the drop.
                    newSphere.Radius *= 0.5;


                    // Merges each carried object into one sphere.
                    if(wrapSphere != null) {
                        wrapSphere = wrapSphere.Value.Include(newSphere);
                    }
                    else {
                        wrapSphere = newSphere;
                    }
                }
            }

            // Drag-only manipulation can always be dropped.
            if(wrapSphere == null)
                return true;

            //limit sphere radius
            if(wrapSphere.Value.Radius > 0.5) {
                // The cast sphere is capped at radius 0.5, so large objects test a narrow path
                // toward the head.
                var sphere = wrapSphere.Value;
                sphere.Radius = 0.5;
                wrapSphere = sphere;
            }

            MatrixD matrix = MatrixD.Identity;
            // A missing player allows the drop.
            MyPlayer player = MyPlayers.Static.GetPlayer(playerId);
            if(player == null)
                return true;

            // Stays null when nothing blocks; any value means the drop is blocked.
            float? retVal = null;

            // The path test needs the head position of the player's controlled entity.
            MyEntity controlledEntity = player.Identity.ControlledEntity;
            if(controlledEntity != null) {
                // Only the translation is set, so the cast ends at the head.
                matrix.Translation = MyCameraHeadHelper.GetHeadMatrix(controlledEntity).Translation;

                //cast a penetration sphere between the item's AABB and the character's head
                HkSphereShape shape = new HkSphereShape((float)wrapSphere.Value.Radius);
                // A hit between the objects and the head, such as a wall, returns a value and
                // blocks the drop.
                retVal = MyPhysicsSandbox.CastShape(wrapSphere.Value.Center, shape, ref matrix, 30);
                ((HkShape)shape).RemoveReference();
            }

            //each grid has a defined space, that must not be penetrated to hold it, this should simulate contact radius AKA making sure the holder
            //cannot slip the holding object out.
            foreach(var item in data.Objects) {
                // Each object's real shape is tested at its current pose, whether it is carried or
                // dragged.
                var worldMatrix = item.Entity.PositionComp.WorldMatrix;
                Vector3 forvard = (Vector3)worldMatrix.Forward;
                Vector3 up = (Vector3)worldMatrix.Up;
                forvard.Normalize();
                up.Normalize();

                var pos = worldMatrix.Translation;
                var rot = Quaternion.CreateFromForwardUp(forvard, up);
                List<HkBodyCollision> contacts = new List<HkBodyCollision>();
                // Collects the bodies that overlap the shape where the object now sits.
                VRage.Physics.MyPhysics.GetPenetrationsShape(item.Entity.Physics.RigidBody.GetShape(), ref pos, ref rot, contacts, 30);
                // A single overlapping object blocks the whole drop.
                if(contacts.Count > 0) {
                    retVal = 1;
                    break;//only one grid has to collide with something to know that we can't drop it.
                }
            }

            // Debug drawing shows the cast sphere at both ends of the path.
            if(VRage.Utils.MyDebugDrawSettings.ENABLE_DEBUG_DRAW) {
                MyRenderProxy.DebugDrawSphere(wrapSphere.Value.Center, (float)wrapSphere.Value.Radius, Color.Orange, 0.7f, true, false, true);
                MyRenderProxy.DebugDrawSphere(matrix.Translation, (float)wrapSphere.Value.Radius, Color.Orange, 0.7f, true, false, true);
                MyRenderProxy.DebugDrawLine3D(wrapSphere.Value.Center, matrix.Translation, Color.Orange, Color.Orange, true, false);
            }

            // Nothing hit and nothing overlapping means the drop is allowed.
            if(retVal == null)
                return true;
            else {
                if(VRage.Utils.MyDebugDrawSettings.ENABLE_DEBUG_DRAW) {
                    //debug draw the vector
                    int id = 0;
                    foreach(var item in data.Objects) {
                        matrix = item.Entity.PositionComp.WorldMatrix;
                        Vector3D endVector = matrix.Translation;
                        HkShape shape = item.Entity.Physics.RigidBody.GetShape();
                        if(controlledEntity != null) {
                            matrix.Translation = MyCameraHeadHelper.GetHeadMatrix(controlledEntity).Translation;
                        }
                        Vector3D diffVector = endVector - matrix.Translation;
                        // The cast result is used as the fraction along head-to-object where the
                        // shape is drawn.
                        Vector3D resultVector = matrix.Translation + (float)retVal * diffVector;
                        MatrixD transform = matrix;
                        transform.Translation = resultVector;

                        MyPhysicsDebugDraw.DrawCollisionShape(shape, transform, 0.5f, ref id);
                    }
                }

                // Blocked: the objects stay held and the highlight turns red.
                return false;
            }
        }

        /// <summary>
        /// Updates the carry and drag icons for whatever the crosshair now targets.
        /// </summary>
        private void OnTargetEntityChanged(MyDetectedEntityProperties myDetectedEntityProperties) {
            if(MySession.Static.LocalHumanPlayer == null) {
                MyHud.Crosshair.RemoveFromOverlayUpdate(this);
                return;
            }
            var localIdentityId = MySession.Static.LocalHumanPlayer.Id;

            // Icons appear only while nothing is being manipulated.
            if(myDetectedEntityProperties.Entity != null) {
                if(!IsManipulating(localIdentityId)) {
                    // The top-most parent is tested, so aiming at a child part judges the whole
                    // object.
                    MyEntity pickedupEntity = myDetectedEntityProperties.Entity.GetTopMostParent();
                    // Both carry and drag permission are computed so each icon can appear on its
                    // own.
                    m_canHoldIcon = CanPickupEntity(pickedupEntity, true);
                    m_canPullIcon = CanPickupEntity(pickedupEntity, false);
                    // The crosshair calls back GetIconsStates and GetHintTexts while this
                    // component is registered.
                    if(m_canHoldIcon || m_canPullIcon) {
                        MyHud.Crosshair.AddForUpdate(this);
                        return;
                    }
                }
            }

            // No target, an active manipulation, or no permission removes the overlay.
            MyHud.Crosshair.RemoveFromOverlayUpdate(this);
        }

        /// <summary>
        /// Carry shows at the centre and drag to the right, as set by OnTargetEntityChanged.
        /// </summary>
        public IEnumerable<MyCrosshairIconInfo> GetIconsStates() {
            if(m_canHoldIcon) {
                yield return new MyCrosshairIconInfo(MyStringHash.GetOrCompute("Manipulation_Pickup"), MyCrosshairIconInfo.IconPosition.Center, 1, 1);
            }

            if(m_canPullIcon) {
                yield return new MyCrosshairIconInfo(MyStringHash.GetOrCompute("Manipulation_Drag"), MyCrosshairIconInfo.IconPosition.Right, 1, 1);
            }
        }

        /// <summary>
        /// Falls back to the block definition's name when the entity has none of its own.
        /// </summary>
        private string GetDisplayName(MyEntity entity) {
            var displayName = entity.DisplayName ?? entity.DisplayNameText;
            if(string.IsNullOrEmpty(displayName)) {
                var block = entity.Components.Get<MyBlockComponent>();
                if(block != null) {
                    displayName = block.Block.Definition.DisplayNameText;
                }
            }

            return displayName;
        }

        /// <summary>
        /// No hints without a local character or without a detected target.
        /// </summary>
        public IEnumerable<string> GetHintTexts() {
            if(MySession.Static.LocalCharacter == null)
                yield break;

            // The shape-cast detector decides whether anything is in view.
            var detectorComponent = MySession.Static.LocalCharacter.Components.Get<MyCharacterShapecastDetectorComponent>();
            if(detectorComponent == null || detectorComponent.DetectedEntity == null)
                yield break;

            if(m_canHoldIcon) {
                yield return MyTexts.GetString(MyMedievalTexts.InteractionHint_ManipulationComponent_Carry);
            }
            if(m_canPullIcon) {
                yield return MyTexts.GetString(MyMedievalTexts.InteractionHint_ManipulationComponent_Drag);
            }
        }

        /// <param name="playerId">The player that has decided to manipulate entities</param>
        /// <returns>Entities that are being manipulated by the given player, if none were found it returns an empty list</returns>
        public List<MyEntity> GetManipulatedObjects(MyPlayer.PlayerId playerId) {
            // A new list each call, so callers may change it freely; entries can be null on
            // clients before their entities are found again.
            List<MyEntity> retVal = new List<MyEntity>();
            if(!m_manipulationData.TryGetValue(playerId, out ManipulationData data)) {
                return retVal;
            }

            foreach(var item in data.Objects) {
                retVal.Add(item.Entity);
            }

            return retVal;
        }

        /// <summary>
        /// Tells the server what to do when a stop is requested but CanDropEntity fails; when
        /// dropping is allowed, every mode drops normally.
        /// </summary>
        public enum ForceMode {
            /// <summary>
            /// Refuses the stop, so the objects stay held.
            /// </summary>
            NoForce,
            /// <summary>
            /// Stops anyway and closes the carried entities.
            /// </summary>
            ForceClose,
            /// <summary>
            /// Stops anyway and releases the entities where they are.
            /// </summary>
            ForceDrop,
        }
    }
}
