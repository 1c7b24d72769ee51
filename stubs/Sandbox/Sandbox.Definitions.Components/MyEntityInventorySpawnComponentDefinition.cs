// Stand-in for the engine's Sandbox.Definitions.Components: the entity inventory spawn component definition (container to spawn, inventories it takes from, loot table, activation events), kept as data.
using System.Collections.Generic;
using System.Linq;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Sandbox.Definitions.Components
{
    public class MyObjectBuilder_EntityInventorySpawnComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public SerializableDefinitionId ContainerDefinition;
        public SerializableDefinitionId[] Inventories;
        public SerializableDefinitionId? LootId;
        public bool DestroyEntity;
        public string[] ActivationEvents;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityInventorySpawnComponentDefinition))]
    public class MyEntityInventorySpawnComponentDefinition : MyEntityComponentDefinition
    {
        private readonly HashSet<MyDefinitionId> m_inventories = new HashSet<MyDefinitionId>();

        public MyDefinitionId ContainerDefinition;
        public MyDefinitionId? LootId;
        public bool DestroyEntity;
        public readonly List<string> ActivationEvents = new List<string>();

        public bool AllowsInventory(MyDefinitionId inventoryId) => m_inventories.Count == 0 || m_inventories.Contains(inventoryId);

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_EntityInventorySpawnComponentDefinition)builder;
            ContainerDefinition = ob.ContainerDefinition;
            LootId = ob.LootId.HasValue ? (MyDefinitionId?)ob.LootId.Value : null;
            DestroyEntity = ob.DestroyEntity;
            if (ob.Inventories != null)
                m_inventories.UnionWith(ob.Inventories.Select(id => (MyDefinitionId)id));
            if (ob.ActivationEvents != null)
                ActivationEvents.AddRange(ob.ActivationEvents);
        }
    }
}
