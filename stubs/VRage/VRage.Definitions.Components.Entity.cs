// Stand-in for the engine's VRage.Definitions.Components.Entity: the model component definition (its model file) and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Components.Entity
{
    public class MyObjectBuilder_ModelComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public string Model;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ModelComponentDefinition))]
    public class MyModelComponentDefinition : MyEntityComponentDefinition
    {
        public string Model;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Model = ((MyObjectBuilder_ModelComponentDefinition)builder).Model;
        }
    }
}
