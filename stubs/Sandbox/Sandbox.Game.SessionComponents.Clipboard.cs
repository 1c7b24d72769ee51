// Stand-in for the engine's Sandbox.Game.SessionComponents.Clipboard: the rotation axes of a placed object.
namespace Sandbox.Game.SessionComponents.Clipboard
{
    public enum MyRotationAxes
    {
        Forward,
        Backward,
        Left,
        Right,
        Up,
        Down,
        YawPositive,
        YawNegative,
        PitchPositive,
        PitchNegative,
        RollPositive,
        RollNegative,
    }
}
