/*
 * Melee swing directions; None is zero and the rest count up from one.
 */
namespace Medieval.Definitions.Combat
{
	public enum SwingDirection : int
	{
		None = 0,
		Left,
		Forward,
		Right,
		Center,
	}
}
