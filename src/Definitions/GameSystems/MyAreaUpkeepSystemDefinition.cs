/*
 * Fills the upkeep settings from the builder, using a fixed default for each missing value. It
 * also builds a resource-to-points table keyed by definition id.
 */
using System;
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_AreaUpkeepSystemDefinition))]
	public class MyAreaUpkeepSystemDefinition : MySessionComponentDefinition
	{
		public Dictionary<MyDefinitionId, int> PointsPerResource;
		public int TimeUnit;
		public int PointsPerTimeUnit;
		public int MaxPayableTimeUnits;
		public bool NotifyOwner;
		public bool NotifyOwnersAllies;
		public float NotifyAtPercentage;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var ob = (MyObjectBuilder_AreaUpkeepSystemDefinition) builder;

			PointsPerResource = new Dictionary<MyDefinitionId, int>(MyDefinitionId.Comparer);
			// The time unit is stored in milliseconds, so the ten-minute default becomes 600000.
			TimeUnit = (int) ((TimeSpan) (ob.TimeUnit ?? new TimeSpan(0/*hours*/, 10/*minutes*/, 0/*seconds*/))).TotalMilliseconds;
			PointsPerTimeUnit = ob.PointsPerTimeUnit ?? 1;
			MaxPayableTimeUnits = ob.MaxPayableTimeUnits ?? 7;
			NotifyOwner = ob.NotifyOwner ?? true;
			NotifyOwnersAllies = ob.NotifyOwnersAllies ?? false;
			NotifyAtPercentage = ob.NotifyAtPercentage ?? 0.25f;

			// Each entry's type name is parsed into an object builder type and paired with its
			// subtype. Because the indexer is used, a repeated id keeps the last entry's points. A
			// missing list leaves the table empty.
			if (ob.PointsPerResource != null)
			{
				foreach (var entry in ob.PointsPerResource)
				{
					MyObjectBuilderType type = MyObjectBuilderType.Parse(entry.TypeId);

					PointsPerResource[new MyDefinitionId(type, entry.SubtypeId)] = entry.Value;
				}
			}
		}
	}
}
