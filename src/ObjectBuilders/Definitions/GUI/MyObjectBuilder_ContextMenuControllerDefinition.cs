using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ContextMenuControllerDefinition : MyObjectBuilder_DefinitionBase
  {
    public string Title;
    public bool CloseOnEsc = true;
    public Vector2 Margin = new Vector2(5f, 5f);

    public class GridDefinition
    {
      public int Rows;
      public int Columns;
      public int MaxItems;
    }

    public class ButtonDefinition
    {
    }

    public class SliderDefinition
    {
    }

    public class LabelDefinition
    {
    }

    public class TextboxDefinition
    {
    }

    public class ListboxDefinition
    {
      [XmlArrayItem("ItemType")]
      public List<ItemTypeDefinition> ItemTypes;
    }

    public class ItemTypeDefinition
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string Icon;
    }
  }
}
