// Stand-in for the engine's VRage.Input.Devices.Keyboard: the keyboard keys.
namespace VRage.Input.Devices.Keyboard
{
    public enum MyKeys : byte
    {
        None,
        Shift,
        Control,
        Alt,
        LeftShift,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt,
        Enter,
        D1,
        F3,
        A,
        D,
        N,
        R,
        S,
        W,
        Y,
    }
}
