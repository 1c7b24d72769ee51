/*
 * Harvests from the ground under a moving block on the server. When the block sits on a grid, the
 * component watches that grid's position. Each time the entity has moved more than half a unit
 * since the last check, it casts a short ray downward and passes the hit point to the farming
 * system. Harvesting is skipped while the inventory is full or while the definition's cooldown,
 * counted from the last HandleGather call, is still running. HandleGather records that time and
 * raises the harvest effect through the event bus, and HasEvent reports that effect's name.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions;
using Medieval.GameSystems;
using Medieval.WorldEnvironment.Modules;
using ObjectBuilders.Components;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Game.EntityComponents;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Profiler;
using VRageMath;
using VRage.Voxels;

namespace Medieval.Entities.Components.Farming
{
	/// <summary>
	/// Harvest component can be used to harvest blocks with certain support blocks under them
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_HarvestComponent))]
	[MyDependency(typeof(MyComponentEventBus))]
	public class MyHarvestComponent : MyEntityComponent, IMyComponentEventProvider, IMyGatherListener
	{
		protected MyFarmingSystem m_farming;
		protected MyInventory m_inventory;
		/// <summary>
		/// Set only in HandleGather, so the cooldown runs from the last reported gather, not from
		/// the last ray cast.
		/// </summary>
		protected TimeSpan m_lastHarvestAttempt;
		protected Vector3D m_lastPos;
		/// <summary>
		/// Compared against a squared distance, so it stands for a move of 0.5 units.
		/// </summary>
		protected const float DistanceThreshold = 0.25f;
		private MyPositionComponentBase m_observedPosition;
		private MyHarvestComponentDefinition m_definition;

		
		[Automatic]
		private readonly MyComponentEventBus m_eventBus;
		
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = definition as MyHarvestComponentDefinition;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			m_lastPos = Entity.PositionComp.GetPosition();
			m_farming = MySession.Static.Components.Get<MyFarmingSystem>();
			m_inventory = Entity.GetInventory();

			// Only the server subscribes, and only for a parented entity that has both the farming
			// system and an inventory; otherwise harvesting is never triggered.
			if (Sync.IsServer && Entity.Parent != null && m_farming != null && m_inventory != null)
			{
				var block = Container.Get<MyBlockComponent>();
				if (block != null)
				{
					// Hooks the current grid right away; later grid changes arrive through Move.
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

			// The position component of the grid entity is observed, not that of this block, so
			// moving the grid triggers the check.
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
			// Example: a 0.4 unit move gives 0.16 and is ignored, while a 0.6 unit move gives 0.36
			// and harvests. The reference point moves only here, so small steps add up until one
			// check passes.
			if (d > DistanceThreshold)
			{
				m_lastPos = pos;
				TryHarvest();
			}
		}

		private void TryHarvest()
		{
			try
			{
				ProfilerShort.Begin("Harvest", 0f, "TryHarvest");
				if (m_farming == null || m_inventory == null)
					return;

				if (m_inventory.IsFull)
					return;

				if (m_definition != null)
				{
					if (m_definition.HarvestCooldown != null)
					{
						if (MySession.Static.ElapsedGameTime - m_lastHarvestAttempt < m_definition.HarvestCooldown.Value)
							return;
					}
				}

				var position = Entity.PositionComp.GetPosition();
				MyPhysicsSandbox.HitInfo hit;
				// The ray runs two units along the entity's local down direction, starting from
				// its origin.
				MyPhysicsSandbox.CastRay(position, position - 2 * Entity.PositionComp.WorldMatrix.Up, out hit, 28u, false);
				m_farming.Harvest(hit.Position, Entity);
			}
			finally
			{
				ProfilerShort.End();
			}
		}

		public bool HasEvent(string eventName) => eventName == m_definition?.HarvestEffect;
		public void HandleGather(IEnumerable<Tuple<MyDefinitionId, int>> harvestedItems)
		{
			m_lastHarvestAttempt = MySession.Static.ElapsedGameTime;
			m_eventBus?.Invoke(m_definition?.HarvestEffect);
		}
	}
}
