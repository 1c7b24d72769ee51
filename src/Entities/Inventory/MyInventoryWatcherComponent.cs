/*
 * Keeps a signpost showing which item type an inventory is locked to and how many of that item the
 * inventory holds. When added to the scene, it finds the signpost and the inventory by the
 * definition's names and falls back to the entity's defaults. It then marks the inventory
 * replicated and hooks its ContentsChanged event, and the server also schedules RefreshInventory
 * to rerun the same handler. Each change pins or releases the item type on the inventory's dynamic
 * item constraint and rewrites the signpost.
 */
using Medieval.Definitions.Inventory;
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Inventory;
using Medieval.Inventory;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory.Constraints;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.Entities.Inventory
{
	[MyComponent(typeof(MyObjectBuilder_InventoryWatcherComponent))]
	public class MyInventoryWatcherComponent : MyMultiComponent
	{
		private MySignpostComponent m_signpost;
		private MyInventory m_inventory;
		private MyInventoryWatcherComponentDefinition m_definition;

		public override string DebugName => "Inventory Watcher";

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = definition as MyInventoryWatcherComponentDefinition;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			if (Entity == null || Entity.Components == null || m_definition == null)
				return;

			m_signpost = Entity.Components.Get<MySignpostComponent>(m_definition.DisplaySignpost);
			if (m_signpost == null)
				m_signpost = Entity.Components.Get<MySignpostComponent>();

			m_inventory = Entity.Components.Get<MyInventory>(m_definition.WatchedInventory);
			if (m_inventory == null)
				m_inventory = Entity.GetInventory();

			if (m_inventory != null)
			{
				if (Sync.IsServer)
				{
					AddScheduledCallback(RefreshInventory, 16);
				}
				m_inventory.SynchronizationState = MyInventoryBase.SyncState.Replicated;
				m_inventory.ContentsChanged += OnInventoryContentsChanged;
			}
		}

        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();

			// Unhooks before the references are cleared, while the inventory is still reachable.
			if (m_inventory != null)
			{
				m_inventory.ContentsChanged -= OnInventoryContentsChanged;
			}

            m_signpost = null;
			m_inventory = null;
        }

		[Update(false)]
		private void RefreshInventory(long deltaFrames)
        {
			OnInventoryContentsChanged(m_inventory);
        }

		/// <summary>
		/// Searches composite constraints depth first and returns the first dynamic item constraint
		/// found, or null when there is none.
		/// </summary>
		private static MyDynamicItemConstraint GetDynamicConstaint(MyInventoryConstraint constraint)
		{
			if (constraint is MyDynamicItemConstraint result)
				return result;

			if (constraint is MyCompositeInventoryConstraint group)
			{
				foreach (var child in group.Constraints)
				{
					var result2 = GetDynamicConstaint(child);
					if (result2 != null)
					{
						return result2;
					}
				}
			}

			return null;
		}

		private void UpdateSignpost(MyDefinitionId? id)
		{
			// With no item type or no inventory the text is empty; otherwise it is the held
			// amount, such as "7x" for seven items.
			string text = string.Empty;
		
			if(id.HasValue && m_inventory != null)
			{
                int amount = m_inventory.GetItemAmount(id.Value);
                text = $"{amount}x";
			}

			if(m_signpost != null)
			{
				m_signpost.DisplayedItem = id;
				m_signpost.Text = text;
				if(m_definition != null && m_definition.FontStyle != null)
				{
					m_signpost.Font = m_definition.FontStyle;
				}
			}
		}

		private void OnInventoryContentsChanged(MyInventoryBase inventory)
		{
			var characterInventory = inventory as MyInventory;
			if (characterInventory == null)
				return;

			var constraint = GetDynamicConstaint(characterInventory.Constraint);
			if (constraint == null)
				return;

			// An empty inventory releases the type so any item may come next. A non-empty one with
			// no type yet locks to its first item's definition, and an existing lock is kept.
			if (characterInventory.IsEmpty)
			{
				constraint.UniqueId = null;
			}
			else if (constraint.UniqueId == null)
			{
				constraint.UniqueId = characterInventory.Items[0].DefinitionId;
			}

			UpdateSignpost(constraint.UniqueId);
		}
    }
}
