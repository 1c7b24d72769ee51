/*
 * Stores the unique entity component's tag as a string id computed from the builder's tag text.
 */
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using ObjectBuilders.Components;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_UniqueEntityComponentDefinition))]
    public class MyUniqueEntityComponentDefinition : MyEntityComponentDefinition
    {
        public MyStringId Tag { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // A direct cast, so a builder of another type throws InvalidCastException here rather
            // than yielding null.
            var definition = (MyObjectBuilder_UniqueEntityComponentDefinition) builder;

            Tag = MyStringId.GetOrCompute(definition.Tag);
        }
    }
}
