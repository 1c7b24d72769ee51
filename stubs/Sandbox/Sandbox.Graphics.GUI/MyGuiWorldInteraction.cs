// Stand-in for the engine's Sandbox.Graphics.GUI: the world interaction control, a plain control with its background.
namespace Sandbox.Graphics.GUI
{
    public class MyGuiWorldInteraction : MyGuiControlBase
    {
    }
}
