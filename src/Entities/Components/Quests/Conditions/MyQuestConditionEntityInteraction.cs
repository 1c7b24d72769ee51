/*
 * Completes when the quest owner interacts with an entity that matches the definition's target id.
 * On the server, activation subscribes to a static interaction event raised for character use
 * actions, and deactivation unsubscribes. The handler ignores users other than the owner's entity,
 * then tries several ways to relate the used entity to the target. It checks the entity's own
 * definition id, then the definition of its block component, then ids rebuilt from a gatherable
 * item's subtype under the gatherable and farmable definition types. Serialization adds nothing to
 * the base state.
 */
using Medieval.Definitions.Quests.Conditions;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using ObjectBuilders.GameSystems;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.WorldEnvironment.ObjectBuilders;
using System.Collections.Generic;
using VRage;
using VRage.Definitions.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.ObjectBuilder;
using VRage.Utils;
using VRage.Logging;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionEntityInteraction))]
	public class MyQuestConditionEntityInteraction : MyQuestConditionBase
	{
		public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			base.Deserialize(builder);
		}

		public override MyObjectBuilder_QuestConditionBase Serialize()
		{
			return base.Serialize();
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			if (!Sync.IsServer)
				return;

			MyMedievalCharacterUseComponent.OnEntityInteracted += MyMedievalCharacterUseComponent_OnEntityInteracted;
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			if (!Sync.IsServer)
				return;

			MyMedievalCharacterUseComponent.OnEntityInteracted -= MyMedievalCharacterUseComponent_OnEntityInteracted;
		}

		public override List<string> GetDescription()
		{
			List<string> descriptions = base.GetDescription();
			if (IsCompleted)
			{
				descriptions.AddRange(m_definition.GetCompletedDescription());
			}
			else
			{
				var def = m_definition as MyQuestConditionEntityInteractionDefinition;
				// With no target configured no active line is added. When the target has no block
				// definition, its raw id string is shown instead of a display name.
				if (def.Target.HasValue)
				{
					string interactable = def.Target.Value.ToString();
					var blockDef = MyDefinitionManager.Get<MyBlockDefinition>(def.Target.Value);
					if(blockDef != null)
					{
						interactable = blockDef.DisplayNameText;
					}
					descriptions.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Interact_Active), interactable));
				}
			}
			return descriptions;
		}

		private void MyMedievalCharacterUseComponent_OnEntityInteracted(MyEntity user, MyEntity target, UseActionEnum action)
		{
			// A null target is logged as an error and ignored, with no effect on progress.
			if (target == null)
			{
				MyLog.Default.Error("Null entity interaction received!");
				return;
			}

			if(Owner == null)
			{
				// because this event handler is static we need to unsubscribe from it in case the quest owner is destroyed
				MarkAsCompleted();
				MyMedievalCharacterUseComponent.OnEntityInteracted -= MyMedievalCharacterUseComponent_OnEntityInteracted;
				return;
			}

			// Interactions by any entity other than the owner's are ignored.
			if (user != Owner.Entity)
				return;

			var def = m_definition as MyQuestConditionEntityInteractionDefinition;
			// With no target configured, this handler never completes the condition.
			if(def.Target.HasValue)
			{
				var targetDef = def.Target.Value;

				// target has ObjectBuilder
				if(targetDef == target.DefinitionId)
				{
					MarkAsCompleted();
					return;
				}

				// target does not have ObjectBuilder, but it has the BlockComponent
				var component = target.Get<VRage.Components.Block.MyBlockComponent>();
				if(component != null && component.Block.DefinitionId == targetDef)
				{
					MarkAsCompleted();
					return;
				}

				// interactable's definition id is not the same as the entity's definition id
				// try to get the associated definition
				var gatherableComponent = target.Components.Get<MyGatherableEntityComponent>();
				if(gatherableComponent != null)
				{
					if(gatherableComponent.ItemDefinition.HasValue)
					{
						// The gatherable component names an item, so its subtype is paired first
						// with the gatherable definition type and then with the farmable
						// environment item type. A match with either completes the condition.
						var gatherableDefId = new MyDefinitionId(typeof(MyObjectBuilder_GatherableDefinition), gatherableComponent.ItemDefinition.Value.Subtype);
						if(gatherableDefId == targetDef)
						{
							MarkAsCompleted();
							return;
						}
						var farmableDefId = new MyDefinitionId(typeof(MyObjectBuilder_FarmableEnvironmentItemDefinition), gatherableComponent.ItemDefinition.Value.Subtype);
						if(farmableDefId == targetDef)
						{
							MarkAsCompleted();
							return;
						}
					}
				}
			}
		}
	}
}
