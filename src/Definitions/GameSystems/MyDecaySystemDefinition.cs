/*
 * Maps each definition id to the largest number of decay components allowed of that type, read
 * from the builder's limit list.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Collections;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_DecaySystemDefinition))]
	public class MyDecaySystemDefinition : MySessionComponentDefinition
	{
		public Dictionary<MyDefinitionId, short> MaxDecayComponentsOfType = new Dictionary<MyDefinitionId, short>(MyDefinitionId.Comparer);

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var ob = builder as MyObjectBuilder_DecaySystemDefinition;
			foreach(var pair in ob.DecayLimitsList)
			{
				// Add is used rather than the indexer, so a repeated id in the list throws instead
				// of overwriting the earlier count.
				MaxDecayComponentsOfType.Add(pair.Id, pair.MaxCount);
			}
		}
	}
}
