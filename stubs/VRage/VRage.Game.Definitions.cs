// Stand-in for the engine's VRage.Game.Definitions: the definition attributes, handlers, the loaded set (definitions of unrelated kinds may share an id, as a grid family shares its grid data component's) and the visual definition base.
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Utils;

namespace VRage.Game.Definitions
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class MyDefinitionTypeAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly Type PostProcessor;
        public bool IsMain;

        public MyDefinitionTypeAttribute(Type objectBuilderType, Type postProcessor = null)
        {
            ObjectBuilderType = objectBuilderType;
            PostProcessor = postProcessor;
        }
    }

    public class MyDefinitionHandler
    {
        public virtual void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions) { }

        public virtual void Unload(MyDefinitionSet set) { }
    }

    public class MyDefinitionSet
    {
        internal readonly Dictionary<MyDefinitionId, MyDefinitionBase> Definitions = new Dictionary<MyDefinitionId, MyDefinitionBase>();

        private readonly Dictionary<MyDefinitionId, List<MyDefinitionBase>> m_sharingId = new Dictionary<MyDefinitionId, List<MyDefinitionBase>>();

        internal void Add(MyDefinitionBase definition)
        {
            if (Definitions.TryGetValue(definition.Id, out var other) && !other.GetType().IsInstanceOfType(definition) && !definition.GetType().IsInstanceOfType(other))
            {
                if (!m_sharingId.TryGetValue(definition.Id, out var list))
                    m_sharingId[definition.Id] = list = new List<MyDefinitionBase>();
                list.RemoveAll(d => d.GetType() == definition.GetType());
                list.Add(definition);
                return;
            }
            Definitions[definition.Id] = definition;
        }

        public T GetDefinition<T>(MyDefinitionId id) where T : MyDefinitionBase
        {
            if (Definitions.TryGetValue(id, out var definition) && definition is T found)
                return found;
            if (m_sharingId.TryGetValue(id, out var list))
                foreach (var other in list)
                    if (other is T t)
                        return t;
            return null;
        }

        public IEnumerable<T> GetDefinitionsOfType<T>() where T : MyDefinitionBase
        {
            foreach (var definition in Definitions.Values)
                if (definition is T t)
                    yield return t;
            foreach (var list in m_sharingId.Values)
                foreach (var definition in list)
                    if (definition is T t)
                        yield return t;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_VisualDefinitionBase))]
    public class MyVisualDefinitionBase : MyDefinitionBase
    {
        private MyStringId m_displayNameEnum;
        private MyStringId m_descriptionEnum;

        public MyStringId DisplayNameEnum { get => m_displayNameEnum; set { m_displayNameEnum = value; DisplayNameText = MyTexts.GetString(value); } }
        public MyStringId DescriptionEnum { get => m_descriptionEnum; set { m_descriptionEnum = value; DescriptionText = MyTexts.GetString(value); } }
    }
}
