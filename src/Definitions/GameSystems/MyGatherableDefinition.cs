/*
 * Stores a gatherable object's action hint as a string id and its gather sound name as given.
 */
using ObjectBuilders.GameSystems;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_GatherableDefinition))]
	public class MyGatherableDefinition : MyDefinitionBase
	{
		public MyStringId GatherHint { get; private set; }
		public string GatherEvent { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_GatherableDefinition ob = (MyObjectBuilder_GatherableDefinition) builder;
			GatherHint = MyStringId.GetOrCompute(ob.GatherActionHint);
			// GatherEvent holds the builder's GatherSound value unchanged.
			GatherEvent = ob.GatherSound;
		}
	}
}
