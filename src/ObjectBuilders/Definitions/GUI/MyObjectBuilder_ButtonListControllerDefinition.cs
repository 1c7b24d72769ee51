/*
 * Context menu controller that lays out buttons in rows and columns, all sharing one style id.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ButtonListControllerDefinition : MyObjectBuilder_ContextMenuControllerDefinition
  {
    public int Rows;
    public int Columns;
    public string ButtonStyleId;
    /// <summary>
    /// Buttons appear as repeated Button elements directly under the controller.
    /// </summary>
    [XmlElement("Button")]
    public ButtonDefinition[] Buttons;
  }
}
