/*
 * Reads the factions that are exempt from area tax, skipping blank tags, and reads the default
 * prepaid tax amount.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions
{
	[MyDefinitionType(typeof(MyObjectBuilder_PlanetAreaUpkeepComponentDefinition))]
	class MyPlanetAreaUpkeepComponentDefinition : MyEntityComponentDefinition
	{
		public List<string> TaxFreeFactions = new List<string>();
		public int DefaultPrepaidTax = 60;


		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var definition = (MyObjectBuilder_PlanetAreaUpkeepComponentDefinition)builder;

			// This return comes first, so a builder without a faction list leaves
			// DefaultPrepaidTax at its default of 60.
			if(definition == null || definition.TaxFreeFactions == null)
				return;

			foreach (var factionTag in definition.TaxFreeFactions)
			{
				if(string.IsNullOrWhiteSpace(factionTag))
					continue;

				TaxFreeFactions.Add(factionTag);
			}
			DefaultPrepaidTax = definition.DefaultPrepaidTax;
		}
	}
}
