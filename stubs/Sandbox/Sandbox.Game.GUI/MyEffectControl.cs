// Stand-in for the engine's Sandbox.Game.GUI: a HUD control showing an entity effect, keeping its icons, effect type and ratio.
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.GUI
{
    public class MyEffectControl : MyGuiControlBase
    {
        public MyEffectControl(string[] icons, object effectType)
        {
            Icons = icons;
            EffectType = effectType;
        }

        public string[] Icons { get; }
        public object EffectType { get; }
        public float Ratio { get; set; }
    }
}
