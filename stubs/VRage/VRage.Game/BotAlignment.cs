// Stand-in for the engine's VRage.Game: the alignment of a bot towards players.
namespace VRage.Game
{
    public enum BotAlignment
    {
        Neutral,
        Friendly,
        Hostile,
        Evil,
        Hostility,
    }
}
