/*
 * Plain data for one block mount point: a normal, oriented box, enabled and default flags, name.
 */
using VRageMath;
using VRage.Utils;

namespace Medieval.Definitions.Block
{
	public struct BlockMountPoint
	{
		public Vector3 Normal;
		public OrientedBoundingBox BoundingBox;
		public bool Enabled;
		public bool Default;
		public MyStringId Name;
	}
}
