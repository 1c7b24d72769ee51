// Stand-in for the engine's Sandbox.Game.GUI.ItemRenderers: the renderer of toolbar grid items; nothing is drawn.
using Sandbox.Gui.Utility;

namespace Sandbox.Game.GUI.ItemRenderers
{
    [MyItemRendererDescriptor("ToolbarItem")]
    public class MyToolbarItemRenderer : MyGridItemRendererBase { }
}
