/*
 * Loads a treasure map hand item that may point at a loot table and a loot container by id. The
 * table id is stored privately, and LootTable resolves it through the definition manager on every
 * read rather than caching the result.
 */
using Sandbox.Definitions.Inventory;
using Sandbox.ObjectBuilders.Definitions;

using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;

using Medieval.ObjectBuilders.Definitions.Items;

namespace Medieval.Definitions.Inventory
{
	[MyDefinitionType(typeof(MyObjectBuilder_TreasureMapItemDefinition))]
	public class MyTreasureMapItemDefinition : MyHandItemDefinition
	{
		private MyDefinitionId? LootTableDefinitionId;

		public MyLootTableDefinition LootTable
		{
			get
			{
				// When no table is configured, this returns null without a manager lookup.
				if (LootTableDefinitionId == null)
				{
					return null;
				}
				return MyDefinitionManager.Get<MyLootTableDefinition>(LootTableDefinitionId.Value);
			}
		}
		public MyDefinitionId? LootContainer { get; private set; }
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_TreasureMapItemDefinition ob = builder as MyObjectBuilder_TreasureMapItemDefinition;
            // A builder of another type leaves both ids unset rather than throwing.
            if (ob != null)
            {
				if (ob.LootTable != null)
				{
					LootTableDefinitionId = (MyDefinitionId)ob.LootTable.Value;
				}
				if (ob.LootContainer != null)
				{
					LootContainer = (MyDefinitionId)ob.LootContainer;
				}
			}
		}
    }
}
