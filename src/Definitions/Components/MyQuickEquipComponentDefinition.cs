/*
 * Maps quick-equip action names to definition ids for a component. Init requires at least one
 * mapping and throws MyDefinitionException if there is none. It then hashes each action name and
 * stores the id that goes with it.
 */
using VRage.Game.Definitions;
using System.Collections.Generic;
using VRage.Utils;
using Medieval.ObjectBuilders.Definitions;
using VRage.Game;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_QuickEquipComponentDefinition))]
    public class MyQuickEquipComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Readonly fixes only the reference; each instance starts with an empty dictionary that
        /// Init fills.
        /// </summary>
        public readonly Dictionary<MyStringHash, MyDefinitionId> ActionMapping = new Dictionary<MyStringHash, MyDefinitionId>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var quickSlotBuilder = builder as MyObjectBuilder_QuickEquipComponentDefinition;

            if (quickSlotBuilder.ActionMapping == null || quickSlotBuilder.ActionMapping.Count == 0)
                throw new MyDefinitionException("Missing action mappings");

            for (int i = 0; i < quickSlotBuilder.ActionMapping.Count; i++)
            {
                // Assigning through the indexer lets a later entry for the same action replace an
                // earlier one instead of throwing. For example, with two entries for one action,
                // the id from the second entry is kept.
                var entry = quickSlotBuilder.ActionMapping[i];

                // Overrides quickslot action mapping
                ActionMapping[MyStringHash.GetOrCompute(entry.Action)] = entry.Id;
            }
        }
    }
}
