/*
 * Defines a quest condition that groups child conditions under a combining operator, with its own
 * optional active and completed description texts. Init builds each child definition through the
 * shared condition factory, keyed by the child builder's type id, and initializes it. Nested
 * composites are therefore built recursively. GetCompletedDescription prefers the composite's own
 * completed text and otherwise gathers the lines of its visible children.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using VRage;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace Medieval.Definitions.Quests.Conditions
{
	[MyQuestConditionDefinitionType(typeof(MyObjectBuilder_QuestConditionCompositeDefinition))]
	public class MyQuestConditionCompositeDefinition : MyQuestConditionBaseDefinition
	{
		#region Properties

		public QuestConditionCompositeOperator Operator { get; private set; }
		public MyStringId ActiveDescription { get; private set; }
		public MyStringId CompletedDescription { get; private set; }

		/// <summary>
		/// Stays null when the builder has no Children array, so Children returns null rather than
		/// an empty list in that case.
		/// </summary>
		private List<MyQuestConditionBaseDefinition> m_children;
		public IReadOnlyList<MyQuestConditionBaseDefinition> Children => m_children;

		#endregion

		public override void Init(MyObjectBuilder_QuestConditionBaseDefinition builder)
		{
			base.Init(builder);

			var composite = builder as MyObjectBuilder_QuestConditionCompositeDefinition;
			ActiveDescription = MyStringId.GetOrCompute(composite.ActiveDescription);
			CompletedDescription = MyStringId.GetOrCompute(composite.CompletedDescription);
			Operator = composite.Operator;

			if (composite.Children != null)
			{
				m_children = new List<MyQuestConditionBaseDefinition>(composite.Children.Length);
				foreach (var childBuilder in composite.Children)
				{
					// The factory picks the definition class tagged with the child's builder type,
					// so any registered condition kind, including another composite, can be a
					// child.
					var instance = Factory.CreateInstance(childBuilder.TypeId, false) as MyQuestConditionBaseDefinition;
					instance.Init(childBuilder);
					m_children.Add(instance);
				}
			}
		}

		public override MyObjectBuilderType SerializedTypeId => typeof(MyObjectBuilder_QuestConditionComposite);

		public override List<string> GetCompletedDescription()
		{
			var list = base.GetCompletedDescription();


			// An explicit completed text replaces all child lines. Without it, each child's lines
			// are appended in order and hidden children add nothing.
			if (CompletedDescription != MyStringId.NullOrEmpty)
				list.Add(MyTexts.GetString(CompletedDescription));
			else if (m_children != null)
			{
				foreach (var child in m_children)
				{
					if (!child.IsHidden)
						list.AddRange(child.GetCompletedDescription());
				}
			}

			return list;
		}
	}
}
