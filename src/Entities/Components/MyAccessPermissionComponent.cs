/*
 * Gates use of an entity behind a set of access rules: the entity's owner, an explicit list of
 * identities, the owner's faction, and keychains switched on by index. The component works out who
 * the owner is and carries change requests as replicated events. The nested helper keeps the rule
 * data, checks permission and converts it to and from its saved form. Callers get a fresh Accessor
 * struct on each read. It reads the helper directly but sends every change back through the
 * component, so changes go out as server events that apply only when the sender passes the area
 * check.
 */
using ObjectBuilders.Components;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using System.Collections.Generic;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Utils;
using Medieval.GameSystems;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_AccessPermissionComponent))]
	[ReplicatedComponent]
	public class MyAccessPermissionComponent : MyEntityComponent, IMyEventProxy, MyAccessPermissionHelper.IMyOwnerInfo
    {
		#region Fields
		/// <summary>
		/// Created in the constructor with this component as its owner source; Deserialize keeps
		/// the same instance and only refills it.
		/// </summary>
		private MyAccessPermissionHelper m_permissions;
		#endregion

		#region Properties
		/// <summary>
		/// The owner is looked up in order: the entity's own ownership component, then the block
		/// owner of the parent grid, then the owner of a claimed area at the entity's position. The
		/// first nonzero value wins. Zero means no owner was found, which the helper treats as open
		/// to everyone.
		/// </summary>
		long MyAccessPermissionHelper.IMyOwnerInfo.OwnerId
		{
			get
			{
				var ownership = Entity.Get<MyEntityOwnershipComponent>();
				if (ownership != null && ownership.OwnerId != 0)
					return ownership.OwnerId;

				if (Entity.Parent != null)
				{
					var gridOwnership = Entity.Parent.Get<MyGridOwnershipComponentBase>();
					if (gridOwnership != null)
					{
						var fromGrid = gridOwnership.GetBlockOwnerId();
						if (fromGrid != 0)
							return fromGrid;
					}
				}

				var areaOwnership = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
				if (areaOwnership != null)
				{
					var pos = Entity.GetPosition();
					var areaInfo = areaOwnership.GetAreaInfo(pos);
					if (areaInfo != null && areaInfo.State == Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Claimed)
						return areaInfo.Owner;
				}

				return 0;
			}
		}
		public override string DebugName { get { return GetType().Name; } }

		/// <summary>
		/// Built on every read, so holding one does not pin a snapshot: reads go straight to the
		/// shared helper and writes go through the three change methods below.
		/// </summary>
		public MyAccessPermissionHelper.Accessor Permissions { get
			{
				return new MyAccessPermissionHelper.Accessor(m_permissions, ChangeKeychainStatus, ChangeFactionSharing, ChangeIndividualAccess);
			} }

        /// <summary>
        /// Zero when no keychain system exists.
        /// </summary>
        public int KeychainCount { get { return MyKeychainSystem.Static == null ? 0 : MyKeychainSystem.Static.ListsPerPlayer; } }
        #endregion

        public MyAccessPermissionComponent()
        {
			m_permissions = new MyAccessPermissionHelper(this);
        }

		#region Overrides

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
        }
        #endregion

		public override bool IsSerialized => true;

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			// The builder's lists come from the helper's own Serialize, so empty lists are written
			// as null.
			var output = base.Serialize(false) as MyObjectBuilder_AccessPermissionComponent;
			output.AccessPermissions = m_permissions.Serialize();
			return output;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			var obj = builder as MyObjectBuilder_AccessPermissionComponent;
			// Passing this again rebinds the helper's owner source after loading.
			m_permissions.Deserialize(obj.AccessPermissions, this);
		}

		#region Methods

		/// <summary>
		/// Negative indexes are dropped before anything is sent; the first argument is not read.
		/// </summary>
		public void ChangeKeychainStatus(long unusedId, int index, bool active) { if (index >= 0) this.RaiseEvent(x => new System.Action<int, bool>(x.ChangeKeychainStatus_Implementation), index, active); }
		[Event, Broadcast, Reliable, Server]
		private void ChangeKeychainStatus_Implementation(int index, bool active)
		{
			if (!IsSenderAllowed())
				return;
			m_permissions.ChangeKeychainStatus(index, active);
		}

		/// <summary>
		/// Skips the event when the local value already matches, so a repeated request sends
		/// nothing.
		/// </summary>
		public void ChangeFactionSharing(long unusedId, bool newFactionSharing) { if (m_permissions.FactionSharing != newFactionSharing) this.RaiseEvent(x => new System.Action<bool>(x.ChangeFactionSharing_Implementation), newFactionSharing); }
		[Event, Broadcast, Reliable, Server]
		private void ChangeFactionSharing_Implementation(bool newFactionSharing)
		{
			if (!IsSenderAllowed())
				return;
			m_permissions.FactionSharing = newFactionSharing;
		}

		public void ChangeIndividualAccess(long unusedId, List<long> newIndividualList) { this.RaiseEvent(x => new System.Action<List<long>>(x.ChangeIndividualAccess_Implementation), newIndividualList); }
		[Event, Broadcast, Reliable, Server]
		private void ChangeIndividualAccess_Implementation(List<long> newIndividualList)
		{
			if (!IsSenderAllowed())
				return;
			m_permissions.ChangeIndividualAccess(newIndividualList);
		}

		/// <summary>
		/// The sender needs what opens the menu that raises these (MyStateUseObjectComponent's
		/// share check): the permission of the area the entity stands in, which admins have.
		/// </summary>
		private bool IsSenderAllowed()
		{
			// Calls made on this machine skip the check, and so does a session without an area
			// ownership system.
			if (MyEventContext.Current.IsLocallyInvoked)
				return true;
			var ownershipSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
			if (ownershipSystem == null)
				return true;
			// A sender with no player or identity becomes identity 0, which must still pass the
			// area permission check.
			long identityId = MyPlayers.Static.GetPlayer(MyEventContext.Current.Sender)?.Identity?.Id ?? 0;
			var areaPermissions = ownershipSystem.GetAreaPermissions(Entity.GetPosition());
			return areaPermissions.HasValue && areaPermissions.Value.HasPermission(identityId);
		}

		#endregion
	}

	public class MyAccessPermissionHelper
	{
		public interface IMyOwnerInfo
		{
			long OwnerId { get; }
		}

		/// <summary>
		/// Replaced on Deserialize with whatever owner source is passed in.
		/// </summary>
		private MyAccessPermissionHelper.IMyOwnerInfo m_ownerInfo;

		private List<long> m_individuals;
		private HashSet<int> m_activeKeychains;
		private bool m_factionSharing;

		public event System.Action<int> KeychainStatusChanged;

		public bool FactionSharing { get { return m_factionSharing; } set { m_factionSharing = value; } }

		public MyAccessPermissionHelper(MyAccessPermissionHelper.IMyOwnerInfo parent)
		{
			m_ownerInfo = parent;
			m_individuals = new List<long>();
			m_activeKeychains = new HashSet<int>();
			// New permissions start with faction sharing on and no individuals or keychains.
			m_factionSharing = true;
		}

		public global::ObjectBuilders.Components.MyAccessPermissionHelper_Serialized Serialize()
		{
			var output = new global::ObjectBuilders.Components.MyAccessPermissionHelper_Serialized();

			// Lists are only created when there is something to store, so the saved form holds
			// null instead of an empty list.
			if(m_activeKeychains.Count > 0)
				output.ActiveKeychains = new List<int>();
			if (m_individuals.Count > 0)
				output.Individuals = new List<long>();

			foreach (var id in m_activeKeychains)
				output.ActiveKeychains.Add(id);
			foreach (var id in m_individuals)
				output.Individuals.Add(id);
			output.FactionSharing = m_factionSharing;

			return output;
		}

		public void Deserialize(global::ObjectBuilders.Components.MyAccessPermissionHelper_Serialized serialized, IMyOwnerInfo ownerInfo)
		{
			m_ownerInfo = ownerInfo;
			m_activeKeychains.Clear();
			m_individuals.Clear();

			// A null input leaves both sets empty but keeps the current faction-sharing flag.
			if (serialized == null)
				return;

			if (serialized.ActiveKeychains != null)
				foreach (var id in serialized.ActiveKeychains)
					m_activeKeychains.Add(id);
			if (serialized.Individuals != null)
				foreach (var id in serialized.Individuals)
					m_individuals.Add(id);
			m_factionSharing = serialized.FactionSharing;
		}

		public void ChangeKeychainStatus(int index, bool active)
		{
			if (active)
				m_activeKeychains.Add(index);
			else
				m_activeKeychains.Remove(index);

			// Fires on every call, including adding an index that is already active or removing
			// one that is not.
			if (KeychainStatusChanged != null)
				KeychainStatusChanged(index);
		}

		/// <summary>
		/// Replaces the whole list, so a caller adding one identity must send the full list.
		/// </summary>
		public void ChangeIndividualAccess(List<long> newIndividualList)
		{
			m_individuals.Clear();
			foreach (var id in newIndividualList)
				m_individuals.Add(id);
		}

		/// <summary>
		/// Checks run from narrowest to widest: no owner, the owner, the individual list, the
		/// owner's faction if sharing is on, then the keychain system with the active keychain
		/// indexes. For example, with owner 5 and individuals {7}, identity 7 passes at the list
		/// check without faction or keychains being consulted.
		/// </summary>
		public bool HasPermission(long identityId)
		{
			var ownerId = m_ownerInfo.OwnerId;
			if (ownerId == 0)
				return true;

			if (identityId == ownerId)
				return true;

			if (m_individuals.Contains(identityId))
				return true;

			if (m_factionSharing)
			{
                var faction = Medieval.GameSystems.Factions.MyFactionManager.GetPlayerFaction(ownerId);
                if (faction != null && faction.IsMember(identityId))
					return true;
			}

            if (MyKeychainSystem.Static != null)
                if (MyKeychainSystem.Static.HasPermission(ownerId, m_activeKeychains, identityId))
					return true;

			return false;
		}

		public struct Accessor
		{
			private MyAccessPermissionHelper m_object;
			private long m_id;

			private System.Action<long, int, bool> m_keychainSetter;
			private System.Action<long, bool> m_factionSharingSetter;
			private System.Action<long, List<long>> m_individualAccessSetter;

			/// <summary>
			/// Subscribes straight to the helper's event, so handlers stay attached after the
			/// struct is gone.
			/// </summary>
			public event System.Action<int> KeychainStatusChanged { add{ m_object.KeychainStatusChanged += value; } remove{ m_object.KeychainStatusChanged -= value; } }

			public Accessor(MyAccessPermissionHelper obj, System.Action<long, int, bool> keychainSetter, 
				System.Action<long, bool> factionSharingSetter, System.Action<long, List<long>> individualAccessSetter, long id = 0)
			{
				m_object = obj;
				m_keychainSetter = keychainSetter;
				m_factionSharingSetter = factionSharingSetter;
				m_individualAccessSetter = individualAccessSetter;
				m_id = id;
			}

			public bool IsKeychainActive(int keychain) { return m_object.m_activeKeychains.Contains(keychain); }
			public bool HasIndividualAccess(long identityId) { return m_object.m_individuals.Contains(identityId); }
			public bool HasFactionSharing() { return m_object.m_factionSharing; }
			
			public bool HasPermission(long identityId)
			{
				// Admin mode passes before any rule is checked; the helper's own HasPermission has
				// no such shortcut.
				if (MySession.Static.IsAdminModeEnabled(identityId))
					return true;

				return m_object.HasPermission(identityId);
			}

			/// <summary>
			/// These only forward to the setters given at construction, with m_id as the first
			/// argument.
			/// </summary>
			public void ChangeKeychainStatus(int index, bool active) { m_keychainSetter(m_id, index, active); }
			public void ChangeFactionSharing(bool newSharing) { m_factionSharingSetter(m_id, newSharing); }
			public void ChangeIndividualAccess(List<long> newIndividualList) { m_individualAccessSetter(m_id, newIndividualList); }
		}
	}
}
