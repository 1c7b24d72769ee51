// Stand-in for the engine's Sandbox.Definitions.Components.Entity.Stats: the entity stat definition (minimum, maximum and initial value), the stat component definition (its stats and starting effects) and their builders.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Sandbox.Definitions.Components.Entity.Stats
{
    public class MyObjectBuilder_EntityStatDefinition : MyObjectBuilder_DefinitionBase
    {
        public float MinValue;
        public float MaxValue = 100;
        public float? Initial;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityStatDefinition))]
    public class MyEntityStatDefinition : MyDefinitionBase
    {
        public float MinValue;
        public float MaxValue;
        public float? Initial;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_EntityStatDefinition)builder;
            MinValue = ob.MinValue;
            MaxValue = ob.MaxValue;
            Initial = ob.Initial;
        }
    }

    public class MyObjectBuilder_EntityStatComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        // Subtypes of entity stat definitions.
        [XmlElement("Stat")]
        public List<string> Stats = new List<string>();

        // Entity effects added when the entity enters the scene.
        [XmlElement("Effect")]
        public List<SerializableDefinitionId> Effects = new List<SerializableDefinitionId>();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_EntityStatComponentDefinition))]
    public class MyEntityStatComponentDefinition : MyEntityComponentDefinition
    {
        public readonly List<MyDefinitionId> Stats = new List<MyDefinitionId>();
        public readonly List<MyDefinitionId> Effects = new List<MyDefinitionId>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_EntityStatComponentDefinition)builder;
            Stats.AddRange(ob.Stats.Select(s => new MyDefinitionId(typeof(MyObjectBuilder_EntityStatDefinition), s)));
            Effects.AddRange(ob.Effects.Select(e => (MyDefinitionId)e));
        }
    }
}
