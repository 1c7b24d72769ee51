/*
 * Respawn point for a claim block, with spawn access kept in the location's permission helper
 * (keychain slots, faction sharing, an individual list). Edits made through the accessor go to the
 * change methods, which raise reliable server events that are then broadcast. On the server, each
 * event applies its change to the helper only if the sender holds permission in the area at the
 * entity's position. The display name is that area's name when there is one.
 */
#region Using Directives

using System.Collections.Generic;
using Medieval.GameSystems;
using ObjectBuilders.Components;
using VRage.Components;
using VRage.Game.Components;
using VRage.Network;
using VRage.Replication;
using Medieval.Entities.Components.Planet;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;

#endregion

namespace Medieval.Entities.Components
{
	[VRage.Network.ReplicatedComponent]
	[VRage.Game.Components.MyComponent(typeof(MyObjectBuilder_ClaimBlockRespawnComponent))]
	public class MyClaimBlockRespawnComponent : MyOwnedRespawnComponent<MyClaimedAreaRespawnLocation>, IMyEventProxy, IMyEventOwner
	{
		/// <summary>
		/// Each get builds a new accessor that pairs the location's helper with the three change
		/// methods, so edits made through it travel as network events instead of writing the helper
		/// directly.
		/// </summary>
		public MyAccessPermissionHelper.Accessor SpawnPermissions
		{
			get
			{
				return new MyAccessPermissionHelper.Accessor(
					Location.Helper,
					ChangeSpawnKeychainStatus,
					ChangeSpawnFactionSharing,
					ChangeSpawnIndividualAccess);
			}
		}

		/// <summary>
		/// Without a keychain system this reports 0 slots.
		/// </summary>
		public int KeychainCount => MyKeychainSystem.Static?.ListsPerPlayer ?? 0;

		protected override void InitLocation(MyClaimedAreaRespawnLocation location)
		{
			base.InitLocation(location);
			// Runs after base initialisation, so faction sharing starts off whatever the base set.
			location.Helper.FactionSharing = false;
		}

		public override string GetDisplayNameText()
		{
			MyPlanetAreaOwnershipComponent.AreaInfo areaInfo =
				VRage.Session.MySession.Static.Components.Get<MyAreaOwnershipSystem>().GetAreaInfo(
					Entity.PositionComp.GetPosition());

			// Outside any known area the base name is used.
			return areaInfo == null ? base.GetDisplayNameText() : areaInfo.Name;
		}

		/*
		 * Edit Spawn Method Server Side:
		 */
		public void ChangeSpawnKeychainStatus(long unusedId, int index, bool active)
		{
			// Negative slot indices are dropped before any event is sent, and the id argument is
			// ignored.
			if (index < 0)
				return;

			this.RaiseEvent(x => x.ChangeSpawnKeychainStatus_Implementation, index, active);
		}

		public void ChangeSpawnFactionSharing(long unusedId, bool newFactionSharing)
		{
			// An unchanged value sends no event.
			if (Location.Helper.FactionSharing == newFactionSharing)
				return;

			this.RaiseEvent(x => x.ChangeSpawnFactionSharing_Implementation, newFactionSharing);
		}

		public void ChangeSpawnIndividualAccess(long unusedId, List<long> newIndividualList)
		{
			this.RaiseEvent(x => x.ChangeSpawnIndividualAccess_Implementation, newIndividualList);
		}

		[VRage.Network.Event, VRage.Network.Reliable, VRage.Network.Server, VRage.Network.Broadcast]
		private void ChangeSpawnKeychainStatus_Implementation(
			int index,
			bool active)
		{
			// A denied sender gets the event marked failed and the helper stays unchanged.
			if (!IsSenderAllowed())
			{
				MyEventContext.ValidationFailed();
				return;
			}

			Location.Helper.ChangeKeychainStatus(index, active);
		}

		[VRage.Network.Event, VRage.Network.Reliable, VRage.Network.Server, VRage.Network.Broadcast]
		private void ChangeSpawnFactionSharing_Implementation(bool newFactionSharing)
		{
			if (!IsSenderAllowed())
			{
				MyEventContext.ValidationFailed();
				return;
			}

			Location.Helper.FactionSharing = newFactionSharing;
		}

		[VRage.Network.Event, VRage.Network.Reliable, VRage.Network.Server, VRage.Network.Broadcast]
		private void ChangeSpawnIndividualAccess_Implementation(List<long> newIndividualList)
		{
			if (!IsSenderAllowed())
			{
				MyEventContext.ValidationFailed();
				return;
			}

			Location.Helper.ChangeIndividualAccess(newIndividualList);
		}

		/// <summary>
		/// The sender needs what opens the claim block's menu that raises these: the permission of
		/// the area the block stands in (its owner, whom it is shared with, an admin).
		/// </summary>
		private bool IsSenderAllowed()
		{
			// Calls not running on the server, or raised locally, pass without a check.
			if (!Sync.IsServer || MyEventContext.Current.IsLocallyInvoked)
				return true;

			// An unknown sender or identity becomes id 0.
			long identityId = MyPlayers.Static.GetPlayer(MyEventContext.Current.Sender)?.Identity?.Id ?? 0;
			var areaPermissions = VRage.Session.MySession.Static.Components.Get<MyAreaOwnershipSystem>()?.GetAreaPermissions(Entity.GetPosition());
			// No ownership system or no area at the position yields null, so access is denied.
			return areaPermissions.HasValue && areaPermissions.Value.HasPermission(identityId);
		}
	}
}
