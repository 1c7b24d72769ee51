/*
 * Delivers a chat message only to channel users who belong to the same House (faction) as the
 * sender. The sender always gets their own message back on the channel. A sender with no House
 * gets a system notice instead.
 */
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.GameSystems.Chat;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Players;

namespace Medieval.GameSystems.Chat
{
	[MyChatSenderType(typeof(MyObjectBuilder_HouseChatSenderDefinition))]
	public class MyHouseChatSender : MyChatSender
	{
		public override void SendChat(MyChatChannel chatChannel, ulong sender, string message)
		{
			MyPlayer player = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(sender));
			// A sender id that does not resolve to a player with an identity is dropped without
			// any reply.
			if (player == null || player.Identity == null)
			{
				return;
			}
			MyFaction playerFaction = MyFactionManager.GetPlayerFaction(player.Identity.Id);
			if (playerFaction == null)
			{
				SendMessage(sender, MyChatSystem.SystemChannel, 0uL, "You are not a member of a House.");
				return;
			}
			// Users other than the sender are looked up one by one and skipped if they have no
			// player, no identity or a different faction.
			foreach (ulong user in chatChannel.Users)
			{
				if (user == sender)
				{
					// The sender gets the echo without any faction lookup.
					SendMessage(sender, chatChannel.Definition.Id.SubtypeId, sender, message);
					continue;
				}
				MyPlayer userPlayer = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(user));
				if (!(userPlayer == null) && userPlayer.Identity != null && MyFactionManager.GetPlayerFaction(userPlayer.Identity.Id) == playerFaction)
				{
					SendMessage(user, chatChannel.Definition.Id.SubtypeId, sender, message);
				}
			}
		}
	}
}
