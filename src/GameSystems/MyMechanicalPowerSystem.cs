namespace Medieval.GameSystems
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Medieval.Definitions.MechanicalPower;
    using Medieval.MechanicalPower;
    using Medieval.ObjectBuilders.Components.MechanicalPower;
    using Sandbox.Game.World;
    using VRage.Components;
    using VRage.Components.Entity.Camera;
    using VRage.Engine;
    using VRage.Game;
    using VRage.Game.Components;
    using VRage.Library.Collections;
    using VRage.Library.Utils;
    using VRage.Utils;
    using VRageMath;
    using VRageRender;
    using VRageRender.Messages;

    /// <summary>
    /// <para>Container component responsible managing the mechanical powering behaviour.</para>
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_MechanicalPowerSystem))]
    public class MyMechanicalPowerSystem : MyEntityComponent
    {
        public static bool DebugDrawGroups = false;

        public static bool DebugDrawConnectionDummies = false;

        /// <summary>
        /// Squared distance, compared with DistanceSquared to avoid a square root; 20 * 20 limits
        /// drawing to 20 units.
        /// </summary>
        public static float DebugDrawDistanceSquared = 20 * 20;

        private float m_transmissionFrictionMultiplier;

        private HashSet<MechanicalPowerGridNode> m_nodes = new HashSet<MechanicalPowerGridNode>();

        /// <summary>
        /// Gets the transmission multiplier for each transmission node.
        /// </summary>
        public float TransmissionFrictionMultiplier => m_transmissionFrictionMultiplier;

        /// <inheritdoc/>
        public override string DebugName => "Mechanical Power";

        /// <inheritdoc/>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // For any other definition type the multiplier stays 0, which removes the friction
            // term from the RecalculateRelativePower formula.
            if (!(definition is MyMechanicalPowerSystemDefinition def))
            {
                return;
            }

            m_transmissionFrictionMultiplier = def.TransmissionFrictionMultiplier;
        }

        /// <inheritdoc/>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // The handler is unsubscribed in OnRemovedFromScene; without that the static event
            // would keep this component alive.
            MyDebugDrawSettings.OnDebugDrawChanged += MyDebugDrawSettings_OnDebugDrawChanged;
        }

        /// <inheritdoc/>
        public override void OnRemovedFromScene()
        {
            MyDebugDrawSettings.OnDebugDrawChanged -= MyDebugDrawSettings_OnDebugDrawChanged;
            base.OnRemovedFromScene();
        }

        /// <summary>
        /// Hook the debug draw function updates when needed.
        /// </summary>
        /// <param name="isEnabled">The current state of the debug draw.</param>
        private void MyDebugDrawSettings_OnDebugDrawChanged(bool isEnabled)
        {
            if (isEnabled)
            {
                this.AddFixedUpdate(this.DebugDraw);
            }
            else
            {
                this.RemoveFixedUpdate(this.DebugDraw);
            }
        }

        /// <summary>
        /// Debug draws the data if active.
        /// </summary>
        [FixedUpdate(false, 666)]
        public void DebugDraw()
        {
            if (!DebugDrawGroups || Entity == null || MyCameraComponent.ActiveCamera == null)
            {
                return;
            }

            if (m_nodes == null || m_nodes.Count == 0)
            {
                return;
            }

            // 10000 is 100 squared, so groups are drawn only when the camera is within 100 units
            // of the entity.
            if ((Entity.GetPosition() - MyCameraComponent.ActiveCamera.GetPosition()).LengthSquared() > 10000)
            {
                return;
            }

            foreach (var node in m_nodes)
            {
                node.DebugDraw();
            }
        }

        /// <summary>
        /// Registers the give node in the grid, creating a <see cref="MechanicalPowerGroup"/>
        /// for it automatically.
        /// </summary>
        /// <param name="node">The node to register.</param>
        public void Register(MyMechanicalComponentBase node)
        {
            if (node == null)
            {
                return;
            }

            // A node belongs to at most one group, so it is detached first; that removal may split
            // or empty its old group.
            if (node.PowerGroup != null)
            {
                node.PowerGroup.Remove(node);
            }

            // Every registration creates a fresh group holding only this node; joining other
            // groups is handled elsewhere through Merge or AddRecursive.
            var group = new MechanicalPowerGroup();
            this.Add(group);
            group.Add(node);
        }

        /// <summary>
        /// Unregisters the given node from the grid.
        /// </summary>
        /// <param name="node">The node to unregister.</param>
        public void Unregister(MyMechanicalComponentBase node)
        {
            if (node == null)
            {
                return;
            }

            if (node.PowerGroup == null)
            {
                return;
            }

            node.PowerGroup.Remove(node);
        }

        /// <summary>
        /// Adds the given node to <see cref="m_nodes"/> and set this as <see cref="MechanicalPowerGridNode.Parent"/>.
        /// </summary>
        /// <param name="node">The node to add.</param>
        public void Add(MechanicalPowerGridNode node)
        {
            if (node == null)
            {
                return;
            }

            if (m_nodes == null)
            {
                m_nodes = new HashSet<MechanicalPowerGridNode>();
            }

            // Parent is set only when the node is new to this set.
            if (m_nodes.Add(node))
            {
                node.Parent = this;
            }
        }

        /// <summary>
        /// Removes a node from <see cref="m_nodes"/>.
        /// </summary>
        /// <param name="node">The node to remove.</param>
        public void Remove(MechanicalPowerGridNode node)
        {
            if (node == null || m_nodes == null || m_nodes.Count == 0)
            {
                return;
            }

            // Parent is not cleared, so a removed group still points at this system.
            m_nodes.Remove(node);
        }

        #region Internal data

        /// <summary>
        /// Describes the rotation speed of the entire group in relation to the connected power sources.
        /// </summary>
        public enum MechanicalPowerRotation
        {
            /// <summary>
            /// Nothing is being rotated.
            /// </summary>
            None,

            /// <summary>
            /// Rotational power is being applied in a counter clockwise direction.
            /// </summary>
            Left,

            /// <summary>
            /// Rotational power is being applied in a clockwise direction.
            /// </summary>
            Right
        }

        /// <summary>
        /// The base node of the power grid.
        /// </summary>
        public abstract class MechanicalPowerGridNode
        {
            /// <summary>
            /// The power system component.
            /// </summary>
            public MyMechanicalPowerSystem Parent;

            /// <summary>
            /// Gets the friction value of the current node/group.
            /// </summary>
            public virtual int Friction => 0;

            /// <summary>
            /// Gets the debug drawing color for the current node.
            /// </summary>
            public Color NodeColor { get; protected set; }

            /// <summary>
            /// Initializes a new instance of <see cref="MechanicalPowerGridNode"/>.
            /// </summary>
            protected MechanicalPowerGridNode()
            {
                // Random color, so groups can be told apart in debug drawing.
                this.NodeColor = (Color)new Vector4(MyRandom.Instance.NextFloat(), MyRandom.Instance.NextFloat(), MyRandom.Instance.NextFloat(), 1);
            }

            /// <summary>
            /// Debug draws a node.
            /// </summary>
            public virtual void DebugDraw()
            {
            }
        }

        /// <summary>
        /// Specialized node implementation to simulate the operation of a switch.
        /// </summary>
        public class MechanicalPowerSwitch : MechanicalPowerGridNode
        {
        }

        /// <summary>
        /// Specialized implementation of <see cref="MechanicalPowerGridNode"/> as a set of linked mechanical components.
        /// </summary>
        public class MechanicalPowerGroup : MechanicalPowerGridNode
        {
            /// <summary>
            /// Gets a set of power sources contained in the group.
            /// </summary>
            public HashSet<MyMechanicalSourceComponent> Sources = new HashSet<MyMechanicalSourceComponent>();

            /// <summary>
            /// Gets a set of nodes contained in the group.
            /// </summary>
            public HashSet<MyMechanicalComponentBase> Nodes = new HashSet<MyMechanicalComponentBase>();

            /// <summary>
            /// Gets the total amount of power applied to the group.
            /// </summary>
            public int TotalPower { get; private set; }

            /// <summary>
            /// Gets the total amount of friction applied to the group.
            /// </summary>
            public int TotalFriction { get; private set; }

            /// <summary>
            /// Gets the number of transmission stages in the group.
            /// </summary>
            public int TransmissionCount { get; private set; }

            /// <summary>
            /// Gets the relative power available in the group.
            /// </summary>
            public float RelativePower { get; private set; }

            /// <summary>
            /// Gets or sets whether the group has enough power to propagate rotation.
            /// </summary>
            public bool IsPowered { get; private set; }

            /// <summary>
            /// <para>Gets the total number of nodes contained in the group.</para>
            /// </summary>
            public int Count => Nodes?.Count ?? 0;

            /// <summary>
            /// Gets whether the node container is empty.
            /// </summary>
            public bool IsEmpty => Nodes == null || Nodes.Count == 0;

            /// <inheritdoc/>
            public override int Friction => TotalFriction;

            /// <summary>
            /// Event triggered whenever the power state of <see cref="MechanicalPowerGroup"/> changes.
            /// </summary>
            public event Action<MechanicalPowerGroup, bool> PowerStateChanged;

            /// <summary>
            /// Event triggered whenever the relative power of <see cref="MechanicalPowerGroup"/> changes.
            /// </summary>
            public event Action<MechanicalPowerGroup, float> RelativePowerChanged;

            /// <summary>
            /// Event triggered whenever the relative rotational alignment
            /// of components in <see cref="MechanicalPowerGroup"/> changes.
            /// </summary>
            public event Action<MechanicalPowerGroup> RotationalAlignmentChanged;

            /// <inheritdoc/>
            public override void DebugDraw()
            {
                if (Nodes == null || Nodes.Count == 0)
                {
                    return;
                }

                var firstNode = Nodes.First();
                if (firstNode != null && firstNode.Entity != null)
                {
                    MyRenderProxy.DebugDrawText3D(firstNode.Entity.GetPosition(), string.Format("G (P:{0} F:{1} TC:{2} RP:{3})", TotalPower, TotalFriction, TransmissionCount, RelativePower), NodeColor, 0.65f, true, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, -1, false, SpriteBatchMode.Default);
                }

                foreach (var node in Nodes)
                {
                    if (MySector.ActiveCamera != null && node.Entity != null)
                    {
                        if (Vector3D.DistanceSquared(MySector.ActiveCamera.GetWorldMatrix().Translation, node.Entity.WorldMatrix.Translation) > DebugDrawDistanceSquared)
                            continue;
                        
                    }

                    node.DebugDraw();
                }
            }

            /// <summary>
            /// Adds a node to the group, running power data recalculation.
            /// Note that this does not recursively add existing connections to the group.
            /// </summary>
            /// <param name="node">The node to add.</param>
            public void Add(MyMechanicalComponentBase node)
            {
                // Duplicates are ignored, so counters such as TransmissionCount are incremented
                // once per distinct node.
                if (node == null || !Nodes.Add(node))
                {
                    return;
                }

                node.SetGroup(this);

                // Recompute the transmission count, in case a transmission node was added to the group.
                if (node is MyMechanicalTransmissionComponent)
                {
                    TransmissionCount++;
                }

                if (node is MyMechanicalSourceComponent source)
                {
                    Sources.Add(source);
                }

                this.Recalculate();
            }

            /// <summary>
            /// Recursively adds a node to the group, including it's non-grouped connections, and
            /// running power data recalculation.
            /// </summary>
            /// <param name="node">The node to add.</param>
            /// <param name="recalculate">Whether to recalculate the group.</param>
            public void AddRecursive(MyMechanicalComponentBase node, bool recalculate = true)
            {
                // Nodes.Add returning false also ends the recursion, so cycles in the connections
                // terminate.
                if (node == null || !Nodes.Add(node))
                {
                    return;
                }

                node.SetGroup(this);

                // Recompute the transmission count, in case a transmission node was added to the group.
                if (node is MyMechanicalTransmissionComponent)
                {
                    TransmissionCount++;
                }

                if (node is MyMechanicalSourceComponent source)
                {
                    Sources.Add(source);
                }

                // Add the ungrouped connections to the group.
                foreach (var link in node.Connections)
                {
                    var child = link.Value.Node;
                    // Only nodes with no group are pulled in; nodes that already belong to another
                    // group, including this one, are left alone.
                    if (child != null && child.PowerGroup == null)
                    {
                        // Children skip recalculation, so the whole connected set is recalculated
                        // once, by the top call.
                        AddRecursive(child, false);
                    }
                }

                if (recalculate)
                {
                    this.Recalculate();
                }
            }

            /// <summary>
            /// Batch adds several nodes to the group, triggering recalculation only once after finished.
            /// </summary>
            public void BatchAdd(IEnumerable<MyMechanicalComponentBase> nodes)
            {
                if (nodes == null)
                {
                    return;
                }

                foreach (var node in nodes)
                {
                    // A null entry would throw here; unlike Add, nulls are not filtered.
                    if (!Nodes.Add(node))
                    {
                        continue;
                    }

                    node.SetGroup(this);

                    if (node is MyMechanicalTransmissionComponent)
                        TransmissionCount++;

                    if (node is MyMechanicalSourceComponent source)
                        Sources.Add(source);
                }

                this.Recalculate();
            }

            /// <summary>
            /// Removes a node from the group, running power data recalculation.
            /// If events arise that need to query the node's power group, they should be
            /// subscribed after calling this function.
            /// </summary>
            /// <param name="node">The node to remove.</param>
            public void Remove(MyMechanicalComponentBase node)
            {
                if (node == null || !Nodes.Remove(node))
                {
                    return;
                }

                // The group is cleared before Split, so that connected nodes which get regrouped
                // do not see this node as a member.
                node.SetGroup(null);

                if (node is MyMechanicalSourceComponent source)
                {
                    Sources.Remove(source);
                }

                if (node is MyMechanicalTransmissionComponent)
                {
                    TransmissionCount--;
                }

                // Disconnect nodes that were split off from the group.
                if (!this.Split(node))
                {
                    node.Disconnect();
                }

                // An empty group is removed from the system without recalculating.
                if (this.IsEmpty && Parent != null)
                {
                    Parent.Remove(this);
                }
                else
                {
                    this.Recalculate();
                }
            }

            /// <summary>
            /// <para>Removes all nodes in a group and assigns parented to NULL.</para>
            /// <para>To be able to remove the group you first need to remove it from it's parent.</para>
            /// </summary>
            /// <param name="disconnect">Whether to also disconnect the node.</param>
            public void Clear(bool disconnect = false)
            {
                // Nodes are taken one at a time, because the set cannot be modified during a
                // foreach.
                while (Nodes.Count > 0)
                {
                    var node = Nodes.First();
                    node.SetGroup(null);

                    if (disconnect)
                    {
                        node.Disconnect();
                    }

                    Nodes.Remove(node);
                }

                this.Sources.Clear();

                // Every total is reset, so a cleared group is unpowered; no events fire, because
                // Recalculate is not called.
                TransmissionCount = 0;
                IsPowered = false;
                TotalPower = 0;
                TotalFriction = 0;
                RelativePower = 0;

                if (Parent != null)
                {
                    // If the parent does not remove the instance, memory leak.
                    Parent.Remove(this);
                }
            }

            /// <summary>
            /// Merges all existing nodes in the given group into the current group,
            /// taking ownership from it.
            /// </summary>
            /// <param name="other">The group to merge.</param>
            public void Merge(MechanicalPowerGroup other)
            {
                if (other == this)
                {
                    return;
                }

                // The nodes are copied first, because Clear empties other.Nodes and detaches them
                // from other.
                var set = other.Nodes.ToList();
                other.Clear();
                this.BatchAdd(set);
            }

            #region Helpers

            /// <summary>
            /// Splits the group in two new groups if the removed node would cause a split condition.
            /// </summary>
            /// <param name="removedNode">The node to remove.</param>
            private bool Split(MyMechanicalComponentBase removedNode)
            {
                if (removedNode == null)
                {
                    return false;
                }

                var newGroups = new List<MyMechanicalComponentBase>();

                // Collects every live neighbour; two or more may end up in different components
                // once this node is gone.
                foreach (var link in removedNode.Connections) if (link.Value.Node != null)
                    {
                        newGroups.Add(link.Value.Node);
                    }

                // With fewer than two neighbours, removing the node cannot disconnect the rest, so
                // the group is kept.
                if (newGroups.Count < 2)
                {
                    return false;
                }

                removedNode.Disconnect();

                // The whole group is dissolved and rebuilt from each neighbour, so neighbours that
                // are still connected end up in one group again.
                this.Clear();

                foreach (var node in newGroups)
                {
                    // A neighbour that has already been grouped through an earlier neighbour's
                    // recursion is skipped, so each component gets exactly one group.
                    if (node.PowerGroup == null)
                    {
                        var group = new MechanicalPowerGroup();

                        if (Parent != null)
                            Parent.Add(group);
                        group.AddRecursive(node);
                    }
                }

                return true;
            }

            /// <summary>
            /// Walks the groups in a recursive manner recalculating the
            /// data of each node.
            /// </summary>
            public void Recalculate()
            {
                // The old values are captured before recalculating, so events fire only on a real
                // change.
                var oldState = IsPowered;
                var oldPower = RelativePower;
                // Power and friction must come first, because the relative power is derived from
                // both.
                this.RecalculatePower();
                this.RecalculateFriction();
                this.RecalculateRelativePower();

                // Reset rotation for every node.
                foreach (var node in Nodes)
                {
                    // Every rotation is reset before the traversal, because it uses None to mark
                    // unvisited nodes.
                    node.Rotation = MechanicalPowerRotation.None;
                    node.ClearProblem();
                }

                // When the group has no usable power, all nodes stay at None with no problems set.
                if (RelativePower > 0)
                {
                    // The traversal can detect collisions and set the group to unpowered with zero
                    // power; the events below report that final state.
                    this.RecalculateRotationalAlignment();

                    if (this.RotationalAlignmentChanged != null)
                    {
                        this.RotationalAlignmentChanged.Invoke(this);
                    }
                }

                this.TriggerPowerStateChange(oldState, oldPower);
            }

            /// <summary>
            /// Triggers the registered events whose targets changes in the given order.
            /// </summary>
            /// <param name="oldState">The old power state.</param>
            /// <param name="oldPower">The old relative power value.</param>
            private void TriggerPowerStateChange(bool oldState, float oldPower)
            {
                if (oldState != IsPowered && PowerStateChanged != null)
                {
                    PowerStateChanged.Invoke(this, IsPowered);
                }

                if (oldPower != RelativePower && RelativePowerChanged != null)
                {
                    RelativePowerChanged.Invoke(this, RelativePower);
                }
            }

            /// <summary>
            /// Calculates the ratio of power that can be used taking into consideration friction.
            /// </summary>
            private void RecalculateRelativePower()
            {
                // Effective friction grows by the multiplier per transmission; for example power
                // 100, friction 10, multiplier 1.2 and 2 transmissions gives 100 - 14.4 = 85.6.
                var softPower = TotalPower - (TotalFriction * Math.Pow(Parent != null ? Parent.TransmissionFrictionMultiplier : 1.2f, TransmissionCount));
                // Clamped at 0, so too much friction gives 0 relative power instead of a negative
                // ratio.
                softPower = Math.Max(softPower, 0);

                IsPowered = softPower > 0;
                // With the example above, 85.6 / 100 gives 0.856; a group with no power gives 0
                // instead of dividing by zero.
                RelativePower = TotalPower != 0 ? (float)(softPower / TotalPower) : 0;
            }

            /// <summary>
            /// Calculates the total friction.
            /// </summary>
            private void RecalculateFriction()
            {
                TotalFriction = Nodes.Sum(e => e.Friction);
            }

            /// <summary>
            /// Calculates the total power.
            /// </summary>
            private void RecalculatePower()
            {
                TotalPower = Nodes.Where(e => e is MyMechanicalSourceComponent).Cast<MyMechanicalSourceComponent>().Sum(e => e.Power);
            }

            /// <summary>
            /// Recalculates the rotational alignment, marking the components in the graph that have
            /// such alignment.
            /// </summary>
            private void RecalculateRotationalAlignment()
            {
                var unvisited = PoolManager.Get<Queue<MyMechanicalComponentBase>>();
                unvisited.Clear();
                // The traversal starts from the sources, breadth first; a source keeps its own
                // rotation, which is None where its data gives neither Left nor Right.
                foreach (var node in this.Sources)
                    unvisited.Enqueue(node);

                while (unvisited.Count > 0)
                {
                    var node = unvisited.Dequeue();
                    foreach (var connection in node.Connections)
                    {
                        var pl = connection.Value;
                        var child = pl.Node;

                        if (child == null)
                            continue;

                        if (child.Rotation != MechanicalPowerRotation.None)
                        {
                            // Handle path collisions.
                            if ((child.Rotation == node.Rotation && pl.Inverted) || (child.Rotation != node.Rotation && !pl.Inverted))
                            {
                                child.TriggerProblem(pl.Port);
                                IsPowered = false;
                                RelativePower = 0;
                            }
                        }
                        else
                        {
                            // Each node is enqueued once, when it is first given a rotation other
                            // than None, so the traversal ends even with cycles and None sources.
                            if (!pl.Inverted)
                            {
                                child.Rotation = node.Rotation;
                            }
                            else
                            {
                                // A None parent also yields Left on an inverted link, because
                                // anything other than Left maps to Left.
                                child.Rotation = node.Rotation == MechanicalPowerRotation.Left
                                    ? MechanicalPowerRotation.Right
                                    : MechanicalPowerRotation.Left;
                            }

                            if (child.Rotation != MechanicalPowerRotation.None)
                                unvisited.Enqueue(child);
                        }
                    }
                }

                // The queue is returned to the pool; it is cleared when it is next taken.
                PoolManager.Return(ref unvisited);
            }

            #endregion
        }

        /// <summary>
        /// Describes a connection between a power container and the
        /// port used and whether it is inverted.
        /// </summary>
        public struct PowerConnection
        {
            /// <summary>
            /// The node at the end of the connection.
            /// </summary>
            public MyMechanicalComponentBase Node;

            /// <summary>
            /// The port used to connect the current node to <see cref="PowerConnection.Node"/>.
            /// </summary>
            public string Port;

            /// <summary>
            /// Whether the connection is inverted.
            /// </summary>
            public bool Inverted;

            /// <summary>
            /// Gets a string representation of a connection.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} P:{1} I:{2}", Node != null ? Node.DebugName : "N/A", Port ?? "N/A", Inverted);
            }
        }
        #endregion
    }
}
