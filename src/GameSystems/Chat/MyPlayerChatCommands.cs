/*
 * Registers client-side chat commands when the session loads and removes them on unload. The
 * commands are one per animation definition that names a chat command, plus "/r" and "/reply".
 * Animation commands make the local character play an emote, guarded by combat and held-item
 * checks. The reply commands strip the command word and pass the rest to the HUD's quick reply.
 * Handlers return true when the command was handled.
 */
using System;
using Medieval.Entities.Components.Combat;
using Medieval.GUI.Hud;
using Medieval.ObjectBuilders.GameSystems.Chat;
using Medieval.World;
using Sandbox.Definitions.Inventory;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions.Animation;
using VRage.GameServices;
using VRage.Session;
using VRageMath;

namespace Medieval.GameSystems.Chat
{
	[MyDependency(typeof(MyChatSystem))]
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, AlwaysOn = true)]
	public class MyPlayerChatCommands : MySessionComponent
	{
		protected override void OnLoad()
		{
			base.OnLoad();
			// Without a chat system there is nothing to register with, so nothing is registered.
			MyChatSystem chatSystem = MyChatSystem.Static;
			if (chatSystem == null)
			{
				return;
			}
			foreach (MyAnimationDefinition animation in MyDefinitionManager.GetOfType<MyAnimationDefinition>())
			{
				if (!string.IsNullOrWhiteSpace(animation.ChatCommand))
				{
					// Registered as a client command that any player may use, not only admins.
					chatSystem.RegisterChatCommand(animation.ChatCommand, PlayCharacterAnimation, animation.DescriptionText, MyChatCommandType.Client, isAdminCommand: false);
				}
			}
			// Both aliases share one handler, so "/r hi" and "/reply hi" behave the same.
			chatSystem.RegisterChatCommand("/r", ReplyToLastPrivateMessage, MyTexts.GetString(MyMedievalTexts.ChatCommand_Client_QuickReply), MyChatCommandType.Client, isAdminCommand: false);
			chatSystem.RegisterChatCommand("/reply", ReplyToLastPrivateMessage, MyTexts.GetString(MyMedievalTexts.ChatCommand_Client_QuickReply), MyChatCommandType.Client, isAdminCommand: false);
		}

		protected override void OnUnload()
		{
			MyChatSystem chatSystem = MyChatSystem.Static;
			if (chatSystem != null)
			{
				// Unregisters exactly the commands OnLoad registered, found by walking the same
				// animation definitions again.
				foreach (MyAnimationDefinition animation in MyDefinitionManager.GetOfType<MyAnimationDefinition>())
				{
					if (!string.IsNullOrWhiteSpace(animation.ChatCommand))
					{
						MyChatSystem.Static.UnregisterChatCommand(animation.ChatCommand);
					}
				}
				chatSystem.UnregisterChatCommand("/r");
				chatSystem.UnregisterChatCommand("/reply");
			}
			base.OnUnload();
		}

		private bool PlayCharacterAnimation(ulong sender, string message, MyChatCommandType handledAsType)
		{
			// Returns false when there is no local character, when combat mode is wanted, or when
			// an item in either hand has AllowEmotes off.
			if (MySession.Static.LocalCharacter == null)
			{
				return false;
			}
			MyCombatComponent combatComponent = MySession.Static.LocalCharacter.Get<MyCombatComponent>();
			if (combatComponent != null && combatComponent.WantsCombatMode)
			{
				return false;
			}
			MyCharacterHandItemsComponent handItems = MySession.Static.LocalCharacter.Get<MyCharacterHandItemsComponent>();
			if (handItems != null)
			{
				if (handItems.MainHand != null && !handItems.MainHand.GetDefinition().AllowEmotes)
				{
					return false;
				}
				if (handItems.OffHand != null && !handItems.OffHand.GetDefinition().AllowEmotes)
				{
					return false;
				}
			}
			// Matching is by prefix in definition order, so the first definition whose command
			// starts the message is the one used.
			foreach (MyAnimationDefinition animation in MyDefinitionManager.GetOfType<MyAnimationDefinition>())
			{
				if (!string.IsNullOrWhiteSpace(animation.ChatCommand) && message.StartsWith(animation.ChatCommand))
				{
					if (!string.IsNullOrWhiteSpace(animation.EmoteMessage))
					{
						// The optional emote text goes out as a "/me" chat line before the
						// animation starts.
						MyChatSystem.Static.SendMessage("/me " + animation.EmoteMessage);
					}
					MyAnimationControllerComponent animationController = MySession.Static.LocalCharacter.Components.Get<MyAnimationControllerComponent>();
					if (animationController != null)
					{
						// The trigger is synced, and success is reported only when an animation
						// controller was found.
						MyAnimationControllerExt.TriggerActionSynced(animationController, animation.AnimationTrigger);
						return true;
					}
				}
			}
			return false;
		}

		private bool ReplyToLastPrivateMessage(ulong sender, string message, MyChatCommandType handledAsType)
		{
			string[] words = message.Split(' ');
			// A bare "/r" with no text counts as handled but sends nothing.
			if (words == null || words.Length < 2)
			{
				return true;
			}
			// Drops the command word and the one space after it, e.g. "/r see you soon" gives "see
			// you soon".
			message = message.Substring(words[0].Length + 1).Trim();
			MyGuiScreenHudMedieval.Static.ChatQuickReply(message);
			return true;
		}
	}
}
