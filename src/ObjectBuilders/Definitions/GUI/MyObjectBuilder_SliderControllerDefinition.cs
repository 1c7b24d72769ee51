/*
 * Controller definition holding repeated Button and Slider elements, a shared size for each kind,
 * a DataId string and an AutoCommit flag.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SliderControllerDefinition : MyObjectBuilder_ContextMenuControllerDefinition
  {
    [XmlElement("Button")]
    public ButtonDefinition[] Buttons;
    [XmlElement("Slider")]
    public SliderDefinition[] Sliders;
    public Vector2 ButtonSize;
    public Vector2 SliderSize;
    public string DataId;
    public bool AutoCommit;
  }
}
