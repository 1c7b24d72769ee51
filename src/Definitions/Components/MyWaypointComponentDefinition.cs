/*
 * Links a component to a waypoint definition and keeps the OnlyOwner flag as given. A missing
 * reference, or one that cannot be resolved, throws InitializationException, so a loaded instance
 * always has a non-null Waypoint.
 */
using Medieval.Definitions.GUI;
using Medieval.ObjectBuilders.Definitions.Components.GUI;
using VRage.Components;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_WaypointComponentDefinition))]
    [MyDependency(typeof(MyWaypointDefinition))]
    public class MyWaypointComponentDefinition : MyEntityComponentDefinition
    {
        public bool OnlyOwner { get; private set; }
        public MyWaypointDefinition Waypoint { get; private set; }

        protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_WaypointComponentDefinition)builder;
            OnlyOwner = ob.OnlyOwner;

            if (!ob.Waypoint.HasValue)
                throw new InitializationException("A waypoint definition must be provided.");

            var rid = ob.Waypoint.Value;
            // The lookup result is checked just below, and a null result aborts Init.
            Waypoint = MyDefinitionManager.Get<MyWaypointDefinition>(rid);

            if (Waypoint == null)
                throw new InitializationException($"Cannot find waypoint definition {ob.Waypoint}.");
        }
    }
}
