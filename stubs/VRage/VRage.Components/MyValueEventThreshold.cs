// Stand-in for the engine's VRage.Components: MyValueEventThreshold, the direction in which a value must cross a threshold to raise an event.
namespace VRage.Components
{
    public enum MyValueEventThreshold
    {
        Upwards,
        Downwards,
    }
}
