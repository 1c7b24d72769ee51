// Stand-in for the engine's Sandbox.Game.EntityComponents: the grid ownership component base and the entity and character controller components (the character's made from its builder; ControlTaken raised when an identity takes control).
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

        internal void RaiseControlTaken(Sandbox.Game.Players.MyIdentity identity) => ControlTaken?.Invoke(identity);
    }

    public class MyEntityControllerComponent : MyEntityControllerComponentBase
    {
        public event Action<Vector2> OnRotationIndicatorChanged;
        public VRage.Game.Input.MyInputContext InputContext { get; } = new VRage.Game.Input.MyInputContext("Controller");
    }

    [VRage.ObjectBuilders.MyObjectBuilderDefinition]
    public class MyObjectBuilder_CharacterControllerComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_CharacterControllerComponent))]
    public class MyCharacterControllerComponent : MyEntityControllerComponent
    {
    }
}
