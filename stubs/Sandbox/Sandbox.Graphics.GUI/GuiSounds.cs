// Stand-in for the engine's Sandbox.Graphics.GUI: GuiSounds, the sounds a control plays.
namespace Sandbox.Graphics.GUI
{
    public enum GuiSounds
    {
        None,
        MouseClick,
        MouseOver,
    }
}
