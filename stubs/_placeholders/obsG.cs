// Placeholders of part "obsG" for types owned by other parts; the lead deletes this folder.
using VRage.ObjectBuilders;

namespace VRage.Game
{
  public class MyObjectBuilder_ToolbarItem : MyObjectBuilder_Base { }

  public class MyObjectBuilder_ToolbarItemDefinition : MyObjectBuilder_ToolbarItem
  {
    public SerializableDefinitionId DefinitionId;
  }
}

namespace Sandbox.Graphics.GUI
{
  using System;
  using System.Collections.Generic;
  using VRage.Utils;
  using VRageMath;

  public class MyGuiControlBase
  {
    public class StyleDefinition { }

    public MyGuiControlBase(Vector2? position = null, Vector2? size = null) { }

    public Vector4 ColorMask { get; set; }
    public float Alpha { get; set; } = 1f;
    public Vector2 Position { get; set; }
    public Vector2 Size { get; set; }
    public MyGuiDrawAlignEnum OriginAlign { get; set; }
    public bool Enabled { get; set; } = true;

    public virtual void ApplyStyle(StyleDefinition style) { }
  }

  public class MyGuiControls : List<MyGuiControlBase> { }

  public class MyGuiControlParent : MyGuiControlBase
  {
    public MyGuiControlParent(Vector2? position = null, Vector2? size = null, Vector4? backgroundColor = null, string toolTip = null) : base(position, size) { }

    public MyGuiControls Controls { get; } = new MyGuiControls();
  }

  public class MyGuiControlTextbox : MyGuiControlBase
  {
    public string Text { get; set; }
    public event Action<MyGuiControlTextbox> TextChanged;
  }

  public class MyGuiControlImageButton : MyGuiControlBase
  {
    public event Action<MyGuiControlImageButton> ButtonClicked;
  }
}

namespace Sandbox.Gui.Skins
{
  using System.Collections.Generic;
  using Sandbox.Graphics.GUI;
  using VRage.Utils;

  public static class MyGuiSkinManager
  {
    public static MyGuiSkinDefinition Skin { get; set; }
  }

  public class MyGuiSkinDefinition
  {
    public Dictionary<MyStringId, MyGuiControlImageButton.StyleDefinition> ButtonStyles;
    public Dictionary<MyStringId, MyGuiControlTextbox.StyleDefinition> TextboxStyles;
  }
}

namespace Sandbox.Gui.Controls
{
  public class MyGrid
  {
    public class Item { }
  }
}
