/*
 * Abstract base for quest conditions. It provides factory-driven serialization of the completion
 * flag and an activate/deactivate lifecycle bound to an owner component and a quest. It also
 * handles server-side completion. Subclasses hook OnActivate and OnDeactivate and report progress
 * through MarkDirty or MarkAsCompleted, which forward to the quest's HandleConditionUpdate.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.GUI;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Medieval.ObjectBuilders.Definitions.Quests.Conditions;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Game.Multiplayer;
using VRage.Factory;
using VRage.Game;
using VRage.ObjectBuilder;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[MyFactorable(typeof(MyObjectFactory<MyQuestConditionTypeAttribute, MyQuestConditionBase>))]
	public abstract class MyQuestConditionBase
	{
		/// <summary>
		/// Factory that pairs each condition class, tagged with MyQuestConditionTypeAttribute, with
		/// its object builder type.
		/// </summary>
		public static MyObjectFactory<MyQuestConditionTypeAttribute, MyQuestConditionBase> Factory => MyObjectFactory<MyQuestConditionTypeAttribute, MyQuestConditionBase>.Get();

		protected MyQuestConditionBaseDefinition m_definition;
		public MyQuestConditionBaseDefinition Definition => m_definition;

		public bool IsCompleted { get; private set; }
		public bool IsHidden => m_definition.IsHidden;

		public delegate void CompletedDelegate(MyQuestConditionBase condition);
		public event CompletedDelegate OnCompleted;

		public MyQuestEntityComponent Owner { get; private set; }
		public MyQuest Quest { get; private set; }

		public MyObjectBuilderType TypeId => Factory.GetObjectBuilderType(GetType());

		public virtual void Init(MyQuestConditionBaseDefinition definition)
		{
			m_definition = definition;
		}

		public virtual void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			IsCompleted = builder.IsCompleted;
		}

		public virtual MyObjectBuilder_QuestConditionBase Serialize()
		{
			// The factory creates the builder type registered for the runtime class, so subclasses
			// can downcast the result in their own Serialize.
			var builder = Factory.CreateObjectBuilder<MyObjectBuilder_QuestConditionBase>(this);
			builder.IsCompleted = IsCompleted;
			return builder;
		}

		protected void MarkDirty()
		{
			// A condition with no active quest drops the update silently.
			if (Quest != null)
				Quest.HandleConditionUpdate();
		}

		protected void MarkAsCompleted()
		{
			// Completion happens only on the server; client calls do nothing.
			if (!Sync.IsServer)
				return;

			// OnCompleted fires once per condition. Repeat calls skip it but still notify the
			// quest below.
			if (!IsCompleted)
			{
				IsCompleted = true;
				OnCompleted?.Invoke(this);
			}

			MarkDirty();
		}

		public void Activate(MyQuestEntityComponent owner, MyQuest quest)
		{
			Owner = owner;
			Quest = quest;

			// OnActivate runs only when both owner and quest are non-null, so subclasses can use
			// Owner without a null check.
			if (Owner != null && Quest != null)
				OnActivate();
		}

		protected virtual void OnActivate() { }

		public void Deactivate()
		{
			// OnDeactivate runs before the references are cleared, so subclasses can still reach
			// Owner while unsubscribing.
			if (Owner != null && Quest != null)
				OnDeactivate();

			Owner = null;
			Quest = null;
		}

		protected virtual void OnDeactivate() { }

		public virtual List<string> GetDescription()
		{
			return new List<string>();
		}
	}
}
