/*
 * Tracks recent damage per planet area on the server, flags areas with heavy fighting, and shares
 * that set with clients, which turn it into waypoints. DamageApplied adds each hit's amount to the
 * area's slot in a free list. Update, registered with the session update component, decays every
 * slot, adds or removes areas using two separate thresholds, frees slots that have decayed away,
 * and broadcasts the flagged set. Clients receive the set through ReceiveAreasWithAction, and
 * GetWaypoints yields a waypoint at the center of each flagged area in range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Medieval.Definitions.GUI;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.Components;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Interfaces;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Session;
using VRage.Systems;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Planet
{
    [MyComponent(typeof(MyObjectBuilder_PlanetActionTrackingComponent))]
    [ReplicatedComponent]
    [SuppressMessage ("ReSharper", "UnusedMember.Local")]
    public class MyPlanetActionTrackingComponent : MyEntityComponent, IMyEventProxy, IMyWaypointProvider
    {
        public override string DebugName => "Planet Action Tracking";

        private MyPlanetAreasComponent m_planetAreas;
        /// <summary>
        /// Damage slots, created only on the server; the list is built with a default entry of
        /// AreaId -1, and loops skip entries whose AreaId is negative.
        /// </summary>
        private MyFreeList<DamageInfo> m_infos;
        /// <summary>
        /// Areas to free, gathered during the Update loop and processed after it so no slot is
        /// freed while the loop is walking the list.
        /// </summary>
        private HashSet<long> m_toDelete;
        /// <summary>
        /// Maps an area id to its slot in m_infos, so repeated hits on one area accumulate in a
        /// single entry.
        /// </summary>
        private Dictionary<long, int> m_areaIndex;
        /// <summary>
        /// Currently flagged areas; each broadcast replaces it on receivers.
        /// </summary>
        private HashSet<long> m_areasWithAction;
        private List<long> m_tmpListForSync;
        
        private const float LimitDamage = 1f;
        /// <summary>
        /// An area joins the set only above 75 and leaves only below 10, so damage hovering near
        /// one value does not toggle it every tick.
        /// </summary>
        private const float ActionDamageToAdd = 75f;
        private const float ActionDamageToRemove = 10f;
        /// <summary>
        /// Damage is scaled by 0.9 on each Update.
        /// </summary>
        private const float Multiplier = 0.9f;
        private const int UpdateInterval = 1000;

        // SERVER
        
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Without an areas component the method returns before any collection is created.
            m_planetAreas = Container.Get<MyPlanetAreasComponent>();

            if (m_planetAreas == null)
                return;

            m_areasWithAction = new HashSet<long>();
            
            // Only the server creates the damage slots and schedules Update; clients only receive
            // the flagged set.
            if (Sync.IsServer)
            {
                MyUpdateComponent updateComponent = MySession.Static.Components.Get<MyUpdateComponent>();

                if (updateComponent == null)
                    return;

                m_infos = new MyFreeList<DamageInfo>(16, new DamageInfo{AreaId = -1});
                m_areaIndex = new Dictionary<long, int>();
                m_toDelete = new HashSet<long>();
                
                updateComponent.AddForUpdate(Update, UpdateInterval);
            }

            MyWaypointSystem waypointSystem = MySession.Static.Components.Get<MyWaypointSystem>();

            // Waypoints are set up everywhere except a dedicated server; when no definition exists
            // for the tag, GetWaypoints falls back to the bare tag.
            if (waypointSystem != null && !Sandbox.Engine.Platform.Game.IsDedicated)
            {
                m_actionTag = waypointSystem.TryRegisterWaypointTag("Action", MyTexts.GetString(MyMedievalTexts.Description_ActionWaypoint));

                m_actionDef = MyDefinitionManager.Get<MyWaypointDefinition>(m_actionTag);

                MyPlanetaryWaypointComponent pc = Container.Get<MyPlanetaryWaypointComponent>();

                if (pc != null)
                {
                    pc.AddWaypointProvider(this);
                }
            }
        }

        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            // Removes Update and the waypoint provider; a missing update component or damage
            // system returns before both removals.
            MyUpdateComponent updateComponent = MySession.Static.Components.Get<MyUpdateComponent>();

            if (updateComponent == null)
                return;

            MyDamageSystem damageSystem = MySession.Static.Components.Get<MyDamageSystem>();

            if (damageSystem == null)
                return;
            
            updateComponent.RemoveFromUpdate(Update);

            // Unregister, if it was never registered nothing will happen
            MyPlanetaryWaypointComponent pc = Container.Get<MyPlanetaryWaypointComponent>();

            if (pc != null)
            {
                pc.RemoveWaypointProvider(this);
            }
        }

        public CollectionReader<long> AreasWithAction => new CollectionReader<long>(m_areasWithAction);
        
        /// <summary>
        /// Example: 100 damage decays to 90 at the first tick and is flagged, drops to about 9.85
        /// at the 22nd tick and is unflagged, and falls below 1 at the 44th tick, when its slot is
        /// freed. A hit of 80 decays to 72 before the check and is never flagged; more than about
        /// 83.3 is needed when the tick runs.
        /// </summary>
        [Update(UpdateInterval)]
        public void Update(long deltaMillis)
        {
            for (int i = 0; i < m_infos.UsedLength; i++)
            {
                DamageInfo info = m_infos[i];
                
                if (info.AreaId < 0)
                    continue;
                
                info.Damage *= Multiplier;

                if (info.Damage < LimitDamage)
                {
                    m_toDelete.Add(info.AreaId);
                }
                
                if (info.Damage > ActionDamageToAdd)
                {
                    m_areasWithAction.Add(info.AreaId);
                }

                if (info.Damage < ActionDamageToRemove)
                {
                    m_areasWithAction.Remove(info.AreaId);
                }
                
                // DamageInfo is a struct, so the changed copy must be written back to its slot.
                m_infos[i] = info;
            }

            // The index entry is removed along with the slot, so a later hit on this area
            // allocates a fresh slot starting from zero.
            foreach (long areaId in m_toDelete)
            {
                int index = m_areaIndex[areaId];
                m_areaIndex.Remove(areaId);
                m_infos.Free(index);
            }
            
            m_toDelete.Clear();
            
            if (m_tmpListForSync == null)
            {
                m_tmpListForSync = new List<long>();
            }

            // The whole set is broadcast reliably on every interval, even when unchanged.
            MyMultiplayer.RaiseEvent(this, x => x.ReceiveAreasWithAction, m_areasWithAction);
        }

        /// <summary>
        /// Draws each live slot's area and damage, then the flagged areas in red, one 20-pixel row
        /// each from the top-left corner.
        /// </summary>
        public void DebugDraw()
        {
            Vector2 position = new Vector2(0f, 0f);
            for (int i = 0; i < m_infos.UsedLength; i++)
            {
                DamageInfo info = m_infos[i];
                
                if (info.AreaId < 0)
                    continue;
                
                string text = $"Area {info.AreaId}: Damage: {info.Damage}";
                MyRenderProxy.DebugDrawText2D(position, text, Color.White, 0.8f);
                position.Y += 20f;
            }

            position.Y += 20f;
            MyRenderProxy.DebugDrawText2D(position, "Areas with action:", Color.White, 0.8f);
            position.Y += 20f;
            foreach (long id in m_areasWithAction)
            {
                MyRenderProxy.DebugDrawText2D(position, id.ToString(), Color.Red, 0.8f);
                position.Y += 20f;
            }
        }

        /// <summary>
        /// Maps a planet-local position to its area, allocates a zeroed slot on the area's first
        /// hit, and adds the damage amount.
        /// </summary>
        internal void DamageApplied(Vector3D localPosition, MyDamageInformation damageInfo)
        {
            long area = m_planetAreas.GetArea(localPosition);

            if (!m_areaIndex.TryGetValue(area, out int index))
            {
                index = m_infos.Allocate(new DamageInfo(area));
                m_areaIndex[area] = index;
            }
            
            DamageInfo info = m_infos[index];
            info.Damage += damageInfo.Amount;
            m_infos[index] = info;
        }

        #region ActionOccupation
        // SERVER AND CLIENT
        
        [Event, Reliable, Broadcast]
        private void ReceiveAreasWithAction(HashSet<long> areasWithAction)
        {
            // Takes the received set as the local set instead of copying its entries.
            m_areasWithAction = areasWithAction;
        }
        #endregion

        #region Waypoints

        private VRage.Utils.MyStringHash m_actionTag;

        private Medieval.Definitions.GUI.MyWaypointDefinition m_actionDef;
        
        /// <summary>
        /// Lazily yields a waypoint at the center of each flagged area near location, skipping the
        /// area location is in. Distances are compared squared, so range 100 accepts centers up to
        /// 10,000 squared units away.
        /// </summary>
        public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D location, double range)
        {
            long currentArea = m_planetAreas.GetArea(location);
            double rangeSq = range * range;
            foreach (var area in m_areasWithAction)
            {
                if (currentArea == area)
                    continue;
                
                var center = m_planetAreas.CalculateAreaCenter(area);
                
                if (Vector3D.DistanceSquared(center, location) > rangeSq)
                    continue;

                MyWaypoint wp;

                // Prefers the full waypoint definition and uses the tag alone only when none was
                // found.
                if (m_actionDef != null)
                {
                    wp = new MyWaypoint("", m_actionDef);
                }
                else
                {
                    wp = new MyWaypoint("", m_actionTag);
                }
                
                wp.Position = center;

                yield return wp;
            }
        }

        #endregion

        /// <summary>
        /// One damage slot; the constructor starts a newly hit area at zero damage.
        /// </summary>
        private struct DamageInfo
        {
            public long AreaId;
            public float Damage;

            public DamageInfo(long areaId)
            {
                AreaId = areaId;
                Damage = 0f;
            }
        }
    }
}
