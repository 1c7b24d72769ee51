/*
 * Controller definition with a single textbox control, repeated Button elements, sizes for the
 * buttons and the textbox, and a DataId string.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TextboxControllerDefinition : MyObjectBuilder_ContextMenuControllerDefinition
  {
    public TextboxDefinition Textbox;
    [XmlElement("Button")]
    public ButtonDefinition[] Buttons;
    public Vector2 ButtonSize;
    public Vector2 TextboxSize;
    public string DataId;
  }
}
