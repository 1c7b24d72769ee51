/*
 * Abstract base for quest actions. The factory creates a subclass from the object builder type
 * named in that subclass's tag attribute, and Init stores the definition. PerformAction then runs
 * the action against the owning quest component and the quest. Deserialize does nothing here, and
 * Serialize asks the factory for a builder that matches this instance's type.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using VRage.Factory;

namespace Medieval.Entities.Components.Quests.Actions
{
    [MyFactorable(typeof(MyObjectFactory<MyQuestActionTypeAttribute, MyQuestActionBase>))]
    public abstract class MyQuestActionBase
    {
        public static MyObjectFactory<MyQuestActionTypeAttribute, MyQuestActionBase> Factory => MyObjectFactory<MyQuestActionTypeAttribute, MyQuestActionBase>.Get();

        /// <summary>
        /// Set by Init; each subclass casts it to its own definition type before reading its
        /// settings.
        /// </summary>
        protected MyQuestActionBaseDefinition m_definition;

        public virtual void Init(MyQuestActionBaseDefinition definition)
        {
            m_definition = definition;
        }

        public virtual void Deserialize(MyObjectBuilder_QuestActionBase builder)
        {
        }

        public virtual MyObjectBuilder_QuestActionBase Serialize()
        {
            return Factory.CreateObjectBuilder<MyObjectBuilder_QuestActionBase>(this);
        }

        public abstract void PerformAction(MyQuestEntityComponent owner, MyQuest quest);
    }
}
