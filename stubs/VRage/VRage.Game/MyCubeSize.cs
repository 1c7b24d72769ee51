// Stand-in for the engine's VRage.Game: MyCubeSize, the large and small grid sizes.
namespace VRage.Game
{
    public enum MyCubeSize : byte
    {
        Large = 0,
        Small = 1,
    }
}
