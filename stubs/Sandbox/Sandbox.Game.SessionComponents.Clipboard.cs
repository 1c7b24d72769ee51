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
        CUBE_ROTATE_VERTICAL_POSITIVE,
        CUBE_ROTATE_VERTICAL_NEGATIVE,
        CUBE_ROTATE_HORISONTAL_POSITIVE,
        CUBE_ROTATE_HORISONTAL_NEGATIVE,
        CUBE_ROTATE_ROLL_POSITIVE,
        CUBE_ROTATE_ROLL_NEGATIVE,
    }
}
