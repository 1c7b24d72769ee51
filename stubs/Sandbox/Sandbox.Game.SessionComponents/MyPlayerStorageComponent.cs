// Stand-in for the engine's Sandbox.Game.SessionComponents: the players' stored characters, one per player, saved with the session.
using System;
using System.Collections.Generic;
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

        protected override MyObjectBuilder_SessionComponent Serialize()
            => new MyObjectBuilder_PlayerStorageComponent { Players = new List<MyObjectBuilder_PlayerStorage>(m_players.Values) };
    }
}
