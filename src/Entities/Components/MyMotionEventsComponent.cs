/*
 * Turns an entity's motion into named events on its component event bus. Init builds threshold
 * monitors for linear and angular speed from the definition's event stops. On scene add, it finds
 * the nearest physics component up the parent chain and feeds squared speeds to the monitors on
 * every position change. Each monitor fires an event for every stop crossed in its configured
 * direction. For blocks with an impact event, it watches the parent grid for damage and fires the
 * impact event from a scheduled callback. Scene removal undoes the grid watch and the position
 * subscription.
 */
using System;
using Medieval.Definitions.Components;
using Medieval.Entities.Components.Grid;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Definitions.Components;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Entities;
using VRage;
using VRage.Engine;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library;
using VRageMath;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Definitions.Components;
using VRage.Entity.Block;
using VRage.Models;
using VRage.Profiler;
using VRage.Game;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_MotionEventsComponent)), MyDefinitionRequired(typeof(MyMotionEventsComponentDefinition)), MyDependency(typeof(MyComponentEventBus), Critical = true)]
    public class MyMotionEventsComponent : MyEntityComponent, IMyComponentEventProvider
    {
        private MyMotionEventsComponentDefinition m_definition;
        private MyPhysicsComponentBase m_physics;

        /// <summary>
        /// Null when the definition lists no stops for that quantity; updates skip null monitors.
        /// </summary>
        private ContinuousVariableMonitor m_velocity;
        private ContinuousVariableMonitor m_angularVelocity;

        [Automatic]
        private readonly MyComponentEventBus m_eventBus;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            m_definition = (MyMotionEventsComponentDefinition) definition;

            if (m_definition.VelocityEvents.Length > 0)
                m_velocity = new ContinuousVariableMonitor(m_definition.VelocityEvents);

            if (m_definition.AngularVelocityEvents.Length > 0)
                m_angularVelocity = new ContinuousVariableMonitor(m_definition.AngularVelocityEvents);
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            var entityHierarchy = Entity.Hierarchy;
            // The physics component may belong to an ancestor, so it is looked up again whenever
            // the parent changes.
            if (entityHierarchy != null)
                entityHierarchy.ParentChanged += HierarchyOnParentChanged;
        }

        void HierarchyOnParentChanged(MyHierarchyComponent target, MyHierarchyComponent oldparent, MyHierarchyComponent newparent)
        {
            m_physics = GetPhysics();
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            m_physics = GetPhysics();

            if (Entity.PositionComp != null && m_physics != null)
                Entity.PositionComp.OnPositionChanged += PositionComp_OnPositionChanged;

            MyBlockComponent block = Entity.Get<MyBlockComponent>();

            if (!string.IsNullOrWhiteSpace(m_definition.ImpactEvent) && block != null)
            {
                // Assumes a block's parent is the grid entity that carries the building component.
                var gridBuildingComp = Entity.Parent.Get<MyGridBuildingComponent>();

                if (gridBuildingComp != null)
                {
                    gridBuildingComp.RegisterForWatching(block.Block.Id, HandleImpact);
                }
            }
        }

        private void HandleImpact(MyGridBuildingComponent gridBuildingComp, BlockId blockId, MyBlockStructuralState structuralState)
        {
            // The flag collapses damage reports that arrive before the callback runs into a single
            // impact event.
            if (structuralState.HasDamage && !m_scheduledImpact)
            {
                m_scheduledImpact = true;
                AddScheduledCallback(ScheduleImpact, 1);
            }
        }

        bool m_scheduledImpact;

        [Update(false)]
        private void ScheduleImpact(long deltaFrames)
        {
            m_eventBus.Invoke(m_definition.ImpactEvent);
            m_scheduledImpact = false;
        }

       
        private void PositionComp_OnPositionChanged(MyPositionComponentBase myPositionComponentBase)
        {
            if (m_physics == null)
                return;

            if (m_velocity != null)
            {
                // Squared speeds are compared against the stops' VelocitySquared values, so no
                // square root is needed.
                float value = m_physics.LinearVelocity.LengthSquared();
                m_velocity.UpdateValue(m_eventBus, value);
            }

            if (m_angularVelocity != null)
            {
                float value = m_physics.AngularVelocity.LengthSquared();
                m_angularVelocity.UpdateValue(m_eventBus, value);
            }
        }

        MyPhysicsComponentBase GetPhysics()
        {
            MyEntity entity = Entity;
            MyPhysicsComponentBase component = null;
            // Walks up the parent chain until some entity has physics; returns null if none does.
            while (component == null && entity != null)
            {
                component = entity.Physics;
                entity = entity.Parent;
            }

            return component;
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            MyBlockComponent block = Entity.Get<MyBlockComponent>();
            if (!string.IsNullOrWhiteSpace(m_definition.ImpactEvent) && block != null)
            {
                var gridBuildingComp = Entity.Parent.Get<MyGridBuildingComponent>();

                if (gridBuildingComp != null)
                {
                    gridBuildingComp.UnregisterFromWatching(block.Block.Id, HandleImpact);
                }
            }

            if (Entity.PositionComp != null)
                Entity.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
        }

        public override string DebugName => "MyMotionEventsComponent";

        public bool HasEvent(string eventName)
        {
            return m_definition.HasEvent(eventName);
        }

        /// <summary>
        /// Keeps track of which interval between consecutive stops the value lies in. Index i means
        /// the value lies between stop i-1 and stop i. The stops must be in ascending order for the
        /// binary search and the intervals to hold.
        /// </summary>
        class ContinuousVariableMonitor
        {
            MyMotionEventsComponentDefinition.ContinuousEventStop[] m_values;
            int m_velocityThreshold;
            float m_lowerVelThreshold;
            float m_upperVelThreshold;

            public ContinuousVariableMonitor(MyMotionEventsComponentDefinition.ContinuousEventStop[] values)
            {
                m_values = values;
                // Starts below the first stop, so a first value above some stops fires their
                // upward events.
                UpdatePosition(0);
            }

            int FindThreshold(float velocitySquared)
            {
                return m_values.BinaryIntervalSearch(x => Math.Sign(velocitySquared - x.VelocitySquared));
            }

            void UpdatePosition(int index)
            {
                if (index == 0)
                    m_lowerVelThreshold = float.NegativeInfinity;
                else
                    m_lowerVelThreshold = m_values[index - 1].VelocitySquared;

                if (index == m_values.Length)
                    m_upperVelThreshold = float.PositiveInfinity;
                else
                    m_upperVelThreshold = m_values[index].VelocitySquared;

                m_velocityThreshold = index;
            }

            void FireEvents(MyComponentEventBus eventBus, int newPosition)
            {
                // For example, with stops 1, 4 and 9 and an index of 0, a value of 10 gives an
                // index of 3. That checks stops 0, 1 and 2 and fires those marked Upwards.
                if (newPosition > m_velocityThreshold)
                {
                    //crossed upwards
                    for (int i = m_velocityThreshold; i < newPosition; i++)
                    {
                        if (m_values[i].Threshold == MyValueEventThreshold.Upwards)
                            eventBus.Invoke(m_values[i].Event);
                    }
                }
                else
                {
                    //crossed downwards
                    for (int i = m_velocityThreshold - 1; i >= newPosition; i--)
                    {
                        if (m_values[i].Threshold == MyValueEventThreshold.Downwards)
                            eventBus.Invoke(m_values[i].Event);
                    }
                }
            }

            public void UpdateValue(MyComponentEventBus eventBus, float value)
            {
                // The search runs only when the value leaves the current interval; a value equal
                // to a bound stays put.
                if (value < m_lowerVelThreshold || value > m_upperVelThreshold)
                {
                    int newVelocityPosition = FindThreshold(value);
                    FireEvents(eventBus, newVelocityPosition);
                    UpdatePosition(newVelocityPosition);
                }
            }
        }
    }
}
