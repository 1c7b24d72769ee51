/*
 * Base for decay component definitions, adding an optional flag to disable decay on clients.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DecayComponentDefinitionBase : MyObjectBuilder_EntityComponentDefinition
  {
    public bool? DisableOnClient;
  }
}
