/*
 * Controller definition that shows labels and buttons as repeated Label and Button elements, with
 * one size shared by all labels and one by all buttons.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InfoControllerDefinition : MyObjectBuilder_ContextMenuControllerDefinition
  {
    [XmlElement("Label")]
    public LabelDefinition[] Labels;
    [XmlElement("Button")]
    public ButtonDefinition[] Buttons;
    public Vector2 LabelSize;
    public Vector2 ButtonSize;
  }
}
