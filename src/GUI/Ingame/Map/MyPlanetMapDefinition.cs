/*
 * Copies the kingdom and region MapView settings from the object builder. MyPlanetMapControl
 * passes them to KingdomView.Init and RegionView.Init.
 */
using ObjectBuilders.Definitions.GUI.Map;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.GUI.Ingame.Map
{
	[MyDefinitionType(typeof(MyObjectBuilder_PlanetMapDefinition), null)]
	public class MyPlanetMapDefinition : MyDefinitionBase
	{
		public MapView KingdomView;

		public MapView RegionView;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_PlanetMapDefinition definitionBuilder = (MyObjectBuilder_PlanetMapDefinition)builder;
			KingdomView = definitionBuilder.KingdomView;
			RegionView = definitionBuilder.RegionView;
		}
	}
}
