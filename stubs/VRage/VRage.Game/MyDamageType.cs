// Stand-in for the engine's VRage.Game: the kinds of damage.
namespace VRage.Game
{
    public enum MyDamageType
    {
        Unknown,
        Weapon,
        Bullet,
        Bolt,
        Asphyxia,
    }
}
