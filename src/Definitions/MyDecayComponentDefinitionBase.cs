/*
 * Abstract base for decay component definitions; it reads only whether decay is disabled on
 * clients.
 */
using VRage.Game.Definitions;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_DecayComponentDefinitionBase))]
    public abstract class MyDecayComponentDefinitionBase : MyEntityComponentDefinition
    {
        public bool DisableOnClient { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_DecayComponentDefinitionBase decayDefinition = builder as MyObjectBuilder_DecayComponentDefinitionBase;
            // False when the builder is not of the expected type or leaves the flag unset.
            DisableOnClient = decayDefinition?.DisableOnClient ?? false;
        }
    }
}
