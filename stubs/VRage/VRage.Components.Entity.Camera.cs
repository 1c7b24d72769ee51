// Stand-in for the engine's VRage.Components.Entity.Camera: camera components and the active camera (kept as set; nothing rendered).
using System;
using Sandbox.Game.World;
using VRage.Game.Components;
using VRageMath;

namespace VRage.Components.Entity.Camera
{
    public class MyCameraComponent : MyEntityComponent
    {
    }

    public class MyFirstPersonCameraComponent : MyCameraComponent
    {
    }

    public class MyThirdPersonCameraComponent : MyCameraComponent
    {
    }
}
