// Stand-in for the engine's Sandbox.Definitions: consumable item definitions (the stats they change and the effects they add or remove) and their builder, kept as data.
using System.Collections.Generic;
using System.Xml.Serialization;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Sandbox.Definitions
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ConsumableItemDefinition : MyObjectBuilder_InventoryItemDefinition
    {
        public class StatValue
        {
            [XmlAttribute]
            public string Name;
            [XmlAttribute]
            public float Value;
            [XmlAttribute]
            public float Time;
        }

        [XmlArrayItem("Stat")]
        public List<StatValue> Stats = new List<StatValue>();

        [XmlArrayItem("Effect")]
        public List<MyObjectBuilder_EffectOperation> Effects = new List<MyObjectBuilder_EffectOperation>();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ConsumableItemDefinition))]
    public class MyConsumableItemDefinition : MyInventoryItemDefinition
    {
        public struct StatValue
        {
            public string Name;
            public float Value;
            public float Time;
        }

        public readonly List<StatValue> Stats = new List<StatValue>();
        public readonly List<MyEffectOperation> Effects = new List<MyEffectOperation>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ConsumableItemDefinition)builder;
            Stats.Clear();
            if (ob.Stats != null)
                foreach (var stat in ob.Stats)
                    Stats.Add(new StatValue { Name = stat.Name, Value = stat.Value, Time = stat.Time });
            MyEffectOperation.DeserializeList(ob.Effects, Effects);
        }
    }
}
