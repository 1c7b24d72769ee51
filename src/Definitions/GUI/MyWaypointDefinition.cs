/*
 * Loads a waypoint marker's icon path and color from its builder.
 */
using VRage.Game;
using VRage.Game.Definitions;

using ObjectBuilders.Definitions;

namespace Medieval.Definitions.GUI
{
	[MyDefinitionType(typeof(MyObjectBuilder_WaypointDefinition))]
	public class MyWaypointDefinition : MyDefinitionBase
    {
		public string Icon;
		public VRageMath.Color Color;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

			// This is a direct cast, so a builder of another type throws InvalidCastException here
			// instead of giving null.
			var ob = (MyObjectBuilder_WaypointDefinition)builder;
			Icon = ob.IconPath;
			Color = ob.Color;
		}
    }
}
