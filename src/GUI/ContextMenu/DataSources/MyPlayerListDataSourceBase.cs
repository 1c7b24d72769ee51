/*
 * Collects the identity ids of other players and lists their display names for list-style context
 * menu controls. GetItems rebuilds the id list on every call, then appends one entry per player,
 * each tagged with the shared "Player" type id. The output list is not cleared first.
 */
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Players;
using System.Collections.Generic;
using VRage;
using VRage.Collections;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyPlayerListDataSourceBase
    {
        protected List<long> m_players;
        protected long m_ownerIdentityId;

        protected MyPlayerListDataSourceBase(long ownerIdentityId)
        {
            m_ownerIdentityId = ownerIdentityId;
            m_players = new List<long>();
        }

        static MyStringId m_playerTypeId = MyStringId.GetOrCompute("Player");

        protected void ResetPlayers()
        {
            m_players.Clear();

            var identities = MyIdentities.Static.GetAllIdentities();
            foreach (var pair in identities)
            {
                // The menu owner is left out, and identities for which MyPlayers returns no player
                // are skipped.
                if (pair.Key == m_ownerIdentityId)
                    continue;

                if (MyPlayers.Static.GetPlayer(pair.Value) == null)
                    continue;

                m_players.Add(pair.Key);
            }
        }

        public void GetItems(List<MyTuple<MyStringId, string>> output)
        {
            ResetPlayers();

            foreach (var identityId in m_players)
            {
                var player = MyIdentities.Static.GetIdentity(identityId);
                output.Add(new MyTuple<MyStringId, string>(m_playerTypeId, player.DisplayName));
            }
        }
    }
}
