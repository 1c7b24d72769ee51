/*
 * Serialized form of a rope release component definition, adding no fields to its base.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeReleaseComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
  }
}
