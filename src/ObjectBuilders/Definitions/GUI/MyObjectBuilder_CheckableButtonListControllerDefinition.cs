/*
 * Button list controller that adds a DataId string and inherits its buttons and grid layout.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CheckableButtonListControllerDefinition : MyObjectBuilder_ButtonListControllerDefinition
  {
    public string DataId;
  }
}
