// Stand-in for the engine's VRage.Input.Devices.Mouse: mouse buttons and axes.
namespace VRage.Input.Devices.Mouse
{
    public enum MyMouseButtons : byte
    {
        None,
        Left,
        Middle,
        Right,
    }

    public enum MyMouseAxes : byte
    {
        OffsetX,
        OffsetY,
        Wheel,
    }
}
