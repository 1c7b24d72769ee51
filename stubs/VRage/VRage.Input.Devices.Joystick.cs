// Stand-in for the engine's VRage.Input.Devices.Joystick: joystick buttons and axes.
namespace VRage.Input.Devices.Joystick
{
    public enum MyJoystickButtons : byte
    {
        None,
        J01,
        J02,
    }

    public enum MyJoystickAxes : byte
    {
        None,
        Xpos,
        Xneg,
    }
}
