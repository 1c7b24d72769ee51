/*
 * Server-side quest condition that asks the owning player whether to take the tutorial. The
 * condition completes when they decline. If the owner is the server's local character, the answer
 * comes from local config or a message box. Otherwise the instance subscribes to a static event
 * and sends ShowQuestionBox_Client to the owner's player. The client answers from its config or a
 * dialog by raising HandleResponse back on the server, which broadcasts the sender's identity and
 * answer to every waiting instance. Each instance acts only when that identity matches its owner.
 * m_responseHandled is persisted, so the question is not asked again after a reload.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.GUI;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox;
using Sandbox.Game.GUI;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Network;

namespace Medieval.Entities.Components.Quests.Conditions
{
	[StaticEventOwner]
	[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionTutorialCompleted))]
	public class MyQuestConditionTutorialCompleted : MyQuestConditionBase, IMyEventOwner, IMyEventProxy
	{
		/// <summary>
		/// Set once any answer has been taken, including a yes; saved so activation skips asking
		/// again.
		/// </summary>
		bool m_responseHandled;

		~MyQuestConditionTutorialCompleted()
		{
			OnClientResponseReceived -= MyQuestConditionTutorialCompleted_OnClientResponseReceived;
		}

		public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
		{
			base.Deserialize(builder);
			var objectBuilder = builder as MyObjectBuilder_QuestConditionTutorialCompleted;
			m_responseHandled = objectBuilder.ResponseHandled;
		}

		public override MyObjectBuilder_QuestConditionBase Serialize()
		{
			var objectBuilder = base.Serialize() as MyObjectBuilder_QuestConditionTutorialCompleted;
			objectBuilder.ResponseHandled = m_responseHandled;
			return objectBuilder;
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			
			if (!Sync.IsServer)
				return;

			if (m_responseHandled)
				return;

			var playerCharacter = MySession.Static.LocalCharacter;
			// Remote owner. Subscribing before raising the client event ensures the response
			// handler is in place when the answer arrives.
			if (playerCharacter != Owner.Entity)
			{
				OnClientResponseReceived += MyQuestConditionTutorialCompleted_OnClientResponseReceived;

				var playerIdentity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
				if (playerIdentity == null)
					return;

				var player = MyPlayers.Static.GetPlayer(playerIdentity);
				if (player == null)
					return;

				// Sent only to the owner's player endpoint.
				MyMultiplayer.RaiseStaticEvent(x => ShowQuestionBox_Client, (EndpointId)player);
				return;
			}

			// All and Hints mean the tutorial runs, so the condition stays open. Dialogs means no
			// tutorial, so it completes. Any other setting asks the local player.
			switch(MySandboxGame.Config.Tutorial)
			{
				case TutorialSetting.All:
				case TutorialSetting.Hints:
					m_responseHandled = true;
					break;
				case TutorialSetting.Dialogs:
					m_responseHandled = true;
					MarkAsCompleted();
					break;
				default:
					ShowQuestionBox();
					break;
			}
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
			
			if (!Sync.IsServer)
				return;

			OnClientResponseReceived -= MyQuestConditionTutorialCompleted_OnClientResponseReceived;
		}

		public override List<string> GetDescription()
		{
			return base.GetDescription();
		}
		
		void ShowQuestionBox()
		{
			var messageBox = (MyMedievalMessageBox)MyMessageBox.Show(MyMedievalTexts.Tutorial_MessageBox_Description, MyMedievalTexts.Tutorial_MessageBox_Caption, MyMessageBoxButtons.YesNoCancel, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, HandleQuestionResult);
			// The third button, relabelled Never, reports back as Cancel.
			messageBox?.SetButtonText(MyMessageBoxButtonType.Button_3, MyMedievalTexts.Tutorial_MessageBox_Never);
		}

		void HandleQuestionResult(MyDialogResult retval)
		{
			m_responseHandled = true;

			// Yes only records the answer and leaves the condition open. No completes it. Cancel
			// (Never) also stores Dialogs in config so later tutorials are skipped.
			switch(retval)
			{
				case MyDialogResult.Cancel:
				{
					MySandboxGame.Config.Tutorial = TutorialSetting.Dialogs;
					MySandboxGame.Config.Save();
					MarkAsCompleted();
					break;
				}
				case MyDialogResult.No:
				{
					MarkAsCompleted();
					break;
				}
			}
		}

		[Event(null, 151)]
		[Reliable]
		[Client]
		static void ShowQuestionBox_Client()
		{
			// The same config rules as the local path, but the decision is sent to the server as a
			// bool instead of being applied here.
			switch(MySandboxGame.Config.Tutorial)
			{
				case TutorialSetting.All:
				case TutorialSetting.Hints:
					MyMultiplayer.RaiseStaticEvent(x => HandleResponse, true);
					break;
				case TutorialSetting.Dialogs:
					MyMultiplayer.RaiseStaticEvent(x => HandleResponse, false);
					break;
				default:
					var messageBox = (MyMedievalMessageBox)MyMessageBox.Show(MyMedievalTexts.Tutorial_MessageBox_Description, MyMedievalTexts.Tutorial_MessageBox_Caption, MyMessageBoxButtons.YesNoCancel, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, HandleQuestionResult_Client);
					messageBox?.SetButtonText(MyMessageBoxButtonType.Button_3, MyMedievalTexts.Tutorial_MessageBox_Never);
					break;
			}
		}

		static void HandleQuestionResult_Client(MyDialogResult retval)
		{
			switch(retval)
			{
				case MyDialogResult.Yes:
				{
					MyMultiplayer.RaiseStaticEvent(x => HandleResponse, true);
					break;
				}
				case MyDialogResult.No:
				{
					MyMultiplayer.RaiseStaticEvent(x => HandleResponse, false);
					break;
				}
				case MyDialogResult.Cancel:
				{
					MySandboxGame.Config.Tutorial = TutorialSetting.Dialogs;
					MySandboxGame.Config.Save();
					MyMultiplayer.RaiseStaticEvent(x => HandleResponse, false);
					break;
				}
			}
		}

		static long ConvertSteamIdToPlayerIdentity(ulong steamId)
		{
			// The identity comes from the current network event's sender. Zero is returned when no
			// identity is found for that player.
			var sender = MyEventContext.Current.Sender;
			var senderSteamId = sender.Value;

			var playerId = new MyPlayer.PlayerId(senderSteamId);

			var playerIdentity = MyPlayers.Static.GetIdentity(playerId);
			if (playerIdentity == null)
				return 0;

			return playerIdentity.Id;
		}

		[Event(null, 212)]
		[Reliable]
		[Server]
		static void HandleResponse(bool startTutorial)
		{
			// Every waiting instance receives this and filters by its own owner.
			var playerId = ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);
			OnClientResponseReceived?.Invoke(playerId, startTutorial);
		}

		static event System.Action<long, bool> OnClientResponseReceived;

		void MyQuestConditionTutorialCompleted_OnClientResponseReceived(long playerId, bool startTutorial)
		{
			// An instance whose owner is gone or closing unsubscribes itself instead of handling
			// the answer.
			if (Owner == null || Owner.Entity == null || Owner.Entity.MarkedForClose)
			{
				OnClientResponseReceived -= MyQuestConditionTutorialCompleted_OnClientResponseReceived;
				return;
			}

			var ownerPlayerIdentity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
			// Answers from other players are ignored, and the instance stays subscribed for its
			// own.
			if (ownerPlayerIdentity == null || ownerPlayerIdentity.Id != playerId)
				return;

			m_responseHandled = true;
			OnClientResponseReceived -= MyQuestConditionTutorialCompleted_OnClientResponseReceived;
			
			// Only a refusal completes the condition; accepting leaves it open for the tutorial.
			if (!startTutorial)
				MarkAsCompleted();
		}
	}
}
