// Stand-in for the engine's VRage.GUI.Crosshair: an icon shown at the crosshair, kept as set, and what gives the crosshair its icons and hints.
using System.Collections.Generic;
using Sandbox.Game.GUI;
using VRage.Utils;

namespace VRage.GUI.Crosshair
{
    public interface IMyCrosshairStateInfo
    {
        IEnumerable<MyCrosshairIconInfo> GetIconsStates();

        IEnumerable<string> GetHintTexts();
    }

    public class MyCrosshairIconInfo
    {
        public enum IconPosition
        {
            Center,
            Top,
            Bottom,
            BOTTOM = Bottom,
            BottomRight,
            Right,
            RightUp,
            LeftUp,
        }

        public MyStringHash Icon;
        public IconPosition Position;
        public float Scale;
        public float Opacity;
        public CrosshairVisibilityFlags CrosshairVisibilityFlags = CrosshairVisibilityFlags.IconsAndText;

        public MyCrosshairIconInfo(MyStringHash icon, IconPosition position = IconPosition.Center, float scale = 1f, float opacity = 1f)
        {
            Icon = icon;
            Position = position;
            Scale = scale;
            Opacity = opacity;
        }
    }
}
