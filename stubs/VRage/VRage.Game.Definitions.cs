// Stand-in for the engine's VRage.Game.Definitions: the definition attributes, handlers, the loaded set and the visual definition base.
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

        public T GetDefinition<T>(MyDefinitionId id) where T : MyDefinitionBase
            => Definitions.TryGetValue(id, out var definition) ? definition as T : null;

        public IEnumerable<T> GetDefinitionsOfType<T>() where T : MyDefinitionBase
        {
            foreach (var definition in Definitions.Values)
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
