/*
 * Reads the area and region counts, each clamped to at least 1, and a preferred area size.
 */
using System;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions
{
	[MyDefinitionType(typeof(MyObjectBuilder_PlanetAreasComponentDefinition))]
	class MyPlanetAreasComponentDefinition : MyEntityComponentDefinition
	{
		public int AreaCount;

		public int RegionCount;

		public float PreferedSize;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var ob = (MyObjectBuilder_PlanetAreasComponentDefinition)builder;
			AreaCount = Math.Max(ob.NumAreas, 1);
			RegionCount = Math.Max(ob.NumRegions, 1);

			// NaN is passed through unchanged. Any other size is raised to at least 4, so 2.5
			// becomes 4 and 10 stays 10.
			if (float.IsNaN(ob.AreaSize))
			{
				PreferedSize = ob.AreaSize;
			}
			else
			{
				PreferedSize = Math.Max(ob.AreaSize, 4);
			}
		}
	}
}
