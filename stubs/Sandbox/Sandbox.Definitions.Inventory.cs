// Stand-in for the engine's Sandbox.Definitions.Inventory: equipment, hand item and durable item definitions.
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
