// Stand-in for the engine's VRage.Game.Entity.EntityComponents: the ownership component (an owner identity and a share mode kept as set), made from its builder and saved with its owner.
using System;
using VRage.Game;
using VRage.Game.Components;

namespace VRage.Game.Entity.EntityComponents
{
    [VRage.ObjectBuilders.MyObjectBuilderDefinition]
    public class MyObjectBuilder_EntityOwnershipComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
        public long OwnerId;
    }

    [MyComponent(typeof(MyObjectBuilder_EntityOwnershipComponent))]
    public class MyEntityOwnershipComponent : MyEntityComponent
    {
        private long m_ownerId;

        public event Action<MyEntityOwnershipComponent, long, long> OwnerChanged;

        public long OwnerId
        {
            get => m_ownerId;
            set
            {
                var old = m_ownerId;
                m_ownerId = value;
                if (old != value)
                    OwnerChanged?.Invoke(this, old, value);
            }
        }

        public override bool IsSerialized => true;

        public override VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_EntityOwnershipComponent)base.Serialize(copy);
            builder.OwnerId = m_ownerId;
            return builder;
        }

        public override void Deserialize(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent builder) => m_ownerId = ((MyObjectBuilder_EntityOwnershipComponent)builder).OwnerId;
    }
}
