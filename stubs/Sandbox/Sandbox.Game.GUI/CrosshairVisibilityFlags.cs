// Stand-in for the engine's Sandbox.Game.GUI: which crosshair hints are shown.
using System;

namespace Sandbox.Game.GUI
{
    [Flags]
    public enum CrosshairVisibilityFlags
    {
        None = 0,
        NONE = None,
        Icons = 1,
        Text = 2,
        IconsAndText = Icons | Text,
        HIT_EFFECT = 4,
    }
}
