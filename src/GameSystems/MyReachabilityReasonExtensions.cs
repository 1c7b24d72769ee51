/*
 * Tests whether every flag bit set in other is also set in self; zero always passes.
 */
namespace Medieval.GameSystems
{
	public static class MyReachabilityReasonExtensions
	{
		/// <summary>
		/// Determines whether this value has the other value
		/// </summary>
		public static bool HasReason(this MyReachabilityState self, MyReachabilityState other)
		{
			return (self & other) == other;
		}
	}
}
