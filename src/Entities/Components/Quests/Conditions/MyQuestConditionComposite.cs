/*
 * Combines several child quest conditions into one that completes when all children complete under
 * And, or as soon as any child completes under any other operator. Init builds the children from
 * the definition's child list and hooks each child's completion event. Activation and deactivation
 * are passed on to the children on the server only. Saved state is a list of child builders in
 * child order, and Deserialize pairs them back by index and type id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using Sandbox.Engine;
using Sandbox.Game;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.ObjectBuilder;
using VRage.Utils;
using VRageMath;
using static Medieval.ObjectBuilders.Definitions.Quests.Conditions.MyObjectBuilder_QuestConditionCompositeDefinition;
using VRage.Game.Definitions;

namespace Medieval.Entities.Components.Quests.Conditions
{
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionComposite))]
    public class MyQuestConditionComposite : MyQuestConditionBase
    {
        public QuestConditionCompositeOperator Operator { get; private set; }

        /// <summary>
        /// Filled in Init in the definition's order; Serialize and Deserialize pair saved child
        /// state with these entries by that index.
        /// </summary>
        private List<MyQuestConditionBase> m_children;
        public IReadOnlyList<MyQuestConditionBase> Children => m_children;

        public override void Init(MyQuestConditionBaseDefinition definition)
        {
            base.Init(definition);

            MyQuestConditionCompositeDefinition compositeDefinition = definition as MyQuestConditionCompositeDefinition;

            Operator = compositeDefinition.Operator;
            m_children = new List<MyQuestConditionBase>();

            if (compositeDefinition.Children != null)
            foreach (var childDef in compositeDefinition.Children)
            {
                MyQuestConditionBase child = Factory.CreateInstance(childDef.SerializedTypeId);

                child.Init(childDef);
                // Each child reports its completion through this handler; without the subscription
                // the composite could never complete.
                child.OnCompleted += OnChildCompleted;

                m_children.Add(child);
            }
        }

        public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
        {
            base.Deserialize(builder);
            MyObjectBuilder_QuestConditionComposite objectBuilder = builder as MyObjectBuilder_QuestConditionComposite;

            // A saved list of a different length cannot be paired by index, so no child state is
            // restored at all, though the composite's own base state is already loaded above.
            if (objectBuilder.Children.Count != m_children.Count)
                return;

            for (int i = 0; i < m_children.Count; ++i)
            {
                // A child whose saved type id differs from the live child's at the same index
                // keeps its fresh state, while the other children are still restored.
                if (objectBuilder.Children[i].TypeId != m_children[i].TypeId)
                    continue;

                m_children[i].Deserialize(objectBuilder.Children[i]);
            }
        }

        public override MyObjectBuilder_QuestConditionBase Serialize()
        {
            MyObjectBuilder_QuestConditionBase builder = base.Serialize();
            MyObjectBuilder_QuestConditionComposite compositeBuilder = builder as MyObjectBuilder_QuestConditionComposite;

            // The builder from base.Serialize is used as the composite builder, so the children
            // list is set on the object that is returned.
            compositeBuilder.Children = new MySerializableList<MyObjectBuilder_QuestConditionBase>(m_children.Count);
            foreach (MyQuestConditionBase child in m_children)
            {
                MyObjectBuilder_QuestConditionBase childBuilder = child.Serialize();
                compositeBuilder.Children.Add(childBuilder);
            }

            return builder;
        }

        private void OnChildCompleted(MyQuestConditionBase condition)
        {
            // Example: with three children under And, the first two completions return early
            // because a sibling is still incomplete, and only the third reaches MarkAsCompleted.
            // Under any other operator the first completion completes the composite.
            if (Operator == QuestConditionCompositeOperator.And)
            {
                // If all children need to be completed, check all children and mark complete only if all are complete
                foreach (var child in m_children)
                {
                    if (!child.IsCompleted)
                        return;
                }
            }

            MarkAsCompleted();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            if (!Sync.IsServer)
                return;

            foreach (var child in m_children)
                child.Activate(Owner, Quest);
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (!Sync.IsServer)
                return;

            foreach (var child in m_children)
                child.Deactivate();
        }

        public override List<string> GetDescription()
        {
            MyQuestConditionCompositeDefinition definition = m_definition as MyQuestConditionCompositeDefinition;

            List<string> list = base.GetDescription();

            // A completed composite with no completed text falls through to the active text if one
            // is set; only when neither text is set are the visible children's own descriptions
            // listed.
            if (IsCompleted && definition.CompletedDescription != MyStringId.NullOrEmpty)
            {
                list.Add(MyTexts.GetString(definition.CompletedDescription));
            }
            else if (definition.ActiveDescription != MyStringId.NullOrEmpty)
            {
                list.Add(MyTexts.GetString(definition.ActiveDescription));
            }
            else
            {
                foreach (MyQuestConditionBase condition in m_children)
                {
                    if (condition.IsHidden)
                        continue;

                    list.AddRange(condition.GetDescription());
                }
            }

            return list;
        }
    }
}
