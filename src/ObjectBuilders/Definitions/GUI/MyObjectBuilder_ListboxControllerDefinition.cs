/*
 * Controller definition that pairs one listbox control with repeated Button elements, a shared
 * button size and a DataId string.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ListboxControllerDefinition : MyObjectBuilder_ContextMenuControllerDefinition
  {
    [XmlElement("Button")]
    public ButtonDefinition[] Buttons;
    public ListboxDefinition Listbox;
    public Vector2 ButtonSize;
    public string DataId;
  }
}
