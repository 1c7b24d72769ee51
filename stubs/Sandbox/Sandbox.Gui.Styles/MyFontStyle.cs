// Stand-in for the engine's Sandbox.Gui.Styles: a font style (font, size, colour, type).
using VRage.Utils;
using VRageMath;

namespace Sandbox.Gui.Styles
{
    public enum MyFontType
    {
        Default,
        Normal,
        Outline,
    }

    public class MyFontStyle
    {
        public MyStringHash Font;
        public float Size;
        public Color Color;
        public MyFontType Type;

        public MyFontStyle(MyStringHash font, float size, Color color, MyFontType type = MyFontType.Default)
        {
            Font = font;
            Size = size;
            Color = color;
            Type = type;
        }

        public MyFontStyle Clone(MyStringHash? font = null, float? size = null, Color? color = null, MyFontType? type = null) =>
            new MyFontStyle(font ?? Font, size ?? Size, color ?? Color, type ?? Type);
    }
}
