// Stand-in for the engine's Sandbox.Definitions.Inventory: hand item and durable item definitions.
using System.Collections.Generic;
using System.Linq;
using Sandbox.Definitions.Equipment;
using Sandbox.ObjectBuilders.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Inventory
{
    [MyDefinitionType(typeof(MyObjectBuilder_HandItemDefinition))]
    public class MyHandItemDefinition : MyInventoryItemDefinition
    {
        public int MaxDurability;
        public bool AllowEmotes = true;
        public List<MyHandItemBehaviorDefinition> Behaviors = new List<MyHandItemBehaviorDefinition>();

        public T GetBehavior<T>() where T : MyHandItemBehaviorDefinition => Behaviors.OfType<T>().FirstOrDefault();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_DurableItemDefinition))]
    public class MyDurableItemDefinition : MyHandItemDefinition
    {

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MaxDurability = ((MyObjectBuilder_DurableItemDefinition)builder).MaxDurability;
        }
    }
}
