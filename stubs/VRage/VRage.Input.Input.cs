// Stand-in for the engine's VRage.Input.Input: the input states an action reacts to.
using System;

namespace VRage.Input.Input
{
    [Flags]
    public enum MyInputStateFlags
    {
        None = 0,
        IsNewPressed = 1,
        IsNewReleased = 2,
        IsPressed = 4,
        WasPressed = 8,
        WasReleased = 16,
        ReleasedLast = 32,
        ButtonPress = IsNewPressed,
        ButtonPressed = IsNewPressed,
        ButtonRelease = IsNewReleased,
        ButtonReleased = IsNewReleased,
        Pressed = IsPressed,
        Released = IsNewReleased,
        AllKeysFlag = IsNewPressed | IsNewReleased | IsPressed | WasPressed | WasReleased | ReleasedLast,
    }
}
