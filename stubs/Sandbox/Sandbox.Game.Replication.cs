// Stand-in for the engine's Sandbox.Game.Replication: the physics state group of a replicated entity, plain.
using VRage.Game.Entity;

namespace Sandbox.Game.Replication
{
    public class MyEntityPhysicsStateGroup
    {
        public MyEntity Entity { get; }

        public MyEntityPhysicsStateGroup(MyEntity entity) { Entity = entity; }
    }
}
