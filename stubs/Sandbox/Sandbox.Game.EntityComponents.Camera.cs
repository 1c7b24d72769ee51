// Stand-in for the engine's Sandbox.Game.EntityComponents.Camera: the first and third person controller components (plain).
using VRage.Game.Components;

namespace Sandbox.Game.EntityComponents.Camera
{
    public class MyFirstPersonControllerComponent : MyEntityComponent
    {
    }

    public class MyThirdPersonControllerComponent : MyEntityComponent
    {
    }
}
