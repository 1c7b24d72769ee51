/*
 * Controller definition for a paged grid: the grid control, extra buttons, sizes for the grid,
 * buttons and paging buttons, plus label and paging button style names and a DataId.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridControllerDefinition : MyObjectBuilder_ContextMenuControllerDefinition
  {
    public GridDefinition Grid;
    /// <summary>
    /// Repeated Button elements with no wrapper.
    /// </summary>
    [XmlElement("Button")]
    public ButtonDefinition[] Buttons;
    public Vector2 GridSize;
    public Vector2 ButtonSize;
    public Vector2 PagingButtonSize;
    public string LabelStyle;
    public string PagingButtonStyle;
    public string DataId;
  }
}
