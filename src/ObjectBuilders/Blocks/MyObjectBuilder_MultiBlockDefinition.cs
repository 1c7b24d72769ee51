/*
 * Object builder for a multi-block definition with no fields of its own.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Blocks
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MultiBlockDefinition : MyObjectBuilder_DefinitionBase
  {
  }
}
