/*
 * Marks planet areas as blocked or open for a player's fast travel according to who owns them.
 * Each owned area group counts as friendly when its owner belongs to the player's faction or when
 * the diplomatic status between player and owner allows fast travel. Friendly areas lose the
 * BlockedByEnvironment flag and all other owned areas gain BlockedByEnemy, while areas in no group
 * are left as they are. Because it clears a flag that other providers set, its result depends on
 * running after them.
 */
using Medieval.Definitions;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems.Factions;
using ObjectBuilders;
using VRage.Game;

namespace Medieval.GameSystems.FastTravelSystem
{
    [MyReachabilityProvider(typeof(MyObjectBuilder_OwnershipReachabilityProvider))]
    public class MyOwnershipReachabilityProvider : MyReachabilityProviderBase
    {
        public override void FillReachability(long playerId, MyReachabilityData[][] data) {
            if (data == null)
                return;

            MyPlanetAreaOwnershipComponent ownership;
            // Without an ownership component on the container the grid is left untouched.
            Reachability.Container.TryGet(out ownership);
            if (ownership == null)
                return;

            // This is null when the player has no faction, and then only the diplomacy check below
            // can make a group friendly.
            MyFaction playerFaction = MyFactionManager.GetPlayerFaction(playerId);

            foreach (var group in ownership.AreaGroups) {
                long owner = group.Owner;

                // Owned by a member of the player's faction
                bool isPlayerOwned = false;
                if (playerFaction != null && playerFaction.IsMember(owner))
                    isPlayerOwned = true;

                // Allies with permission
                var relationship = MyDiplomacyManager.Instance.GetRelationshipBetweenParties(
                    new MyDiplomaticParty(playerId),
                    new MyDiplomaticParty(owner)
                );
                // Either check on its own is enough, since this one can set the flag but never
                // clear it.
                if (relationship != null && relationship.StatusDefinition != null && relationship.StatusDefinition.FastTravelAllowed)
                    isPlayerOwned = true;

                foreach (long area in group.Areas) {
                    MyPlanetAreasComponent.UnpackAreaId(area, out int face, out int x, out int y);

                    // The grid is face-major with rows of AreasPerFaceSide cells, so with 16 per
                    // side the area x 3, y 2 sits at index 35.
                    var state = data[face][y * Reachability.AreasPerFaceSide + x].m_state;
                    if (isPlayerOwned) {
                        // Subtract BlockedByEnvironment flag. We assume provider with overriden output
                        // is after (lower priority) all environment-aware providers.
                        if (state.HasFlag(MyReachabilityState.BlockedByEnvironment))
                            state -= (int)MyReachabilityState.BlockedByEnvironment;
                    }
                    else
                        state |= MyReachabilityState.BlockedByEnemy;

                    // The edited state is stored back to the grid.
                    data[face][y * Reachability.AreasPerFaceSide + x].m_state = state;
                }
            }
        }
    }
}
