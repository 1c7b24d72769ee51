/*
 * Turns structural changes of its block on the parent grid into named event-bus events and into C#
 * events. On scene add it subscribes to the parent grid's destruction component and to per-block
 * watching on the grid building component. It resubscribes on move and unsubscribes on removal.
 * Watch compares each functional state against the last one seen and reports deconstruction
 * whenever build integrity is zero. Event names come from the definition; a blank name skips the
 * bus, but the C# event still fires.
 */
using System;
using System.Linq;
using Medieval.Definitions.Components.Block;
using Medieval.Definitions.Inventory;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Block;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Game.Multiplayer;
using VRage;
using VRage.Components;
using VRage.Components.Block;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Blocks
{
	[MyComponent(typeof(MyObjectBuilder_BuildableBlockComponent))]
	[MyDependency(typeof(MyComponentEventBus), Critical = true)]
	public class MyBuildableBlockComponent : MyBlockComponent, IMyComponentEventProvider
	{
		private MyBuildableBlockComponentDefinition m_definition = null!;

		public event Action? BlockDestroyed;
		public event Action<bool>? FunctionalChanged;
		public event Action? Deconstructed;
		[Automatic]
		private readonly MyComponentEventBus m_eventBus = null!;

		private MyGridDestructionComponent? m_parentGridDestructionComponent;
		private MyGridBuildingComponent? m_parentGridBuildingComponent;
		/// <summary>
		/// Last functional state seen by Watch; it is seeded in OnAddedToScene, so the first Watch
		/// call fires only on a real change.
		/// </summary>
		private bool m_previouslyFunctional;

		public bool IsFunctional => m_previouslyFunctional;

		public MyGridBuildingComponent? ParentGridBuildingComponent => m_parentGridBuildingComponent;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);

			m_definition = definition as MyBuildableBlockComponentDefinition;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			HookEvents();
			// Runs after HookEvents so the building component is known; it defaults to true when
			// there is no building component or no state for this block.
			m_previouslyFunctional = m_parentGridBuildingComponent?.GetBlockState(Block.Id)?.IsFunctional ?? true;
		}

		public override void OnRemovedFromScene()
		{
			UnHookEvents();
			base.OnRemovedFromScene();
		}


		protected override void OnMove()
		{
			base.OnMove();
			// Unhooking first uses the components stored from the previous parent, before
			// HookEvents overwrites those fields with the new parent's components.
			UnHookEvents();
			HookEvents();
		}

		private void HookEvents()
		{
			m_parentGridDestructionComponent = Entity.Parent.Get<MyGridDestructionComponent>();
			if (m_parentGridDestructionComponent != null)
				m_parentGridDestructionComponent.OnBlockDestroyed += OnBlockDestroyed;

			m_parentGridBuildingComponent = Entity.Parent.Get<MyGridBuildingComponent>();
			m_parentGridBuildingComponent?.RegisterForWatching(Block.Id, Watch);
		}

		private void UnHookEvents()
		{
			if (m_parentGridDestructionComponent != null)
				m_parentGridDestructionComponent.OnBlockDestroyed -= OnBlockDestroyed;

			m_parentGridBuildingComponent?.UnregisterFromWatching(Block.Id, Watch);
		}

		private void OnBlockDestroyed(MyBlock block)
		{
			// The grid component reports every destroyed block on the grid, so only this block
			// passes.
			if (block != Block)
				return;

			RaiseBlockDestroyed();
		}

		public void RaiseBlockDestroyed()
		{
			// Clients return early, so the bus event and BlockDestroyed are raised only on the
			// server.
			if (!Sync.IsServer)
				return;

			if (!string.IsNullOrWhiteSpace(m_definition.DestroyedEvent))
				m_eventBus.Invoke(m_definition.DestroyedEvent, false);

			BlockDestroyed?.Invoke();
		}

		private void Watch(MyGridBuildingComponent gridBuildingComp, BlockId blockId, MyBlockStructuralState state)
		{
			var functional = state.IsFunctional;
			// For example, if the block was functional and state.IsFunctional is now false,
			// BecomeNonFunctionalEvent is invoked, then FunctionalChanged(false) is raised, then
			// the stored value is updated.
			if (functional != m_previouslyFunctional)
			{
				if (functional)
				{
					if (!string.IsNullOrWhiteSpace(m_definition.BecomeFunctionalEvent))
						m_eventBus.Invoke(m_definition.BecomeFunctionalEvent, false);
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(m_definition.BecomeNonFunctionalEvent))
						m_eventBus.Invoke(m_definition.BecomeNonFunctionalEvent, false);
				}

				FunctionalChanged?.Invoke(functional);
				m_previouslyFunctional = functional;
			}

			// This check is independent of the functional change above, so Deconstructed is raised
			// on every watch callback that reports zero integrity.
			if (state.BuildIntegrity == 0)
			{
				if (!string.IsNullOrWhiteSpace(m_definition.DeconstructedEvent))
					m_eventBus.Invoke(m_definition.DeconstructedEvent, false);

				Deconstructed?.Invoke();
			}
		}

		public bool HasEvent(string eventName)
		{
			// Checks only the definition's declared event list, not whether any listener exists.
			return m_definition.Events.Contains(eventName);
		}
	}
}
