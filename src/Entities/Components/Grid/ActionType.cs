/*
 * Kinds of grid action.
 */
namespace Medieval.Entities.Components.Grid;

public enum ActionType
{
    Add,
    /// <summary>
    /// Same value as Add, so the two compare equal.
    /// </summary>
    Generate = Add,
    Remove,
    Replace,
}
