// Stand-in for the engine's Sandbox.Definitions.Inventory: equipment, hand item and durable item definitions.
using System.Collections.Generic;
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
        public readonly List<MyHandItemBehaviorDefinition> Behaviors = new List<MyHandItemBehaviorDefinition>();
        public MyStringHash PhysicalMaterial;

        public T GetBehavior<T>() where T : MyHandItemBehaviorDefinition
        {
            foreach (var behavior in Behaviors)
                if (behavior is T found)
                    return found;
            return null;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_HandItemDefinition))]
    public class MyHandItemDefinition : MyEquipmentItemDefinition
    {
        public MyStringHash PhysicalMaterial;
        public bool AllowEmotes;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_HandItemDefinition)builder;
            PhysicalMaterial = MyStringHash.GetOrCompute(ob.PhysicalMaterial);
            AllowEmotes = ob.AllowEmotes;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_DurableItemDefinition))]
    public class MyDurableItemDefinition : MyHandItemDefinition
    {
        public int MaxDurability;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MaxDurability = ((MyObjectBuilder_DurableItemDefinition)builder).MaxDurability;
        }
    }
}
