/*
 * Schedules crafting jobs for a crafting component on the same entity. A request is checked
 * against the recipes gathered from the entity's other recipe providers and against the
 * requester's research. Its prerequisites are then moved into the crafting component's input
 * inventory, and the job either starts at once or is added to the end of a queue. On the server,
 * crafting start and completion events, and in automatic mode input inventory changes, call
 * SetNextAvailableRecipe, which starts the queue head or a recipe whose items are already present.
 * Clients send schedule and unschedule requests to the server as network events and keep a mirror
 * queue updated from the broadcast replies. The queue and the items it holds are saved and
 * restored through the object builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Crafting;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.ObjectBuilders;
using Medieval.Entities.Components.Crafting.Recipes;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Multiplayer;
using VRage.Session;

namespace Medieval.Entities.Components.Crafting
{
	/// <summary>
	/// The scheduler is itself an IRecipeProvider that passes on the recipes of the providers it
	/// collects. Other schedulers are always left out of that list, so schedulers never list one
	/// another.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_CraftingScheduler))]
	[MyDependency(typeof(MyCraftingComponent))]
	[ReplicatedComponent]
	public class MyCraftingScheduler : MyMultiComponent, IRecipeProvider
	{
		/// <summary>
		/// A scheduled recipe, the inventory items already moved into the input inventory for it,
		/// and the author who is credited. On clients, entries added from server replies have null
		/// Items.
		/// </summary>
		public class QueueItem
		{
			public MyCraftingRecipeDefinition Recipe;
			public List<MyInventoryItem> Items = new List<MyInventoryItem>();
			public CraftingAuthor? Author;

			public static implicit operator MyCraftingRecipeDefinition(QueueItem item)
			{
				return item.Recipe;
			}
			
			/// <summary>
			/// Lets a bare recipe stand where a QueueItem is expected, as in
			/// SetNextAvailableRecipe. The result has an empty Items list and a null Author.
			/// </summary>
			public static implicit operator QueueItem(MyCraftingRecipeDefinition recipe)
			{
				return new QueueItem { Recipe = recipe };
			}
		}

		/// <summary>
		/// Called once per request with its outcome. For client requests it is called later, when
		/// the server's reply arrives.
		/// </summary>
		public delegate void ScheduleCraftCallback(MyCraftingScheduler scheduler, ScheduleCraftResponses response);

		public enum ScheduleCraftResponses
		{
			/// <summary>
			/// Reported when crafting started at once instead of being queued.
			/// </summary>
			None,
			
			RecipeUnavailable,
			RecipeLocked,
			QueueFull,
			PrerequisitesUnavailable,
			
			RecipeQueued
		}

		public MyCraftingComponent CraftingComponent { get; private set; }

		public IEnumerable<MyCraftingRecipeDefinition> ScheduledCrafts => m_craftingQueue.Select(x => x.Recipe);

		public IReadOnlyList<IRecipeProvider> RecipeProviders => m_recipeProviders;
		public bool ManuallyActivated => m_definition.RecipeSelection == MyCraftingSchedulerDefinition.RecipeSelectionOptions.Manual;

		private MyCraftingSchedulerDefinition m_definition;
		private List<QueueItem> m_craftingQueue = new List<QueueItem>();
		/// <summary>
		/// Client-side request id source; it wraps at the uint maximum.
		/// </summary>
		private uint m_requestCounter;
		/// <summary>
		/// An entry is stored only when the caller passed a callback, and it is removed when the
		/// server's reply for that id arrives.
		/// </summary>
		private Dictionary<uint, Tuple<MyCraftingRecipeDefinition, ScheduleCraftCallback>> m_pendingRequests = new Dictionary<uint, Tuple<MyCraftingRecipeDefinition, ScheduleCraftCallback>>();

		private List<IRecipeProvider> m_recipeProviders = new List<IRecipeProvider>();

		public int QueueCount => m_craftingQueue.Count;
		public IReadOnlyList<QueueItem> CraftingQueue => m_craftingQueue;

		/// <summary>
		/// TryScheduleCraft compares this limit with the queue count plus the crafting component's
		/// NumberOfItems, not with the queue count alone.
		/// </summary>
		public uint MaxQueueSize => m_definition.QueueSize;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = definition as MyCraftingSchedulerDefinition;
		}

		public override void OnAddedToContainer()
		{
			base.OnAddedToContainer();
			// The crafting component is chosen by the subtype named in the definition, because a
			// container can hold several.
			CraftingComponent = Container.Get<MyCraftingComponent>(m_definition.CraftingComponent.SubtypeId);
			if (CraftingComponent != null)
			{
				// Only the server subscribes, so only the server advances crafting; clients just
				// mirror the queue.
				if (Sync.IsServer)
				{
					CraftingComponent.OnCraftingStarted += HandleCraftingStarted;
					CraftingComponent.OnCraftingCompleted += HandleCraftingCompleted;

					if (m_definition.RecipeSelection == MyCraftingSchedulerDefinition.RecipeSelectionOptions.Automatic &&
					    CraftingComponent.InputInventory != null)
					{
						CraftingComponent.InputInventory.ContentsChanged += HandleInputInventoryChanged;
					}
				}
			}
			else
			{
				MyLog.Default.Error($"Specified crafting component {m_definition.CraftingComponent} not found for crafting scheduler {m_definition.Id}!");
			}

			// With no providers named in the definition, every IRecipeProvider in the container is
			// used except schedulers; otherwise only the named multi-components that are providers
			// are used.
			m_recipeProviders.Clear();
			if (m_definition.RecipeProviders.Count == 0)
			{
				IEnumerable<IRecipeProvider> recipeProviders = Container.GetComponents<IRecipeProvider>();
				if (recipeProviders != null)
				{
					foreach (IRecipeProvider recipeProvider in recipeProviders)
					{
						if (recipeProvider is MyCraftingScheduler)
						{
							continue;
						}

						m_recipeProviders.Add(recipeProvider);
					}
				}
			}
			else
			{
				foreach (var def in m_definition.RecipeProviders)
				{
					IRecipeProvider provider = Container.Get<MyMultiComponent>(def.SubtypeId) as IRecipeProvider;
					if (provider != null && !(provider is MyCraftingScheduler))
					{
						m_recipeProviders.Add(provider);
					}
				}
			}

			foreach (IRecipeProvider provider in m_recipeProviders)
			{
				provider.OnRecipesChanged += OnProvidedRecipesChanged;
			}

			if (m_recipeProviders.Count == 0)
			{
				MyLog.Default.Error($"No recipe providers specified for block: {m_definition.Id}");
			}

			// Prerequisite and output ids from all providers are gathered so the crafting
			// component can constrain its inventories; the pooled sets are returned once
			// CreateConstraints is done.
			if (m_definition.ConstrainInventories)
			{
				HashSet<MyDefinitionId> prereqSet = PoolManager.Get<HashSet<MyDefinitionId>>();
				HashSet<MyDefinitionId> outputSet = PoolManager.Get<HashSet<MyDefinitionId>>();

				CollectRecipesForConstraint(prereqSet, outputSet);

				CraftingComponent?.CreateConstraints(prereqSet, outputSet);

				PoolManager.Return(ref prereqSet);
				PoolManager.Return(ref outputSet);
			}
		}

		/// <summary>
		/// Undoes the subscriptions made in OnAddedToContainer. The inventory handler is removed
		/// whatever the selection mode, since removing a handler that was never added leaves a C#
		/// event unchanged.
		/// </summary>
		public override void OnBeforeRemovedFromContainer()
		{
			if (CraftingComponent != null)
			{
				CraftingComponent.OnCraftingStarted -= HandleCraftingStarted;
				CraftingComponent.OnCraftingCompleted -= HandleCraftingCompleted;

				if (CraftingComponent.InputInventory != null)
				{
					CraftingComponent.InputInventory.ContentsChanged -= HandleInputInventoryChanged;
				}

				CraftingComponent = null;
			}

			foreach (IRecipeProvider provider in m_recipeProviders)
			{
				provider.OnRecipesChanged -= OnProvidedRecipesChanged;
			}
			m_recipeProviders.Clear();

			base.OnBeforeRemovedFromContainer();
		}

		public override bool IsSerialized => true;

		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			MyObjectBuilder_CraftingScheduler ob = builder as MyObjectBuilder_CraftingScheduler;
			// Loaded items are appended to whatever the queue already holds; an empty or missing
			// queue leaves it unchanged.
			if (ob.Queue == null || ob.Queue.Length == 0)
				return;

			foreach (MyObjectBuilder_CraftingScheduler.QueueItem item in ob.Queue)
			{
				QueueItem qItem = new QueueItem();

				qItem.Recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(item.RecipeId);
				qItem.Author = item.Author;
				foreach (var obItem in item.Items)
				{
					// Each held item is rebuilt from its definition id and amount, then its
					// remaining state is restored from the builder.
					MyInventoryItem newItem = MyInventoryItem.Create(obItem.GetId(), obItem.Amount);
					newItem.Deserialize(obItem);
					qItem.Items.Add(newItem);
				}

				m_craftingQueue.Add(qItem);
			}
		}

		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_EntityComponent builder = base.Serialize(copy);
			MyObjectBuilder_CraftingScheduler ob = builder as MyObjectBuilder_CraftingScheduler;

			// Queue is written only when non-empty, which Deserialize reads back as an empty
			// queue.
			if (m_craftingQueue.Count > 0)
			{
				ob.Queue = new MyObjectBuilder_CraftingScheduler.QueueItem[m_craftingQueue.Count];

				int i = 0;
				foreach (QueueItem item in m_craftingQueue)
				{
					MyObjectBuilder_CraftingScheduler.QueueItem obItem = new MyObjectBuilder_CraftingScheduler.QueueItem();
					obItem.RecipeId = item.Recipe.Id;
					obItem.Author = item.Author;
					foreach (MyInventoryItem invItem in item.Items)
					{
						obItem.Items.Add(invItem.Serialize());
					}

					ob.Queue[i++] = obItem;
				}
			}

			return builder;
		}

		/// <summary>
		/// Does nothing while a recipe is active. The inventory handler is detached while a recipe
		/// is started, so item moves made during the start do not re-enter this method through
		/// ContentsChanged, and it is reattached at the end only in automatic mode.
		/// </summary>
		private void SetNextAvailableRecipe()
		{
			if (CraftingComponent.ActiveRecipe != null)
			{
				return;
			}

			if (CraftingComponent.InputInventory != null)
			{
				CraftingComponent.InputInventory.ContentsChanged -= HandleInputInventoryChanged;
			}

			QueueItem qItem = null;
			if (m_craftingQueue.Count != 0)
			{
				// The queue head takes priority. It leaves the queue when HandleCraftingStarted
				// sees its recipe start.
				qItem = m_craftingQueue[0];
			}

			if (qItem == null && m_definition.RecipeSelection == MyCraftingSchedulerDefinition.RecipeSelectionOptions.Automatic)
			{
				// The loop does not break, so the last matching recipe wins. If providers yield A
				// then B and both have their items present, B is started.
				foreach (MyCraftingRecipeDefinition recipe in Recipes)
				{
					if (CraftingComponent.HasItems(recipe))
					{
						qItem = recipe;
					}
				}
			}

			if (qItem != null)
			{
				CraftingComponent?.StartCrafting(qItem, qItem.Author, qItem.Items);
			}

			if (m_definition.RecipeSelection == MyCraftingSchedulerDefinition.RecipeSelectionOptions.Automatic && CraftingComponent.InputInventory != null)
			{
				CraftingComponent.InputInventory.ContentsChanged += HandleInputInventoryChanged;
			}
		}

		public void TryScheduleCraft(MyEntity requester, MyCraftingRecipeDefinition recipe, ScheduleCraftCallback callback)
		{
			if (recipe == null)
			{
				if (callback != null)
				{
					callback(this, ScheduleCraftResponses.RecipeUnavailable);
				}

				return;
			}

			// A client records the callback under a new id and asks the server. The outcome
			// arrives through TryScheduleCraft_Client.
			if (!Sync.IsServer)
			{
				uint requestId = m_requestCounter++;
				if (callback != null)
				{
					m_pendingRequests[requestId] = new Tuple<MyCraftingRecipeDefinition, ScheduleCraftCallback>(recipe, callback);
				}
				this.RaiseEvent(x => x.TryScheduleCraft_Server, requester.EntityId, requestId, (SerializableDefinitionId)recipe.Id);
				return;
			}

			bool isAvailableRecipe = false;
			foreach (var availableRecipe in Recipes)
			{
				if (availableRecipe == recipe)
				{
					isAvailableRecipe = true;
					break;
				}
			}

			if (!isAvailableRecipe)
			{
				if (callback != null)
				{
					callback(this, ScheduleCraftResponses.RecipeUnavailable);
				}

				return;
			}

			// The requester's research component decides whether the recipe is unlocked for them.
			if (!requester.Get<MyResearchComponent>().CanUse(recipe.Id))
			{
				if (callback != null)
				{
					callback(this, ScheduleCraftResponses.RecipeLocked);
				}

				return;
			}

			// Credit goes to the requester's identity when one exists, otherwise to the entity's
			// own id.
			CraftingAuthor? author = null;
			if (requester != null)
			{
				var oldIdentity = Sandbox.Game.Players.MyIdentities.Static.GetIdentityFromEntity(requester);
				if (oldIdentity != null)
					author = oldIdentity;
				else
					author = requester.Id;
			}

			if (CraftingComponent.ActiveRecipe != null)
			{
				// Example: with QueueSize 5, three queued entries and NumberOfItems 2, the sum is
				// 5, which is not below 5, so the answer is QueueFull.
				if (m_craftingQueue.Count + CraftingComponent.NumberOfItems >= m_definition.QueueSize)
				{
					if (callback != null)
					{
						callback(this, ScheduleCraftResponses.QueueFull);
					}

					return;
				}

				QueueItem newInput = new QueueItem
				{ 
					Recipe = recipe,
					Author = author,
				};

				// MoveItemsToInput fills newInput.Items with the moved items. The entry is queued
				// only when that move succeeds.
				if (CraftingComponent.MoveItemsToInput(requester, recipe, newInput.Items))
				{
					m_craftingQueue.Add(newInput);
					OnCraftingQueueChanged?.Invoke();

					if (callback != null)
					{
						callback(this, ScheduleCraftResponses.RecipeQueued);
					}
				}
				else if (callback != null)
				{
					callback(this, ScheduleCraftResponses.PrerequisitesUnavailable);
				}
			}
			else
			{
				// When the crafter is idle, the items go into a pooled list and crafting starts at
				// once, so nothing is queued and the reply is None.
				List<MyInventoryItem> Prereqs = PoolManager.Get<List<MyInventoryItem>>();

				if (!CraftingComponent.MoveItemsToInput(requester, recipe, Prereqs))
				{
					if (callback != null)
					{
						callback(this, ScheduleCraftResponses.PrerequisitesUnavailable);
					}
					return;
				}

				CraftingComponent.StartCrafting(recipe, author, Prereqs);

				if (callback != null)
				{
					callback(this, ScheduleCraftResponses.None);
				}

				PoolManager.Return(ref Prereqs);
			}
		}

		/// <summary>
		/// The request is accepted only if the sender currently controls the named requester
		/// entity; otherwise it is dropped with no reply.
		/// </summary>
		[Event, Reliable, Server]
		void TryScheduleCraft_Server(long requesterEntityId, uint requestId, SerializableDefinitionId recipeId)
		{
			Sandbox.Game.Players.MyPlayer.PlayerId playerId = new Sandbox.Game.Players.MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
			Sandbox.Game.Players.MyPlayer player = Sandbox.Game.Players.MyPlayers.Static?.GetPlayer(playerId);
			MyEntity controlledEntity = player?.ControlledEntity;
			if (controlledEntity == null || controlledEntity.EntityId != requesterEntityId)
			{
				return;
			}

			// Access to this entity is checked for the sender, and a refusal marks the event as
			// failed validation.
			if (!Medieval.Entities.Inventory.MyGroundInventory.IsSenderAllowed(Entity))
			{
				MyEventContext.ValidationFailed();
				return;
			}

			MyEntity requester;
			if (!MySession.Static.Scene.TryGetEntity(requesterEntityId, out requester))
			{
				return;
			}

			MyCraftingRecipeDefinition recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(recipeId);
			if (recipe == null)
			{
				this.RaiseEvent(x => x.TryScheduleCraft_Client, requestId, ScheduleCraftResponses.RecipeUnavailable, MyEventContext.Current.Sender);
				return;
			}

			// On the server, TryScheduleCraft calls the callback before it returns, so
			// MyEventContext.Current still refers to this request and the reply goes only to its
			// sender.
			TryScheduleCraft(requester, recipe, (scheduler, response) =>
				{
					this.RaiseEvent(x => x.TryScheduleCraft_Client, requestId, response, MyEventContext.Current.Sender);
				});
		}

		/// <summary>
		/// Replies with unknown ids are ignored. A queued reply adds a mirror entry without items
		/// before the stored callback runs.
		/// </summary>
		[Event, Reliable, Broadcast]
		void TryScheduleCraft_Client(uint requestId, ScheduleCraftResponses response)
		{
			Tuple<MyCraftingRecipeDefinition, ScheduleCraftCallback> result;
			if (!m_pendingRequests.TryGetValue(requestId, out result))
			{
				return;
			}

			if (response == ScheduleCraftResponses.RecipeQueued)
			{
				m_craftingQueue.Add(new QueueItem { Recipe = result.Item1, Items = null });
				OnCraftingQueueChanged?.Invoke();
			}

			m_pendingRequests.Remove(requestId);
			result.Item2(this, response);
		}

		/// <summary>
		/// On the server the whole unschedule stops, with nothing changed, unless the requester's
		/// inventory can accept every held item. The check runs before any item moves, so items are
		/// never partly returned.
		/// </summary>
		public void Unschedule(MyEntity requester, int index)
		{
			if (!Sync.IsServer)
			{
				this.RaiseEvent(x => x.Unschedule_Server, index);
				return;
			}

			if (index < 0 || index >= m_craftingQueue.Count)
			{
				return;
			}

			QueueItem queueItem = m_craftingQueue[index];
			if (queueItem.Items != null)
			{
				MyInventoryBase destinationInventory = requester?.GetInventory();
				if (destinationInventory != null)
				{
					foreach (MyInventoryItem item in queueItem.Items)
					{
						if (!destinationInventory.CanAddItems(item.DefinitionId, item.Amount))
						{
							return;
						}
					}

					foreach (MyInventoryItem item in queueItem.Items)
					{
						destinationInventory.Add((MyInventoryItem) item);
						CraftingComponent.InputInventory.Remove((MyInventoryItem) item);
					}
				}
			}

			m_craftingQueue.RemoveAt(index);
			OnCraftingQueueChanged?.Invoke();

			// Clients remove the same index from their mirror queue.
			this.RaiseEvent(x => x.Unschedule_Client, index);
		}

		[Event, Reliable, Server]
		void Unschedule_Server(int index)
		{
			Sandbox.Game.Players.MyPlayer.PlayerId playerId = new Sandbox.Game.Players.MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
			Sandbox.Game.Players.MyPlayer player = Sandbox.Game.Players.MyPlayers.Static?.GetPlayer(playerId);
			if (!Medieval.Entities.Inventory.MyGroundInventory.IsSenderAllowed(Entity))
			{
				MyEventContext.ValidationFailed();
				return;
			}

			// With no controlled entity, the entry is still removed and its items stay in the
			// input inventory.
			Unschedule(player?.ControlledEntity, index);
		}

		[Event, Reliable, Broadcast]
		void Unschedule_Client(int index)
		{
			// The bounds check keeps a mirror queue that is out of step from throwing, and
			// listeners are notified either way.
			if (index >= 0 && index < m_craftingQueue.Count)
			{
				m_craftingQueue.RemoveAt(index);
			}
			OnCraftingQueueChanged?.Invoke();
		}

		/// <summary>
		/// Indexes run across providers in list order. With providers of 3 and 4 recipes, index 4
		/// gives the second provider's second recipe.
		/// </summary>
		public MyCraftingRecipeDefinition GetRecipeAtIndex(int index)
		{
			if (index < 0 || index >= NumberOfRecipes)
			{
				return null;
			}

			int currIndex = 0;
			foreach (MyCraftingRecipeDefinition recipe in Recipes)
			{
				if (currIndex == index)
				{
					return recipe;
				}

				currIndex++;
			}

			return null;
		}

		private void OnProvidedRecipesChanged(IRecipeProvider obj)
		{
			// In automatic mode, a change in provided recipes may make a recipe startable, so it
			// tries to start one.
			if (m_definition.RecipeSelection == MyCraftingSchedulerDefinition.RecipeSelectionOptions.Automatic)
			{
				SetNextAvailableRecipe();
			}
			OnRecipesChanged?.Invoke(this);
		}

		private void HandleCraftingStarted(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe)
		{
			// The head is removed only if the recipe that started matches it. Clients are then
			// told to drop index 0.
			if (m_craftingQueue.Count > 0 && m_craftingQueue[0].Recipe == recipe)
			{
				m_craftingQueue.RemoveAt(0);
				OnCraftingQueueChanged?.Invoke();

				this.RaiseEvent(x => x.Unschedule_Client, 0);
			}
		}

		private void HandleCraftingCompleted(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe, CraftingAuthor? author, bool completed)
		{
			// The completed flag is ignored, so an ended job is followed by the next one either
			// way.
			SetNextAvailableRecipe();
		}

		private void HandleInputInventoryChanged(MyInventoryBase obj)
		{
			SetNextAvailableRecipe();
		}

		#region IRecipeProvider
		public event Action OnCraftingQueueChanged;

		public int NumberOfRecipes
		{
			get
			{
				// Sums the providers' counts, which GetRecipeAtIndex uses as its upper bound.
				int count = 0;
				foreach (IRecipeProvider provider in m_recipeProviders)
				{
					count += provider.NumberOfRecipes;
				}
				return count;
			}
		}

		public IEnumerable<MyCraftingRecipeDefinition> Recipes
		{
			get
			{
				// Yields lazily in provider order; a recipe offered by two providers appears
				// twice.
				foreach (IRecipeProvider provider in m_recipeProviders)
				{
					foreach (MyCraftingRecipeDefinition recipe in provider.Recipes)
					{
						yield return recipe;
					}
				}
			}
		}

		public IEnumerable<MyInventoryBase> AdditionalInventories
		{
			get
			{
				foreach (IRecipeProvider provider in m_recipeProviders)
				{
					foreach (MyInventoryBase inventory in provider.AdditionalInventories)
					{
						yield return inventory;
					}
				}
			}
		}

		public event Action<IRecipeProvider> OnRecipesChanged;
		#endregion

		public void CollectRecipesForConstraint(HashSet<MyDefinitionId> prereqSet, HashSet<MyDefinitionId> outputSet)
		{
			// Each provider adds to the same two sets, so the result is the union across all
			// providers.
			foreach(IRecipeProvider provider in m_recipeProviders)
				provider.CollectRecipesForConstraint(prereqSet, outputSet);
		}
	}
}
