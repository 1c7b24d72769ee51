/*
 * Context menu action naming a context method through a Name XML attribute.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CMA_ContextMethod : MyObjectBuilder_ContextMenuAction
  {
    [XmlAttribute]
    public string Name;
  }
}
