// Stand-in for the engine's VRage.Game.ModAPI: the answer a mismatched-mods prompt gives.
namespace VRage.Game.ModAPI
{
    public enum ResultEnum
    {
        YES,
        NO,
        CANCEL,
    }
}
