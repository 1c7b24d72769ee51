// Stand-in for the engine's Sandbox.Definitions.Components.Entity.Stats: the entity stat definition (minimum, maximum and initial value) and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Components.Entity.Stats
{
    public class MyObjectBuilder_EntityStatDefinition : MyObjectBuilder_DefinitionBase
    {
        public float MinValue;
        public float MaxValue = 100;
        public float? Initial;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityStatDefinition))]
    public class MyEntityStatDefinition : MyDefinitionBase
    {
        public float MinValue;
        public float MaxValue;
        public float? Initial;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_EntityStatDefinition)builder;
            MinValue = ob.MinValue;
            MaxValue = ob.MaxValue;
            Initial = ob.Initial;
        }
    }
}
