// Stand-in for the engine's VRage.Definitions.Inventory: inventory item, item tag and loot table (the items it gives) definitions.
using System.Collections.Generic;
using System.Linq;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_InventoryItemDefinition))]
    public class MyInventoryItemDefinition : MyVisualDefinitionBase
    {
        public HashSet<MyStringHash> Tags = new HashSet<MyStringHash>();
        public int MaxStackAmount = 1;
        public bool GuiVisible = true;
        public float Mass;
        public Vector3 Size;
        public MyStringHash PhysicalMaterial;
        public string Model;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_InventoryItemDefinition)builder;
            Tags.Clear();
            if (ob.Tags != null)
                foreach (var tag in ob.Tags)
                    Tags.Add(MyStringHash.GetOrCompute(tag));
            MaxStackAmount = ob.MaxStackAmount;
            Mass = ob.Mass;
            Size = ob.Size;
            PhysicalMaterial = MyStringHash.GetOrCompute(ob.PhysicalMaterial);
            Model = ob.Model;
        }

        public static MyVisualDefinitionBase GetItemOrTagDefinition(MyDefinitionId id)
            => MyDefinitionManager.Get<MyInventoryItemDefinition>(id) ?? (MyVisualDefinitionBase)MyDefinitionManager.Get<MyItemTagDefinition>(id);
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ItemTagDefinition))]
    public class MyItemTagDefinition : MyVisualDefinitionBase
    {
        public MyStringHash Tag => Id.SubtypeId;

        public IReadOnlyList<MyInventoryItemDefinition> Items
            => MyDefinitionManager.GetOfType<MyInventoryItemDefinition>().Where(item => item.Tags.Contains(Id.SubtypeId)).ToList();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_LootTableDefinition))]
    public class MyLootTableDefinition : MyDefinitionBase
    {
        public readonly List<KeyValuePair<MyDefinitionId, int>> Items = new List<KeyValuePair<MyDefinitionId, int>>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            foreach (var item in ((MyObjectBuilder_LootTableDefinition)builder).Items ?? new List<MyObjectBuilder_LootTableDefinition.Entry>())
                Items.Add(new KeyValuePair<MyDefinitionId, int>(new MyDefinitionId(VRage.ObjectBuilder.MyObjectBuilderType.Parse(item.Type), item.Subtype), item.Amount));
        }
    }
}
