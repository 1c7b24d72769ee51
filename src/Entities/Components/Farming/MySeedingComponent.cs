/*
 * Plants seeds from seed bags in the entity's inventory as a block moves with its grid on the
 * server. Init keeps only the seeding offsets that are spaced at least the farming system's
 * minimum distance apart. Grid position changes reach TrySeed once the entity has moved more than
 * half a unit. TrySeed waits out the seeding cooldown, then for each kept offset casts a ray
 * downward from the rotated offset and asks the farming system to plant there, using up one point
 * of bag durability per planted seed. A pass stops at the first offset that has no bag or fails to
 * plant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.Inventory;
using ObjectBuilders.Components;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Inventory;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;
using VRage.Voxels;

namespace Medieval.Entities.Components.Farming
{
	/// <summary>
	/// Seeding component can be used to seed blocks with certain support blocks under them
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_SeedingComponent))]
	[MyDependency(typeof(MyComponentEventBus))]
	public class MySeedingComponent : MyEntityComponent, IMyComponentEventProvider
	{
		protected MyFarmingSystem m_farming;
		protected MyInventory m_inventory;
		/// <summary>
		/// Starts at zero, so the first pass waits until elapsed game time reaches SeedingCooldown.
		/// </summary>
		protected TimeSpan m_lastSeedAttempt;
		protected Vector3D m_lastPos;
		/// <summary>
		/// Holds the definition's offsets after the spacing filter; rebuilt on each Init.
		/// </summary>
		protected List<Vector3> m_seedingOffets = new List<Vector3>();
		protected const float DistanceThreshold = 0.25f;

		private MySeedingComponentDefinition m_definition;
		private MyPositionComponentBase m_observedPosition;
		
		[Automatic]
		private readonly MyComponentEventBus m_eventBus;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			// Fetched here for the spacing filter, and fetched again when the component is added
			// to the scene.
			m_farming = MySession.Static.Components.Get<MyFarmingSystem>();
			m_definition = definition as MySeedingComponentDefinition;
			if (m_definition == null)
				return;
			
			m_seedingOffets.Clear();
			if (m_definition.SeedingOffsets == null || m_definition.SeedingOffsets.Count == 0) return;
			for (int i = 0; i < m_definition.SeedingOffsets.Count; i++)
			{
				Vector3 seedOffset = m_definition.SeedingOffsets[i];
					
				bool add = true;
				// Example with MinFarmDistanceSq 1 and offsets (0,0,0), (0.5,0,0), (2,0,0): the
				// first is always kept, the second is 0.25 away squared and dropped, and the third
				// is 4 away squared and kept. Without a farming system every offset is kept.
				if (i > 0)
				{
					foreach (Vector3 v in m_seedingOffets)
					{
						if (m_farming != null && (v - seedOffset).LengthSquared() < m_farming.MinFarmDistanceSq)
						{
							add = false;
							break;
						}
					}
				}

				if (add)
				{
					m_seedingOffets.Add(seedOffset);
				}
			}
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			
			m_farming = MySession.Static.Components.Get<MyFarmingSystem>();
			if (m_farming == null)
				return;
			
			m_inventory = Entity.GetInventory();

			// Only the server subscribes, and only for a parented entity with an inventory.
			if (Sync.IsServer && Entity.Parent != null && m_farming != null && m_inventory != null)
			{
				var block = Container.Get<MyBlockComponent>();
				if (block != null)
				{
					OnBlockMoved(null, block.GridData);
					block.Move += OnBlockMoved;
				}
			}
		}

		public override void OnRemovedFromScene()
		{
			var block = Container.Get<MyBlockComponent>();
			if (block != null)
			{
				block.Move -= OnBlockMoved;

				// ReSharper disable once IntroduceOptionalParameters.Global
				OnBlockMoved(null, null);
			}

			base.OnRemovedFromScene();
			m_farming = null;
			m_inventory = null;
		}

		private void OnBlockMoved(MyBlockComponent block, MyGridDataComponent newGridData)
		{
			if (m_observedPosition != null)
			{
				m_observedPosition.OnPositionChanged -= PositionComp_OnPositionChanged;
			}

			m_observedPosition = newGridData?.Entity?.PositionComp;
			if (m_observedPosition != null)
			{
				m_observedPosition.OnPositionChanged += PositionComp_OnPositionChanged;
			}
		}

		private void PositionComp_OnPositionChanged(MyPositionComponentBase myPositionComponentBase)
		{
			var pos = Entity.PositionComp.GetPosition();
			var d = Vector3D.DistanceSquared(pos, m_lastPos);
			// A squared distance is compared against 0.25, so seeding is checked after a 0.5 unit
			// move.
			if (d > DistanceThreshold)
			{
				m_lastPos = pos;
				TrySeed();
			}
		}

		private void TrySeed()
		{
			if (m_farming == null || m_inventory == null)
				return;

			if (m_lastSeedAttempt + m_definition.SeedingCooldown > MySession.Static.ElapsedGameTime)
				return;
			// Stamped before planting, so a pass that plants nothing still starts the cooldown.
			m_lastSeedAttempt = MySession.Static.ElapsedGameTime;

			foreach (var localSeedingPos in m_seedingOffets)
			{
				// Find a seed bag
				var item = m_inventory.Items.FirstOrDefault(Filter);
				if (!(item is MySeedBagHandItem bag)) return;

				var definition = bag.GetDefinition();
				if (definition == null) return;

				MyPhysicsSandbox.HitInfo hit;
				var seedingPos =
					Entity.PositionComp.GetPosition() +
					Vector3.TransformNormal(localSeedingPos, Entity.PositionComp.WorldMatrix);
				// The ray runs two units along the entity's local down direction from the offset
				// point.
				MyPhysicsSandbox.CastRay(seedingPos, seedingPos + Entity.PositionComp.WorldMatrix.Up * -2.0,
					out hit, 28u, true);

				// Any result other than PlantingOk ends the whole pass and leaves the later
				// offsets unseeded.
				if (m_farming.Plant(Entity, hit.Position, hit.HkHitInfo.Normal, definition, definition.Id) != MyFarmingSystem.PlantingCheckResult.PlantingOk)
				{
					return;
				}

				bag.Durability--;

				// A bag is removed once its durability reaches zero, so the next offset uses the
				// next bag found.
				if (bag.Durability <= 0)
					m_inventory.Remove(bag);

				// Raised once for each seed planted.
				m_eventBus?.Invoke(m_definition?.SeedingEffect);
			}
		}

		private bool Filter(MyInventoryItem item) => item is MySeedBagHandItem;
		public override string DebugName => "Seeding";

		public bool HasEvent(string eventName) => eventName == m_definition?.SeedingEffect;
	}
}
