/*
 * Grid controller definition that adds nothing beyond the inherited grid controller fields.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BonusPatternControllerDefinition : MyObjectBuilder_GridControllerDefinition
  {
  }
}
