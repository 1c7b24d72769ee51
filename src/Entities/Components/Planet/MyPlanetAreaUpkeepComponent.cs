/*
 * Tracks a game-time deadline in milliseconds for each owned planet area, by which upkeep must be
 * paid, and releases the area's ownership once that deadline passes. The component registers with
 * the session-wide upkeep system, which supplies rates, caps and the time unit and is expected to
 * call Update regularly. It follows the sibling ownership component, found at attach time or
 * caught when added later, to give newly owned areas a prepaid period and to drop entries for
 * emptied areas. Payments turn inventory items into extra time, and the deadlines are saved and
 * restored through the object builder.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Utils;
using Sync = Sandbox.Game.Multiplayer.Sync;

namespace Medieval.Entities.Components.Planet
{
	[MyComponent(typeof(MyObjectBuilder_PlanetAreaUpkeepComponent))]
	[MyDependency(typeof(MyPlanetAreasComponent))]
	[MyDependency(typeof(MyPlanetAreaOwnershipComponent))]
	public class MyPlanetAreaUpkeepComponent : MyEntityComponent
	{
		/// <summary>
		/// Maps an area id to its expiration time in elapsed game milliseconds (ticks divided by
		/// 10000); areas without an entry are neither abandoned nor charged.
		/// </summary>
		private readonly Dictionary<long, long> m_expirationTimes;
		/// <summary>
		/// Reused buffer for Update, cleared after each pass.
		/// </summary>
		private List<long> m_areasToAbandon;
		private MyPlanetAreaOwnershipComponent m_ownership;
		private MyAreaUpkeepSystem m_upkeepSystem;
		/// <summary>
		/// Number of upkeep time units granted when an area becomes owned; with a TimeUnit of 1000
		/// this prepays 60000 ms.
		/// </summary>
		private int m_defaultPrepaidTax = 60 ;

		/// <summary>
		/// Faction tags whose members never pay upkeep, filled from the definition in Init.
		/// </summary>
		private List<string> m_taxFreeFactions;

		public MyPlanet Planet => (MyPlanet)Entity;

		public override string DebugName => GetType().Name;

		public MyPlanetAreaUpkeepComponent()
		{
			m_expirationTimes = new Dictionary<long, long>();
			m_areasToAbandon = new List<long>();
			m_taxFreeFactions = new List<string>();
		}

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			// With any other definition type the tax-free list stays empty.
			var def = definition as Definitions.MyPlanetAreaUpkeepComponentDefinition;
			if (def == null)
			{
				return;
			}

			foreach (var taxFreeFaction in def.TaxFreeFactions)
			{
				m_taxFreeFactions.Add(taxFreeFaction);
			}
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();

			// The upkeep system must exist before this component attaches, because every later
			// call reads its rates, caps and time unit.
			m_upkeepSystem = MySession.Static.Components.Get<MyAreaUpkeepSystem>();
			Debug.Assert(m_upkeepSystem != null, "Upkeep component requires upkeep system!");

			m_upkeepSystem.RegisterUpkeepComponent(this);

			m_ownership = Entity.Components.Get<MyPlanetAreaOwnershipComponent>();
			// The ownership component may attach after this one, in which case the ComponentAdded
			// handler finishes the wiring.
			if (m_ownership != null)
			{
				// Deadlines loaded by Deserialize are matched against the areas owned now, before
				// change events start arriving.
				CheckExpirationTimes();
				m_ownership.AreaStateChanged += Ownership_OnAreaStateChanged;
			}
			else
			{
				Entity.Components.ComponentAdded += Components_OnComponentAdded;
			}

			Entity.Components.ComponentRemoved += Components_OnComponentRemoved;
		}

		public override void OnBeforeRemovedFromContainer()
		{
			base.OnBeforeRemovedFromContainer();

			if (m_upkeepSystem == null)
			{
				return;
			}

			m_upkeepSystem.UnregisterUpkeepComponent(this);
			m_upkeepSystem = null;
		}

		public override bool IsSerialized => true;

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			var obj = (MyObjectBuilder_PlanetAreaUpkeepComponent)base.Serialize(copy);

			foreach (var kvp in m_expirationTimes)
			{
				obj.ExpirationTimes.Add(new MyObjectBuilder_PlanetAreaUpkeepComponent.AreaEntry
				{
					AreaId = kvp.Key,
					ExpirationTime = kvp.Value
				});
			}

			return obj;
		}

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			var obj = builder as MyObjectBuilder_PlanetAreaUpkeepComponent;
			// A builder without an expiration list keeps the current deadlines rather than
			// clearing them.
			if (obj == null || obj.ExpirationTimes == null)
			{
				return;
			}

			m_expirationTimes.Clear();
			foreach (var area in obj.ExpirationTimes)
			{
				// Assigning through the indexer lets a repeated area id overwrite the earlier
				// entry instead of throwing.
				m_expirationTimes[area.AreaId] = area.ExpirationTime;
			}
		}

		public void Update()
		{
			if (m_expirationTimes.Count == 0)
			{
				return;
			}

			long currentTime = MySession.Static.ElapsedGameTime.Ticks / 10000;
			// Expired ids are collected first because AbandonArea can remove entries from
			// m_expirationTimes, which would break this enumeration.
			foreach (var entry in m_expirationTimes)
			{
				if (entry.Value <= currentTime)
				{
					m_areasToAbandon.Add(entry.Key);
				}
				if (entry.Value <= currentTime - m_upkeepSystem.NotifyAtPercentage)
				{
					NotifyPlayer(entry.Key);
				}
			}

			// AbandonArea does nothing off the server, so on clients expired entries stay and are
			// collected again on each Update.
			foreach (var id in m_areasToAbandon)
			{
				AbandonArea(id);
			}
			m_areasToAbandon.Clear();
		}

		public void PayUpkeep(long areaId, long payerIdentityId, MyDefinitionId id, int amount)
		{
			// Without an ownership component, none of the owner, state, tax-free or diplomacy
			// checks apply and any area accepts payment.
			if (m_ownership != null)
			{
				long ownerId = m_ownership.GetAreaOwner(areaId);
				if (ownerId == 0)
				{
					return;
				}

				if (m_ownership.GetAreaState(areaId) != Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned)
				{
					return;
				}

				if (IsTaxFree(ownerId))
				{
					return;
				}

				// The payer needs a diplomatic status toward the owner that allows paying taxes; a
				// missing status rejects the payment.
				var diplo = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(payerIdentityId), new MyDiplomaticParty(ownerId));
				if (diplo.StatusDefinition == null || !diplo.StatusDefinition.CanPayTaxes)
				{
					return;
				}
			}

			// An area with no deadline yet starts from the current time, so the paid time is added
			// on top of now.
			if (!m_expirationTimes.TryGetValue(areaId, out var expirationTime))
			{
				expirationTime = MySession.Static.ElapsedGameTime.Ticks / 10000;
			}

			var identity = MyIdentities.Static.GetIdentity(payerIdentityId);
			if (identity?.ControlledEntity == null)
			{
				return;
			}

			var inv = identity.ControlledEntity.GetInventory();
			if (inv == null)
			{
				return;
			}

			// Items without a points rate are ignored: nothing is removed and the deadline is
			// unchanged.
			if (m_upkeepSystem.PointsPerResource.TryGetValue(id, out int points))
			{
				// Only the server removes items, but every peer that reaches here extends the
				// deadline locally.
				if (Sync.IsServer)
				{
					inv.RemoveItems(id, amount);
				}

				// Example: 2 points per item, 5 items, 3 points per time unit and a time unit of
				// 1000 ms add 2*5*3*1000 = 30000 ms. The product is computed as a long so large
				// amounts fit.
				long extraTime = (long)points * amount * m_upkeepSystem.PointsPerTimeUnit * m_upkeepSystem.TimeUnit;
				UpdateUpkeep(areaId, expirationTime + extraTime);
			}
		}

		/// <summary>
		/// Caps the deadline at now plus MaxPayableTime; with now at 10000, a cap of 50000 and a
		/// requested 80000, the stored value is 60000.
		/// </summary>
		private void UpdateUpkeep(long areaId, long expirationTime)
		{
			m_expirationTimes[areaId] = System.Math.Min(expirationTime, (MySession.Static.ElapsedGameTime.Ticks / 10000) + m_upkeepSystem.MaxPayableTime);
		}

		/// <summary>
		/// Server-only entry point that sets a deadline directly, still subject to the
		/// MaxPayableTime cap.
		/// </summary>
		public void UpdateUnkeepRemoteAPI(long areaId, long expirationTime)
		{
			if (!Sync.IsServer)
			{
				return;
			}

			UpdateUpkeep(areaId, expirationTime);
		}

		/// <summary>
		/// Returns 0 for an area without a deadline.
		/// </summary>
		public long GetExpirationTime(long areaId)
		{
			_ = m_expirationTimes.TryGetValue(areaId, out var returnValue);

			return returnValue;
		}

		/// <summary>
		/// An identity without a faction is never tax free; membership is matched by faction tag.
		/// </summary>
		public bool IsTaxFree(long identityId)
		{
			MyFaction playerFaction = MyFactionManager.GetPlayerFaction(identityId);
			return playerFaction != null && m_taxFreeFactions.Contains(playerFaction.FactionTag);
		}

		private void Components_OnComponentAdded(MyEntityComponent component)
		{
			if (component is MyPlanetAreaOwnershipComponent)
			{
				m_ownership = component as MyPlanetAreaOwnershipComponent;
				if (m_ownership == null)
				{
					return;
				}

				CheckExpirationTimes();
				m_ownership.AreaStateChanged += Ownership_OnAreaStateChanged;
			}
		}

		private void Components_OnComponentRemoved(MyEntityComponent component)
		{
			if (component is MyPlanetAreaOwnershipComponent && m_ownership != null)
			{
				m_ownership.AreaStateChanged -= Ownership_OnAreaStateChanged;
				m_ownership = null;
			}
		}

		private void Ownership_OnAreaStateChanged(long areaId, Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState oldState, Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState newState)
		{
			// An area that goes from Contested to Owned gets a fresh prepaid deadline, replacing
			// any older one, unless its new owner is tax free.
			if (oldState == Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested && newState == Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned && !IsTaxFree(m_ownership.GetAreaOwner(areaId)))
			{
				m_expirationTimes[areaId] = MySession.Static.ElapsedGameTime.Ticks / 10000 + m_upkeepSystem.TimeUnit * m_defaultPrepaidTax;
			}

			// Emptying an owned area discards its deadline so the area is not abandoned again.
			if (oldState == Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned && newState == Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Empty)
			{
				m_expirationTimes.Remove(areaId);
			}
		}

		/// <summary>
		/// Adds prepaid deadlines for owned, taxable areas that lack one and removes the deadlines
		/// of owned areas whose owner is now tax free; entries for areas that are no longer owned
		/// are left as they are.
		/// </summary>
		private void CheckExpirationTimes()
		{
			foreach (var id in m_ownership.GetAreas(Medieval.ObjectBuilders.Components.MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned))
			{
				bool taxFree = IsTaxFree(m_ownership.GetAreaOwner(id));
				if (!m_expirationTimes.ContainsKey(id))
				{
					if (!taxFree)
					{
						m_expirationTimes[id] = MySession.Static.ElapsedGameTime.Ticks / 10000 + m_upkeepSystem.TimeUnit * m_defaultPrepaidTax;
					}
				}
				else
				{
					if (taxFree)
					{
						m_expirationTimes.Remove(id);
					}
				}
			}
		}

		private void AbandonArea(long areaId)
		{
			if (!Sync.IsServer)
			{
				return;
			}

			// Ownership is looked up again here rather than read from m_ownership.
			var areaOwnership = Planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if (areaOwnership != null)
			{
				long owner = areaOwnership.GetAreaOwner(areaId);
				// A tax-free owner keeps the area and only its deadline is dropped, so the area
				// stops expiring.
				if (!IsTaxFree(owner))
				{
					areaOwnership.ReleaseAreaOwnership(areaId, owner);
				}
				else
				{
					m_expirationTimes.Remove(areaId);
				}
			}
		}

		private void NotifyPlayer(long sectorId)
		{
		}
	}
}
