/*
 * Object builder for the cog wheels block with no fields of its own.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Blocks
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CogWheelsBlock : MyObjectBuilder_CubeBlock
  {
  }
}
