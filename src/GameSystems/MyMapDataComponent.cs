/*
 * Works out which planet area each player is in and sends that data to the clients that have the
 * map open. The server keeps a set of client ids, which clients add and remove through the OpenMap
 * and CloseMap events. In Update the server rebuilds a list of (identity id, area id) pairs and
 * sends the whole list to each registered client. Clients replace their local copy in
 * ReceiveMapData. The network events are static, so they reach the live component through a static
 * instance set in LoadData and cleared in UnloadData.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Engine;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Systems;
using VRageMath;

namespace Medieval.GameSystems
{
    [StaticEventOwner]
    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
    [MyDependency(typeof(MyUpdateComponent))]
    public class MyMapDataComponent : MySessionComponentBase
    {
        /// <summary>
        /// Set on both server and client; every static event handler reads the lists through it.
        /// </summary>
        private static MyMapDataComponent m_instance;

        /// <summary>
        /// Item1 is a player identity id and Item2 is the area id returned by the planet's areas
        /// component, not a coordinate. The server fills it in UpdatePlayerPositions, and clients
        /// fill it from ReceiveMapData.
        /// </summary>
        private List<MyTuple<long, long>> m_playerPositions;
        /// <summary>
        /// Endpoint ids of clients that raised OpenMap and have not since closed the map or
        /// disconnected; being a set, repeated opens register a client once.
        /// </summary>
        private HashSet<ulong> m_clientsViewingMap;

        /// <summary>
        /// Wraps the live list instead of a snapshot, so a held reader sees each later rebuild or
        /// received update.
        /// </summary>
        public ListReader<MyTuple<long, long>> PlayerPositions => new ListReader<MyTuple<long, long>>(m_playerPositions);

        public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
        {
            base.Init(sessionComponent);
        }

        public override void LoadData()
        {
            base.LoadData();
            m_playerPositions = new List<MyTuple<long, long>>();
            m_instance = this;
            m_clientsViewingMap = new HashSet<ulong>();
            // Only the server tracks viewers and computes areas; clients only receive lists.
            if (Sync.IsServer)
            {
                // Dropping a disconnected client stops Update from sending to it.
                Sync.Clients.ClientRemoved += Clients_ClientRemoved;
                // Update runs periodically through the update component; the same delegate is
                // removed again in UnloadData.
                MySession.Static.Components.Get<MyUpdateComponent>().AddForUpdate(Update, 1000);
            }
        }

        protected override void UnloadData()
        {
            if (Sync.IsServer)
            {
                MySession.Static.Components.Get<MyUpdateComponent>().RemoveFromUpdate(Update);
                Sync.Clients.ClientRemoved -= Clients_ClientRemoved;
            }

            m_instance = null;

            base.UnloadData();
        }

        /// <summary>
        /// Rebuilds the list before sending, so every viewer gets the same current snapshot; an
        /// empty list is still sent when no planet or areas component is found.
        /// </summary>
        [Update(false)]
        public void Update(long deltaMillis)
        {
            UpdatePlayerPositions();
            // Send positions to clients looking at the map
            foreach (ulong id in m_clientsViewingMap)
            {
                MyMultiplayer.RaiseStaticEvent(x => ReceiveMapData, m_playerPositions, new EndpointId(id));
            }
        }

        /// <summary>
        /// Does nothing on the server; a client asks the server to add it as a viewer.
        /// </summary>
        public static void OpenMap()
        {
            if (Sync.IsServer)
            {
                return;
            }

            MyMultiplayer.RaiseStaticEvent(x => OpenMap_Implementation);
        }

        /// <summary>
        /// Does nothing on the server; a client asks the server to stop sending it data.
        /// </summary>
        public static void CloseMap()
        {
            if (Sync.IsServer)
            {
                return;
            }

            MyMultiplayer.RaiseStaticEvent(x => CloseMap_Implementation);
        }

        [Event, Reliable, Server]
        private static void OpenMap_Implementation()
        {
            // The sender's endpoint id identifies the client; a repeated open adds nothing.
            m_instance.m_clientsViewingMap.Add(MyEventContext.Current.Sender.Value);
        }

        [Event, Reliable, Server]
        private static void CloseMap_Implementation()
        {
            // Removing an id that is not in the set has no effect, so a close without an open is
            // ignored.
            m_instance.m_clientsViewingMap.Remove(MyEventContext.Current.Sender.Value);
        }

        [Event, Reliable, Client]
        private static void ReceiveMapData(List<MyTuple<long, long>> playerPositions)
        {
            // Clears and refills the existing list instead of swapping it, so readers from
            // PlayerPositions see the received data.
            m_instance.m_playerPositions.Clear();
            foreach (var tup in playerPositions)
            {
                m_instance.m_playerPositions.Add(tup);
            }
        }

        private void Clients_ClientRemoved(ulong endpointId)
        {
            m_clientsViewingMap.Remove(endpointId);
        }

        private void UpdatePlayerPositions()
        {
            // Clearing first means any early return below leaves an empty list.
            m_playerPositions.Clear();
            MyPlanet planet = GetMapPlanet();
            if (planet == null)
            {
                return;
            }

            var areas = planet.Components.Get<MyPlanetAreasComponent>();
            if (areas == null)
            {
                return;
            }

            // Player positions are taken relative to the planet centre before the area lookup.
            Vector3D planetCenter = planet.PositionComp.GetPosition();
            foreach (var pair in MyPlayers.Static.GetAllPlayers())
            {
                // Players who control no entity are left out of the list.
                MyEntity character = pair.Value.ControlledEntity;
                if (character != null)
                {
                    Vector3D position = character.PositionComp.GetPosition() - planetCenter;
                    var tup = new MyTuple<long, long>();
                    tup.Item1 = pair.Value.Identity.Id;
                    tup.Item2 = areas.GetArea(position);
                    m_playerPositions.Add(tup);
                }
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public MyPlanet GetMapPlanet()
        {
            if (Sync.IsServer)
            {
                // On a dedicated server the first planet found is used.
                List<MyPlanet> planets = Sandbox.Game.Entities.Planet.MyPlanets.GetPlanets();
                if (planets == null || planets.Count == 0)
                {
                    return null;
                }

                return planets.First();
            }

            MyMapSessionComponent comp = MySession.Static.Components.Get<MyMapSessionComponent>();
            if (comp == null || comp.MapScreen == null)
            {
                return null;
            }

            if (comp.MapScreen == null)
            {
                return null;
            }

            return comp.MapScreen.MapControl.Planet;
        }
    }
}
