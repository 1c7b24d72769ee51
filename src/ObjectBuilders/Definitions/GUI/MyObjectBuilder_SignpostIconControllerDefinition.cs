/*
 * Grid controller definition with no fields of its own, declared in the Medieval GUI namespace.
 */
using ObjectBuilders.Definitions.GUI;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SignpostIconControllerDefinition : MyObjectBuilder_GridControllerDefinition
  {
  }
}
