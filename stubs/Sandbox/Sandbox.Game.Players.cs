// Stand-in for the engine's Sandbox.Game.Players: players and identities of the session, the local player among them (saved with its toolbar); taking control of an entity raises its controller's ControlTaken (the local player's input goes to its controller's input context); a controlled character that dies is released and its player respawned; a player's controlled entity is the stored one, else a new character from the container definition EntityBase/Character.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.Multiplayer;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Network;
using VRage.ObjectBuilders;

namespace Sandbox.Game.Players
{
    public class MyIdentity
    {
        public long Id { get; }
        public string DisplayName { get; set; }
        public MyEntity ControlledEntity { get; internal set; }
        // The controller component of the entity it controls (none while it controls nothing).
        public Sandbox.Game.EntityComponents.MyEntityControllerComponentBase Controller { get; internal set; }
        public long CharacterEntityId => (long)(ControlledEntity?.EntityId ?? 0);

        public MyIdentity(long id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public override string ToString() => $"{DisplayName} ({Id})";
    }

    public class MyPlayer
    {
        public struct PlayerId : IEquatable<PlayerId>
        {
            public static readonly IEqualityComparer<PlayerId> Comparer = EqualityComparer<PlayerId>.Default;

            public ulong SteamId;
            public int SerialId;

            public PlayerId(ulong steamId, int serialId = 0)
            {
                SteamId = steamId;
                SerialId = serialId;
            }

            public bool IsValid => SteamId != 0;

            public bool Equals(PlayerId other) => SteamId == other.SteamId && SerialId == other.SerialId;
            public override bool Equals(object obj) => obj is PlayerId other && Equals(other);
            public override int GetHashCode() => SteamId.GetHashCode() * 31 + SerialId;
            public override string ToString() => $"{SteamId}:{SerialId}";
            public static bool operator ==(PlayerId a, PlayerId b) => a.Equals(b);
            public static bool operator !=(PlayerId a, PlayerId b) => !a.Equals(b);
        }

        public PlayerId Id { get; }
        public MyIdentity Identity { get; internal set; }
        public string DisplayName => Identity?.DisplayName;
        public MyEntity ControlledEntity => Identity?.ControlledEntity;
        public bool IsLocalPlayer => Id.SteamId == Sync.MyId;
        // The toolbar saved with the player, for its character's toolbar once loaded.
        internal List<MyObjectBuilder_Player.ToolbarSlot> SavedToolbar;

        public MyPlayer(PlayerId id, MyIdentity identity)
        {
            Id = id;
            Identity = identity;
        }

        public static implicit operator EndpointId(MyPlayer player) => new EndpointId(player.Id.SteamId);

        public override string ToString() => $"{DisplayName} [{Id}]";
    }

    public class MyIdentities
    {
        public static MyIdentities Static { get; set; }

        private readonly Dictionary<long, MyIdentity> m_identities = new Dictionary<long, MyIdentity>();
        private long m_nextId = 1;

        public event Action<long> OnIdentityDeleted;
        public event Action<MyIdentity, MyEntity> OnControlChanged;

        public void Init(MyObjectBuilder_IdentityCollection builder)
        {
            if (builder?.Identities == null)
                return;
            foreach (var descriptor in builder.Identities)
            {
                m_identities[descriptor.IdentityId] = new MyIdentity(descriptor.IdentityId, descriptor.DisplayName);
                m_nextId = Math.Max(m_nextId, descriptor.IdentityId + 1);
            }
        }

        public MyObjectBuilder_IdentityCollection GetObjectBuilder() => new MyObjectBuilder_IdentityCollection
        {
            Identities = m_identities.Values.Select(i => new MyObjectBuilder_IdentityCollection.IdentityDescriptor
            {
                IdentityId = i.Id,
                DisplayName = i.DisplayName,
                EntityId = i.CharacterEntityId,
            }).ToList(),
        };

        public MyIdentity CreateIdentity(string displayName)
        {
            var identity = new MyIdentity(m_nextId++, displayName);
            m_identities[identity.Id] = identity;
            return identity;
        }

        public MyIdentity GetIdentity(long identityId) => m_identities.TryGetValue(identityId, out var identity) ? identity : null;

        public MyIdentity GetIdentityFromEntity(MyEntity entity)
        {
            if (entity == null)
                return null;
            foreach (var identity in m_identities.Values)
                if (identity.ControlledEntity == entity)
                    return identity;
            return null;
        }

        public DictionaryReader<long, MyIdentity> GetAllIdentities() => m_identities;

        public void SetControlledEntity(MyIdentity identity, MyEntity entity)
        {
            if (identity == null || identity.ControlledEntity == entity)
                return;
            identity.ControlledEntity?.Components.Get<Sandbox.Game.Entities.Entity.Stats.MyEntityStatComponent>()?.UnregisterOnDiedEvent(OnControlledEntityDied);
            identity.ControlledEntity?.Components.Get<Sandbox.Game.EntityComponents.MyEntityControllerComponent>()?.InputContext.Pop();
            identity.ControlledEntity = entity;
            identity.Controller = entity?.Components.Get<Sandbox.Game.EntityComponents.MyEntityControllerComponentBase>();
            entity?.Components.Get<Sandbox.Game.Entities.Entity.Stats.MyEntityStatComponent>()?.RegisterOnDiedEvent(OnControlledEntityDied);
            entity?.Components.Get<Sandbox.Game.EntityComponents.MyEntityControllerComponentBase>()?.RaiseControlTaken(identity);
            // The local player sees through the camera of what it controls (the persistence views follow that camera), and its input goes to that entity's controller.
            if (entity != null && identity == MyPlayers.Static?.LocalPlayer?.Identity)
            {
                VRage.Components.Entity.Camera.MyCameraComponent.ActiveCamera = entity.Components.Get<VRage.Components.Entity.Camera.MyCameraComponent>() ?? entity.Components.GetOrAdd<VRage.Components.Entity.Camera.MyFirstPersonCameraComponent>();
                entity.Components.Get<Sandbox.Game.EntityComponents.MyEntityControllerComponent>()?.InputContext.Push();
            }
            OnControlChanged?.Invoke(identity, entity);
        }

        // A player whose character dies loses control of it (on the next update, once the death is told) and asks the session's respawn component for a new one.
        private void OnControlledEntityDied(MyEntity entity)
        {
            var identity = GetIdentityFromEntity(entity);
            if (identity != null)
                VRage.Session.MySession.Static?.GameUpdateScheduler.AddScheduledCallback(delta => Release(identity, entity));
        }

        private void Release(MyIdentity identity, MyEntity entity)
        {
            if (identity.ControlledEntity != entity)
                return;
            SetControlledEntity(identity, null);
            var player = MyPlayers.Static?.GetPlayer(identity);
            if (player != null)
                VRage.Session.MySession.Static?.Components.Get<Sandbox.Game.SessionComponents.MyRespawnComponent>()?.RequestRespawn(player);
        }

        public void DeleteIdentity(MyIdentity identity)
        {
            if (identity == null || !m_identities.Remove(identity.Id))
                return;
            OnIdentityDeleted?.Invoke(identity.Id);
        }
    }

    public class MyPlayers
    {
        public static MyPlayers Static { get; set; }

        private readonly Dictionary<MyPlayer.PlayerId, MyPlayer> m_players = new Dictionary<MyPlayer.PlayerId, MyPlayer>();

        public event Action<MyPlayer> OnPlayerCreated;
        public event Action<MyPlayer> OnPlayerRemoved;

        public MyPlayer LocalPlayer { get; private set; }

        internal void Init(List<MyObjectBuilder_Player> players)
        {
            if (players == null)
                return;
            foreach (var builder in players)
            {
                var identity = MyIdentities.Static.GetIdentity(builder.IdentityId) ?? MyIdentities.Static.CreateIdentity(builder.DisplayName);
                var id = new MyPlayer.PlayerId(builder.Id.ClientId, builder.Id.SerialId);
                m_players[id] = new MyPlayer(id, identity) { SavedToolbar = builder.Toolbar };
            }
        }

        internal List<MyObjectBuilder_Player> GetObjectBuilders() => m_players.Values.Select(p => new MyObjectBuilder_Player
        {
            Id = new MyObjectBuilder_Player.PlayerId { ClientId = p.Id.SteamId, SerialId = p.Id.SerialId },
            IdentityId = p.Identity?.Id ?? 0,
            DisplayName = p.DisplayName,
            Toolbar = p == LocalPlayer ? Sandbox.Game.Screens.Helpers.MyLocalToolbar.Current?.GetObjectBuilder() : null,
        }).ToList();

        // The local player: found again in a loaded session, else made with a new identity.
        public MyPlayer CreateLocalPlayer(string displayName)
        {
            var id = new MyPlayer.PlayerId(Sync.MyId);
            if (!m_players.TryGetValue(id, out var player))
                player = CreatePlayer(id, MyIdentities.Static.CreateIdentity(displayName));
            LocalPlayer = player;
            return player;
        }

        public MyPlayer CreatePlayer(MyPlayer.PlayerId id, MyIdentity identity)
        {
            var player = new MyPlayer(id, identity);
            m_players[id] = player;
            OnPlayerCreated?.Invoke(player);
            return player;
        }

        public void RemovePlayer(MyPlayer player)
        {
            if (player != null && m_players.Remove(player.Id))
                OnPlayerRemoved?.Invoke(player);
        }

        public MyPlayer GetPlayer(MyPlayer.PlayerId id) => m_players.TryGetValue(id, out var player) ? player : null;

        public MyPlayer GetPlayer(EndpointId endpoint) => GetPlayer(new MyPlayer.PlayerId(endpoint.Value));

        public MyPlayer GetPlayer(MyIdentity identity) => identity == null ? null : m_players.Values.FirstOrDefault(p => p.Identity == identity);

        public MyPlayer GetPlayer(long identityId) => m_players.Values.FirstOrDefault(p => p.Identity != null && p.Identity.Id == identityId);

        public MyIdentity GetIdentity(MyPlayer.PlayerId id) => GetPlayer(id)?.Identity;
        public MyIdentity GetIdentity(MyPlayer player) => player?.Identity;

        public MyIdentity GetIdentity(long identityId) => MyIdentities.Static?.GetIdentity(identityId);

        public MyPlayer GetControllingPlayer(MyEntity entity)
            => entity == null ? null : m_players.Values.FirstOrDefault(p => p.ControlledEntity == entity);

        public DictionaryReader<MyPlayer.PlayerId, MyPlayer> GetAllPlayers() => m_players;
    }

    public static class MyPlayerSavingHelper
    {
        public static readonly MyDefinitionId CharacterDefinition = new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Character");

        public static MyObjectBuilder_EntityBase LoadControlledEntity(MyPlayer player)
        {
            var stored = VRage.Session.MySession.Static?.Components.Get<Sandbox.Game.SessionComponents.MyPlayerStorageComponent>()?.GetPlayerData(player.Id).Entity;
            if (stored != null)
                return stored;
            if (MyDefinitionManager.Get<MyContainerDefinition>(CharacterDefinition, false) == null)
                return null;
            return new MyObjectBuilder_EntityBase { EntityDefinitionId = CharacterDefinition, SubtypeName = CharacterDefinition.SubtypeName };
        }
    }
}
