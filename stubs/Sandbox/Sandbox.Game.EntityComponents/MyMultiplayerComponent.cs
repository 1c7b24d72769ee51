// Stand-in for the engine's Sandbox.Game.EntityComponents: the session's multiplayer component (single player: nothing to do).
using VRage.Session;

namespace Sandbox.Game.EntityComponents
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyMultiplayerComponent : MySessionComponent
    {
    }
}
