// Stand-in for the engine's Sandbox.Game.SessionComponents: the players' stored characters, one per player, saved with the session (each player's controlled character stored on save).
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.Players;
using VRage.Game;
using VRage.Session;

namespace Sandbox.Game.SessionComponents
{
    [MySessionComponent(typeof(MyObjectBuilder_PlayerStorageComponent), AlwaysOn = true)]
    public class MyPlayerStorageComponent : MySessionComponent
    {
        private readonly Dictionary<ulong, MyObjectBuilder_PlayerStorage> m_players = new Dictionary<ulong, MyObjectBuilder_PlayerStorage>();

        public static event Action<MyObjectBuilder_PlayerStorage> OnAfterDataLoaded;

        protected override bool IsSerialized => true;

        public MyObjectBuilder_PlayerStorage GetPlayerData(MyPlayer.PlayerId player)
        {
            if (!m_players.TryGetValue(player.SteamId, out var data))
                m_players[player.SteamId] = data = new MyObjectBuilder_PlayerStorage { PlayerId = player.SteamId };
            return data;
        }

        public void SetPlayerDataCompat(MyObjectBuilder_PlayerStorage data) => Add(data);

        private void Add(MyObjectBuilder_PlayerStorage data)
        {
            m_players[data.PlayerId] = data;
            OnAfterDataLoaded?.Invoke(data);
        }

        protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
        {
            foreach (var data in ((MyObjectBuilder_PlayerStorageComponent)objectBuilder).Players)
                Add(data);
        }

        // Each player's controlled character is stored with the session, to come back as that player's character.
        protected override MyObjectBuilder_SessionComponent Serialize()
        {
            foreach (var player in MyPlayers.Static?.GetAllPlayers().Values ?? Enumerable.Empty<MyPlayer>())
                if (player.ControlledEntity != null)
                {
                    var data = GetPlayerData(player.Id);
                    data.IdentityId = player.Identity.Id;
                    data.Entity = player.ControlledEntity.GetObjectBuilder();
                }
            return new MyObjectBuilder_PlayerStorageComponent { Players = new List<MyObjectBuilder_PlayerStorage>(m_players.Values) };
        }
    }
}
