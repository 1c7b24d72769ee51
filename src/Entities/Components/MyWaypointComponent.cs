/*
 * Shows an entity as a waypoint on the nearest planet. The waypoint is built once from the
 * definition at Init. When the entity enters the scene, the component copies and follows the
 * owner, registers itself with the planet's waypoint component, and keeps the waypoint at the
 * centre of the entity's bounds. Leaving the scene undoes each hook, and the definition can limit
 * the waypoint to its owner.
 */
using Medieval.Definitions.Components;
using Medieval.ObjectBuilders.Components;
using Sandbox.Game.Entities;
using System.Collections.Generic;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_WaypointComponent))]
    public class MyWaypointComponent : MyEntityComponent, IMyWaypointProvider
    {
        private MyWaypointComponentDefinition m_definition;
        private MyWaypoint m_waypoint;
        private MyEntityOwnershipComponent m_ownership;

        /// <summary>
        /// The planet the provider was added to, kept so removal reaches the same planet even after
        /// the entity has moved.
        /// </summary>
        private MyPlanet m_registeredPlanet;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyWaypointComponentDefinition)definition;

            m_waypoint = new MyWaypoint("", m_definition.Waypoint);
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Without a waypoint, nothing is registered or hooked.
            if (m_waypoint == null)
                return;

            m_ownership = Container.Get<MyEntityOwnershipComponent>();
            // Entities without an ownership component keep the waypoint's default owner.
            if (m_ownership != null)
            {
                m_ownership.OwnerChanged += OnOwnerChanged;
                m_waypoint.Owner = m_ownership.OwnerId;
            }

            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(Entity.PositionComp.GetPosition());
            if (planet != null)
            {
                var waypointComponent = planet.Components.Get<MyPlanetaryWaypointComponent>();
                if (waypointComponent != null)
                {
                    m_registeredPlanet = planet;
                    waypointComponent.AddWaypointProvider(this);
                }
            }

            // Called once directly so the waypoint has a position before any move happens.
            OnPositionChanged(Entity.PositionComp);
            Entity.PositionComp.OnPositionChanged += OnPositionChanged;
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            if (m_registeredPlanet != null)
            {
                var waypointComponent = m_registeredPlanet.Components.Get<MyPlanetaryWaypointComponent>();
                if (waypointComponent != null)
                    waypointComponent.RemoveWaypointProvider(this);
            }

            if(m_ownership != null)
                m_ownership.OwnerChanged -= OnOwnerChanged;
            Entity.PositionComp.OnPositionChanged -= OnPositionChanged;
        }

        private void OnOwnerChanged(MyEntityOwnershipComponent ownershipComponent, long oldOwner, long newOwner)
        {
            if (m_waypoint != null)
                m_waypoint.Owner = newOwner;
        }

        private void OnPositionChanged(MyPositionComponentBase obj)
        {
            if (m_waypoint != null)
                m_waypoint.Position = obj.WorldAABB.Center;
        }

        public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D location, double range)
        {
            if (m_waypoint == null)
                yield break;

            // With OnlyOwner set, other players get nothing; for example, a waypoint owned by 5 is
            // returned for player 5 only.
            if (m_definition.OnlyOwner && m_waypoint.Owner != player)
                yield break;

            yield return m_waypoint;
        }
    }
}
