/*
 * Presents the inventories of nearby entities as one combined inventory.
 * RefreshExternalInventories collects the inventory components of entities inside a sphere around
 * the owner and can drop those hidden behind large grids. It then reconciles them into
 * m_inventories, hooking the ContentsChanged event of each added inventory and unhooking it from
 * each dropped one. A refresh runs when the owner moves more than one unit, and through
 * CheckUpdate when content is read and ten or more gameplay frames have passed. Reads sum or
 * concatenate across the neighbors, and adds and removals go to the first neighbor that accepts
 * them.
 */
using Medieval.Definitions.Inventory;
using Medieval.ObjectBuilders.Inventory;
using Sandbox;
using Sandbox.Engine.Physics;
using Sandbox.Engine.Utils;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using System.Collections.Generic;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Utils;
using VRageMath;
using static Sandbox.Engine.Physics.MyPhysicsSandbox;

namespace Medieval.Entities.Inventory
{
    [MyComponent(typeof(MyObjectBuilder_AreaInventory))]
	[MyDependency(typeof(Sandbox.Game.MyInventory))]
	public class MyAreaInventory : MyInventoryBase
	{
        private MyAreaInventoryDefinition m_definition;

		private List<MyInventoryBase> m_inventories = new List<MyInventoryBase>();
		private List<MyInventoryBase> m_tempInventories = new List<MyInventoryBase>();
		/// <summary>
		/// The radius is 12 until Init replaces it with the definition's radius, and each refresh
		/// moves the center to the owner.
		/// </summary>
		BoundingSphereD m_sphere = new BoundingSphereD(Vector3D.Zero, 12);

		public List<MyInventoryBase> Inventories => m_inventories;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
            m_definition = definition as MyAreaInventoryDefinition;

			// The server's sphere is 0.01 larger than a client's, so a definition radius of 5
			// gives 5.01 on the server and 5 on a client.
			float range = m_definition.Radius + (Sync.IsServer ? 0.01f : 0f);
			m_sphere = new BoundingSphereD(Vector3D.Zero, range);
		}

		/// <summary>
		/// The neighbor list is rebuilt by refreshes rather than saved.
		/// </summary>
		public override bool IsSerialized => false;

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			Entity.PositionComp.OnPositionChanged += PositionComp_OnPositionChanged;
		}

		public override void OnRemovedFromScene()
		{
			base.OnRemovedFromScene();
			Entity.PositionComp.OnPositionChanged -= PositionComp_OnPositionChanged;
		}

		/// <summary>
		/// Holds the position at the last move-triggered refresh and starts at the origin, so the
		/// first change more than one unit away from it refreshes.
		/// </summary>
		Vector3D m_previousPosition = Vector3D.Zero;
		private void PositionComp_OnPositionChanged(MyPositionComponentBase obj)
		{
			var position = obj.GetPosition();
			// A squared distance over 1 means the owner moved more than one unit, and smaller
			// moves are left to the periodic refresh in CheckUpdate.
			if ((m_previousPosition - position).LengthSquared() > 1)
			{
				RefreshExternalInventories();
				m_previousPosition = position;
			}
		}

		public void RefreshExternalInventories()
		{
			if (Entity == null || Entity.PositionComp == null)
				return;

			m_sphere.Center = Entity.GetPosition();
			m_tempInventories.Clear();

			List<MyEntity> entities = MyEntities.GetEntitiesInSphere(ref m_sphere);
			foreach(MyEntity entity in entities)
			{
				if (entity == Entity)
					continue;
				// Characters are excluded, so their own inventories never join the area.
				if (entity.Definition != null && entity.Definition.Tags.Contains(MyCharacterExtensions.CharacterTag))
					continue;

				foreach(MyInventoryBase inventory in entity.Components.GetComponents<MyInventoryBase>())
				{
					// Only MyInventory components can opt out, and other MyInventoryBase types are
					// always collected.
					if (inventory is MyInventory myinv && !myinv.SupportsAreaInventory)
						continue;

					m_tempInventories.Add(inventory);
				}
			}
			entities.Clear();

			if (MyFakes.ENABLE_INVENTORY_SIGHT_CHECK)
			{
				RemoveInventoriesWithSightCheck(m_tempInventories);
			}

			// The first pass drops each current inventory that is no longer found and unhooks it.
			// The i-- keeps the index on the element that slid into the removed slot.
			for(int i = 0; i < m_inventories.Count; i++)
			{
				bool contains = false;
				for(int j = 0; j < m_tempInventories.Count; j++)
				{
					if (m_inventories[i] == m_tempInventories[j])
					{
						contains = true;
						break;
					}
				}

				if (!contains)
				{
					MyInventoryBase inventory = m_inventories[i];
					if (inventory != null)
					{
						inventory.ContentsChanged -= inventory_ContentsChanged;
					}

					m_inventories.RemoveAt(i--);
				}
			}

			// The second pass appends and hooks each newly found inventory, so the surviving
			// inventories keep their order and new ones go at the end.
			for (int i = 0; i < m_tempInventories.Count; i++)
			{
				bool contains = false;
				for (int j = 0; j < m_inventories.Count; j++)
				{
					if (m_tempInventories[i] == m_inventories[j])
					{
						contains = true;
						break;
					}
				}

				if (!contains)
				{
					MyInventoryBase inventory = m_tempInventories[i];
					if (inventory != null)
					{
						inventory.ContentsChanged += inventory_ContentsChanged;
					}

					m_inventories.Add(inventory);
				}
			}

			m_tempInventories.Clear();
		}

		/// <summary>
		/// Marks the cached items for rebuild and forwards the event, so listeners on the area
		/// inventory hear about a change in any neighbor.
		/// </summary>
		private void inventory_ContentsChanged(MyInventoryBase obj)
		{
			m_itemsDirty = true;
			RaiseContentsChanged();
		}

		static List<HitInfo> m_tmpHits = new List<HitInfo>();
		/// <summary>
		/// Removes candidates in place when a large grid blocks the ray from the owner's
		/// world-space bounding box center to the candidate entity's position.
		/// </summary>
		private void RemoveInventoriesWithSightCheck(List<MyInventoryBase> inventories)
		{
			if (inventories.Count == 0)
				return;

			BoundingBox localAABB = Entity.PositionComp.LocalAABB;
			Vector3D localCenter = (Vector3D)localAABB.Center;
			MatrixD worldMatrix = Entity.PositionComp.WorldMatrix;
			Vector3D from = Vector3D.Transform(ref localCenter, ref worldMatrix);

			List<MyBlock> blocksInSphere;
			PoolManager.Get(out blocksInSphere);
			List<HitInfo> hits;
			PoolManager.Get(out hits);

			// Walking backwards lets RemoveAt drop the current candidate without shifting the
			// candidates still to be checked.
			for (int i = inventories.Count - 1; i >= 0; i--)
			{
				MyInventoryBase to = inventories[i];
				Vector3D inventoryPosition = to.Entity.GetPosition();

				MyPhysicsSandbox.CastRay(from, inventoryPosition, hits, VRage.Physics.MyPhysics.CollisionLayers.DefaultCollisionLayer);
				foreach (HitInfo hit in hits)
				{
					MyEntity hitEntity = hit.HkHitInfo.GetHitEntity();
					if (hitEntity != Entity && hitEntity != to.Entity)
					{
						MyGridDataComponent gridComponent = hitEntity?.Get<MyGridDataComponent>();
						if (gridComponent != null)
						{
							MyStringHash? sizeTag = MyDefinitionManager.Get<MyGridFamilyDefinition>(gridComponent.GridFamilyId)?.SizeTag;
							MyStringHash largeGridTag = MyGridFamilyDefinition.LargeGridTag;
							// This passes only when the grid family's size tag equals the large
							// grid tag, so small grids and grids with no known size tag never
							// block.
							if (!(sizeTag.HasValue ? sizeTag.HasValue ? sizeTag.GetValueOrDefault() != largeGridTag : false : true))
							{
								MyGridHierarchyComponent hierarchy = hitEntity?.Get<MyGridHierarchyComponent>();
								if (hierarchy != null)
								{
									blocksInSphere.Clear();
									// If a block within 0.1 of the hit point belongs to the
									// candidate, the ray struck the candidate itself, and the
									// candidate stays.
									BoundingSphereD sphere = new BoundingSphereD(hit.Position, 0.1f);
									gridComponent.GetBlocksInSphere(sphere, blocksInSphere);

									bool valid = false;
									foreach (var block in blocksInSphere)
									{
										if (hierarchy.GetBlockEntity(block.Id) == to.Entity)
										{
											valid = true;
											break;
										}
									}

									if (!valid)
									{
										inventories.RemoveAt(i);
									}
									// Only the first hit on a large grid with a hierarchy decides,
									// and later hits along the ray are not examined.
									break;
								}
							}
						}
					}
				}

				hits.Clear();
			}

			PoolManager.Return(ref hits);
			PoolManager.Return(ref blocksInSphere);
		}

		#region Overrides

		/// <summary>
		/// For example, after a refresh at frame 100, reads at frames 101 to 109 reuse the current
		/// list and a read at frame 110 refreshes it.
		/// </summary>
		private void CheckUpdate()
		{
			int frame = MySession.Static.GameplayFrameCounter;
			if (frame - m_lastUpdateFrame >= 10)
			{
				RefreshExternalInventories();
				m_lastUpdateFrame = frame;
				m_itemsDirty = true;
			}
		}

		List<MyInventoryItem> m_items = new List<MyInventoryItem>();
		bool m_itemsDirty = false;
		int m_lastUpdateFrame = -1;
		public override int MaxItemCount => int.MaxValue;
		public override MyFixedPoint CurrentMass => 0;
		public override int ItemCount => Items.Count;
		/// <summary>
		/// Concatenates every neighbor's items and rebuilds only when dirty, which happens after
		/// each CheckUpdate refresh or a neighbor's change. Otherwise it returns the same cached
		/// list.
		/// </summary>
		public override ListReader<MyInventoryItem> Items
		{
			get 
			{
				CheckUpdate();

				if (m_itemsDirty)
				{
					m_items.Clear();

					foreach (var inventory in m_inventories)
					{
						m_items.AddRange(inventory.Items);
					}
					m_itemsDirty = false;
				}
				return m_items;
			}
		}

		public override int ComputeAmountThatFits(MyDefinitionId id)
		{
			return 0;
		}

		public override int GetItemAmount(MyDefinitionId contentId)
		{
			CheckUpdate();

			int amount = 0;
			foreach (var inventory in m_inventories)
			{
                amount += inventory.GetItemAmount(contentId);
			}
			return amount;
		}

		public override int GetItemStackAmount(MyDefinitionId contentId)
		{
			CheckUpdate();

			int amount = 0;
			foreach (var inventory in m_inventories)
			{
                amount += inventory.GetItemStackAmount(contentId);
			}
			return amount;
		}
		
		/// <summary>
		/// Returns true when output is allowed and some single neighbor can take the whole amount,
		/// because amounts are never split across neighbors.
		/// </summary>
		public override bool CanAddItems(MyDefinitionId item, int amount)
		{
			if (!m_definition.AllowOutput)
				return false;

			foreach (var inventory in m_inventories)
			{
				if (inventory.CanAddItems(item, amount))
					return true;
			}
			return false;
		}

		public override bool CanRemoveItems(MyDefinitionId item, int amount)
		{
			// Sums holdings over the current list without a refresh. For 5 requested with
			// neighbors holding 2 and 4, the remainder goes 3 then -1, so the result is true.
			int remainingAmount = amount;
			foreach (var inventory in m_inventories)
			{
				remainingAmount -= inventory.GetItemAmount(item);
			}
			return remainingAmount <= 0;
		}

		public override MyInventoryItem FindItem(uint itemId)
		{
			return null;
		}

		public override MyInventoryItem FindItem(MyDefinitionId id)
		{
			return null;
		}

		/// <summary>
		/// Runs on the server only, and the item goes whole to the first neighbor that reports room
		/// and accepts it.
		/// </summary>
		public override bool Add(MyInventoryItem item, NewItemParams parameters = NewItemParams.None)
		{
			if (!Sync.IsServer || !m_definition.AllowOutput)
				return false;

			foreach (var inventory in m_inventories)
			{
				if (!inventory.CanAddItems(item.DefinitionId, item.Amount))
					continue;

				if (inventory.Add(item))
                    return true;
			}
			return false;
		}

		/// <summary>
		/// Has no server gate and removes from the first neighbor that contains the item and
		/// succeeds.
		/// </summary>
		public override bool Remove(MyInventoryItem item, int? amount = null)
		{
			foreach (var inventory in m_inventories)
			{
				if (!inventory.Contains(item))
					continue;

				if (inventory.Remove(item, amount))
					return true;
			}
			return false;
		}

		public override bool AddItems(MyDefinitionId id, int amount, NewItemParams parameters = NewItemParams.None)
		{
			if (!Sync.IsServer || !m_definition.AllowOutput)
				return false;

			foreach (var inventory in m_inventories)
			{
				if (!inventory.CanAddItems(id, amount))
					continue;

				if (inventory.AddItems(id, amount, parameters))
					return true;
			}
			return false;
		}

		public override bool RemoveItems(MyDefinitionId id, int amount)
		{
			CheckUpdate();

			int latestAmount = amount;
			foreach (var inventory in m_inventories)
			{
				// Each container gives up as much of the remaining amount as it holds. The total is
				// reduced only when that removal succeeds.
				int held = inventory.GetItemAmount(id);
				int take = held < latestAmount ? held : latestAmount;
				if (take > 0 && inventory.RemoveItems(id, take))
					latestAmount -= take;
			}
			// Returns true only when the whole amount was taken, and partial removals stay done.
			// For 5 requested with holdings of 3 and 1, four items are removed and the result is
			// false.
			return latestAmount == 0;
		}

		public override bool TransferItemsFrom(MyInventoryBase sourceInventory, MyInventoryItem item, int amount)
		{
			if (!Sync.IsServer || !m_definition.AllowOutput)
				return false;

			// The source must hold at least the amount of the item's definition. That amount is
			// then added to a neighbor through AddItems.
			if (sourceInventory == null || sourceInventory.GetItemAmount(item.DefinitionId) < amount)
				return false;

			if (!CanAddItems(item.DefinitionId, amount))
				return false;

			if (!AddItems(item.DefinitionId, amount))
				return false;

			return true;
		}

		public override void OnContentsChanged()
		{
		}

		public override void CountItems(Dictionary<MyDefinitionId, int> itemCounts)
		{
			CheckUpdate();

			// Each neighbor writes its counts into the same dictionary in turn.
			foreach (var inventory in m_inventories)
			{
				inventory.CountItems(itemCounts);
			}
		}

		#endregion
	}
}
