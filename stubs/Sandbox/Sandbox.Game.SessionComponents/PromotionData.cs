// Stand-in for the engine's Sandbox.Game.SessionComponents: what a player promotion event carries (nothing is read from it).
namespace Sandbox.Game.SessionComponents
{
    public struct PromotionData
    {
    }
}
