// Stand-in for the engine's Sandbox.Definitions.Inventory: equipment, hand item (durability, material, emotes, behaviours found by id once loaded) and durable item definitions.
using System.Collections.Generic;
using System.Linq;
using Sandbox.Definitions.Equipment;
using Sandbox.ObjectBuilders.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Sandbox.Definitions.Inventory
{
    public class MyEquipmentItemDefinition : MyInventoryItemDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_HandItemDefinition))]
    public class MyHandItemDefinition : MyEquipmentItemDefinition
    {
        private MyDefinitionId[] m_behaviorIds = new MyDefinitionId[0];
        private List<MyHandItemBehaviorDefinition> m_behaviors;

        public int MaxDurability;
        public MyStringHash PhysicalMaterial;
        public bool AllowEmotes = true;

        public List<MyHandItemBehaviorDefinition> Behaviors => m_behaviors ??= m_behaviorIds.Select(id => MyDefinitionManager.Get<MyHandItemBehaviorDefinition>(id)).Where(behavior => behavior != null).ToList();

        public T GetBehavior<T>() where T : MyHandItemBehaviorDefinition => Behaviors.OfType<T>().FirstOrDefault();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_HandItemDefinition)builder;
            MaxDurability = ob.MaxDurability;
            PhysicalMaterial = MyStringHash.GetOrCompute(ob.PhysicalMaterial);
            AllowEmotes = ob.AllowEmotes;
            m_behaviorIds = ob.Behaviors?.Select(id => (MyDefinitionId)id).ToArray() ?? m_behaviorIds;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_DurableItemDefinition))]
    public class MyDurableItemDefinition : MyHandItemDefinition
    {
    }
}
