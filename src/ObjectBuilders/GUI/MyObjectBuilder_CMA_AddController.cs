/*
 * Context menu action that lists controller definition IDs as repeated Controller elements, with
 * no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CMA_AddController : MyObjectBuilder_ContextMenuAction
  {
    [XmlElement("Controller")]
    public List<SerializableDefinitionId> Controllers;
  }
}
