// Stand-in for the engine's Sandbox.Definitions.Inventory: equipment (material, behaviours found by id once loaded), hand item (durability, emotes) and durable item (what it leaves when broken) definitions.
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
        private List<MyHandItemBehaviorDefinition> m_behaviors;

        protected MyDefinitionId[] BehaviorIds = new MyDefinitionId[0];

        public MyStringHash PhysicalMaterial;

        public List<MyHandItemBehaviorDefinition> Behaviors => m_behaviors ??= BehaviorIds.Select(id => MyDefinitionManager.Get<MyHandItemBehaviorDefinition>(id)).Where(behavior => behavior != null).ToList();

        public T GetBehavior<T>() where T : MyHandItemBehaviorDefinition => Behaviors.OfType<T>().FirstOrDefault();
    }

    public class MySchematicItemDefinition : MyInventoryItemDefinition
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_HandItemDefinition))]
    public class MyHandItemDefinition : MyEquipmentItemDefinition
    {
        public int MaxDurability;
        public bool AllowEmotes;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_HandItemDefinition)builder;
            MaxDurability = ob.MaxDurability;
            PhysicalMaterial = MyStringHash.GetOrCompute(ob.PhysicalMaterial);
            AllowEmotes = ob.AllowEmotes;
            BehaviorIds = ob.Behaviors?.Select(id => (MyDefinitionId)id).ToArray() ?? BehaviorIds;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_DurableItemDefinition))]
    public class MyDurableItemDefinition : MyHandItemDefinition
    {
        public MyDefinitionId? BrokenItem;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var brokenItem = ((MyObjectBuilder_DurableItemDefinition)builder).BrokenItem;
            BrokenItem = brokenItem.HasValue ? (MyDefinitionId?)brokenItem.Value : null;
        }
    }
}
