// Stand-in for the engine's VRage.Game: the container definition (an entity's components listed by builder type and subtype, and its tags) and its builder.
using VRage.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace VRage.Game
{
    public class MyObjectBuilder_ContainerDefinition : MyObjectBuilder_DefinitionBase
    {
        public class DefaultComponentBuilder
        {
            [XmlAttribute]
            public string Type;

            [XmlAttribute]
            public string Subtype;
        }

        [XmlElement("Component")]
        public List<DefaultComponentBuilder> Components = new List<DefaultComponentBuilder>();

        [XmlElement("Tag")]
        public List<string> Tags = new List<string>();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ContainerDefinition))]
    [MyDependency(typeof(MyEntityComponentDefinition), Recursive = true)]
    public class MyContainerDefinition : MyDefinitionBase
    {
        public class Component
        {
            private MyEntityComponentDefinition m_definition;

            public Type Type;
            public string Subtype;

            public MyDefinitionId DefinitionId => new MyDefinitionId(Type, Subtype);

            public MyEntityComponentDefinition Definition =>
                m_definition ??= string.IsNullOrEmpty(Subtype) ? null : MyDefinitionManager.Get<MyEntityComponentDefinition>(DefinitionId, false);
        }

        public List<Component> Components = new List<Component>();
        public HashSet<MyStringHash> Tags = new HashSet<MyStringHash>();

        public bool HasTag(MyStringHash tag) => Tags.Contains(tag);

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ContainerDefinition)builder;
            foreach (var entry in ob.Components)
            {
                if (!MyObjectBuilderType.TryParse(entry.Type, out var type))
                {
                    Log.Error($"Container {Id}: unknown component builder type '{entry.Type}'.");
                    continue;
                }
                Components.Add(new Component { Type = type, Subtype = entry.Subtype });
            }
            foreach (var tag in ob.Tags)
                Tags.Add(MyStringHash.GetOrCompute(tag));
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_ContainerDefinition)base.GetObjectBuilder();
            ob.Components = Components.Select(c => new MyObjectBuilder_ContainerDefinition.DefaultComponentBuilder { Type = ((MyObjectBuilderType)c.Type).ToString(), Subtype = c.Subtype }).ToList();
            ob.Tags = Tags.Select(t => t.String).ToList();
            return ob;
        }
    }
}
