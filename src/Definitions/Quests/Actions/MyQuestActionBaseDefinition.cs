/*
 * Abstract base for quest action definitions. Each subclass carries
 * MyQuestActionDefinitionTypeAttribute with the definition builder type its Init casts to. Factory
 * exposes the MyObjectFactory typed on that attribute and this base class. Init fills the
 * definition from the builder, and SerializedTypeId names the runtime action builder type the
 * definition stands for.
 */
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using VRage.Factory;
using VRage.Game.Common;
using VRage.ObjectBuilder;

namespace Medieval.Definitions.Quests.Actions
{
    public class MyQuestActionDefinitionTypeAttribute : MyFactoryTagAttribute
    {
        public MyQuestActionDefinitionTypeAttribute(System.Type objectBuilderType) : base(objectBuilderType, true)
        {
        }
    }

    [MyFactorable(typeof(MyObjectFactory<MyQuestActionDefinitionTypeAttribute, MyQuestActionBaseDefinition>))]
    public abstract class MyQuestActionBaseDefinition
    {
        public float Weight { get; private set; }
        public abstract MyObjectBuilderType SerializedTypeId { get; }

        public static MyObjectFactory<MyQuestActionDefinitionTypeAttribute, MyQuestActionBaseDefinition> Factory { get { return MyObjectFactory<MyQuestActionDefinitionTypeAttribute, MyQuestActionBaseDefinition>.Get(); } }

        /// <summary>
        /// Every override shown calls this first, so Weight is copied before the subclass casts the
        /// builder and reads its own fields.
        /// </summary>
        public virtual void Init(MyObjectBuilder_QuestActionBaseDefinition builder)
        {
            Weight = builder.Weight;
        }
    }
}
