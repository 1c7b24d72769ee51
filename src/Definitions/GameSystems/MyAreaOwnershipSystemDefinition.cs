/*
 * Converts the contested time from minutes into whole milliseconds.
 */
using System;
using ObjectBuilders.Definitions;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_AreaOwnershipSystemDefinition))]
	public class MyAreaOwnershipSystemDefinition : MySessionComponentDefinition
	{
		public int ContestedTimeInMs;

		private const int m_minutesToMs = 1000 * 60;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var ob = builder as MyObjectBuilder_AreaOwnershipSystemDefinition;
			// Minutes are multiplied by 60000 and rounded down: 1.25 gives 75000, and any part
			// below one millisecond is dropped.
			ContestedTimeInMs = (int) Math.Floor(ob.ContestedTimeInMinutes * m_minutesToMs);
		}
	}
}
