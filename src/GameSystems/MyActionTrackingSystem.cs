using System;
using System.Linq;
using Medieval.Entities.Components.Planet;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Multiplayer;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Interfaces;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Session;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems
{
	/// <summary>
	/// Tracks actions that may or may not be useful for later.
	/// </summary>
	[MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
	[MyDependency(typeof(MyDamageSystem))]
	public class MyActionTrackingSystem : MySessionComponentBase
	{
		public delegate void ActionDelegate(MyEntity damagedEntity, long areaId, MyDamageInformation damageInfo);

		/// <summary>
		/// Represents an action that could disrupt the good vibes in the area.
		/// </summary>
		public event ActionDelegate OnActionTriggered;

		public override void LoadData()
		{
			base.LoadData();

			// Damage is tracked only on the server. On clients the handler is never registered, so
			// OnActionTriggered never fires.
			if (Sync.IsServer)
			{
				MyDamageSystem damageSystem = MySession.Static.Components.Get<MyDamageSystem>();
				if (damageSystem == null)
				{
					return;
				}

				// Register late, at priority 1000, to see the final damage amount.
				damageSystem.RegisterAfterDamageHandler(1_000, DamageApplied);
			}
		}

		public override void Draw()
		{
			base.Draw();

			if (MyDebugDrawSettings.ENABLE_DEBUG_DRAW && MyDebugDrawSettings.DEBUG_DRAW_ACTION_TRACKING)
			{
				foreach (MyPlanet planet in MyPlanets.GetPlanets())
				{
					MyPlanetActionTrackingComponent trackingComp = planet.Components.Get<MyPlanetActionTrackingComponent>();

					if (trackingComp != null)
					{
						trackingComp.DebugDraw();
					}
				}
			}
		}

		private void DamageApplied(MyDamageInformation damageInfo)
		{
			MyEntity entity = damageInfo.DamagedEntity;
			bool hasDefinition = false;
			bool isGrid = false;

			if (entity != null)
			{
				// Despite its name, this flag is true only for entities whose definition carries
				// the character tag.
				hasDefinition = entity.Definition != null && entity.Definition.Tags.Contains(MyCharacterExtensions.CharacterTag);
				isGrid = entity.Get<MyGridDataComponent>() != null;
			}

			// Only characters and grids are passed on. Damage to other entities, and attacks with
			// no damaged entity, are never reported to the watchdog.
			if (isGrid || hasDefinition)
			{
				// Let's see if we're close to a planet.
				Vector3D worldPosition = entity.PositionComp.WorldAABB.Center;
				MyPlanet closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(worldPosition);
				if (closestPlanet == null)
				{
					return;
				}

				// If we've got planet owned stuff going on here, then we proceed.
				MyPlanetActionTrackingComponent trackingComponent = closestPlanet.Components.Get<MyPlanetActionTrackingComponent>();
				if (trackingComponent == null)
				{
					return;
				}

				// We've found a viable event. Let's figure out where it happened.
				Vector3D areaPosition = worldPosition - closestPlanet.PositionComp.GetPosition();
				trackingComponent.DamageApplied(areaPosition, damageInfo);

				// A value of -1 tells listeners that no area could be resolved. The event still
				// fires in that case.
				long areaId = -1;
				MyPlanetAreasComponent areasComp = closestPlanet.Get<MyPlanetAreasComponent>();
				if (areasComp != null)
				{
					areaId = areasComp.GetArea(areaPosition);
				}

				OnActionTriggered?.Invoke(entity, areaId, damageInfo);
			}
		}
	}
}
