/*
 * Flag values marking how a block was generated; zero means neither.
 */
using System;

namespace Medieval.Entities.Block
{
	[Flags]
	public enum GeneratedBlockType : byte
	{
		None = 0,
		GenGen = 1,
		GenBlock = 2,
	}
}
