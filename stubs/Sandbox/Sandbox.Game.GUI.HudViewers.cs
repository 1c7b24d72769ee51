// Stand-in for the engine's Sandbox.Game.GUI.HudViewers: a HUD marker's font, colour and distances kept as data.
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.GUI.HudViewers
{
    public class MyMarkerStyle
    {
        public MyStringHash Font;
        public Color Color;
        public float TextScale;
        public float Scale;

        public MyMarkerStyle(MyStringHash font, Color color, float textScale, float scale)
        {
            Font = font;
            Color = color;
            TextScale = textScale;
            Scale = scale;
        }
    }
}
