/*
 * Presents the loose items lying within a defined radius of its entity as an inventory, so
 * inventory screens and transfer code can read and take ground items like stored ones. A throttled
 * rescan (CheckUpdate, at most once per 10 gameplay frames) groups the collectibles found by
 * definition id into per-type records: single-block grids become one aggregated block item, and
 * floating objects each stay a separate item. Reads go through that cache. Removal removes or
 * closes the world entities and respawns any excess, while adding spawns the item into the world
 * near the entity on the server. Clients send transfers to the server as a reliable event, which
 * checks the sender before moving anything.
 */
using System.Collections.Generic;
using System.Linq;
using Havok;
using Medieval.Constants;
using Medieval.Definitions.Inventory;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Inventory;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Inventory;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Definitions.Inventory;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Input;
using VRage.Library;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.Profiler;
using VRage.Scene;
using VRage.Serialization;
using VRage.Voxels;
using VRageMath;

namespace Medieval.Entities.Inventory
{
	/// <summary>
	/// IsSerialized is false, so none of the contents are saved; the contents are whatever the last
	/// rescan found, and MaxItemCount and ComputeAmountThatFits set no limit beyond the item
	/// needing a known definition.
	/// </summary>
	[MyComponent( typeof( MyObjectBuilder_GroundInventory ) )]
	[MyDependency( typeof( MyInventory ) )]
	[MyDependency( typeof( MyAreaInventory ) )]
	[ReplicatedComponent( null )]
	[StaticEventOwner]
	public class MyGroundInventory : MyInventoryBase, IMyEventProxy, IMyEventOwner
	{
		/// <summary>
		/// Carries what is needed to put back the surplus when a removal takes a whole entity
		/// holding more than was asked for; RemoveEntity fills it and SpawnRemainingMaterial
		/// consumes it. A default value has a null DefId type, which block spawning treats as
		/// nothing to spawn.
		/// </summary>
		public struct SpawnRemainingData
		{
			public MyDefinitionId DefId;
			public MatrixD WorldMatrix;
			public Quaternion BlockOrientation;
			public Vector3 ColorMask;
			public long Owner;
		}

		/// <summary>
		/// Per-definition record of the world entities found by one rescan, with the amount each
		/// held; subclasses decide how those entities are listed, removed, validated and respawned.
		/// </summary>
		private abstract class ItemBaseInfo
		{
			/// <summary>
			/// Parallel to m_counts: index i pairs an entity id with the amount it held when
			/// scanned. AddAmount only appends to both lists and RemoveAmount removes the same
			/// index from both, so they stay aligned.
			/// </summary>
			protected List<long> m_entities;

			private List<int> m_counts;

			/// <summary>
			/// Running sum of m_counts, kept in step on every add and remove.
			/// </summary>
			private int m_totalAmount;

			public int Amount
			{
				get
				{
					return m_totalAmount;
				}
			}

			public MyDefinitionId DefinitionId
			{
				get;
				private set;
			}

			public abstract MyFixedPoint Mass
			{
				get;
			}

			public abstract MyFixedPoint Volume
			{
				get;
			}

			public abstract int InventoryCount
			{
				get;
			}

			public ItemBaseInfo( MyDefinitionId defId )
			{
				m_entities = new List<long>();
				m_counts = new List<int>();
				DefinitionId = defId;
			}

			public void AddAmount( long entityId, int count )
			{
				m_entities.Add( entityId );
				m_counts.Add( count );
				m_totalAmount += count;
			}

			/// <summary>
			/// Removes one whole entity and reports amount minus what it held in remainingAmount; a
			/// negative value is surplus to respawn from spawnData. Without selectedEntityId it
			/// takes the first entity holding exactly the amount, otherwise the one holding the
			/// most. For example, counts [3, 5] with amount 4 pick the 5 and leave -1. A selected
			/// id that is not in the list falls back to index 0. Returns false, with
			/// remainingAmount equal to amount and nothing removed, when the list is empty or the
			/// chosen entity fails IsValidEntity.
			/// </summary>
			public bool RemoveAmount( int amount, out int remainingAmount, out SpawnRemainingData spawnData, long? selectedEntityId = null )
			{
				remainingAmount = amount;
				long entityId = 0L;
				int index = 0;
				if ( m_counts.Count == 0 )
				{
					remainingAmount = amount;
					spawnData = default( SpawnRemainingData );
					return false;
				}
				if ( !selectedEntityId.HasValue )
				{
					for ( int i = 0; i < m_counts.Count; i++ )
					{
						if ( m_counts[ i ] > m_counts[ index ] )
						{
							index = i;
							entityId = m_entities[ i ];
						}
						if ( m_counts[ i ] == amount )
						{
							index = i;
							break;
						}
					}
				}
				else
				{
					for ( int j = 0; j < m_counts.Count; j++ )
					{
						if ( m_entities[ j ] == selectedEntityId.Value )
						{
							index = j;
							entityId = selectedEntityId.Value;
							break;
						}
					}
				}
				// The entity id is always taken from the chosen index here, whatever the loops
				// assigned.
				entityId = m_entities[ index ];
				remainingAmount = amount - m_counts[ index ];
				if ( !IsValidEntity( entityId ) )
				{
					remainingAmount = amount;
					spawnData = default( SpawnRemainingData );
					return false;
				}
				// The bookkeeping is dropped before the entity is removed, and the result of
				// RemoveEntity is not checked.
				m_totalAmount -= m_counts[ index ];
				m_counts.RemoveAtFast( index );
				m_entities.RemoveAtFast( index );
				RemoveEntity( entityId, out spawnData );
				return true;
			}

			public abstract bool SpawnRemainingMaterial( ref SpawnRemainingData spawnData, int amount );

			protected abstract bool RemoveEntity( long entityId, out SpawnRemainingData remainingData );

			protected abstract bool IsValidEntity( long entityId );

			public abstract void AddInventoryItems( List<MyInventoryItem> items );
		}

		/// <summary>
		/// Record for block items standing in the world as single-block grids; all of them are
		/// shown as one inventory item of the block item definition, so InventoryCount is 1.
		/// </summary>
		private class ComponentInfo : ItemBaseInfo
		{
			private MyDefinitionId m_blockDefId;

			private MyInventoryItemDefinition m_def;

			public override MyFixedPoint Mass
			{
				get
				{
					// Mass and volume come from the block item definition scaled by the total
					// amount, e.g. a mass of 2 with Amount 3 gives 6.
					return ( MyFixedPoint )( m_def.Mass * Amount );
				}
			}

			public override MyFixedPoint Volume
			{
				get
				{
					return ( MyFixedPoint )( m_def.Size.Volume * Amount );
				}
			}

			public override int InventoryCount
			{
				get
				{
					return 1;
				}
			}

			public ComponentInfo( MyDefinitionId id, MyDefinitionId blockDefId )
				: base( id )
			{
				m_blockDefId = blockDefId;
				m_def = MyInventoryItem.GetDefinition( blockDefId );
			}

			/// <summary>
			/// Spawns the surplus one unit at a time. The loop always runs amount down to zero, so
			/// the result is true for any non-negative amount.
			/// </summary>
			public override bool SpawnRemainingMaterial( ref SpawnRemainingData spawnData, int amount )
			{
				while ( amount > 0 )
				{
					amount--;
					SpawnInternal( ref spawnData );
				}
				return amount == 0;
			}

			/// <summary>
			/// Spawns nothing when the spawn data carries no definition, or when the id resolves to
			/// no block item definition with a matching block definition.
			/// </summary>
			private void SpawnInternal( ref SpawnRemainingData spawnData )
			{
				if ( spawnData.DefId.TypeId.IsNull )
				{
					return;
				}
				MyBlockItemDefinition myBlockItemDefinition = MyInventoryBlockItem.GetOrCreateDefinition( spawnData.DefId ) as MyBlockItemDefinition;
				if ( myBlockItemDefinition == null )
				{
					return;
				}
				if ( MyDefinitionManager.Get<VRage.Definitions.Block.MyBlockDefinition>( myBlockItemDefinition.Id ) == null )
				{
					return;
				}
				MyInventoryItem item = new MyInventoryItem();
				item.Init( spawnData.DefId, 1 );
				MyInventoryItemAdapter.SpawnEntity( item, spawnData.WorldMatrix );
			}

			public override void AddInventoryItems( List<MyInventoryItem> items )
			{
				MyInventoryBlockItem myInventoryBlockItem = new MyInventoryBlockItem();
				myInventoryBlockItem.Init( m_blockDefId, Amount );
				// The item id combines the definition hash, shifted into the upper bits, with the
				// amount (an int hashes to itself), so the id changes whenever the total changes.
				// The server event looks items up by this id.
				myInventoryBlockItem.ItemId = ( uint )( myInventoryBlockItem.DefinitionId.GetHashCode() << 16 ^ Amount.GetHashCode() );
				items.Add( myInventoryBlockItem );
			}

			/// <summary>
			/// A floating object is removed without surplus data. For a single-block grid,
			/// position, orientation and owner are captured first, and then the grid entity is
			/// closed. Returns false without removing anything when the entity is neither.
			/// </summary>
			protected override bool RemoveEntity( long entityId, out SpawnRemainingData remainingData )
			{
				MyEntity entity;
				MyEntities.TryGetEntityById( entityId, out entity );

				if ( entity is MyFloatingObject )
				{
					remainingData = default( SpawnRemainingData );
					MyFloatingObjects.Instance.RemoveFloatingObject( ( MyFloatingObject )entity );
					return true;
				}

				MyGridDataComponent myGridDataComponent = TryGetGridDataComponent( entityId );
				if ( myGridDataComponent != null )
				{
					remainingData = default( SpawnRemainingData );
					PrepareSpawnRemainingMaterial( myGridDataComponent, ref remainingData );
					myGridDataComponent.Entity.Close();
					return true;
				}

				remainingData = default( SpawnRemainingData );
				return false;
			}

			protected override bool IsValidEntity( long entityId )
			{
				return TryGetGridDataComponent( entityId ) != null || TryGetInventoryItem( entityId ) != null;
			}

			/// <summary>
			/// Takes the pose from the grid entity and the orientation from its first block. Owner
			/// is 0 when the block entity or its ownership component is missing, and the colour is
			/// reset to white.
			/// </summary>
			private void PrepareSpawnRemainingMaterial( MyGridDataComponent grid, ref SpawnRemainingData spawnData )
			{
				spawnData.WorldMatrix = grid.Entity.WorldMatrix;
				MyBlock myBlock = grid.Blocks.First();
				myBlock.Orientation.GetQuaternion( out spawnData.BlockOrientation );
				spawnData.ColorMask = Color.White;
				MyEntityOwnershipComponent myEntityOwnershipComponent = null;
				MyEntity blockEntity = ( grid.Entity.Hierarchy as MyGridHierarchyComponent ).GetBlockEntity( myBlock.Id );
				if ( blockEntity != null )
				{
					myEntityOwnershipComponent = blockEntity.Get<MyEntityOwnershipComponent>();
				}
				spawnData.Owner = ( ( myEntityOwnershipComponent == null ) ? 0 : myEntityOwnershipComponent.OwnerId );
			}

			/// <summary>
			/// Accepts only an entity whose grid data has at most one block, and whose block
			/// definition id also names a block item definition; anything else yields null.
			/// </summary>
			private static MyGridDataComponent TryGetGridDataComponent( long entityId )
			{
				MyEntity entity = null;
				if ( !MyEntities.TryGetEntityById( entityId, out entity ) )
				{
					return null;
				}
				MyGridDataComponent myGridDataComponent = entity.Get<MyGridDataComponent>();
				if ( myGridDataComponent == null )
				{
					return null;
				}
				if ( myGridDataComponent.BlockCount > 1 )
				{
					return null;
				}
				MyBlockItemDefinition myBlockItemDefinition = MyDefinitionManager.Get<MyBlockItemDefinition>( myGridDataComponent.Blocks.First().DefinitionId );
				if ( myBlockItemDefinition == null )
				{
					return null;
				}
				return myGridDataComponent;
			}

			/// <summary>
			/// Returns the item of a floating object, or null for any other or missing entity.
			/// </summary>
			private static MyInventoryItem TryGetInventoryItem( long entityId )
			{
				MyEntity entity = null;
				if ( !MyEntities.TryGetEntityById( entityId, out entity ) )
				{
					return null;
				}
				MyFloatingObject myFloatingObject = entity as MyFloatingObject;
				if ( myFloatingObject == null )
				{
					return null;
				}
				return myFloatingObject.Item;
			}
		}

		/// <summary>
		/// Record for floating objects of one definition; each object is listed as its own
		/// inventory item, so InventoryCount is the number of entities.
		/// </summary>
		private class FloatingObjInfo : ItemBaseInfo
		{
			/// <summary>
			/// Maps the uint ItemId handed out by AddInventoryItems back to the entity id, so
			/// Remove can target the exact object the caller picked.
			/// </summary>
			private Dictionary<uint, long> m_map;

			private MyInventoryItemDefinition m_definition;

			public override MyFixedPoint Mass
			{
				get
				{
					// Without an item definition, the record reports a mass and volume of 1
					// instead of scaling by amount.
					if ( m_definition == null )
					{
						return 1;
					}
					return ( MyFixedPoint )( m_definition.Mass * Amount );
				}
			}

			public override MyFixedPoint Volume
			{
				get
				{
					if ( m_definition == null )
					{
						return 1;
					}
					return ( MyFixedPoint )( m_definition.Size.Volume * Amount );
				}
			}

			public override int InventoryCount
			{
				get
				{
					return m_entities.Count;
				}
			}

			public FloatingObjInfo( MyDefinitionId id )
				: base( id )
			{
				m_definition = MyInventoryItem.GetDefinition( id );
				m_map = new Dictionary<uint, long>();
			}

			public long? GetEntityIdForUintId( uint id )
			{
				long value;
				if ( m_map.TryGetValue( id, out value ) )
				{
					return value;
				}
				return null;
			}

			/// <summary>
			/// Respawns the surplus as a single floating object at the removed object's matrix. If
			/// the definition id is a tag, the first item listed under the tag is spawned; a tag
			/// with no items returns false and nothing is spawned.
			/// </summary>
			public override bool SpawnRemainingMaterial( ref SpawnRemainingData spawnData, int amount )
			{
				MyDefinitionId myDefinitionId = DefinitionId;
				MyItemTagDefinition myItemTagDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition( myDefinitionId ) as MyItemTagDefinition;
				if ( myItemTagDefinition != null )
				{
					if ( myItemTagDefinition.Items != null && myItemTagDefinition.Items.Count > 0 )
					{
						myDefinitionId = myItemTagDefinition.Items[ 0 ].Id;
					}
					else
					{
						return false;
					}
				}
				MyFloatingObjects.Instance?.Spawn( MyInventoryItem.Create( myDefinitionId, amount ), spawnData.WorldMatrix, ( MyPhysicsComponentBase )null );
				return true;
			}

			public override void AddInventoryItems( List<MyInventoryItem> items )
			{
				// The map is rebuilt on every listing, so only ids from the latest Items read
				// resolve.
				m_map.Clear();
				foreach ( long entity in m_entities )
				{
					MyFloatingObject entityById = null;
					if ( MyEntities.TryGetEntityById( entity, out entityById ) )
					{
						MyInventoryItem item = entityById.Item;
						// The object's own item is returned with its ItemId overwritten by the
						// entity id cut to 32 bits, and the map records how to get back to the
						// full id.
						uint uintId = item.ItemId = ( uint )entityById.EntityId;
						items.Add( item );
						m_map[ uintId ] = entityById.EntityId;
					}
				}
			}

			/// <summary>
			/// Only the world matrix is recorded, which is all the floating-object respawn reads.
			/// </summary>
			protected override bool RemoveEntity( long entityId, out SpawnRemainingData remainingData )
			{
				remainingData = default( SpawnRemainingData );
				MyFloatingObject validFloatingObject = GetValidFloatingObject( entityId );
				if ( validFloatingObject == null )
				{
					return false;
				}
				remainingData.WorldMatrix = validFloatingObject.WorldMatrix;
				MyFloatingObjects.Instance.RemoveFloatingObject( validFloatingObject );
				return true;
			}

			protected override bool IsValidEntity( long entityId )
			{
				return GetValidFloatingObject( entityId ) != null;
			}

			/// <summary>
			/// An object already marked for closing counts as gone, so it is neither listed as
			/// valid nor removed again.
			/// </summary>
			private MyFloatingObject GetValidFloatingObject( long entityId )
			{
				MyFloatingObject entityById = null;
				if ( !MyEntities.TryGetEntityById( entityId, out entityById ) )
				{
					return null;
				}
				if ( entityById.MarkedForClose )
				{
					return null;
				}
				return entityById;
			}

			/// <summary>
			/// Entity of the first recorded object, or null when none is recorded or it is not a
			/// floating object.
			/// </summary>
			public MyFloatingObject GetFirstFloatingObject()
			{
				if ( m_entities.Count > 0 )
				{
					return MyEntities.GetEntityById( m_entities[ 0 ] ) as MyFloatingObject;
				}
				return null;
			}
		}

		/// <summary>
		/// Cache built by Update, keyed by definition id with the definition comparer and cleared
		/// on each rescan.
		/// </summary>
		private Dictionary<MyDefinitionId, ItemBaseInfo> m_itemInfos = new Dictionary<MyDefinitionId, ItemBaseInfo>( MyDefinitionId.Comparer );

		/// <summary>
		/// Reused backing list for Items; each read of Items clears and refills it, so a reader
		/// returned earlier sees the new contents.
		/// </summary>
		private List<MyInventoryItem> m_allItems = new List<MyInventoryItem>();

		/// <summary>
		/// Gameplay frame of the last rescan. Starting at -1 means the first rescan happens once
		/// the counter reaches 9.
		/// </summary>
		private int m_lastUpdateFrame = -1;

		private MyFixedPoint m_currentVolume;

		private MyFixedPoint m_currentMass;

		private MyGroundInventoryDefinition m_definition;

		public override bool IsSerialized => false;

		public override MyFixedPoint CurrentMass => m_currentMass;

		public override int MaxItemCount => int.MaxValue;

		/// <summary>
		/// Sums the per-record counts: one per block item type plus one per floating object.
		/// </summary>
		public override int ItemCount
		{
			get
			{
				CheckUpdate();
				int totalCount = 0;
				foreach ( KeyValuePair<MyDefinitionId, ItemBaseInfo> itemInfo in m_itemInfos )
				{
					totalCount += itemInfo.Value.InventoryCount;
				}
				return totalCount;
			}
		}

		public override ListReader<MyInventoryItem> Items
		{
			get
			{
				CheckUpdate();
				m_allItems.Clear();
				foreach ( KeyValuePair<MyDefinitionId, ItemBaseInfo> itemInfo in m_itemInfos )
				{
					// Records left at zero by removals are skipped.
					if ( itemInfo.Value.Amount > 0 )
					{
						itemInfo.Value.AddInventoryItems( m_allItems );
					}
				}
				return m_allItems;
			}
		}

		public override void Init( MyEntityComponentDefinition definition )
		{
			base.Init( definition );
			m_definition = (definition as MyGroundInventoryDefinition);
		}

		/// <summary>
		/// The ground takes any amount of anything that has an inventory item definition, and none
		/// of an unknown id.
		/// </summary>
		public override int ComputeAmountThatFits( MyDefinitionId id )
		{
			if ( MyDefinitionManager.TryGet( id, out MyInventoryItemDefinition _ ) )
			{
				return int.MaxValue;
			}
			if ( MyDefinitionManager.Get<MyInventoryItemDefinition>( id ) != null )
			{
				return int.MaxValue;
			}
			return 0;
		}

		public override int GetItemAmount( MyDefinitionId contentId )
		{
			CheckUpdate();
			m_itemInfos.TryGetValue( contentId, out ItemBaseInfo value );
			if ( value != null )
			{
				return value.Amount;
			}
			return 0;
		}

		/// <summary>
		/// Each definition is reported as a single stack, whatever its entity count.
		/// </summary>
		public override int GetItemStackAmount( MyDefinitionId contentId )
		{
			CheckUpdate();
			m_itemInfos.TryGetValue( contentId, out ItemBaseInfo value );
			if ( value != null )
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Refreshes the cache at most once per 10 gameplay frames, scanning around the world
		/// position of the centre of the entity's local bounding box. Does nothing for a missing or
		/// closing entity, so the old cache remains.
		/// </summary>
		public void CheckUpdate()
		{
			if ( base.Entity == null || base.Entity.Closed || base.Entity.MarkedForClose )
			{
				return;
			}
			int gameplayFrameCounter = MySession.Static.GameplayFrameCounter;
			if ( gameplayFrameCounter - m_lastUpdateFrame >= 10 )
			{
				m_lastUpdateFrame = gameplayFrameCounter;
				BoundingBox localAABB = base.Entity.PositionComp.LocalAABB;
				Vector3D worldPosition = Vector3D.Transform( ( Vector3D )localAABB.Center, base.Entity.PositionComp.WorldMatrix );
				Update( worldPosition );
			}
		}

		/// <summary>
		/// The first entity found for a definition decides whether its record is a block item or a
		/// floating object record; every later collectible of that definition is added to the same
		/// record. Mass and volume are then summed over all records.
		/// </summary>
		private void Update( Vector3D position )
		{
			m_itemInfos.Clear();
			List<MyItemsCollector.CollectibleInfo> collectibles = MyItemsCollector.FindCollectiblesInRadius( position, m_definition.Radius, false );
			foreach ( MyItemsCollector.CollectibleInfo item in collectibles )
			{
				if ( !m_itemInfos.TryGetValue( item.DefinitionId, out ItemBaseInfo value ) )
				{
					MyEntity entity = null;
					MyEntities.TryGetEntityById( item.EntityId, out entity );
					value = CreateItemInfo( item.DefinitionId, entity );
					m_itemInfos.Add( item.DefinitionId, value );
				}
				value.AddAmount( item.EntityId, item.Amount );
			}
			m_currentMass = 0;
			m_currentVolume = 0;
			foreach ( KeyValuePair<MyDefinitionId, ItemBaseInfo> itemInfo in m_itemInfos )
			{
				m_currentMass += itemInfo.Value.Mass;
				m_currentVolume += itemInfo.Value.Volume;
			}
			collectibles.Clear();
		}

		public override bool CanAddItems( MyDefinitionId defId, int amount )
		{
			return m_definition.AllowSpawnInWorld;
		}

		/// <summary>
		/// Checks the cached totals without triggering a rescan.
		/// </summary>
		public override bool CanRemoveItems( MyDefinitionId defId, int amount )
		{
			if ( m_itemInfos.TryGetValue( defId, out ItemBaseInfo value ) && value.Amount >= amount )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only the server spawns, and only when the definition allows it. The item is dropped into
		/// the world or a loot bag near the owning entity, and shows up here only once a later
		/// rescan finds it within the radius. Returns true once spawning is attempted.
		/// </summary>
		public override bool Add( MyInventoryItem item, NewItemParams parameters = NewItemParams.Default )
		{
			if ( !Sync.IsServer || !m_definition.AllowSpawnInWorld )
			{
				return false;
			}
			CheckUpdate();
			MyEntity entity = base.Container.Entity;
			if ( entity == null )
			{
				return false;
			}
			MyEntity droppedEntity = null;
			item.SpawnInWorldOrLootBag( entity, ref droppedEntity );
			return true;
		}

		/// <summary>
		/// For floating objects, the caller's ItemId picks the exact entity through the map from
		/// the last listing. The result is true only when amount is given and exactly that much was
		/// removed; with a null amount the item's full amount is still removed, but false is
		/// returned.
		/// </summary>
		public override bool Remove( MyInventoryItem item, int? amount )
		{
			long? selectedEntityId = null;
			MyDefinitionId definitionId = item.DefinitionId;
			int amountToRemove = amount ?? item.Amount;
			m_itemInfos.TryGetValue( definitionId, out ItemBaseInfo value );
			if ( value is FloatingObjInfo floatingObjInfo )
			{
				selectedEntityId = floatingObjInfo.GetEntityIdForUintId( item.ItemId );
			}
			int removedAmount = RemoveItemsOfTypeInternal( definitionId, amountToRemove, selectedEntityId );
			if ( removedAmount != amount.GetValueOrDefault() )
			{
				return false;
			}
			return amount.HasValue;
		}

		public override bool AddItems( MyDefinitionId id, int amount, NewItemParams parameters = NewItemParams.Default )
		{
			if ( !Sync.IsServer || !m_definition.AllowSpawnInWorld )
			{
				return false;
			}
			CheckUpdate();
			MyEntity entity = base.Container.Entity;
			if ( entity == null )
			{
				return false;
			}
			MyInventoryItem item = MyInventoryItem.Create( id, amount );
			MyEntity droppedEntity = null;
			item.SpawnInWorldOrLootBag( entity, ref droppedEntity );
			return true;
		}

		/// <summary>
		/// True only when exactly the requested amount came off, counting any surplus that was
		/// respawned.
		/// </summary>
		public override bool RemoveItems( MyDefinitionId id, int amount )
		{
			return RemoveItemsOfTypeInternal( id, amount ) == amount;
		}

		/// <summary>
		/// Takes whole entities until the amount is met or a removal fails, and returns how much
		/// was taken. When an entity holds more than remains, the excess is respawned and the loop
		/// ends. For example, amount 7 with entities holding 4 and 5 takes the 5 first (2 left),
		/// then the 4 (-2), respawns 2 and returns 7.
		/// </summary>
		private int RemoveItemsOfTypeInternal( MyDefinitionId componentDefinition, int amount, long? entityId = null )
		{
			m_itemInfos.TryGetValue( componentDefinition, out ItemBaseInfo value );
			if ( value == null )
			{
				return 0;
			}
			int leftToRemove = amount;
			// A zero amount removes nothing, rather than letting RemoveAmount take a whole entity.
			if ( leftToRemove == 0 )
			{
				return 0;
			}
			do
			{
				// A failed removal leaves leftToRemove as it was, so the loop ends with a partial
				// count.
				if ( !value.RemoveAmount( leftToRemove, out leftToRemove, out SpawnRemainingData spawnData, entityId ) )
				{
					break;
				}
				if ( leftToRemove < 0 && value.SpawnRemainingMaterial( ref spawnData, -leftToRemove ) )
				{
					leftToRemove = 0;
				}
			}
			while ( leftToRemove > 0 );
			return amount - leftToRemove;
		}

		/// <summary>
		/// Adds to any counts already in the dictionary, so several inventories can be tallied into
		/// one.
		/// </summary>
		public override void CountItems( Dictionary<MyDefinitionId, int> itemCounts )
		{
			CheckUpdate();
			foreach ( KeyValuePair<MyDefinitionId, ItemBaseInfo> itemInfo in m_itemInfos )
			{
				int value = 0;
				itemCounts.TryGetValue( itemInfo.Key, out value );
				itemCounts[ itemInfo.Key ] = value + itemInfo.Value.Amount;
			}
		}

		/// <summary>
		/// An entity with grid data yields a block item record keyed to the block item definition;
		/// anything else becomes a floating object record.
		/// </summary>
		private ItemBaseInfo CreateItemInfo( MyDefinitionId contentId, MyEntity entity )
		{
			if ( entity.Get<MyGridDataComponent>() != null )
			{
				MyInventoryItemDefinition orCreateDefinition = MyInventoryBlockItem.GetOrCreateDefinition( contentId );
				return new ComponentInfo( contentId, orCreateDefinition.Id );
			}
			return new FloatingObjInfo( contentId );
		}

		/// <summary>
		/// Lifts the box in 11 steps of 0.3 along world Y, from the given height up to 3 above it,
		/// keeping the rotation. The transform moves to the first height where the physics query
		/// finds no penetrating bodies; on false the transform is unchanged.
		/// </summary>
		private static bool GetNonPenetratingTransformPosition( ref BoundingBox box, ref MatrixD transform )
		{
			Quaternion q = Quaternion.CreateFromRotationMatrix( transform );
			Vector3 halfExtents = box.HalfExtents;
			List<HkBodyCollision> penetrations = new List<HkBodyCollision>();
			int stepCount = 11;
			for ( int i = 0; i < stepCount; i++ )
			{
				float heightOffset = 0.3f * ( float )i;
				Vector3D translation = transform.Translation + Vector3D.UnitY * heightOffset;
				penetrations.Clear();
				MyPhysicsSandbox.GetPenetrationsBox( ref halfExtents, ref translation, ref q, penetrations, 15 );
				if ( penetrations.Count == 0 )
				{
					transform.Translation = translation;
					return true;
				}
			}
			return false;
		}

		public override void OnContentsChanged()
		{
			RaiseContentsChanged();
		}

		/// <summary>
		/// A zero amount succeeds without doing anything, and more than the item holds fails; a
		/// partial amount moves a clone sized to that amount. The transfer goes ahead when
		/// CanAddItems allows spawning or when moving within this same inventory.
		/// </summary>
		public override bool TransferItemsFrom( MyInventoryBase sourceInventory, MyInventoryItem item, int amount )
		{
			if ( sourceInventory == null )
			{
				return false;
			}
			if ( item == null )
			{
				return false;
			}
			if ( amount == 0 )
			{
				return true;
			}
			if ( amount > item.Amount )
			{
				return false;
			}
			MyInventoryItem transferredItem = ( amount < item.Amount ) ? item.Clone( amount ) : item;
			if ( CanAddItems( item.DefinitionId, amount ) || this == sourceInventory )
			{
				if ( Sync.IsServer )
				{
					// Adds here first, and undoes that add if the source refuses the removal.
					if ( this != sourceInventory )
					{
						if ( Add( transferredItem ) )
						{
							if ( sourceInventory.Remove( item, amount ) )
							{
								return true;
							}
							Remove( item, amount );
						}
					}
					else if ( sourceInventory.Remove( item, amount ) && Add( transferredItem ) )
					{
						return true;
					}
				}
				else
				{
					// On a client, the transfer is sent to the server by owner ids, inventory ids
					// and item id, and false is returned locally.
					MyInventoryTransferEventContent arg = new MyInventoryTransferEventContent
					{
						Amount = amount,
						ItemId = item.ItemId,
						SourceOwnerId = sourceInventory.Entity.EntityId,
						SourceInventoryId = sourceInventory.InventoryId,
						DestinationOwnerId = base.Entity.EntityId,
						DestinationInventoryId = InventoryId
					};
					MyMultiplayer.RaiseStaticEvent<MyInventoryTransferEventContent>( ( IMyEventOwner s ) => InventoryBaseTransferItem_Implementation, arg );
				}
			}
			return false;
		}

		/// <summary>
		/// Server handler for client transfers: both owners must exist and the sender must be
		/// allowed on both, and a refused sender is reported as a validation failure. The item is
		/// found by ItemId in the source's current listing, where the last match wins. The transfer
		/// then runs through the destination's TransferItemsFrom on the server.
		/// </summary>
		[Event( null, 816 )]
		[Reliable]
		[Server]
		private static void InventoryBaseTransferItem_Implementation( MyInventoryTransferEventContent eventParams )
		{
			if ( !MyEntities.EntityExists( eventParams.DestinationOwnerId ) || !MyEntities.EntityExists( eventParams.SourceOwnerId ) )
			{
				return;
			}
			if ( !IsSenderAllowed( MyEntities.GetEntityById( eventParams.SourceOwnerId ) ) || !IsSenderAllowed( MyEntities.GetEntityById( eventParams.DestinationOwnerId ) ) )
			{
				MyEventContext.ValidationFailed();
				return;
			}
			MyInventoryBase inventory = MyEntities.GetEntityById( eventParams.SourceOwnerId ).GetInventory( eventParams.SourceInventoryId );
			MyInventoryBase destinationInventory = MyEntities.GetEntityById( eventParams.DestinationOwnerId ).GetInventory( eventParams.DestinationInventoryId );
			ListReader<MyInventoryItem> items = inventory.Items;
			MyInventoryItem myInventoryItem = null;
			foreach ( MyInventoryItem item in items )
			{
				if ( item.ItemId == eventParams.ItemId )
				{
					myInventoryItem = item;
				}
			}
			if ( myInventoryItem != null )
			{
				destinationInventory.TransferItemsFrom( inventory, myInventoryItem, eventParams.Amount );
			}
		}

		/// <summary>
		/// Whether the sender of the server event being handled may use the entity's inventories: a
		/// remote sender its own character's, or those of an entity that no other player controls
		/// where it has the area's interaction permission, as the inventory use object requires
		/// before it opens the screens that raise such events.
		/// </summary>
		internal static bool IsSenderAllowed( MyEntity entity )
		{
			// Calls made on the server itself are always allowed.
			if ( MyEventContext.Current.IsLocallyInvoked )
			{
				return true;
			}
			MyPlayer player = MyPlayers.Static.GetPlayer( MyEventContext.Current.Sender );
			MyEntity character = player?.ControlledEntity;
			if ( character == null )
			{
				return false;
			}
			if ( entity == character )
			{
				return true;
			}
			// An entity under any player's control, other than the sender's own character, is
			// refused even with area permission.
			if ( MyPlayers.Static.GetControllingPlayer( entity ) != null )
			{
				return false;
			}
			MyAreaPermissionSystem permissions = MySession.Static.Components.Get<MyAreaPermissionSystem>();
			// Without an area permission system, access is granted.
			return permissions == null || permissions.HasPermission( player.Identity.Id, entity, MyPermissionsConstants.Interaction );
		}

		/// <summary>
		/// Lookup by id is not supported here, and the server event finds ground items through
		/// Items instead.
		/// </summary>
		public override MyInventoryItem FindItem( uint itemId )
		{
			return null;
		}

		public override MyInventoryItem FindItem( MyDefinitionId id )
		{
			return null;
		}
	}
}
