/*
 * A definition with no settings of its own: Init runs the base initialization and casts the
 * builder to its specific type, but takes no values from it. The class adds no fields or methods
 * beyond Init, so everything it holds comes from the base component definition.
 */
using Medieval.ObjectBuilders.Definitions.Components.Persistence;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components.Persistence
{
    /// <summary>
    /// Baseline infinite persistence view component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_InfinitePersistenceViewComponentDefinition))]
    public class MyInfinitePersistenceViewComponentDefinition : MyEntityComponentDefinition
    {
        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_InfinitePersistenceViewComponentDefinition)builder;
        }
    }
}
