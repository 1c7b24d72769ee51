/*
 * Maps packed planet area ids to the faction tag, display name and optional permission set that
 * own each area. The map is built from sets of areas in the builder, and each area takes its
 * values from its set.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using Medieval.GameSystems;
using ObjectBuilders.SafeZones;

namespace Medieval.Definitions
{
	[MyDefinitionType(typeof(MyObjectBuilder_PlanetAreaOwnershipComponentDefinition))]
	class MyPlanetAreaOwnershipComponentDefinition : MyEntityComponentDefinition
	{
		public class OwnedAreaInfo
		{
			public string FactionTag;
			public string Name;
			public MyDefinitionId? PermissionSet;
		}

		public Dictionary<long, OwnedAreaInfo> OwnedAreas = new Dictionary<long, OwnedAreaInfo>();


		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var definition = (MyObjectBuilder_PlanetAreaOwnershipComponentDefinition)builder;

			if(definition == null || definition.OwnedAreaSets.IsNullOrEmpty())
				return;

			foreach (var set in definition.OwnedAreaSets)
			{
				if(set.Areas.IsNullOrEmpty())
					continue;

				foreach (var area in set.Areas)
				{
					// Packs the area's X, Y and side into one key. An area listed in several sets
					// keeps the info from the last set that lists it.
					long id = MyPlanetAreasComponent.PackAreaId(area.X, area.Y, (int)area.Side);
					// A blank or whitespace area name falls back to the name of its set.
					OwnedAreas[id] = new OwnedAreaInfo
					{
						FactionTag = set.FactionTag,
						Name = string.IsNullOrWhiteSpace(area.Name) ? set.Name : area.Name,
						PermissionSet = set.PermissionSet,
					};
				}
			}
		}
	}
}
