// Stand-in for the engine's VRage.GUI.Crosshair: what an object shows at the crosshair (icons and hint texts).
using System.Collections.Generic;

namespace VRage.GUI.Crosshair
{
    public interface IMyCrosshairStateInfo
    {
        IEnumerable<MyCrosshairIconInfo> GetIconsStates();
        IEnumerable<string> GetHintTexts();
    }
}
