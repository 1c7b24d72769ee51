/*
 * Grid controller definition with switches for drag and drop and for item use.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InventoryControllerDefinition : MyObjectBuilder_GridControllerDefinition
  {
    public bool EnableDragAndDrop;
    public bool EnableUse;
  }
}
