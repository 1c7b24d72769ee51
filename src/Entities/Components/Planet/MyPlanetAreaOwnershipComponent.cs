/*
 * Keeps, for one planet, the claim state, owner, name, claim time and access permissions of each
 * numbered area, and groups connected areas that share an owner. Areas come from the component
 * definition (faction-owned defaults added when the planet enters the scene) and from saved data.
 * Every change is raised as a multiplayer event that runs on the server and is broadcast; each
 * handler updates m_areaInfo, then the group index, then fires the change events. The server's
 * Update turns contested areas into owned ones once the ownership system's contested time has
 * passed. Groups are built by a scheduled flood fill after scene entry, are then kept current on
 * every owner change, and supply each player's waypoint to the nearest area of each group they
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions;
using Medieval.Definitions.GUI;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.Components;
using Sandbox.Definitions;
using Sandbox.Engine.Platform;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using System.Text;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Profiler;
using VRage.Session;
using VRage.Systems;
using VRage.Utils;
using VRageMath;
using static Medieval.GameSystems.MyAreaOwnershipSystem;

namespace Medieval.Entities.Components.Planet
{
    /// <summary>
    /// Per-planet area ownership store; it depends on MyPlanetAreasComponent for area neighbours,
    /// centers and position-to-area lookups.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_PlanetAreaOwnershipComponent))]
    [ReplicatedComponent]
    [MyDependency(typeof(MyPlanetAreasComponent))]
    public class MyPlanetAreaOwnershipComponent : MyEntityComponent, IMyEventProxy, IMyWaypointProvider
    {
        /// <summary>
        /// Staging record for an area given in the definition; it lives only from Init until
        /// OnAddedToScene. Name is a text key resolved through MyTexts, and FactionTag picks the
        /// faction whose leader becomes the owner.
        /// </summary>
        public struct AreaInfoDefinition
        {
            public string Name;
            public string FactionTag;
            public MyDefinitionId? PermissionSet;
        }

        /// <summary>
        /// Mutable per-area record, kept by reference in m_areaInfo, so GetAreaInfo and
        /// GetOwnedAreas hand out live objects that later changes update. Owner 0 means no owner.
        /// </summary>
        public class AreaInfo
        {
            public MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState State;
            /// <summary>
            /// Game time in milliseconds when the state was last set; for a Contested area, Update
            /// compares it against the ownership system's ContestedTimeInMs.
            /// </summary>
            public long Time;
            public long Owner;
            public long Area;
            public long PlanetId;
            /// <summary>
            /// Created lazily by GetOrCreateAreaPermissions and reset to null on every owner
            /// change, so a new owner starts with fresh sharing settings.
            /// </summary>
            public MyAccessPermissionHelper Access;
            public MyPermissionSetDefinition Permissions;

            string m_name;
            public string Name { get => m_name; set => m_name = value; }

            public AreaInfo(string name, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState state, long time, long owner = 0)
            {
                m_name = name;
                State = state;
                Time = time;
                Owner = owner;
                Area = 0;
                PlanetId = 0;
            }

            /// <summary>
            /// Empty name, Unclaimed, time 0 and owner 0; ChangeState_Implementation starts from
            /// this for an unknown area id.
            /// </summary>
            public AreaInfo() : this(string.Empty, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed, 0, 0)
            {}

            /// <summary>
            /// Only name, state, time and owner are compared; Area, PlanetId, Access and
            /// Permissions are ignored, so records for two different areas can compare equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is AreaInfo)
                {
                    AreaInfo info = (AreaInfo)obj;
                    if (info.m_name != m_name)
                    {
                        return false;
                    }

                    if (info.State != State)
                    {
                        return false;
                    }

                    if (info.Time != Time)
                    {
                        return false;
                    }

                    if (info.Owner != Owner)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gives the permission helper a live owner lookup: each read calls GetAreaOwner, so the
        /// helper follows owner changes without being rebuilt, and an unknown area reads as owner
        /// 0.
        /// </summary>
        private class AreaOwnerInfo : MyAccessPermissionHelper.IMyOwnerInfo
        {
            MyPlanetAreaOwnershipComponent m_parent;
            long m_areaId;

            public AreaOwnerInfo(MyPlanetAreaOwnershipComponent parent, long areaId)
            {
                m_parent = parent;
                m_areaId = areaId;
            }

            long MyAccessPermissionHelper.IMyOwnerInfo.OwnerId => m_parent.GetAreaOwner(m_areaId);
        }

        public delegate void AreaOwnerChangedDelegate(long areaId, long oldOwner, long newOwner);
        public delegate void AreaStateChangedDelegate(long areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState);

        /// <summary>
        /// Both instance events fire only after m_areaInfo and the groups have been updated, on
        /// every peer that runs the handler.
        /// </summary>
        public event AreaStateChangedDelegate AreaStateChanged;
        public event AreaOwnerChangedDelegate AreaOwnerChanged;

        public delegate void LocalAreaClaimedDelegate(long areaId);
        public delegate void GlobalAreaStateChangedDelegate(MyPlanetAreaOwnershipComponent component, long areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState, long oldOwner, long currentOwner);

        /// <summary>
        /// Starts as an empty lambda so TryClaimArea can invoke it without a null check;
        /// OnAreaStateChanged starts null and is invoked with ?.
        /// </summary>
        public static event LocalAreaClaimedDelegate OnAreaClaimedLocally = (a) => { };
        public static event GlobalAreaStateChangedDelegate OnAreaStateChanged = null;
        
        /// <summary>
        /// Set in OnAddedToScene and cleared on removal; Update and GetTimeUntilNextState read
        /// ContestedTimeInMs from it, so they need the component to be in the scene.
        /// </summary>
        MyAreaOwnershipSystem m_ownershipSystem;

        public MyPlanet Planet => (MyPlanet)Entity;
        public MyPlanetAreasComponent Areas;

        /// <summary>
        /// Null on a dedicated server, hence the ?. where it is used.
        /// </summary>
        public readonly MyAreaHighlightManager Highlights;

        /// <summary>
        /// Area id to record. A missing id reads as Unclaimed with owner 0; entries appear through
        /// definitions, loading, state changes and permission lookups.
        /// </summary>
        private Dictionary<long, AreaInfo> m_areaInfo = new Dictionary<long, AreaInfo>();
        private List<MyAreaGroup> m_areaGroups = new List<MyAreaGroup>();
        /// <summary>
        /// Maps every area of every listed group to that group; only areas with a nonzero owner are
        /// indexed.
        /// </summary>
        private Dictionary<long, MyAreaGroup> m_areaGroupIndex = new Dictionary<long, MyAreaGroup>();

        public override string DebugName => GetType().Name;


        public MyPlanetAreaOwnershipComponent()
        {
            if (!Game.IsDedicated)
                Highlights = new MyAreaHighlightManager(this);
        }

        /// <summary>
        /// Copies the definition's owned areas into m_areaInfoDefinitions by area id; a definition
        /// of any other type stages nothing.
        /// </summary>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            if (!(definition is MyPlanetAreaOwnershipComponentDefinition componentDefinition))
            {
                return;
            }

            foreach (KeyValuePair<long, MyPlanetAreaOwnershipComponentDefinition.OwnedAreaInfo> area in componentDefinition.OwnedAreas)
            {
                m_areaInfoDefinitions[area.Key] = new AreaInfoDefinition()
                {
                    Name = area.Value.Name,
                    FactionTag = area.Value.FactionTag,
                    PermissionSet = area.Value.PermissionSet,
                };
            }
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Resolved here, as a declared dependency, because the flood fill and UpdateAreaGroups
            // need its neighbour lookup.
            Areas = Container.Get<MyPlanetAreasComponent>();
        }

        /// <summary>
        /// Order matters: defaults fill only ids missing from loaded data, staging is cleared,
        /// PlanetId is stamped, then waypoints and the ownership system are registered, and finally
        /// the group build is scheduled.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            MyFactionManager factionManager = MyFactionManager.Instance;
            foreach (KeyValuePair<long, AreaInfoDefinition> area in m_areaInfoDefinitions)
            {
                // Saved state wins: a definition default is used only when Deserialize supplied
                // nothing for that id.
                if (!m_areaInfo.ContainsKey(area.Key))
                {
                    // With no faction manager, or no faction for the tag, the area is still Owned
                    // but with owner 0.
                    var faction = factionManager?.GetFactionByTag(area.Value.FactionTag);
                    var areaInfo = new AreaInfo
                    {
                        Area = area.Key,
                        PlanetId = Entity.EntityId,
                        Name = MyTexts.GetString(area.Value.Name),
                        State = MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned,
                        Time = 0,
                        Owner = faction != null ? faction.FactionLeaderId : 0
                    };

                    if (area.Value.PermissionSet != null)
                    {
                        areaInfo.Permissions = MyDefinitionManager.Get<MyPermissionSetDefinition>(area.Value.PermissionSet.Value);
                    }

                    m_areaInfo[areaInfo.Area] = areaInfo;
                }
            }       
            
            // Cleared so that adding the planet to the scene again cannot re-apply definition
            // defaults over live state.
            m_areaInfoDefinitions.Clear();

            foreach (KeyValuePair<long, AreaInfo> area in m_areaInfo)
            {
                // Loaded records carry no PlanetId, so every record gets the planet's entity id
                // here.
                area.Value.PlanetId = Entity.EntityId;
            }

            MyWaypointSystem waypointSystem = MySession.Static.Components.Get<MyWaypointSystem>();
            // Waypoints exist only for local players, so a dedicated server skips this
            // registration.
            if (waypointSystem != null && !Game.IsDedicated)
            {
                m_waypointTag = waypointSystem.TryRegisterWaypointTag("ClaimArea", MyTexts.GetString("ClaimArea_Description"));
                m_waypointsDefinition = MyDefinitionManager.Get<MyWaypointDefinition>(m_waypointTag, false);
                
                MyPlanetaryWaypointComponent waypointComponent = Container.Get<MyPlanetaryWaypointComponent>();
                if (waypointComponent != null)
                {
                    waypointComponent.AddWaypointProvider(this);
                }
            }

            m_ownershipSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
            // The result of Get is used without a null check, so an ownership system must exist in
            // the session.
            m_ownershipSystem.RegisterOwnershipComponent(this);

            // Groups are built through the update component rather than inline.
            MySession.Static.Components.Get<MyUpdateComponent>().Schedule((x) => BatchCreateAreaGroups(), 0);
        }

        /// <summary>
        /// Undoes only outside registrations; m_areaInfo and the groups remain in place.
        /// </summary>
        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            Highlights?.Clear();

            if (m_ownershipSystem != null)
            {
                m_ownershipSystem.UnregisterOwnershipComponent(this);
                m_ownershipSystem = null;
            }

            MyPlanetaryWaypointComponent waypointComponent = Container.Get<MyPlanetaryWaypointComponent>();
            if (waypointComponent != null)
            {
                waypointComponent.RemoveWaypointProvider(this);
            }
        }


        #region Serialization

        public override bool IsSerialized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Every record is written, including Unclaimed placeholders created by permission lookups.
        /// Access is saved only when it exists, and the permission set only by its definition id;
        /// PlanetId and the groups are rebuilt after loading rather than saved.
        /// </summary>
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            MyObjectBuilder_PlanetAreaOwnershipComponent ob = base.Serialize(false) as MyObjectBuilder_PlanetAreaOwnershipComponent;
            ob.Areas = new List<MyObjectBuilder_PlanetAreaOwnershipComponent.AreaData>();
            foreach (KeyValuePair<long, AreaInfo> area in m_areaInfo)
            {
                MyObjectBuilder_PlanetAreaOwnershipComponent.AreaData areaData = new MyObjectBuilder_PlanetAreaOwnershipComponent.AreaData()
                {
                    Id = area.Key,
                    Name = area.Value.Name,
                    State = area.Value.State,
                    Time = area.Value.Time,
                    Owner = area.Value.Owner,
                    Permissions = area.Value.Access?.Serialize(),
                    PermissionSet = area.Value.Permissions?.Id
                };

                ob.Areas.Add(areaData);
            }
            return ob;
        }

        /// <summary>
        /// Runs before scene entry, so PlanetId stays 0 until OnAddedToScene and groups are built
        /// later.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            MyObjectBuilder_PlanetAreaOwnershipComponent ob = builder as MyObjectBuilder_PlanetAreaOwnershipComponent;
            if (null != ob && ob.Areas != null)
            {
                foreach (MyObjectBuilder_PlanetAreaOwnershipComponent.AreaData area in ob.Areas)
                {
                    var info = new AreaInfo(area.Name, area.State, area.Time, area.Owner);
                    info.Area = area.Id;
                    if (area.Permissions != null)
                    {
                        // If no record for this id exists yet, the helper adds an Unclaimed
                        // placeholder to m_areaInfo; the assignment at the end of the loop then
                        // replaces it with the loaded record.
                        var accessHelper = GetOrCreateAreaPermissions(area.Id);
                        accessHelper.Deserialize(area.Permissions, new AreaOwnerInfo(this, area.Id));
                        info.Access = accessHelper;
                    }

                    if (area.PermissionSet != null)
                    {
                        info.Permissions = MyDefinitionManager.Get<MyPermissionSetDefinition>(area.PermissionSet.Value);
                    }
                    // For duplicate ids in the saved list, the last entry wins.
                    m_areaInfo[area.Id] = info;
                }
            }
        }

        #endregion

        #region Changing state

        void RaiseEvent_ChangeOwner(long areaId, long newOwner)
        {            
            MyMultiplayer.RaiseEvent(this, (x) => x.ChangeOwner_Implementation, areaId, newOwner);
        }

        /// <summary>
        /// Call to change owner of a certain planet area on both client and server.
        /// </summary>
        /// <param name="areaId">Mod id for the area in question</param>
        /// <param name="newOwner">New owner OR 0 to erase the owner</param>
        [Event, Reliable, Server, Broadcast]
        void ChangeOwner_Implementation(long areaId, long newOwner)
        {
            // An unknown area is rejected on every peer, so owner changes never create records.
            if (!m_areaInfo.TryGetValue(areaId, out AreaInfo info))
            {
                MyEventContext.ValidationFailed();
                return;
            }

            // A remote sender must be the Steam id of the player currently bound to the area's
            // owner identity; if no such player exists, ownerId stays default and every remote
            // sender fails. A server-local call, as from ChangeAreaOwner, passes.
            if (Sync.IsServer)
            {
                var identity = MyIdentities.Static.GetIdentity(info.Owner);
                var owner = identity != null ? MyPlayers.Static.GetPlayer(identity) : null;
                MyPlayer.PlayerId ownerId = owner != null ? owner.Id : default(MyPlayer.PlayerId);
                if (ownerId.SteamId != MyEventContext.Current.Sender.Value)
                {
                    if (!MyEventContext.Current.IsLocallyInvoked)
                    {
                        MyEventContext.ValidationFailed();
                        return;
                    }
                }
            }

            // The state is left untouched; only the owner changes.
            var oldOwner = info.Owner;

            info.Owner = newOwner;
            // Clearing both stops the previous owner's sharing and permission set from carrying
            // over.
            info.Access = null;
            info.Permissions = null;
            m_areaInfo[areaId] = info;

            // Regrouping happens before the event so that handlers see groups that match the new
            // owner.
            UpdateAreaGroups(areaId, info);


            AreaOwnerChanged?.Invoke(areaId, oldOwner, newOwner);
        }

        /// <summary>
        /// Call to change state of a certain planet area on both client and server.
        /// </summary>
        /// <param name="areaId">Mod id for the area in question</param>
        /// <param name="state">New state to set the planet area to</param>
        /// <param name="ownerId">New owner OR 0 to erase the owner</param>
        void RaiseEvent_ChangeState(long areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState state, long ownerId = 0)
        {            
            // Routed through the server; ChangeState_Implementation accepts it there only when the
            // server itself raised it.
            MyMultiplayer.RaiseEvent(this, (x) => x.ChangeState_Implementation, areaId, state, ownerId);
        }

        /// <summary>
        /// Call to change state of a certain planet area on both client and server.
        /// </summary>
        /// <param name="areaId">Mod id for the area in question</param>
        /// <param name="state">New state to set the planet area to</param>
        /// <param name="ownerId">New owner OR 0 to erase the owner</param>
        [Event, Reliable, Server, Broadcast]
        void ChangeState_Implementation(long areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState state, long ownerId = 0)
        {
            // Remote clients cannot change state directly; on clients the handler runs only from
            // the server's broadcast.
            if (Sync.IsServer && !MyEventContext.Current.IsLocallyInvoked)
            {
                MyEventContext.ValidationFailed();
                return;
            }

            AreaInfo info;
            MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState = MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed;
            bool isNewArea = false;

            // A fresh record for an unknown id is stored only if the switch below lets execution
            // reach the assignment.
            if (!m_areaInfo.TryGetValue(areaId, out info))
            {
                info = new AreaInfo();
                info.Area = areaId;
                info.PlanetId = Entity.EntityId;

                isNewArea = true;
            }
            else
            {
                oldState = info.State;
            }

            // Contested and Owned need a nonzero owner and otherwise return with no change or
            // event. Unclaimed resets a placeholder name and takes ownerId, which is 0 when left
            // out, so a release also clears the owner.
            switch (state)
            {
                case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested:

                    if (isNewArea)
                    {
                        info.Name = MyTexts.GetString(MyMedievalTexts.AreaOwnership_Contested);
                    }

                    if (ownerId == 0)
                        return;

                    break;
                case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed:
                    // Names that are blank or one of the placeholder strings are emptied; custom
                    // names survive release.
                    if (string.IsNullOrWhiteSpace(info.Name)
                        || info.Name == "Contested Area" || info.Name == "Unclaimed Area" || info.Name == "Abandoned")
                    {
                        info.Name = string.Empty;
                    }
                    break;
                case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned:

                    if (ownerId == 0)
                        return;

                    break;
            }

            var oldOwner = info.Owner;

            info.State = state;
            // Example: at 90,000 ms of game time, Time becomes 90000, and Update promotes a
            // contested area once the clock reaches 90000 plus ContestedTimeInMs.
            info.Time = MySession.Static.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond;
            info.Owner = ownerId;            
            m_areaInfo[areaId] = info;
            
            UpdateAreaGroups(areaId, info);


            AreaStateChanged?.Invoke(areaId, oldState, info.State);
            // Unlike the instance event, the static event also carries the old and new owner.
            OnAreaStateChanged?.Invoke(this, areaId, oldState, info.State, oldOwner, ownerId);
        }

        void RaiseEvent_ChangeName(long areaId, string name)
        {
            // Null is replaced with an empty string before sending.
            if (name == null)
                name = "";

            MyMultiplayer.RaiseEvent(this, (x) => x.ChangeName_Implementation, areaId, name);
        }

        /// <summary>
        /// Call to change name of a certain planet area on both client and server.
        /// </summary>
        /// <param name="areaId">Mod id for the area in question</param>
        /// <param name="name">name to set for the area</param>
        [Event, Reliable, Server, Broadcast]
        void ChangeName_Implementation(long areaId, string name)
        {
            // Only unknown area ids are rejected; the name is set as received.
            AreaInfo info;
            if (!m_areaInfo.TryGetValue(areaId, out info))
            {
                MyEventContext.ValidationFailed();
                return;
            }

            info.Name = name;
            m_areaInfo[areaId] = info;
        }

        /// <summary>
        /// Passed to the permission accessor as a callback, so sharing edits travel as events
        /// instead of writing the helper directly.
        /// </summary>
        void ChangeFactionSharing(long areaId, bool factionSharing)
        {
            MyMultiplayer.RaiseEvent(this, x => x.ChangeFactionSharing_Implementation, areaId, factionSharing);
        }

        [Event, Reliable, Server, Broadcast]
        void ChangeFactionSharing_Implementation(long areaId, bool factionSharing)
        {
            // All three permission handlers share this check and create the helper on demand.
            if (!HasSenderAreaPermission(areaId))
            {
                MyEventContext.ValidationFailed();
                return;
            }

            var permissionHelper = GetOrCreateAreaPermissions(areaId);
            permissionHelper.FactionSharing = factionSharing;
        }

        void ChangeKeychainSharing(long areaId, int keychainId, bool keychainActive)
        {
            MyMultiplayer.RaiseEvent(this, x => x.ChangeKeychainSharing_Implementation, areaId, keychainId, keychainActive);
        }

        [Event, Reliable, Server, Broadcast]
        void ChangeKeychainSharing_Implementation(long areaId, int keychainId, bool keychainActive)
        {
            if (!HasSenderAreaPermission(areaId))
            {
                MyEventContext.ValidationFailed();
                return;
            }

            var permissionHelper = GetOrCreateAreaPermissions(areaId);
            permissionHelper.ChangeKeychainStatus(keychainId, keychainActive);
        }

        void ChangeIndividualAccess(long areaId, List<long> allowedPlayers)
        {
            MyMultiplayer.RaiseEvent(this, x => x.ChangeIndividualAccess_Implementation, areaId, allowedPlayers);
        }

        [Event, Reliable, Server, Broadcast]
        void ChangeIndividualAccess_Implementation(long areaId, List<long> allowedPlayers)
        {
            if (!HasSenderAreaPermission(areaId))
            {
                MyEventContext.ValidationFailed();
                return;
            }

            var permissionHelper = GetOrCreateAreaPermissions(areaId);
            permissionHelper.ChangeIndividualAccess(allowedPlayers);
        }

        /// <summary>
        /// The sender needs what opens the claim block's menu that raises these: the area's
        /// permission (its owner, whom it is shared with, an admin). An unowned area is open.
        /// </summary>
        private bool HasSenderAreaPermission(long areaId)
        {
            if (!Sync.IsServer || MyEventContext.Current.IsLocallyInvoked || GetAreaOwner(areaId) == 0)
                return true;

            long identityId = MyPlayers.Static.GetPlayer(MyEventContext.Current.Sender)?.Identity?.Id ?? 0;
            return GetAreaPermissions(areaId).HasPermission(identityId);
        }

        #endregion

        #region Claim groups

        /// <summary>
        /// Takes any area still left, removes its whole same-owner connected region from the set,
        /// and groups it when the owner is nonzero. Example: areas 1, 2, 3 in a row owned by A, A,
        /// B give groups {1,2} for A and {3} for B. Groups are appended without clearing, so it
        /// expects no groups to exist yet.
        /// </summary>
        public void BatchCreateAreaGroups()
        {
            // Based on a flood fill algorithm
            var areas = new HashSet<long>(m_areaInfo.Keys);
            while (areas.Count > 0)
            {
                var area = areas.First();

                var owner = GetAreaOwner(area);
                var destination = new HashSet<long>();

                ExtractConnectedGroup(destination, owner, area, areas);
                
                if (owner != 0)
                { 
                    var group = new MyAreaGroup(owner, this, destination);

                    m_areaGroups.Add(group);
                    foreach (var newArea in destination)
                    {
                        m_areaGroupIndex[newArea] = group;
                    }
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances; it is empty whenever ExtractConnectedGroup returns,
        /// so that method must not be re-entered.
        /// </summary>
        private static readonly Queue<long> Next = new Queue<long>();

        /// <summary>
        /// Breadth-first fill from origin; a neighbour joins only if it is still in areas (known
        /// and not yet taken) and has the same owner, and it is removed from areas at once so no
        /// later fill sees it again.
        /// </summary>
        private void ExtractConnectedGroup(HashSet<long> destination, long owner, long origin, HashSet<long> areas)
        {
            Next.Enqueue(origin);
            destination.Add(origin);

            areas.Remove(origin);

            while (Next.Count > 0)
            {
                var nextArea = Next.Dequeue();
                // Each area is asked for its neighbours at indices 0 to 3.
                for (int i = 0; i < 4; ++i)
                {
                    var neighbour = Areas.GetNeighbour(nextArea, i);
                    if (areas.Contains(neighbour) && !destination.Contains(neighbour) && GetAreaOwner(neighbour) == owner)
                    {
                        Next.Enqueue(neighbour);
                        destination.Add(neighbour);

                        areas.Remove(neighbour);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps groups current after one area's owner changes. It first detaches the area from its
        /// old group, then deletes its index entry if it is now unowned, and otherwise joins or
        /// merges the neighbouring groups of the new owner.
        /// </summary>
        private void UpdateAreaGroups(long areaId, AreaInfo info)
        {
            if (m_areaGroupIndex.TryGetValue(areaId, out var group))
            {
                // The owner is unchanged, so group membership cannot change.
                if (info.Owner == group.Owner)
                {
                    return;
                }

                var islands = group.RemoveArea(areaId);
                // When RemoveArea returns islands, they replace the old group in the list and the
                // index; when it returns none, the old group stays listed as it is.
                if (islands.Count > 0)
                {
                    m_areaGroups.Remove(group);
                    for (int i = 0; i < islands.Count; i++)
                    {
                        group = islands[i];
                        m_areaGroups.Add(group);
                        foreach (var newArea in group.Areas)
                        {
                            m_areaGroupIndex[newArea] = group;
                        }
                    }
                }
            }
            // Unowned areas belong to no group, so only their index entry is dropped.
            if (info.Owner == 0)
            {
                m_areaGroupIndex.Remove(areaId);
                return;
            }

            MyAreaGroup appendTo = null;
            // The first matching neighbour group takes the area; any other distinct group of the
            // same owner touching it is folded into that one, re-indexed and removed. Example: X
            // between A's groups G1 and G2 joins G1, G2's areas move into G1, and G2 is dropped.
            for (int i = 0; i < 4; ++i)
            {
                var neighbor = Areas.GetNeighbour(areaId, i);
                if (m_areaGroupIndex.TryGetValue(neighbor, out group) && group.Owner == info.Owner && appendTo != group)
                {
                    if (appendTo != null)
                    {
                        var reader = group.Areas;
                        appendTo.AddAreas(reader);
                        foreach (var newArea in reader)
                        {
                            m_areaGroupIndex[newArea] = appendTo;
                        }
                        m_areaGroups.Remove(group);
                    }
                    else
                    {
                        group.AddArea(areaId);
                        appendTo = group;
                        m_areaGroupIndex[areaId] = appendTo;
                    }
                }
            }

            // No same-owner neighbour, so the area starts a group of one.
            if (appendTo == null)
            {
                group = new MyAreaGroup(info.Owner, this);
                group.AddArea(areaId);

                m_areaGroups.Add(group);
                m_areaGroupIndex[areaId] = group;
            }
        }

        /// <summary>
        /// Returns null for an area in no group, which includes every unowned area.
        /// </summary>
        public MyAreaGroup GetGroup(long areaId)
        {
            m_areaGroupIndex.TryGetValue(areaId, out var group);
            return group;
        }

        public ListReader<MyAreaGroup> AreaGroups => m_areaGroups;

        #endregion

        #region Area Permissions

        /// <summary>
        /// Always returns an accessor, creating a record if needed; its edits come back through the
        /// three change methods above as multiplayer events.
        /// </summary>
        public MyAccessPermissionHelper.Accessor GetAreaPermissions(long areaId)
        {
            return new MyAccessPermissionHelper.Accessor(GetOrCreateAreaPermissions(areaId), ChangeKeychainSharing, ChangeFactionSharing, ChangeIndividualAccess, areaId);
        }

        /// <summary>
        /// For an unknown id, adds an Unclaimed record with the localized unclaimed name, owner 0
        /// and faction sharing off; its Area and PlanetId stay 0. An existing record keeps its
        /// helper, or gets a new one with faction sharing off.
        /// </summary>
        private MyAccessPermissionHelper GetOrCreateAreaPermissions(long areaId)
        {
            MyAccessPermissionHelper accessPermissions = null;
            if (m_areaInfo.TryGetValue(areaId, out AreaInfo info))
            {
                if (info.Access == null)
                {
                    accessPermissions = new MyAccessPermissionHelper(new AreaOwnerInfo(this, areaId));
                    accessPermissions.FactionSharing = false;
                }
                else
                {
                    accessPermissions = info.Access;
                }

                info.Access = accessPermissions;
            }
            else
            {
                AreaInfo unownedAreaInfo = new AreaInfo(MyTexts.GetString(MyMedievalTexts.AreaOwnership_Unclaimed), MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed, 0);
                unownedAreaInfo.Access = accessPermissions = new MyAccessPermissionHelper(new AreaOwnerInfo(this, areaId));
                unownedAreaInfo.Access.FactionSharing = false;

                m_areaInfo.Add(areaId, unownedAreaInfo);
            }

            return accessPermissions;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Only call from server! Changes the state of the planet area and syncs it with clients.
        /// </summary>
        /// <param name="areaId">Mod id for the area in question</param>
        /// <param name="owner">The player trying to claim</param>
        public void TryClaimArea(long areaId, long owner)
        {
            // Only an Unclaimed area (including an unknown id) can be claimed; it moves to
            // Contested with the claimer as owner.
            MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState state = GetAreaState(areaId);
            if (state != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed)
            {
                return;
            }            

            RaiseEvent_ChangeState(areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested, owner);
            // This fires right after the event is raised, whatever the handler later decides.
            OnAreaClaimedLocally(areaId);
        }

        /// <summary>
        /// Only call from server! Changes the state of a planet area that is owned only or contested only by the passed in id.
        /// </summary>
        /// <param name="areaId">Mod id for the area in question</param>
        /// <param name="owner">The player trying to abandon</param>
        public void ReleaseAreaOwnership(long areaId, long owner)
        {
            if (!m_areaInfo.TryGetValue(areaId, out AreaInfo info))
            {
                return;
            }

            // Only the current owner can release; a mismatched id or an unknown area does nothing.
            if (info.Owner != owner)
            {
                return;
            }

            var state = info.State;

            switch (state)
            {
                case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed:
                    break;
                case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested:
                case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned:
                    // No owner is passed, so the handler also sets the owner to 0.
                    RaiseEvent_ChangeState(areaId, MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed);
                    break;
            }
        }

        /// <summary>
        /// Change area owner, can be used for admin abuse/debug reasons
        /// </summary>
        public void ChangeAreaOwner(long areaId, long newOwner)
        {
            // is area valid?
            if (!m_areaInfo.TryGetValue(areaId, out AreaInfo info))
            {
                return;
            }

            // On the server this call is local, so it passes the sender check in
            // ChangeOwner_Implementation.
            RaiseEvent_ChangeOwner(areaId, newOwner);
        }

        public long GetAreaOwner(long areaId)
        {
            if (!m_areaInfo.TryGetValue(areaId, out var areaInfo))
            {
                return 0;
            }

            return areaInfo.Owner;
        }

        /// <summary>
        /// Only works with IsPlayer-checked players! Returns the number of claimed planet areas a certain player entity has.
        /// </summary>
        /// <param name="playerId">Entity Id of the player trying to see how many areas he occupies</param>
        public int GetNumberOfOwnedAreas(long playerId)
        {
            int result = 0;
            foreach (KeyValuePair<long, AreaInfo> area in m_areaInfo)
            {
                if (area.Value.Owner == playerId)
                {
                    result++;
                }
            }

            return result;
        }

        // Iterate over all owned areas
        public IEnumerable<AreaInfo> GetOwnedAreas(long? playerId)
        {
            foreach (KeyValuePair<long, AreaInfo> area in m_areaInfo)
            {
                if (area.Value.State != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed)
                {
                    if (playerId.HasValue && area.Value.Owner != (long)playerId)
                        continue;

                    yield return area.Value;
                }
            }
        }

        /// <summary>
        /// Returns a state of the area with the specified id based on its current state in the component.
        /// </summary>
        /// <param name="areaId">Mod area id in question</param>
        public MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState GetAreaState(long areaId)
        {
            AreaInfo info;
            if (!m_areaInfo.TryGetValue(areaId, out info))
            {
                // An id with no record reads as Unclaimed.
                return MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed;
            }

            return info.State;
        }

        /// <summary>
        /// Returns the live record, or null for an unknown id.
        /// </summary>
        public AreaInfo GetAreaInfo(long areaId)
        {
            AreaInfo info;
            if (!m_areaInfo.TryGetValue(areaId, out info))
            {
                return null;
            }

            return info;
        }

        public void ChangeAreaName(long areaId, string newAreaName)
        {
            RaiseEvent_ChangeName(areaId, newAreaName);
        }

        /// <summary>
        /// Use to get the time until the passed in contested area will change to owned.
        /// </summary>
        /// <param name="areaId">The mod area id in question</param>
        public System.TimeSpan GetTimeUntilNextState(long areaId)
        {
            AreaInfo info;
            if (!m_areaInfo.TryGetValue(areaId, out info))
            {
                return System.TimeSpan.Zero;
            }

            if (info.State != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested)
            {
                return System.TimeSpan.Zero;
            }

            return System.TimeSpan.FromMilliseconds((double)(info.Time + m_ownershipSystem.ContestedTimeInMs - MySession.Static.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond));
        }

        /// <summary>
        /// Returns all the area ids with the specified state.
        /// </summary>
        /// <param name="state">State to look for in all planet area</param>
        public IEnumerable<long> GetAreas(MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState state)
        {
            foreach (KeyValuePair<long, AreaInfo> area in m_areaInfo)
            {
                if (area.Value.State == state)
                {
                    yield return area.Key;
                }
            }
        }

        #endregion

        #region Debug Draw

        public void DebugDraw()
        {
            if (MyDebugDrawSettings.ENABLE_DEBUG_DRAW == false)
                return;
        }

        #endregion

        #region Update

        /// <summary>
        /// Reused buffer: due areas are collected first and raised after the loop, so m_areaInfo is
        /// not changed while it is being enumerated.
        /// </summary>
        Dictionary<long, AreaInfo> m_tmpAreaInfo = new Dictionary<long, AreaInfo>();
        /// <summary>
        /// Filled by Init and emptied by OnAddedToScene.
        /// </summary>
        Dictionary<long, AreaInfoDefinition> m_areaInfoDefinitions = new Dictionary<long, AreaInfoDefinition>();

        /// <summary>
        /// Server only. Each contested area whose deadline has passed is raised as Owned by its
        /// current owner and renamed with the default claimed-name format filled with the owner's
        /// display name, or "Player" when the identity is missing.
        /// </summary>
        public void Update()
        {
            if (!Sync.IsServer)
                return;

            ProfilerShort.Begin("Ownership Area Update");

            long numMillisecondsSinceStart = MySession.Static.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond;

            m_tmpAreaInfo.Clear();
            foreach (KeyValuePair<long, AreaInfo> area in m_areaInfo)
            {
                if (area.Value.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested)
                {
                    if (numMillisecondsSinceStart >= area.Value.Time + m_ownershipSystem.ContestedTimeInMs)
                    {
                        StringBuilder sbName = new StringBuilder();

                        var identity = MyIdentities.Static.GetIdentity(area.Value.Owner);

                        string ownerName = identity != null ? identity.DisplayName : "Player";

                        sbName.AppendFormat(MyTexts.GetString(MyMedievalTexts.AreaOwnership_DefaultClaimedName), ownerName);

                        // The clone only carries values to raise; it is never stored.
                        var clone = new MyPlanetAreaOwnershipComponent.AreaInfo(sbName.ToString(), MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned, numMillisecondsSinceStart, area.Value.Owner);
                        clone.PlanetId = Entity.EntityId;

                        m_tmpAreaInfo[area.Key] = clone;
                    }
                }
            }

            foreach (var area in m_tmpAreaInfo)
            {
                RaiseEvent_ChangeState(area.Key, area.Value.State, area.Value.Owner);
                RaiseEvent_ChangeName(area.Key, area.Value.Name);
            }

            ProfilerShort.End();
        }

        #endregion

        /// <summary>
        /// Static, so every instance shares the tag and definition set when one enters the scene.
        /// </summary>
        private static MyStringHash m_waypointTag;
        private static MyWaypointDefinition m_waypointsDefinition = null;
        /// <summary>
        /// For each group the player owns, picks the area whose center is strictly nearer than
        /// range, starting the comparison at range squared. No waypoint is made for a group
        /// containing the player's current area.
        /// </summary>
        public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D position, double range)
        {
            double rangeSq = range * range;
            MyPlanetAreasComponent areas = Planet.Components.Get<MyPlanetAreasComponent>();

            // position is used in the same coordinate space as GetArea and CalculateAreaCenter.
            var currentArea = areas.GetArea(position);

            foreach (var areaGroup in m_areaGroups)
            {
                if (areaGroup.Owner != player)
                {
                    continue;
                }

                // -1 means none found, so this check relies on area ids being non-negative.
                long nearestArea = -1;
                var nearestDistance = rangeSq;

                foreach (var area in areaGroup.Areas)
                {
                    var distance = Vector3D.DistanceSquared(areas.CalculateAreaCenter(area), position);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestArea = area;
                    }

                    // If we are actually inside a claimed area - no waypoint
                    if (currentArea == area)
                    {
                        nearestArea = -1;
                        break;
                    }
                }

                if (nearestArea >= 0)
                {
                    var info = m_areaInfo[nearestArea];
                    MyWaypoint waypoint;
                    // The waypoint definition is preferred; when it is missing, the plain tag is
                    // used.
                    if (m_waypointsDefinition != null)
                    {
                        waypoint = new MyWaypoint(info.Name, m_waypointsDefinition);
                    }
                    else
                    {
                        waypoint = new MyWaypoint(info.Name, m_waypointTag);
                    }
                    waypoint.Owner = player;
                    waypoint.Position = GetWaypointPosition(nearestArea);

                    yield return waypoint;
                }
            }
        }

        /// <summary>
        /// Averages the planet-relative positions of live large grids that actually lie in the
        /// area, falling back to the area center. Example: grids at (10,0,0) and (30,0,0) give
        /// (20,0,0).
        /// </summary>
        private Vector3D GetWaypointPosition(long area)
        {
            MyPlanetAreasComponent areas = Planet.Components.Get<MyPlanetAreasComponent>();

            MyPlanetAreaContentsComponent contents = Planet.Components.Get<MyPlanetAreaContentsComponent>();

            MyPlanetAreaContentsComponent.AreaContents areaContents = contents.GetAreaContents(area);
            if (areaContents == null)
            {
                // No contents registered for this area - return the area center
                return areas.CalculateAreaCenter(area);
            }

            Vector3D averagePosition = new Vector3D();
            int count = 0;
            foreach (MyGridDataComponent grid in areaContents.LargeGrids)
            {
                if (grid.Entity == null || grid.Entity.MarkedForClose)
                {
                    continue;
                }

                // Grid positions are made relative to the planet because GetArea works on
                // planet-relative positions here.
                Vector3D gridPosition = grid.Entity.PositionComp.GetPosition() - Planet.PositionComp.GetPosition();
                if (areas.GetArea(gridPosition) == area)
                {
                    averagePosition += gridPosition;
                    count++;
                }
            }

            if (count <= 0)
            {
                // No valid - large grids in area - return the area center
                return areas.CalculateAreaCenter(area);
            }

            averagePosition /= count;

            return averagePosition;
        }
    }
}
