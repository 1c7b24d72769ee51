/*
 * Body regions a hit can land on, plus a bitmask form of them.
 */
using System;

namespace Medieval.Definitions.Components
{
	public enum HitRegion : sbyte
	{
		None = -1,
		Bottom,
		Back,
		Right,
		Left,
		Center,
		Head,
	}

	[Flags]
	public enum HitRegionFlags
	{
		None = 0,
		/// <summary>
		/// Each flag is 1 shifted by its region number, so Bottom is 1 and Head is 32; None has no
		/// flag.
		/// </summary>
		Bottom = 1 << (int)HitRegion.Bottom,
		Back = 1 << (int)HitRegion.Back,
		Right = 1 << (int)HitRegion.Right,
		Left = 1 << (int)HitRegion.Left,
		Center = 1 << (int)HitRegion.Center,
		Head = 1 << (int)HitRegion.Head,

		WeaponBlockCoverage = Right | Left | Center | Head,
		ShieldPassiveCoverage = Left
	}
}
