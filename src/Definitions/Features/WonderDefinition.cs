/*
 * Plain data pairing a wonder's name hash with a texture hash.
 */
using VRage.Utils;

namespace Medieval.Definitions.Features
{
	public struct WonderDefinition
	{
		public MyStringHash Name;
		public MyStringHash Texture;
	}
}
