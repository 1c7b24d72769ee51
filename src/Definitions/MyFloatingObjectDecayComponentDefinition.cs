/*
 * Registers the floating-object decay builder type against the simple decay definition, adding no
 * members of its own.
 */
using ObjectBuilders.Definitions;
using VRage.Definitions;
using VRage.Game.Definitions;
using VRage.Game;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof (MyObjectBuilder_FloatingObjectDecayComponentDefinition))]
    public class MyFloatingObjectDecayComponentDefinition : MySimpleDecayComponentDefinition
    {
    }
}
