/*
 * A world generator step with no parameters, so its type alone identifies the operation.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WorldGeneratorOperation_ResetGrowables : MyObjectBuilder_WorldGeneratorOperation
  {
  }
}
