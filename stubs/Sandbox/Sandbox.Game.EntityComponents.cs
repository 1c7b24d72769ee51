// Stand-in for the engine's Sandbox.Game.EntityComponents: the grid ownership component base and the entity and character controller components (plain).
using System;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.EntityComponents
{
    public abstract class MyGridOwnershipComponentBase : MyEntityComponent
    {
        public virtual long GetBlockOwnerId() => 0;
    }

    public abstract class MyEntityControllerComponentBase : MyEntityComponent
    {
        public event Action<Sandbox.Game.Players.MyIdentity> ControlTaken;
    }

    public class MyEntityControllerComponent : MyEntityControllerComponentBase
    {
        public event Action<Vector2> OnRotationIndicatorChanged;
        public VRage.Game.Input.MyInputContext InputContext { get; } = new VRage.Game.Input.MyInputContext("Controller");
    }

    public class MyCharacterControllerComponent : MyEntityControllerComponent
    {
    }
}
