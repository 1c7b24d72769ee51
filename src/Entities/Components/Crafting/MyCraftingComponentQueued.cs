/*
 * Keeps a queue of crafting orders on top of the base crafting component and feeds them, one unit
 * at a time, into the base craft cycle. Each queue slot is a RecipeEntry holding one recipe and an
 * ordered list of per-crafter counts. Clients do not edit the queue directly: they send
 * AddToProduction_Server or RemoveFromProduction_Server, the server checks the sender and applies
 * the change, then broadcasts a matching _Notify event so each client repeats the same edit on its
 * copy. The server runs TryPopQueue to start the next unit after adds, removals, finished or
 * cancelled crafts, inventory changes and power changes.
 */
using Medieval.Definitions.Crafting;
using Medieval.ObjectBuilders.Components.Crafting;
using Sandbox.Game.Components;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VRage.Collections;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Session;
using VRage.Systems;

namespace Medieval.Entities.Components.Crafting
{
	/// <summary>
	/// Legacy crafting component, use MyCraftingComponent instead, combined with a MyCraftingScheduler
	/// set to Manual with a queue size and a MyConstantRecipeProviderComponent.
	/// </summary>
	[Obsolete("Legacy crafting component, use MyCraftingComponent instead, combined with a MyCraftingScheduler set to Manual with a queue size and a MyConstantRecipeProviderComponent.")]
	[MyComponent(typeof(MyObjectBuilder_CraftingComponentQueued))]
	[ReplicatedComponent]
	public class MyCraftingComponentQueued : MyCraftingComponentBase
	{
		/// <summary>
		/// One queue slot: a recipe plus the requests for it in arrival order, so units are
		/// credited to crafters first-in, first-out.
		/// </summary>
		public class RecipeEntry
		{
			public class RecipeEntryRequest
			{
				public int Amount;

				public long CrafterId { get; internal set; }

				public RecipeEntryRequest(long crafterId, int amount)
				{
					CrafterId = crafterId;
					Amount = amount;
				}
			}

			public MyCraftingRecipeDefinition Recipe { get; internal set; }

			/// <summary>
			/// Computed on each read as the sum of all request counts; it is not stored, so it can
			/// never drift from Requests.
			/// </summary>
			public int Amount
			{
				get
				{
					int totalAmount = 0;
					foreach (RecipeEntryRequest request in Requests)
					{
						totalAmount += request.Amount;
					}
					return totalAmount;
				}
			}

			public List<RecipeEntryRequest> Requests { get; internal set; }

			public RecipeEntry(MyCraftingRecipeDefinition recipe)
			{
				Recipe = recipe;
				Requests = new List<RecipeEntryRequest>();
			}

			/// <summary>
			/// Merges only with the last request, and only if it is from the same crafter. For
			/// example, AddEntry(A, 1) on [A:2, B:3] gives [A:2, B:3, A:1], not [A:3, B:3].
			/// </summary>
			public void AddEntry(long crafterId, int amount)
			{
				if (Requests.Count > 0 && Requests[Requests.Count - 1].CrafterId == crafterId)
				{
					Requests[Requests.Count - 1].Amount += amount;
				}
				else
				{
					Requests.Add(new RecipeEntryRequest(crafterId, amount));
				}
			}

			/// <summary>
			/// Takes one unit from the oldest request and reports which crafter it belongs to. A
			/// request is dropped once its count reaches zero. Returns false with crafterId -1 only
			/// when there are no requests.
			/// </summary>
			public bool PopEntry(out long crafterId)
			{
				if (Requests.Count == 0)
				{
					crafterId = -1L;
					return false;
				}
				crafterId = Requests[0].CrafterId;
				Requests[0].Amount--;
				if (Requests[0].Amount <= 0)
				{
					Requests.RemoveAt(0);
				}
				return true;
			}

			/// <summary>
			/// Removes units from the oldest requests first and returns how many were removed. For
			/// example, 4 on [A:2, B:3] drops A entirely, then reduces B to 1, and returns 4.
			/// </summary>
			public int RemoveAmount(int amount)
			{
				if (Requests.Count == 0)
				{
					return 0;
				}
				int removedAmount = 0;
				while (amount > 0 && Requests.Count > 0)
				{
					RecipeEntryRequest recipeEntryRequest = Requests[0];
					if (recipeEntryRequest.Amount > amount)
					{
						recipeEntryRequest.Amount -= amount;
						removedAmount += amount;
						amount = 0;
						break;
					}
					Requests.Remove(recipeEntryRequest);
					removedAmount += recipeEntryRequest.Amount;
					amount -= recipeEntryRequest.Amount;
				}
				return removedAmount;
			}
		}

		public delegate void InsufficientResourcesDelegate();

		/// <summary>
		/// Null if Init received a definition of another type; CanQueue reads its
		/// ProductionQueueSize directly.
		/// </summary>
		protected MyCraftingComponentQueuedDefinition Definition;

		protected int m_queueCapacity;

		public override string DebugName => "Crafting Component Queued";

		/// <summary>
		/// Also true while anything is still queued, so the component keeps asking to craft between
		/// units.
		/// </summary>
		public override bool WantsToCraft
		{
			get
			{
				if (!base.WantsToCraft)
				{
					return m_productionQueue.Count > 0;
				}
				return true;
			}
		}

		public ListReader<RecipeEntry> ProductionQueue => m_productionQueue;

		public int ProductionQueueCapacity => m_queueCapacity;

		protected List<RecipeEntry> m_productionQueue = new List<RecipeEntry>();

		public event Action<MyCraftingComponentBase> ProductionQueueChanged;

		public event InsufficientResourcesDelegate OnInsufficientResources;

		/// <summary>
		/// Starts from a capacity of 4 until Init replaces it with the definition's queue size.
		/// List.Capacity only preallocates; the actual limit is enforced by CanQueue.
		/// </summary>
		public MyCraftingComponentQueued()
		{
			m_queueCapacity = 4;
			m_productionQueue.Capacity = m_queueCapacity;
		}

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			Definition = definition as MyCraftingComponentQueuedDefinition;
			if (Definition != null)
			{
				m_queueCapacity = Definition.ProductionQueueSize;
				m_productionQueue.Capacity = m_queueCapacity;
				// Adds the definition's categories to the base class's category set.
				foreach (MyCraftingCategoryDefinition craftingCategory in Definition.CraftingCategories)
				{
					m_craftingCategories.Add(craftingCategory);
				}
			}
		}

		public override bool IsSerialized => true;

		/// <summary>
		/// Writes each entry's recipe id and its per-crafter requests. The entry-level Amount field
		/// is not written.
		/// </summary>
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_CraftingComponentQueued myObjectBuilder_CraftingComponentQueued = base.Serialize(copy) as MyObjectBuilder_CraftingComponentQueued;
			myObjectBuilder_CraftingComponentQueued.ProductionQueue = new List<MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry>();
			foreach (RecipeEntry recipeEntry in ProductionQueue)
			{
				MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry queueEntry = default(MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry);
				queueEntry.Recipe = recipeEntry.Recipe.Id;
				queueEntry.Requests = new List<MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry.ProductionQueueRequest>();
				foreach (RecipeEntry.RecipeEntryRequest request in recipeEntry.Requests)
				{
					MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry.ProductionQueueRequest queueRequest = default(MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry.ProductionQueueRequest);
					queueRequest.CrafterId = request.CrafterId;
					queueRequest.Amount = request.Amount;
					queueEntry.Requests.Add(queueRequest);
				}
				myObjectBuilder_CraftingComponentQueued.ProductionQueue.Add(queueEntry);
			}
			return myObjectBuilder_CraftingComponentQueued;
		}

		/// <summary>
		/// Appends to the current queue without clearing it. Entries whose recipe id no longer
		/// resolves to a definition are skipped.
		/// </summary>
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			MyObjectBuilder_CraftingComponentQueued myObjectBuilder_CraftingComponentQueued = builder as MyObjectBuilder_CraftingComponentQueued;
			if (myObjectBuilder_CraftingComponentQueued.ProductionQueue == null || myObjectBuilder_CraftingComponentQueued.ProductionQueue.Count == 0)
			{
				return;
			}
			foreach (MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry item in myObjectBuilder_CraftingComponentQueued.ProductionQueue)
			{
				MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry productionQueueEntry = item;
				MyCraftingRecipeDefinition myCraftingRecipeDefinition = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(productionQueueEntry.Recipe);
				if (myCraftingRecipeDefinition == null)
				{
					continue;
				}
				RecipeEntry recipeEntry = new RecipeEntry(myCraftingRecipeDefinition);
				// A bare Amount on an entry becomes one request credited to crafter 0 and is
				// placed ahead of that entry's listed requests.
				if (productionQueueEntry.Amount.HasValue)
				{
					RecipeEntry.RecipeEntryRequest legacyRequest = new RecipeEntry.RecipeEntryRequest(0L, productionQueueEntry.Amount.Value);
					recipeEntry.Requests.Add(legacyRequest);
				}
				foreach (MyObjectBuilder_CraftingComponentQueued.ProductionQueueEntry.ProductionQueueRequest request in productionQueueEntry.Requests)
				{
					RecipeEntry.RecipeEntryRequest entryRequest = new RecipeEntry.RecipeEntryRequest(request.CrafterId, request.Amount);
					recipeEntry.Requests.Add(entryRequest);
				}
				m_productionQueue.Add(recipeEntry);
			}
		}

		/// <summary>
		/// On a client this only forwards the request to the server. The server re-validates it and
		/// calls back into this method, which then reaches AddToProduction_Internal. CanQueue is
		/// checked on both sides.
		/// </summary>
		public override void AddToProduction(MyCraftingRecipeDefinition recipe, long crafterId, int amount)
		{
			if (recipe != null && CanQueue(recipe))
			{
				if (!Sync.IsServer)
				{
					this.RaiseEvent<MyCraftingComponentQueued, SerializableDefinitionId, long, int>((MyCraftingComponentQueued x) => x.AddToProduction_Server, recipe.Id, crafterId, amount);
				}
				else
				{
					AddToProduction_Internal(recipe, crafterId, amount);
				}
			}
		}

		/// <summary>
		/// Runs on the server first, then again on each client through AddToProduction_Notify, so
		/// every copy of the queue receives the same edit.
		/// </summary>
		protected override void AddToProduction_Internal(MyCraftingRecipeDefinition recipe, long crafterId, int amount)
		{
			MyIdentity identity = MyIdentities.Static.GetIdentity(crafterId);
			if (identity != null)
			{
				// If the crafter's controlled entity has a research component that does not allow
				// this recipe, the order is dropped without any event.
				MyResearchComponent myResearchComponent = identity.ControlledEntity?.Get<MyResearchComponent>();
				if (myResearchComponent != null && !myResearchComponent.CanUse(recipe.Id))
				{
					return;
				}
			}
			// Consecutive orders for the same recipe share the last slot. This is what lets
			// CanQueue accept a same-recipe order when the queue is full.
			if (m_productionQueue.Count > 0 && m_productionQueue[m_productionQueue.Count - 1].Recipe == recipe)
			{
				m_productionQueue[m_productionQueue.Count - 1].AddEntry(crafterId, amount);
			}
			else
			{
				RecipeEntry newEntry = new RecipeEntry(recipe);
				newEntry.AddEntry(crafterId, amount);
				m_productionQueue.Add(newEntry);
			}
			if (this.ProductionQueueChanged != null)
			{
				this.ProductionQueueChanged(this);
			}
			// Only the server broadcasts and starts crafting; clients reach this point from the
			// notify and only update their own list.
			if (Sync.IsServer)
			{
				this.RaiseEvent<MyCraftingComponentQueued, SerializableDefinitionId, long, int>((MyCraftingComponentQueued x) => x.AddToProduction_Notify, recipe.Id, crafterId, amount);
				TryPopQueue();
			}
		}

		[Event(null, 320)]
		[Reliable]
		[Broadcast]
		private void AddToProduction_Notify(SerializableDefinitionId id, long crafterId, int amount)
		{
			MyCraftingRecipeDefinition myCraftingRecipeDefinition = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(id);
			if (myCraftingRecipeDefinition != null)
			{
				AddToProduction_Internal(myCraftingRecipeDefinition, crafterId, amount);
			}
		}

		/// <summary>
		/// If a craft is already running, this only reschedules Update for the remaining time,
		/// clamped at zero if that time has passed. Otherwise it tries to start the head entry: it
		/// reports missing resources to everyone, or starts power and pops one unit.
		/// </summary>
		private void TryPopQueue()
		{
			if (!Sync.IsServer)
			{
				return;
			}
			if (m_currentProduction != null)
			{
				if (m_timeAtCraftCompletion.Ticks != 0)
				{
					MyUpdateComponent.Static.RemoveFromUpdate(Update);
					double millisecondsLeft = (m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime).TotalMilliseconds;
					millisecondsLeft = Math.Max(millisecondsLeft, 0.0);
					MyUpdateComponent.Static.Schedule(Update, (long)millisecondsLeft);
				}
			}
			else
			{
				if (m_productionQueue == null || m_productionQueue.Count == 0)
				{
					return;
				}
				RecipeEntry recipeEntry = m_productionQueue[0];
				if (!HasResources(recipeEntry.Recipe))
				{
					this.RaiseEvent<MyCraftingComponentQueued>((MyCraftingComponentQueued x) => x.InsufficientResources_Notify);
				}
				else
				{
					// m_currentProduction is checked again after starting the power providers, and
					// nothing is popped if a craft is now running.
					if (!TryStartPowerProviders() || m_currentProduction != null)
					{
						return;
					}
					// PopQueue_Internal returns false when a unit was taken. The pop is broadcast
					// before the craft starts, so clients remove the same unit from their own head
					// entry.
					if (!PopQueue_Internal(recipeEntry, out long crafterId))
					{
						this.RaiseEvent<MyCraftingComponentQueued>((MyCraftingComponentQueued x) => x.PopQueue_Notify);
						StartCraft_Server(recipeEntry.Recipe, crafterId);
					}
				}
			}
		}

		/// <summary>
		/// Returns true, and changes nothing, only when the entry has no requests left. Otherwise
		/// it removes the entry from the front of the queue once its total reaches zero, which
		/// assumes the entry given is the head entry.
		/// </summary>
		private bool PopQueue_Internal(RecipeEntry recipe, out long crafterId)
		{
			if (!recipe.PopEntry(out crafterId))
			{
				return true;
			}
			if (recipe.Amount <= 0 && m_productionQueue.Count > 0)
			{
				m_productionQueue.RemoveAt(0);
			}
			if (this.ProductionQueueChanged != null)
			{
				this.ProductionQueueChanged(this);
			}
			return false;
		}

		[Event(null, 392)]
		[Reliable]
		[Broadcast]
		private void PopQueue_Notify()
		{
			if (m_productionQueue != null && m_productionQueue.Count != 0)
			{
				RecipeEntry recipe = m_productionQueue[0];
				PopQueue_Internal(recipe, out long crafterId);
			}
		}

		/// <summary>
		/// index defaults to the head entry, and a null amount means the whole entry. Removing
		/// queued units does not touch a craft already in progress, because that unit was popped
		/// earlier.
		/// </summary>
		public void RemoveFromProduction(int index = 0, int? amount = null)
		{
			if (!Sync.IsServer)
			{
				this.RaiseEvent<MyCraftingComponentQueued, int, int?>((MyCraftingComponentQueued x) => x.RemoveFromProduction_Server, index, amount);
				return;
			}
			// The internal call turns a null amount into the entry's total before the broadcast,
			// so clients receive a concrete count rather than "all".
			if (!RemoveFromProduction_Internal(index, ref amount))
			{
				return;
			}
			this.RaiseEvent<MyCraftingComponentQueued, int, int>((MyCraftingComponentQueued x) => x.RemoveFromProduction_Notify, index, amount ?? 0);
			TryPopQueue();
		}

		private bool RemoveFromProduction_Internal(int index, ref int? amount)
		{
			// An out-of-range index is ignored and nothing is broadcast.
			if (index < 0 || index >= m_productionQueue.Count)
			{
				return false;
			}
			if (!amount.HasValue)
			{
				amount = m_productionQueue[index].Amount;
			}
			m_productionQueue[index].RemoveAmount(amount.Value);
			if (m_productionQueue[index].Amount <= 0)
			{
				m_productionQueue.RemoveAt(index);
			}
			if (this.ProductionQueueChanged != null)
			{
				this.ProductionQueueChanged(this);
			}
			return true;
		}

		/// <summary>
		/// After the base cancel, the next queued unit is tried at once.
		/// </summary>
		public override void CancelCurrentCraft()
		{
			base.CancelCurrentCraft();
			TryPopQueue();
		}

		/// <summary>
		/// Chains crafts: each finished unit immediately tries to start the next one.
		/// </summary>
		protected override void FinishCraft_Server()
		{
			base.FinishCraft_Server();
			TryPopQueue();
		}

		[Event(null, 462)]
		[Reliable]
		[Server]
		[Broadcast]
		private void InsufficientResources_Notify()
		{
			if (this.OnInsufficientResources != null)
			{
				this.OnInsufficientResources();
			}
		}

		[Event(null, 473)]
		[Reliable]
		[Server]
		private void AddToProduction_Server(SerializableDefinitionId id, long crafterId, int amount)
		{
			// The sender is checked before any lookup; a rejected sender fails validation and the
			// queue is not changed.
			if (!Medieval.Entities.Inventory.MyGroundInventory.IsSenderAllowed(Entity))
			{
				MyEventContext.ValidationFailed();
				return;
			}
			MyCraftingRecipeDefinition myCraftingRecipeDefinition = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(id);
			// Zero or negative amounts, unknown recipe ids, and recipes this component cannot
			// craft are ignored here.
			if (amount > 0 && myCraftingRecipeDefinition != null && CanCraft(myCraftingRecipeDefinition))
			{
				AddToProduction(myCraftingRecipeDefinition, crafterId, amount);
			}
		}

		[Event(null, 486)]
		[Reliable]
		[Server]
		private void RemoveFromProduction_Server(int index = 0, int? amount = null)
		{
			if (!Medieval.Entities.Inventory.MyGroundInventory.IsSenderAllowed(Entity))
			{
				MyEventContext.ValidationFailed();
				return;
			}
			RemoveFromProduction(index, amount);
		}

		[Event(null, 492)]
		[Reliable]
		[Broadcast]
		private void RemoveFromProduction_Notify(int index = 0, int amountToRemove = 0)
		{
			int? amount = amountToRemove;
			RemoveFromProduction_Internal(index, ref amount);
		}

		/// <summary>
		/// Accepts any recipe while the queue holds fewer entries than the definition's size. When
		/// the queue is full, only the recipe of the last entry is accepted, since it merges into
		/// that slot. For example, with size 4 and a last entry of X, X is accepted and Y is
		/// rejected.
		/// </summary>
		public bool CanQueue(MyCraftingRecipeDefinition recipe)
		{
			if (m_productionQueue.Count < Definition.ProductionQueueSize)
			{
				return true;
			}
			if (m_productionQueue[m_productionQueue.Count - 1].Recipe == recipe)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Several inventory changes at the same elapsed game time schedule only one TryPopQueue,
		/// deferred to the update system rather than run inside the inventory callback.
		/// </summary>
		protected override void OnInventoryContentsChanged(MyInventoryBase inventory)
		{
			if (m_inventoryChangedTime < MySession.Static.ElapsedGameTime.Ticks)
			{
				m_inventoryChangedTime = MySession.Static.ElapsedGameTime.Ticks;
				MyUpdateComponent.Static.Schedule(delegate
				{
					TryPopQueue();
				}, 0L);
			}
		}

		/// <summary>
		/// Ignored on clients, and when the component is idle with an empty queue. Power is
		/// rechecked, providers are started if crafting is wanted, and the queue is tried only when
		/// nothing is crafting and power is available.
		/// </summary>
		protected override void Power_OnPowerStateChanged(IMyPowerProvider provider, bool state)
		{
			if (Sync.IsServer && (IsCrafting || ProductionQueue.Count != 0))
			{
				CheckPower();
				if (WantsToCraft)
				{
					TryStartPowerProviders();
				}
				if (!IsCrafting && IsPowered)
				{
					TryPopQueue();
				}
			}
		}
	}
}
