/*
 * Builds a quest definition from its object builder. The result includes repeatable and
 * abandonable flags, tags, start actions, an optional fail condition with its actions, an optional
 * success condition with its actions, and an ordered list of steps. Each condition and action is
 * created from its builder's TypeId through the condition or action factory, then initialized from
 * its own builder. StepDefinition builds each step the same way and shares the static ParseActions
 * helper with Init.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests;
using Medieval.ObjectBuilders.Definitions.Quests.Actions;
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Quests
{
    [MyDefinitionType(typeof(MyObjectBuilder_QuestDefinition))]
    public class MyQuestDefinition : MyVisualDefinitionBase
    {
        /// <summary>
        /// One quest step, built entirely in its constructor: description keys, optional images, an
        /// optional condition and the step's actions.
        /// </summary>
        public class StepDefinition
        {
            List<MyQuestActionBaseDefinition> m_actions;
            public IReadOnlyList<MyQuestActionBaseDefinition> Actions { get { return m_actions; } }

            List<string> m_images;
            public IReadOnlyList<string> Images { get { return m_images; } }

            /// <summary>
            /// Null when the step's builder has no condition.
            /// </summary>
            public MyQuestConditionBaseDefinition Condition;

            public MyStringId FullDescription { get; private set; }
            public MyStringId ShortDescription { get; private set; }

            /// <summary>
            /// Resolved through MyTexts on every read.
            /// </summary>
            public String FullDescriptionText { get { return VRage.MyTexts.GetString(FullDescription); } }
            public String ShortDescriptionText { get { return VRage.MyTexts.GetString(ShortDescription); } }

            public StepDefinition(MyObjectBuilder_QuestDefinition.QuestStepDefinition ob)
            {
                this.FullDescription = MyStringId.GetOrCompute(ob.FullDescription);
                this.ShortDescription = MyStringId.GetOrCompute(ob.ShortDescription);

                // Without images in the builder, m_images stays null, so Images returns null.
                if (ob.Images != null)
                {
                    m_images = new List<string>(ob.Images);
                }

                if(ob.Condition != null)
                {
                    Condition = MyQuestConditionBaseDefinition.Factory.CreateInstance(ob.Condition.TypeId);
                    Condition.Init(ob.Condition);
                }

                // m_actions stays null when the step has no actions, so Actions can return null.
                MyQuestDefinition.ParseActions(ob.Actions, ref m_actions);
            }
        }

        public bool IsRepeatable { get; private set; }

        public bool IsAbandonable { get; private set; }

        /// <summary>
        /// A set, so a tag listed twice is kept only once.
        /// </summary>
        HashSet<MyStringHash> m_tags = new HashSet<VRage.Utils.MyStringHash>();

        public IReadOnlyCollection<MyStringHash> Tags { get { return m_tags; } }

        List<MyQuestActionBaseDefinition> m_startActions;
        public IReadOnlyList<MyQuestActionBaseDefinition> StartActions { get { return m_startActions; } }
        
        /// <summary>
        /// Null when no fail condition is configured. FailConditionsEnabled is a separate flag
        /// taken from the builder.
        /// </summary>
        public MyQuestConditionBaseDefinition FailCondition;

        List<MyQuestActionBaseDefinition> m_failActions;
        public IReadOnlyList<MyQuestActionBaseDefinition> FailActions { get { return m_failActions; } }
        public Boolean FailConditionsEnabled { get; private set; }

        public MyQuestConditionBaseDefinition SuccessCondition;

        List<MyQuestActionBaseDefinition> m_successActions;
        public IReadOnlyList<MyQuestActionBaseDefinition> SuccessActions { get { return m_successActions; } }
        public Boolean SuccessConditionsEnabled { get; private set; }

        List<StepDefinition> m_steps;
        public IReadOnlyList<StepDefinition> Steps { get { return m_steps; } }

        protected override void Init(VRage.Game.MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_QuestDefinition;

            this.IsAbandonable = ob.IsAbandonable;
            this.IsRepeatable = ob.IsRepeatable;
            this.FailConditionsEnabled = ob.FailConditionsEnabled;
            this.SuccessConditionsEnabled = ob.SuccessConditionsEnabled;

            if (ob.Tags != null)
            {
                foreach(var s in ob.Tags)
                {
                    m_tags.Add(MyStringHash.GetOrCompute(s));
                }
            }

            // Any action list whose builder entry is null stays null rather than becoming empty.
            ParseActions(ob.StartActions, ref m_startActions);

            if (ob.FailCondition != null)
            {
                FailCondition = MyQuestConditionBaseDefinition.Factory.CreateInstance(ob.FailCondition.TypeId);
                FailCondition.Init(ob.FailCondition);
            }

            ParseActions(ob.FailActions, ref m_failActions);

            if (ob.SuccessCondition != null)
            {
                SuccessCondition = MyQuestConditionBaseDefinition.Factory.CreateInstance(ob.SuccessCondition.TypeId);
                SuccessCondition.Init(ob.SuccessCondition);
            }

            ParseActions(ob.SuccessActions, ref m_successActions);

            // Steps is read without a null guard, so the builder must supply it, even if empty.
            // Step order is preserved.
            m_steps = new List<StepDefinition>(ob.Steps.Length);
            
            foreach(var obStep in ob.Steps)
            {
                var step = new StepDefinition(obStep);
                m_steps.Add(step);
            }
        }

        /// <summary>
        /// For each action builder, creates an action definition through the factory keyed on its
        /// TypeId, then initializes it from that builder. A null source leaves the target reference
        /// as it is. Otherwise the target is replaced with a new list, never appended to.
        /// </summary>
        static void ParseActions(IEnumerable<ObjectBuilders.Definitions.Quests.Actions.MyObjectBuilder_QuestActionBaseDefinition> obActions, ref List<MyQuestActionBaseDefinition> actions)
        {
            if (obActions == null)
                return;

            actions = new List<MyQuestActionBaseDefinition>();

            foreach (var action in obActions)
            {
                var def = MyQuestActionBaseDefinition.Factory.CreateInstance(action.TypeId);
                def.Init(action);

                actions.Add(def);
            }
        }
    }
}
