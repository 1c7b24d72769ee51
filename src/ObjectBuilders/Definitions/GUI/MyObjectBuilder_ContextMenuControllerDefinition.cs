/*
 * Base definition for context menu controllers, together with the grid, button, slider, label,
 * textbox and listbox control types that the derived controller definitions embed. Each control
 * carries a style name. Text, tooltip, icon and data strings are read from XML and turned into
 * MyStringId values by read-only properties, on every access. Because those properties have no
 * setter, XmlSerializer skips them, so only the plain strings are stored and loaded.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ObjectBuilders.GUI;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ContextMenuControllerDefinition : MyObjectBuilder_DefinitionBase
  {
    public string Title;
    /// <summary>
    /// These initial values stay when the element is absent: closing on Escape is enabled and the
    /// margin is 5 by 5.
    /// </summary>
    public bool CloseOnEsc = true;
    public Vector2 Margin = new Vector2(5f, 5f);

    /// <summary>
    /// Each nested control class gets its own XML type name prefixed with ContextMenu.
    /// </summary>
    [XmlType("ContextMenuControlDefinition")]
    public class ControlDefinition
    {
      public string Style;

      public MyStringId StyleNameId => MyStringId.GetOrCompute(Style);
    }

    [XmlType("ContextMenuGridDefinition")]
    public class GridDefinition : ControlDefinition
    {
      public string Text;
      public int Rows;
      public int Columns;
      public int MaxItems;

      public MyStringId TextId => MyStringId.GetOrCompute(Text);
    }

    [XmlType("ContextMenuButtonDefinition")]
    public class ButtonDefinition : ControlDefinition
    {
      public string Text;
      public string Tooltip;
      public string Icon;
      public string Data;
      public string TextData;
      public string ButtonGroup;
      public MyObjectBuilder_ContextMenuAction Action;
      public MyObjectBuilder_ContextMenuCondition EnabledCondition;

      public MyStringId TextId => MyStringId.GetOrCompute(Text);
      public MyStringId TooltipId => MyStringId.GetOrCompute(Tooltip);
      public MyStringId IconId => MyStringId.GetOrCompute(Icon);
      public MyStringId DataId => MyStringId.GetOrCompute(Data);
      public MyStringId TextDataId => MyStringId.GetOrCompute(TextData);
      public MyStringId ButtonGroupId => MyStringId.GetOrCompute(ButtonGroup);
    }

    [XmlType("ContextMenuSliderDefinition")]
    public class SliderDefinition : ControlDefinition
    {
      public string Text;
      public string Tooltip;
      public string TextFormat;
      public float MinValue;
      /// <summary>
      /// When not given, the range is 0 to 1; DefaultValue stays null unless it is set.
      /// </summary>
      public float MaxValue = 1f;
      public float? DefaultValue;
      public int LabelDecimalPlaces;
      public bool IsInteger;
      public MyObjectBuilder_ContextMenuAction ValueChangedAction;

      public MyStringId TextId => MyStringId.GetOrCompute(Text);
      public MyStringId TooltipId => MyStringId.GetOrCompute(Tooltip);
    }

    [XmlType("ContextMenuLabelDefinition")]
    public class LabelDefinition : ControlDefinition
    {
      public string Text;
      public string Data;

      public MyStringId TextId => MyStringId.GetOrCompute(Text);
      public MyStringId DataId => MyStringId.GetOrCompute(Data);
    }

    [XmlType("ContextMenuTextboxDefinition")]
    public class TextboxDefinition : ControlDefinition
    {
      /// <summary>
      /// MaxCharacters is the only textbox-specific setting; the style comes from the base control.
      /// </summary>
      public int MaxCharacters;
    }

    [XmlType("ContextMenuListboxDefinition")]
    public class ListboxDefinition : ControlDefinition
    {
      public bool MultiSelect;
      public bool AdditiveSelect;
      public bool AutoCommit;
      public int MinSize;
      public int MaxSize;
      public MyObjectBuilder_ContextMenuAction ItemSelectionAction;
      /// <summary>
      /// Written as an ItemTypes wrapper holding one ItemType element per entry, each with Name and
      /// Icon attributes.
      /// </summary>
      [XmlArrayItem("ItemType")]
      public List<ItemTypeDefinition> ItemTypes;
    }

    [XmlType("ContextMenuItemTypeDefinition")]
    public class ItemTypeDefinition
    {
      [XmlAttribute]
      public string Name;
      [XmlAttribute]
      public string Icon;
    }
  }
}
