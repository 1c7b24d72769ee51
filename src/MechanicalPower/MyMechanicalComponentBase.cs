/*
 * Base entity component that lets a block join a grid's mechanical power network, link to
 * neighbouring mechanical blocks and reflect the network's state through component-bus events,
 * animation and sound. Init turns the definition's connection names into event names.
 * OnAddedToScene caches the parent grid's components and, 16 frames later, starts watching the
 * block's functional state. Each state change schedules UpdateRegistration one frame later. That
 * call either registers the block, matching world-space connection dummies against neighbours and
 * then joining or merging power groups, or unregisters it. SetGroup ties the block to its group's
 * change events, which drive the IsPowered/NotPowered events and the animation speed.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.MechanicalPower;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.Entity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace Medieval.MechanicalPower
{
    /// <summary>
    /// Needs a block component, an attachment animation component and an FX component on the same
    /// entity; OnAddedToContainer removes the component when the animation or FX component is
    /// missing.
    /// </summary>
    [MyDependency(typeof (MyBlockComponent))]
    [MyDependency(typeof (MyAttachmentAnimationComponent))]
    [MyDependency(typeof (MyEntityFXComponent))]
    [MyComponent]
    public abstract class MyMechanicalComponentBase : MyEntityComponent, IMyComponentEventProvider
    {
        /// <summary>
        /// Each prefix is joined to a connection name with an underscore, so a connection named
        /// "Axle" yields "IsPowered_Axle", "NotPowered_Axle", "Working_Axle" and "NotWorking_Axle".
        /// </summary>
        public static string IS_POWERED_EVENT_NAME_PREFIX = "IsPowered";
        public static string NOT_POWERED_EVENT_NAME_PREFIX = "NotPowered";
        public static string WORKING_EVENT_NAME_PREFIX = "Working";
        public static string NOT_WORKING_EVENT_NAME_PREFIX = "NotWorking";

        /// <summary>
        /// Additional connection data
        /// </summary>
        protected struct ConnectionHint
        {
            /// <summary>
            /// Port this object connects as
            /// </summary>
            public string Port;

            /// <summary>
            /// Another object it connects to
            /// </summary>
            public MyMechanicalComponentBase Other;

            /// <summary>
            /// Dummy name on the other block that meets Port; Inverted is true when the two
            /// dummies' Right axes point in opposite directions (dot product below -0.99).
            /// </summary>
            public string OtherPort;
            public bool Inverted;
        }

        /// <summary>
        /// Keyed by this component's own port name, so each port holds at most one connection and
        /// ConnectTo replaces any earlier one.
        /// </summary>
        protected Dictionary<string, MyMechanicalPowerSystem.PowerConnection> ConnectionMap = new Dictionary<string, MyMechanicalPowerSystem.PowerConnection>();
        public DictionaryReader<string, MyMechanicalPowerSystem.PowerConnection> Connections => ConnectionMap;

        /// <summary>
        /// Null when Init received a definition of another type; Init, OnAddedToScene and
        /// UpdateAnimations then stop early, and the event-building loops do nothing.
        /// </summary>
        protected MyMechanicalComponentBaseDefinition m_mechanicalDefinition;

        /// <summary>
        /// Reads power relative to maximum at given node of this component's cluster.
        /// </summary>
        public float RelativePower
        {
            get
            {
                // With no group the block reports zero power, which ClearProblem and
                // UpdateRegistration read as "not powered".
                if (Group == null)
                    return 0;

                return Group.RelativePower;
            }
        }

        /// <summary>
        /// Resolved from the parent grid in OnAddedToScene, and from the new grid in OnBlockMove;
        /// it is used to register and unregister this node.
        /// </summary>
        protected MyMechanicalPowerSystem System = null;
        protected MyMechanicalPowerSystem.MechanicalPowerGroup Group = null;

        /// <summary>
        /// Grants direct access to connection cluster.
        /// </summary>
        public MyMechanicalPowerSystem.MechanicalPowerGroup PowerGroup => Group;

        /// <summary>
        /// Assigned by subclasses; the source component sets it from its definition, or to 1 by
        /// default.
        /// </summary>
        public int Friction { get; protected set; }

        public virtual MyMechanicalPowerSystem.MechanicalPowerRotation Rotation { get; set; }

        /// <summary>
        /// Filled in by the component system; OnAddedToContainer checks it together with Effects
        /// before anything else runs.
        /// </summary>
        [Automatic]
        protected readonly MyAttachmentAnimationComponent Animation;

        [Automatic]
        protected readonly MyEntityFXComponent Effects;

        [Automatic]
        protected readonly MyBlockComponent m_blockComponent;

        /// <summary>
        /// Both cached grid components are refreshed in OnAddedToScene, on every parent change, and
        /// (grid data only) when the block moves to another grid.
        /// </summary>
        protected MyGridBuildingComponent m_buildingComponent = null;

        protected MyGridDataComponent m_gridDataComponent = null;

        public override string DebugName => "Mechanical Power Base";

        /// <summary>
        /// Holds exactly the event names built in Init, which is all HasEvent answers from.
        /// </summary>
        private HashSet<string> m_componentEvents = new HashSet<string>();
        /// <summary>
        /// Lazily filled cache that is used only by DebugDraw.
        /// </summary>
        private List<MyModelDummy> m_connectionDummies;

        [Automatic]
        protected readonly MyComponentEventBus m_eventBus;

        /// <summary>
        /// For each connection in the definition, adds its four prefixed event names; the set drops
        /// repeats, so two connections give eight names unless they share a name.
        /// </summary>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            m_mechanicalDefinition = definition as MyMechanicalComponentBaseDefinition;
            if (m_mechanicalDefinition == null)
                return;

            foreach (string connection in m_mechanicalDefinition.Connections)
            {
                m_componentEvents.Add($"{IS_POWERED_EVENT_NAME_PREFIX}_{connection}");
                m_componentEvents.Add($"{NOT_POWERED_EVENT_NAME_PREFIX}_{connection}");
                m_componentEvents.Add($"{WORKING_EVENT_NAME_PREFIX}_{connection}");
                m_componentEvents.Add($"{NOT_WORKING_EVENT_NAME_PREFIX}_{connection}");
            }
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // The error message reads m_mechanicalDefinition.Id, so this path relies on Init
            // having received a mechanical definition.
            if (Animation == null || Effects == null)
            {
                this.GetLogger(m_mechanicalDefinition)
                    .Error($"Bad definition for mechanical block {m_mechanicalDefinition.Id}, it is missing animation component and/or effects component.");
                // Returns before subscribing to ParentChanged, so a removed component leaves no
                // handler on the hierarchy.
                Container.Remove(this);

                return;
            }

            // Removed again in OnBeforeRemovedFromContainer.
            Entity.Hierarchy.ParentChanged += HandleParentChange;
        }

        /// <summary>
        /// Handles the parent component changes.
        /// </summary>
        /// <param name="target">The target's component</param>
        /// <param name="oldParent">The old parent's component</param>
        /// <param name="newParent">The new parent's component</param>
        void HandleParentChange(MyHierarchyComponent target, MyHierarchyComponent oldParent, MyHierarchyComponent newParent)
        {
            // After a reparent, both cached lookups are taken from the new parent entity's
            // components.
            m_buildingComponent = Entity.Parent.Components.Get<MyGridBuildingComponent>();
            m_gridDataComponent = Entity.Parent.Components.Get<MyGridDataComponent>();
        }

        /// <summary>
        /// Sets up grid links only when a mechanical definition exists, and network registration
        /// only when the parent grid has a building component.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            if (m_mechanicalDefinition == null)
                return;

            m_buildingComponent = Entity.Parent.Components.Get<MyGridBuildingComponent>();
            m_gridDataComponent = Entity.Parent.Components.Get<MyGridDataComponent>();
            // Matched by the unsubscribe in OnBeforeRemovedFromContainer; a move to another grid
            // triggers re-registration through OnBlockMove.
            m_blockComponent.Move += OnBlockMove;

            // Starts every block without rotation; the source subclass ignores writes to Rotation,
            // so for it this has no effect.
            Rotation = MyMechanicalPowerSystem.MechanicalPowerRotation.None;

            if (m_buildingComponent == null)
                return;

            System = Entity.Parent.Components.Get<MyMechanicalPowerSystem>();
            // Registration waits 16 frames instead of happening immediately during scene
            // insertion.
            AddScheduledCallback(RegisterForWatchingStart, 16L);
        }

        [Update(false)]
        private void RegisterForWatchingStart(long deltaFrames)
        {
            // The entity can be gone by the time the delayed callback fires.
            if (Entity == null)
                return;

            // Run state changed once now, then register for watching..
            OnIsWorkingChanged(m_buildingComponent, m_blockComponent.Block.Id, null);
            m_buildingComponent.RegisterForWatching(m_blockComponent.Block.Id, OnIsWorkingChanged);
        }


        /// <summary>
        /// Tears down in reverse: the hierarchy and move handlers, the building watch, then system
        /// registration; the final step fires ClearProblem events before the base removal runs.
        /// </summary>
        public override void OnBeforeRemovedFromContainer()
        {
            Entity.Hierarchy.ParentChanged -= HandleParentChange;

            m_blockComponent.Move -= OnBlockMove;

            if (Entity != null && m_buildingComponent != null)
                m_buildingComponent.UnregisterFromWatching(m_blockComponent.Block.Id, OnIsWorkingChanged);

            if (System != null)
                System.Unregister(this);

            UnregisterFromMechanicalSystem();

            base.OnBeforeRemovedFromContainer();
        }

        /// <summary>
        /// A null port is ignored; otherwise any connection already stored on that port is
        /// overwritten.
        /// </summary>
        public void ConnectTo(string port, MyMechanicalPowerSystem.PowerConnection connection)
        {
            if (port == null)
                return;

            ConnectionMap[port] = connection;
        }

        /// <summary>
        /// With a port, only this side's entry is dropped. Without one, each connected node is
        /// first told to drop its own entry for the port stored in the connection (the other
        /// block's port name), and then the whole map is cleared.
        /// </summary>
        public void Disconnect(string port = null)
        {
            if (!string.IsNullOrEmpty(port))
            {
                ConnectionMap.Remove(port);
            }
            else
            {
                foreach (var conn in ConnectionMap)
                {
                    if (conn.Value.Node != null)
                        conn.Value.Node.Disconnect(conn.Value.Port);
                }
                ConnectionMap.Clear();
            }
        }

        /// <summary>
        /// Moves the three group handlers from the old group to the new one, then calls the
        /// handlers directly with the current values so events and animation update without waiting
        /// for the next group change.
        /// </summary>
        public void SetGroup(MyMechanicalPowerSystem.MechanicalPowerGroup group)
        {
            if (Group != null)
            {
                Group.PowerStateChanged -= OnPowerStateChanged;
                Group.RelativePowerChanged -= OnRelativePowerChanged;
                Group.RotationalAlignmentChanged -= OnRotationalAlignmentChanged;
            }

            Group = group;

            if (Group != null)
            {
                Group.PowerStateChanged += OnPowerStateChanged;
                Group.RelativePowerChanged += OnRelativePowerChanged;
                Group.RotationalAlignmentChanged += OnRotationalAlignmentChanged;

                OnPowerStateChanged(Group, Group.IsPowered);
                OnRelativePowerChanged(Group, Group.RelativePower);
                OnRotationalAlignmentChanged(Group);
            }
            else
            {
                // Leaving all groups is reported as unpowered, with zero relative power and no
                // alignment.
                OnPowerStateChanged(null, false);
                OnRelativePowerChanged(null, 0);
                OnRotationalAlignmentChanged(null);
            }
        }

        /// <summary>
        /// Triggers EventBus events; and can be overriden.
        /// If port is not mentioned, will trigger components definition routes..
        /// </summary>
        public void TriggerProblem(string port = null)
        {
            if (m_eventBus == null)
                return;

            Effects.VolumeMultiplier = 1.0f;

            if (!string.IsNullOrEmpty(port))
            {
                m_eventBus.Invoke($"{NOT_POWERED_EVENT_NAME_PREFIX}_{port}", false);
                m_eventBus.Invoke($"{NOT_WORKING_EVENT_NAME_PREFIX}_{port}", false);
            }
            else
            {
                if (m_mechanicalDefinition != null)
                {
                    foreach (string connection in m_mechanicalDefinition.Connections)
                    {
                        m_eventBus.Invoke($"{NOT_POWERED_EVENT_NAME_PREFIX}_{connection}", false);
                        m_eventBus.Invoke($"{NOT_WORKING_EVENT_NAME_PREFIX}_{connection}", false);
                    }
                }
            }
        }

        /// <summary>
        /// Triggers EventBus events; and can be overriden.
        /// If port is not mentioned, will trigger components definition routes..
        /// </summary>
        public void ClearProblem(string port = null)
        {
            if (m_eventBus == null)
                return;

            if (!string.IsNullOrEmpty(port))
            {
                m_eventBus.Invoke($"{WORKING_EVENT_NAME_PREFIX}_{port}", false);

                if (RelativePower > 0)
                    m_eventBus.Invoke($"{IS_POWERED_EVENT_NAME_PREFIX}_{port}", false);
                else
                    m_eventBus.Invoke($"{NOT_POWERED_EVENT_NAME_PREFIX}_{port}", false);
            }
            else
            {
                if (m_mechanicalDefinition != null)
                {
                    foreach (string connection in m_mechanicalDefinition.Connections)
                    {
                        m_eventBus.Invoke($"{WORKING_EVENT_NAME_PREFIX}_{connection}", false);

                        if (RelativePower > 0)
                            m_eventBus.Invoke($"{IS_POWERED_EVENT_NAME_PREFIX}_{connection}", false);
                        else
                            m_eventBus.Invoke($"{NOT_POWERED_EVENT_NAME_PREFIX}_{connection}", false);
                    }
                }
            }
        }

        /// <summary>
        /// Starts new animation, cancelling old one, if it was playing
        /// </summary>
        /// <param name="animation">Animation name.</param>
        /// <param name="time">Start time. From 0 to 1.</param>
        /// <param name="playbackSpeed">Playback speed multiplier, should be 0..</param>
        protected void PlayAnimation(MyStringHash animation, float time, float playbackSpeed = 1f)
        {
            // The component's StartAnimation takes the playback speed before the start time, which
            // is the order this call uses.
            if (Animation != null)
                Animation.StartAnimation(animation, playbackSpeed, time);
        }

        /// <summary>
        /// Sets current animation playback speed multiplier.
        /// </summary>
        /// <param name="playbackSpeed">Playback speed multiplier.</param>
        protected void SetPlaybackSpeed(float playbackSpeed)
        {
            // Volume scales linearly from 0.3 to 1.0: speed 0 gives 0.3, 0.5 gives 0.65 and 1
            // gives 1.0.
            Effects.VolumeMultiplier = 0.3f + 0.7f * playbackSpeed;

            if (Animation != null)
                Animation.SetPlaybackSpeed(playbackSpeed);
        }

        /// <summary>
        /// Tries to refresh connections of specified type
        /// </summary>
        protected virtual void RegisterInMechanicalSystem()
        {
            // Links only to neighbours that already belong to a group. Both sides get mirrored
            // connections that share the same Inverted flag.
            foreach (KeyValuePair<string, ConnectionHint> connection in GetPossibleConnections())
            {
                ConnectionHint hint = connection.Value;
                MyMechanicalComponentBase other = hint.Other;

                if (other != null && other.Group != null)
                {
                    other.ConnectTo(hint.OtherPort, new MyMechanicalPowerSystem.PowerConnection
                    {
                        Node = this,
                        Port = hint.Port,
                        Inverted = hint.Inverted
                    });

                    ConnectTo(connection.Key, new MyMechanicalPowerSystem.PowerConnection
                    {
                        Node = other,
                        Port = hint.OtherPort,
                        Inverted = hint.Inverted
                    });

                    // A block without a group joins the neighbour's group. When both have groups,
                    // they merge so that the larger one absorbs the smaller one.
                    if (Group == null)
                    {
                        other.Group.Add(this);
                    }
                    else
                    {
                        // With counts 4 and 4, this group absorbs the other; with 3 and 5, the
                        // neighbour's group absorbs this one.
                        if (Group.Count >= other.Group.Count)
                            Group.Merge(other.Group);
                        else if (Group.Count < other.Group.Count)
                            other.Group.Merge(Group);
                    }
                }
            }

            // If no grouped neighbour was found, the block is handed to the system's Register
            // instead.
            if (Group == null)
                System.Register(this);
        }

        protected virtual void UnregisterFromMechanicalSystem()
        {
            ClearProblem();
        }

        /// <summary>
        /// Animations change only where Sync.IsServer is true; this runs on each rotational
        /// alignment change.
        /// </summary>
        protected virtual void PowerChanged()
        {
            if (Sync.IsServer)
                UpdateAnimations();
        }

        /// <summary>
        /// Detects possible connections with another blocks
        /// </summary>
        /// <returns></returns>
        protected virtual Dictionary<string, ConnectionHint> GetPossibleConnections()
        {
            if (Entity == null)
                return null;

            var possibleConnections = new Dictionary<string, ConnectionHint>();

            var blocks = new List<MyBlock>();
            m_gridDataComponent.GetNeighbors(m_blockComponent.Block, blocks, false);

            if (blocks.Count == 0)
                return possibleConnections;

            foreach (var block in blocks)
                GetBlockConnections(possibleConnections, block);

            return possibleConnections;
        }

        /// <summary>
        /// Resolves the neighbour's entity through the grid hierarchy and skips blocks with no
        /// mechanical component. It then tests this block's dummies against the neighbour's.
        /// </summary>
        private void GetBlockConnections(Dictionary<string, ConnectionHint> connections, MyBlock block)
        {
            if (block == null)
                return;

            MyEntity blockEntity = Entity.Parent.Components.Get<MyGridHierarchyComponent>().GetBlockEntity(block.Id);
            if (blockEntity == null)
                return;

            var other = blockEntity.Components.Get<MyMechanicalComponentBase>();

            if (other == null)
                return;

            List<MyModelDummy> leftDummies = GetConnectionDummies();
            List<MyModelDummy> rightDummies = other.GetConnectionDummies();

            ConnectionHint? connection = GetPowerConnection(this, leftDummies, other, rightDummies);
            if (connection != null)
                connections[connection.Value.Port] = connection.Value;
        }

        /// <summary>
        /// The mechanical component is looked up from the moved block's container, then re-pointed
        /// at the new grid's data and power system before it registers again.
        /// </summary>
        protected virtual void OnBlockMove(MyBlockComponent block, MyGridDataComponent newGridData)
        {
            MyMechanicalComponentBase self = block.Container.Get<MyMechanicalComponentBase>();

            if (self == null)
                return;

            self.m_gridDataComponent = newGridData;
            self.System = newGridData.Entity.Get<MyMechanicalPowerSystem>();
            self.RegisterInMechanicalSystem();
        }

        /// <summary>
        /// Left rotation plays the clockwise animation and Right plays the counter-clockwise one,
        /// starting at time 0 with the group's relative power as speed. An animation that is
        /// already active is not restarted.
        /// </summary>
        protected void UpdateAnimations()
        {
            if (m_mechanicalDefinition == null)
                return;

            if (Animation != null)
            {
                switch (Rotation)
                {
                    case MyMechanicalPowerSystem.MechanicalPowerRotation.None:
                        Animation.StopAnimation();
                        break;
                    case MyMechanicalPowerSystem.MechanicalPowerRotation.Left:
                        if (Animation.ActiveAnimation != m_mechanicalDefinition.ClockwiseAnimation)
                            Animation.StartAnimation(m_mechanicalDefinition.ClockwiseAnimation, PowerGroup != null ? PowerGroup.RelativePower : 0, 0);

                        break;
                    case MyMechanicalPowerSystem.MechanicalPowerRotation.Right:
                        if (Animation.ActiveAnimation != m_mechanicalDefinition.CounterClockwiseAnimation)
                            Animation.StartAnimation(m_mechanicalDefinition.CounterClockwiseAnimation, PowerGroup != null ? PowerGroup.RelativePower : 0, 0);

                        break;
                }
            }
        }

        /// <summary>
        /// Speed is capped at 1 and is zero when unpowered: a powered group at relative power 1.5
        /// plays at 1, while an unpowered one or power 0 plays at 0.
        /// </summary>
        private void UpdateAnimationSpeed()
        {
            if (Group == null || RelativePower <= 0)
            {
                SetPlaybackSpeed(0);
                return;
            }

            float speed = Group.IsPowered ? Math.Min(Group.RelativePower, 1) : 0;
            SetPlaybackSpeed(speed);
        }

        /// <summary>
        /// Returns the model dummies whose names match the definition's connections, in definition
        /// order. Names the model lacks are skipped, and the list is empty when the model is not an
        /// MyModel.
        /// </summary>
        private List<MyModelDummy> GetConnectionDummies()
        {
            var dummies = new List<MyModelDummy>();

            if (m_mechanicalDefinition == null || Entity == null)
                return dummies;

            if (m_blockComponent == null || m_blockComponent.Block.Model == null)
                return dummies;

            foreach (string name in m_mechanicalDefinition.Connections)
            {
                if (m_blockComponent.Block.Model is MyModel model && model.Dummies.TryGetValue(name, out var dummy))
                    dummies.Add(dummy);
            }
            return dummies;
        }

        /// <summary>
        /// Detects possible connections between two blocks
        /// </summary>
        /// <param name="left"></param>
        /// <param name="leftDummies"></param>
        /// <param name="right"></param>
        /// <param name="rightDummies"></param>
        /// <returns></returns>
        private static ConnectionHint? GetPowerConnection(MyMechanicalComponentBase left, List<MyModelDummy> leftDummies, MyMechanicalComponentBase right,
            List<MyModelDummy> rightDummies)
        {
            // Moves each dummy into world space with its entity's matrix, which is cast to single
            // precision.
            if (right.Entity == null)
                return null;

            MatrixD leftTransform = left.Entity.WorldMatrix;
            MatrixD rightTransform = right.Entity.WorldMatrix;

            foreach (var leftDummy in leftDummies)
            {
                Matrix leftDummyTransform = leftDummy.Matrix;
                leftDummyTransform = Matrix.Multiply(leftDummyTransform, (Matrix)leftTransform);

                foreach (var rightDummy in rightDummies)
                {
                    Matrix rightDummyTransform = rightDummy.Matrix;
                    rightDummyTransform = Matrix.Multiply(rightDummyTransform, (Matrix)rightTransform);

                    // Dummies must lie within 0.1 units of each other, since the squared distance
                    // must be below 0.01.
                    if ((rightDummyTransform.Translation - leftDummyTransform.Translation).LengthSquared() < 0.01f)
                    {
                        Vector3 dummyMin = Vector3.Normalize(leftDummyTransform.Right);
                        Vector3 dummyMax = Vector3.Normalize(rightDummyTransform.Right);

                        // Right axes must be parallel or opposite: a dot of 1 gives a normal link
                        // and -1 an inverted one, while a dot of 0.5 is skipped even when the
                        // positions coincide.
                        float dot = Vector3.Dot(dummyMin, dummyMax);

                        var hint = new ConnectionHint {Port = leftDummy.Name, Other = right, OtherPort = rightDummy.Name};

                        if (dot < -0.99f)
                        {
                            hint.Inverted = true;
                            // The first matching pair wins, so a neighbour contributes at most one
                            // connection.
                            return hint;
                        }

                        if (dot > 0.99f)
                        {
                            hint.Inverted = false;
                            return hint;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Draws only while the static debug flag is set. Dummies are fetched again for as long as
        /// the cache is empty.
        /// </summary>
        public virtual void DebugDraw()
        {
            if (!MyMechanicalPowerSystem.DebugDrawConnectionDummies)
                return;

            if (m_connectionDummies == null || m_connectionDummies.Count == 0)
                m_connectionDummies = GetConnectionDummies();

            Color color = Group != null ? Group.NodeColor : Color.DodgerBlue;

            foreach (MyModelDummy dummy in m_connectionDummies)
            {
                MatrixD worldTransform = (MatrixD)dummy.Matrix * Entity.PositionComp.WorldMatrix;
                Vector3D dir = Vector3D.Normalize(worldTransform.Right);
                // The arrow starts half a unit along the dummy's Right axis and extends one more
                // unit along it.
                var v2 = worldTransform.Translation + worldTransform.Right * 0.5;

                MyRenderProxy.DebugDrawText3D(worldTransform.Translation, dummy.Name, color, 0.7f, false);
                MyRenderProxy.DebugDrawArrow3D(v2, v2 + worldTransform.Right, color, color, false);
                MyRenderProxy.DebugDrawOBB(worldTransform, color, 0.5f, false, true);
            }
        }

        private void OnIsWorkingChanged(MyGridBuildingComponent gridBuildingComp, BlockId blockId, MyBlockStructuralState blockStructuralState)
        {
            // This is checked case is a check made on the MyPowerStage.GoToOrCreateStage caused by removal of the grid block 
            // The PowerStage was deleted at once, whilst this was check in a method a subsequent, causing it to be trying to access a null object
            AddScheduledCallback(UpdateRegistration, 1L);
        }

        /// <summary>
        /// Runs one frame after each functional-state change. A functional block registers and has
        /// its speed forced to 0 while it still has no power; a non-functional one leaves the
        /// system and fires ClearProblem.
        /// </summary>
        [Update(false)]
        protected virtual void UpdateRegistration(long deltaFrames)
        {
            if (Entity == null || Entity.MarkedForClose)
                return;

            // registration point ! 
            if (m_buildingComponent.IsBlockFunctional(m_blockComponent.Block.Id))
            {
                RegisterInMechanicalSystem();

                if (RelativePower == 0)
                    SetPlaybackSpeed(0);
            }
            else
            {
                if (System != null)
                    System.Unregister(this);

                UnregisterFromMechanicalSystem();
            }
        }

        private void OnRotationalAlignmentChanged(MyMechanicalPowerSystem.MechanicalPowerGroup group)
        {
            PowerChanged();
        }

        /// <summary>
        /// Sends IsPowered for every connection when power is above zero and NotPowered otherwise,
        /// then updates the playback speed.
        /// </summary>
        private void OnRelativePowerChanged(MyMechanicalPowerSystem.MechanicalPowerGroup group, float power)
        {
            if (m_eventBus != null)
            {
                foreach (string connection in m_mechanicalDefinition.Connections)
                {
                    if (power > 0)
                        m_eventBus.Invoke($"{IS_POWERED_EVENT_NAME_PREFIX}_{connection}", false);
                    else
                        m_eventBus.Invoke($"{NOT_POWERED_EVENT_NAME_PREFIX}_{connection}", false);
                }
            }

            UpdateAnimationSpeed();
        }

        private void OnPowerStateChanged(MyMechanicalPowerSystem.MechanicalPowerGroup group, bool powered)
        {
            UpdateAnimationSpeed();
        }
        /// <summary>
        /// Only names built in Init count; subclasses may override this.
        /// </summary>
        public virtual bool HasEvent(string eventName) => m_componentEvents.Contains(eventName);
    }
}
