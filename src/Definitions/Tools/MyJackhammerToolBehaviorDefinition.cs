/*
 * Declares a jackhammer tool behavior with no settings of its own. After the base settings load,
 * Init casts the builder to the jackhammer type, so a builder of any other type throws.
 */
using VRage.Game;
using VRage.Game.Definitions;
using Sandbox.Definitions.Equipment;
using Medieval.ObjectBuilders.Definitions.Tools;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_JackhammerToolBehaviorDefinition))]
    public class MyJackhammerToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var toolDefinition = (MyObjectBuilder_JackhammerToolBehaviorDefinition)builder;
        }
    }
}
