/*
 * Completes a quest condition once the quest owner's entity is bound to a respawn point. On the
 * server only, activation subscribes to a static respawn-binding event and deactivation removes
 * the same handler, so clients neither listen nor complete. Until completion the description shows
 * an active text, and after it shows the definition's completed lines.
 */
using Medieval.Definitions.Quests;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using System.Collections.Generic;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionClaimBed))]
	public class MyQuestConditionClaimBed : MyQuestConditionBase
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

			MyBindableRespawnComponent.OnRespawnBound += MyBindableRespawnComponent_OnRespawnBound;
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			if (!Sync.IsServer)
				return;

			MyBindableRespawnComponent.OnRespawnBound -= MyBindableRespawnComponent_OnRespawnBound;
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
				descriptions.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_ClaimBed_Active));
			}
			return descriptions;
		}

		private void MyBindableRespawnComponent_OnRespawnBound(long identityId, MyBindableRespawnComponent bindableComponent)
		{
			var identity = MyIdentities.Static.GetIdentity(identityId);
			// The event is static and fires for every identity, so only an identity whose
			// controlled entity is the owner's entity counts. An unknown identity id or a missing
			// owner returns with no effect.
			if (identity == null || Owner == null || identity.ControlledEntity != Owner.Entity)
			{
				return;
			}

			MarkAsCompleted();
		}
	}
}
