// Stand-in for the engine's VRage.Input.Input: input values, shortcuts and the states an action is raised in.
using System;
using VRage.Input.Devices.Joystick;
using VRage.Input.Devices.Mouse;

namespace VRage.Input.Input
{
    [Flags]
    public enum MyInputStateFlags
    {
        None = 0,
        Pressed = 1,
        Released = 2,
        WasPressed = 4,
        WasReleased = 8,
        FirstRepeat = 16,
        IsPressed = Pressed,
        IsNewPressed = Pressed | WasReleased,
        IsNewReleased = Released | WasPressed,
        ButtonPress = IsNewPressed,
        ButtonRelease = IsNewReleased,
        ButtonPressed = Pressed,
        ButtonReleased = Released,
        ReleasedLast = Released | WasPressed,
        PressedOrFirstRepeat = Pressed | FirstRepeat,
        AllowFreeRotation = 32,
        AllKeysFlag = Pressed | Released | WasPressed | WasReleased | FirstRepeat,
    }

    public enum MyInputSource : byte
    {
        None,
        Keyboard,
        Mouse,
        MouseAxis,
        Joystick,
        JoystickAxis,
    }

    public struct MyInputValue : IEquatable<MyInputValue>
    {
        public MyInputSource Source;
        public byte KeyCode;

        public MyInputValue(MyInputSource source, byte keyCode)
        {
            Source = source;
            KeyCode = keyCode;
        }

        public MyInputValue(MyMouseAxes axis) : this(MyInputSource.MouseAxis, (byte)axis) { }

        public MyInputValue(MyJoystickAxes axis) : this(MyInputSource.JoystickAxis, (byte)axis) { }

        public MyMouseButtons GetMouseButtons() => Source == MyInputSource.Mouse ? (MyMouseButtons)KeyCode : MyMouseButtons.None;

        public bool Equals(MyInputValue other) => Source == other.Source && KeyCode == other.KeyCode;

        public override bool Equals(object obj) => obj is MyInputValue other && Equals(other);

        public override int GetHashCode() => ((int)Source << 8) | KeyCode;
    }

    public struct MyShortcut : IEquatable<MyShortcut>
    {
        public static readonly MyShortcut Empty = default;

        public MyInputValue Input;
        public bool Control;
        public bool Shift;
        public bool Alt;

        public bool IsValid() => Input.Source != MyInputSource.None;

        public bool Equals(MyShortcut other) => Input.Equals(other.Input) && Control == other.Control && Shift == other.Shift && Alt == other.Alt;

        public override bool Equals(object obj) => obj is MyShortcut other && Equals(other);

        public override int GetHashCode() => Input.GetHashCode() ^ (Control ? 1 << 16 : 0) ^ (Shift ? 1 << 17 : 0) ^ (Alt ? 1 << 18 : 0);

        public static bool operator ==(MyShortcut a, MyShortcut b) => a.Equals(b);

        public static bool operator !=(MyShortcut a, MyShortcut b) => !a.Equals(b);
    }
}
