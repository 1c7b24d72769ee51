/*
 * Extends the animal behavior definition with three event names and a food table. The table maps
 * definition ids to float values and is rebuilt from the builder's Food entries on every Init.
 */
namespace Medieval.Entities.Components.AI
{
    using System.Collections.Generic;
    using VRage.Game;
    using VRage.Game.Definitions;
    using VRage.ObjectBuilder;
    using VRage.Utils;

    [MyDefinitionType(typeof(MyObjectBuilder_DeerBehaviorDefinition), null)]
    public class MyDeerBehaviorDefinition : MyAnimalBehaviorDefinition
    {
        public IReadOnlyDictionary<MyDefinitionId, float> FoodTable => m_foodTable;
        public string AlertEvent { get; private set; }
        public string EatEvent { get; private set; }
        public string BarkEvent { get; private set; }
        private Dictionary<MyDefinitionId, float> m_foodTable = new Dictionary<MyDefinitionId, float>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_DeerBehaviorDefinition)builder;

            AlertEvent = ob.AlertEvent;
            EatEvent = ob.EatEvent;
            BarkEvent = ob.BarkEvent;

            // Clearing first keeps a repeated Init from mixing in entries from an earlier builder.
            m_foodTable.Clear();

            if (ob.Entries != null)
                foreach (var entry in ob.Entries)
                {
                    // An entry whose Type does not parse is logged and skipped, and the rest are
                    // still read.
                    if (!MyObjectBuilderType.TryParse(entry.Type, out var type))
                    {
                        Log.Warning($"{ob.Id}: Unknown type: {entry.Type}");
                        continue;
                    }

                    var subtype = MyStringHash.GetOrCompute(entry.Subtype);

                    var id = new MyDefinitionId(type, subtype);
                    // The indexer overwrites, so when two entries share a type and subtype, the
                    // later value wins.
                    m_foodTable[id] = entry.Value;
                }
        }
    }
}
