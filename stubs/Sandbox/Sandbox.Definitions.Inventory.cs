// Stand-in for the engine's Sandbox.Definitions.Inventory: hand item and durable item definitions.
using Sandbox.ObjectBuilders.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Sandbox.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_HandItemDefinition))]
    public class MyHandItemDefinition : MyInventoryItemDefinition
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
