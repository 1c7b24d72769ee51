/*
 * Keeps, for each pair of owner identity and list index, a set of long ids that the owner has
 * granted access, for a configured number of lists per player. Init loads the sets from the saved
 * object builder, GetObjectBuilder writes them back, and InitFromDefinition sets the list count.
 * Changes are made by raising multiplayer static events; the handlers check the sender, change the
 * dictionary of the shared Static instance and raise KeychainChanged. Static is set in OnLoad and
 * cleared in OnUnload, so the handlers need a loaded component.
 */
using Medieval.Definitions.GameSystems;
using ObjectBuilders.GameSystems;
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Session;

namespace Medieval.GameSystems
{
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, 0, typeof(MyObjectBuilder_KeychainSystem), null, false)]
	[StaticEventOwner]
	public class MyKeychainSystem : MySessionComponentBase
	{
		public struct KeyId
		{
			public long OwnerId;
			public int ListId;
			public KeyId(long owner, int list)
			{
				OwnerId = owner;
				ListId = list;
			}
		}

		/// <summary>
		/// Matches keys only when both fields are equal. The summed hash can give two keys the same
		/// value, for example (1, 2) and (2, 1), and Equals still tells them apart.
		/// </summary>
		public class KeyIdComparer : IEqualityComparer<KeyId>
		{
			public bool Equals(KeyId x, KeyId y)
			{
				return x.OwnerId == y.OwnerId && x.ListId == y.ListId;
			}

			public int GetHashCode(KeyId obj)
			{
				return obj.OwnerId.GetHashCode() + obj.ListId.GetHashCode();
			}
		}
		/// <summary>
		/// The sets are returned by reference from GetOrCreateKeychain and GetPlayersForKey, so
		/// callers see later changes made by the event handlers.
		/// </summary>
		Dictionary<KeyId, HashSet<long>> m_keychains = new Dictionary<KeyId, HashSet<long>>(new KeyIdComparer());

		/// <summary>
		/// Stays 3 unless InitFromDefinition replaces it.
		/// </summary>
		private int m_listsPerPlayer = 3;
		public int ListsPerPlayer { get { return m_listsPerPlayer; } }

		public static MyKeychainSystem Static;

		public event Action<KeyId> KeychainChanged;

		protected override void OnLoad()
		{
			base.OnLoad();
			Static = this;
		}

		protected override void OnUnload()
		{
			Static = null;
			base.OnUnload();
		}

		public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
		{
			base.Init(sessionComponent);

			var ob = (MyObjectBuilder_KeychainSystem)sessionComponent;
			// Empties any previous state before loading, so a reload does not merge with old sets.
			// If a key appears twice in the builder, the later entry wins.
			foreach (var item in m_keychains)
			{
				item.Value.Clear();
			}
			m_keychains.Clear();

			foreach (var item in ob.Keychains)
			{
				KeyId key = new KeyId(item.OwnerId, item.Index);
				HashSet<long> entries = new HashSet<long>();
				foreach (var access in item.Entries)
				{
					entries.Add(access);
				}
				m_keychains[key] = entries;
			}
		}

		public override void InitFromDefinition(MySessionComponentDefinition definition)
		{
			base.InitFromDefinition(definition);

			var keychainDefinition = definition as MyKeychainSystemDefinition;
			m_listsPerPlayer = keychainDefinition.ListsPerPlayer;
		}

		public override MyObjectBuilder_SessionComponent GetObjectBuilder()
		{
			var ob = base.GetObjectBuilder() as MyObjectBuilder_KeychainSystem;
			
			// Writes one KeychainData for each stored key, including empty sets such as those left
			// by GetOrCreateKeychain.
			foreach (var item in m_keychains)
			{
				var keyBuiler = new MyObjectBuilder_KeychainSystem.KeychainData()
				{
					OwnerId = item.Key.OwnerId,
					Index = item.Key.ListId,
				};
				keyBuiler.Entries = item.Value.ToList();
				ob.Keychains.Add(keyBuiler);
			}

			return ob;
		}

		/// <summary>
		/// Even a lookup stores a new empty set when the key is missing, so the dictionary grows on
		/// reads.
		/// </summary>
		public HashSet<long> GetOrCreateKeychain(long owner, int index)
		{
			var key = new KeyId(owner, index);
			HashSet<long> hashSet;
			if (!m_keychains.TryGetValue(key, out hashSet))
			{
				hashSet = new HashSet<long>();
				m_keychains[key] = hashSet;
			}

			return hashSet;
		}

		public bool HasPermission(long owner, int keyIndex, long other)
		{
			HashSet<long> ownerList;
			if (m_keychains.TryGetValue(new KeyId(owner, keyIndex), out ownerList))
			{
				if (ownerList.Contains(other))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Ors the result over every active index without stopping early. An empty set of indexes
		/// gives false.
		/// </summary>
		public bool HasPermission(long owner, HashSet<int> active, long other)
		{
			bool permission = false;
			foreach (var key in active)
			{
				permission |= HasPermission(owner, key, other);
			}

			return permission;
		}

		/// <summary>
		/// Raises an event only when the local set would change. The set itself is changed in the
		/// handler, not here.
		/// </summary>
		public void SetPermission(long owner, int keyIndex, long other, bool permission)
		{
			var ownerList = GetOrCreateKeychain(owner, keyIndex);
			if (permission && !ownerList.Contains(other))
			{
				MyMultiplayer.RaiseStaticEvent(s => ModifyKeychain_Implementation,
				   owner,
				   keyIndex,
				   other,
				   true
				   );
			}
			else if (!permission && ownerList.Contains(other))
			{
				MyMultiplayer.RaiseStaticEvent(s => ModifyKeychain_Implementation,
				   owner,
				   keyIndex,
				   other,
				   false
				   );
			}
		}

		/// <summary>
		/// Always raises the event. The handler replaces the whole list.
		/// </summary>
		public void UpdateKeychain(long owner, int index, long[] entries)
		{
			MyMultiplayer.RaiseStaticEvent(s => UpdateKeychain_Implementation,
				   owner,
				   index,
				   entries
				   );

		}

		/// <summary>
		/// Add and Remove report whether the set changed, so KeychainChanged fires only on a real
		/// change.
		/// </summary>
		[Event, Reliable, Server, Broadcast]
		public static void ModifyKeychain_Implementation(long owner, int index, long other, bool add)
		{
			if (!IsSenderAllowed(owner, index))
			{
				MyEventContext.ValidationFailed();
				return;
			}

			var key = new KeyId(owner, index);
			var ownerList = Static.GetOrCreateKeychain(owner, index);
			bool modified = false;
			if (add)
				modified = ownerList.Add(other);
			else
				modified = ownerList.Remove(other);

			if (modified)
			{
				Static.KeychainChanged?.Invoke(key);
			}
		}

		[Event, Reliable, Server, Broadcast]
		public static void UpdateKeychain_Implementation(long owner, int index, long[] entries)
		{
			// Rejects null entries as well as disallowed senders.
			if (entries == null || !IsSenderAllowed(owner, index))
			{
				MyEventContext.ValidationFailed();
				return;
			}

			var key = new KeyId(owner, index);
			HashSet<long> ownerList;
			if (!Static.m_keychains.TryGetValue(key, out ownerList))
			{
				ownerList = new HashSet<long>(entries);
			}
			else
			{
				// Refills an existing set in place, so references held elsewhere see the new
				// contents. Unlike ModifyKeychain, the event always fires.
				ownerList.Clear();
				for (int i = 0; i < entries.Length; ++i)
				{
					ownerList.Add(entries[i]);
				}
			}
			Static.m_keychains[key] = ownerList;
			Static.KeychainChanged?.Invoke(key);
		}

		/// <summary>
		/// Only the owner changes a keychain (the character menu raises these with the local
		/// identity), and only one of the lists a player has.
		/// </summary>
		private static bool IsSenderAllowed(long owner, int index)
		{
			// Valid indexes run from 0 to ListsPerPlayer - 1; with 3 lists, index 3 is refused.
			if (index < 0 || index >= Static.ListsPerPlayer)
				return false;
			if (!Sync.IsServer || MyEventContext.Current.IsLocallyInvoked)
				return true;

			// An unknown sender or a missing identity gives null, which never equals owner.
			return MyPlayers.Static.GetPlayer(MyEventContext.Current.Sender)?.Identity?.Id == owner;
		}

		public HashSet<long> GetPlayersForKey(long owner, int index)
		{
			// Does not create a set: it returns null when the index is too high or no set is
			// stored, and otherwise the stored set by reference.
			if (index >= ListsPerPlayer)
				return null;

			HashSet<long> ownerList;
			if (!m_keychains.TryGetValue(new KeyId(owner, index), out ownerList))
			{
				return null;
			}

			return ownerList;
		}
	}
}
