/*
 * On the server, posts a system chat line whenever a player-controlled entity dies. The handler is
 * registered for entity death events on load and unregistered on unload. It starts from a general
 * death text. If the victim has a damage component, it names the last attacker, either a player or
 * a bot. It then uses the first death message definition whose damage types include the last
 * damage type.
 */
using System.Runtime.CompilerServices;
using Medieval.GameSystems.Factions;
using Medieval.World;
using Sandbox.Engine.Utils;
using Sandbox.Game.AI;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Definitions.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Session;

namespace Medieval.GameSystems.DeathNotifications
{
	[MyDependency(typeof(MyChatSystem))]
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
	public class MyDeathNotificationSystem : MySessionComponent
	{
		protected override void OnLoad()
		{
			base.OnLoad();
			// Only the server registers, and only when a chat system exists; OnUnload uses the
			// same condition so the handler is removed exactly when it was added.
			if (Sync.IsServer && MyChatSystem.Static != null)
			{
				MyEntityHealthExtensions.RegisterOnDiedEvent((MyEntityStatComponent)null, new MyEntityHealthExtensions.EntityDiedDelegate(OnEntityDied));
			}
		}

		protected override void OnUnload()
		{
			if (Sync.IsServer && MyChatSystem.Static != null)
			{
				MyEntityHealthExtensions.UnregisterOnDiedEvent((MyEntityStatComponent)null, new MyEntityHealthExtensions.EntityDiedDelegate(OnEntityDied));
			}
			base.OnUnload();
		}

		private void OnEntityDied(MyEntity entity)
		{
			MyPlayer controllingPlayer = MyPlayers.Static.GetControllingPlayer(entity);
			// Deaths of entities that no player controls produce no message.
			if (controllingPlayer == null)
			{
				return;
			}
			string message = MyTexts.GetString(MyMedievalTexts.DeathMessage_General, new object[1] { controllingPlayer.Identity.DisplayName });
			MyCharacterDamageComponent damageComponent = entity.Get<MyCharacterDamageComponent>();
			if (damageComponent != null)
			{
				string attackerName = string.Empty;
				// The attacker name stays empty when there is no attacker, or when the attacker is
				// neither a controlled player nor a known agent bot.
				if (damageComponent.LastDamage.Attacker != null)
				{
					MyPlayer attackingPlayer = MyPlayers.Static.GetControllingPlayer(damageComponent.LastDamage.Attacker);
					if (attackingPlayer == null)
					{
						MyAgentBot attackingBot = MyAIComponent.Static.Bots.GetBotFromEntity<MyAgentBot>(damageComponent.LastDamage.Attacker);
						if (attackingBot != null)
						{
							attackerName = attackingBot.AgentDefinition.DisplayNameText;
						}
					}
					else
					{
						attackerName = attackingPlayer.Identity.DisplayName;
					}
				}
				// Definitions are checked in enumeration order and the first match wins; with no
				// match the general message is kept.
				foreach (MyDeathMessageDefinition definition in MyDefinitionManager.GetOfType<MyDeathMessageDefinition>())
				{
					if (definition.MatchesDamageType(damageComponent.LastDamage.Type))
					{
						// The attributed form is used only when an attacker name was found, e.g.
						// "victim" and "attacker" as its two arguments.
						if (!string.IsNullOrWhiteSpace(attackerName))
						{
							message = MyTexts.GetString(definition.AttributedMessage, new object[2]
							{
								controllingPlayer.Identity.DisplayName,
								attackerName
							});
							break;
						}
						message = MyTexts.GetString(definition.Message, new object[1] { controllingPlayer.Identity.DisplayName });
						break;
					}
				}
			}
			// Sent to everyone on the system channel with sender id 0.
			MyChatSystem.Static.BroadcastMessage(MyChatSystem.SystemChannel, 0uL, message);
		}
	}
}
