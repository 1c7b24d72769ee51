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
        // The cube rotate controls' axes are the directions the placer turns by (about the view's up, right and forward).
        CUBE_ROTATE_VERTICAL_POSITIVE = Up,
        CUBE_ROTATE_VERTICAL_NEGATIVE = Down,
        CUBE_ROTATE_HORISONTAL_POSITIVE = Left,
        CUBE_ROTATE_HORISONTAL_NEGATIVE = Right,
        CUBE_ROTATE_ROLL_POSITIVE = Forward,
        CUBE_ROTATE_ROLL_NEGATIVE = Backward,
    }
}
