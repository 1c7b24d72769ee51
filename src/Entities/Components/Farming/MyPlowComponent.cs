/*
 * Plows the ground on the server as a block is dragged along with its grid. Grid position changes
 * are watched through the block's Move event. On each change the component checks the optional
 * entity state and shifts its position by the configured plow offset. It plows once it has
 * travelled further than PlowDistance in roughly the configured plow direction. The first plow of
 * a run raises the start effect and starts a repeating check that raises the stop effect once no
 * plow has happened for over a second. Entity state components are tracked as they are added or
 * removed.
 */
using System;
using Medieval.Definitions;
using Medieval.GameSystems;
using ObjectBuilders.Components;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Profiler;
using VRage.Utils;
using VRageMath;
using VRage.Voxels;

namespace Medieval.Entities.Components.Farming
{
	[MyComponent(typeof(MyObjectBuilder_PlowComponent))]
	[MyDependency(typeof(MyComponentEventBus))]
	public class MyPlowComponent : MyEntityComponent, IMyComponentEventProvider
	{
		private MyPlowComponentDefinition m_definition;

		/// <summary>
		/// Starts as the zero vector, so the first check measures distance from the world origin.
		/// </summary>
		private Vector3D m_lastPlowPosition;
		/// <summary>
		/// Null when no plow run is active; a null value here decides whether the start effect
		/// fires.
		/// </summary>
		private TimeSpan? m_lastPlowTime;

		private MyEntityStateComponent m_stateComponent;
		private MyEntity m_currentParent;
		
		[Automatic]
		private readonly MyComponentEventBus m_eventBus;
		
		private MyFarmingSystem m_farming;
		/// <summary>
		/// Looked up on first use and cached; it stays null, and is looked up again on each use,
		/// while the session has no farming system.
		/// </summary>
		private MyFarmingSystem Farming
		{
			get {
				if (m_farming == null)
				{
					m_farming = MySession.Static.Components.Get<MyFarmingSystem>();
				}
				return m_farming; 
			}
		}
		
		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = definition as MyPlowComponentDefinition;
		}

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			if (!Sync.IsServer)
				return;

			var block = Container.Get<MyBlockComponent>();
			if (block != null)
			{
				OnBlockMoved(null, block.GridData);
				block.Move += OnBlockMoved;
			}

			// Picks up a state component that is already present; later additions and removals
			// update it through the two handlers.
			Entity.Components.TryGet(out m_stateComponent);
			Entity.Components.ComponentAdded += Components_ComponentAdded;
			Entity.Components.ComponentRemoved += Components_ComponentRemoved;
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

			if (!Sync.IsServer)
				return;

			m_stateComponent = null;
			Entity.Components.ComponentAdded -= Components_ComponentAdded;
			Entity.Components.ComponentRemoved -= Components_ComponentRemoved;
		}

		private void OnBlockMoved(MyBlockComponent block, MyGridDataComponent newGridData)
		{
			if (m_currentParent != null)
			{
				m_currentParent.PositionComp.OnPositionChanged -= OnPositionChanged;
			}

			m_currentParent = newGridData?.Entity;
			if (m_currentParent != null)
			{
				m_currentParent.PositionComp.OnPositionChanged += OnPositionChanged;
			}
		}

		private void Components_ComponentRemoved(MyEntityComponent component)
		{
			if (component is MyEntityStateComponent)
				m_stateComponent = null;
		}

		private void Components_ComponentAdded(MyEntityComponent component)
		{
			if (component is MyEntityStateComponent)
				m_stateComponent = component as MyEntityStateComponent;
		}

		public void OnPositionChanged(MyPositionComponentBase myPositionComponentBase)
		{
			if (Farming == null || m_definition == null)
				return;

			// When a PlowState is set, plowing needs a state component whose current state matches
			// it; when none is set, state is ignored.
			if (m_definition.PlowState != MyStringHash.NullOrEmpty)
			{
				if (m_stateComponent == null)
					return;

				if (m_stateComponent.CurrentState != m_definition.PlowState)
				{
					return;
				}
			}

			var currentPos = Entity.PositionComp.GetPosition();
			// TransformNormal rotates the local offset into world space without adding the
			// translation.
			currentPos += Vector3.TransformNormal(m_definition.PlowOffset, Entity.PositionComp.WorldMatrix);

			var distance = Vector3D.Distance(ref currentPos, ref m_lastPlowPosition);

			// Example: with PlowDistance 1, a move of 1.5 units plows and a move of 0.8 waits.
			// Small moves add up, because the reference point is reset only here.
			if (distance > m_definition.PlowDistance)
			{
				var vDirection = (Vector3)((currentPos - m_lastPlowPosition) / distance);
				// The reference is reset even when the direction test below fails, so sideways or
				// backward moves still use up distance.
				m_lastPlowPosition = currentPos;
				// Both vectors have unit length when PlowDirection does, so 0.707 (about cos 45°)
				// accepts moves within about 45 degrees of the plow direction.
				if (Vector3.Dot(vDirection,
					    Vector3.TransformNormal(m_definition.PlowDirection, Entity.PositionComp.WorldMatrix)) >
				    0.707)
				{
					ProfilerShort.Begin();
					Farming.Plow(Entity, currentPos);
					ProfilerShort.End();

					if (m_lastPlowTime == null)
					{
						m_eventBus?.Invoke(m_definition?.StartPlowEffect);
						AddScheduledCallback(CheckPlowSound, 300);
					}

					m_lastPlowTime = MySession.Static.ElapsedGameTime;
				}
			}
		}

		[Update(false)]
		private void CheckPlowSound(long deltaFrames)
		{
			// The run ends after more than one second of game time without a plow; otherwise the
			// check schedules itself again.
			if ((MySession.Static.ElapsedGameTime - m_lastPlowTime.Value).TotalSeconds > 1)
			{
				m_eventBus?.Invoke(m_definition?.StopPlowEffect);
				m_lastPlowTime = null;
			}
			else
			{
				AddScheduledCallback(CheckPlowSound, 300);
			}
		}

		public bool HasEvent(string eventName) =>
			eventName == m_definition?.StartPlowEffect || eventName == m_definition?.StopPlowEffect;
	}
}
