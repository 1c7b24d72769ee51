// Stand-in for the engine's VRage.Game: the two grid sizes.
namespace VRage.Game
{
    public enum MyCubeSize : byte
    {
        Large,
        Small
    }
}
