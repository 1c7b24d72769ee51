// Stand-in for the engine's Sandbox.Gui.Styles: control states (a plain font and a blank texture, an icon's 32 pixels square), borders and grid/listbox styles kept as data.
using Sandbox.Graphics.GUI;
using VRageMath;

namespace Sandbox.Gui.Styles
{
    public class MyStateBase
    {
        public MyFontStyle Font = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White);
        public MyGuiCompositeTexture Texture = new MyGuiCompositeTexture(string.Empty) { Center = new MyGuiSizedTexture(string.Empty, new Vector2(32f)) };
    }

    public class MyBorderStyle
    {
        public bool Enabled;
        public int Size;
        public Color Color;

        public MyBorderStyle()
        {
        }

        public MyBorderStyle(bool enabled, int size, Color color)
        {
            Enabled = enabled;
            Size = size;
            Color = color;
        }
    }

    public class MyGridStyle : MyGuiControlBase.StyleDefinition
    {
        public Vector2 ItemSize = new Vector2(0.05f);
        public Vector2 ItemMargin;
    }

    public class MyListboxStyle : MyGuiControlBase.StyleDefinition
    {
        public Vector2 ItemSize = new Vector2(0.2f, 0.03f);
    }
}
