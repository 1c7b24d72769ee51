/*
 * Whether a diplomatic party is a single player or a faction.
 */
namespace Medieval.GameSystems.Factions;

public enum DiplomaticPartyType
{
    Player,
    Faction
}
