/*
 * Drives a treasure map hand item. On activation it checks the item and the nearest planet, then
 * runs a scheduled update that picks a random treasure spot on first use. Each later update tells
 * the holder how far away and in which direction the spot lies, and once the holder is close it
 * spawns a loot container and consumes the map. Messages are built on the server and sent to the
 * holder's client through a static network event, with static fields holding the shared HUD
 * notification and the last text shown. The direction to the target is cached for the crosshair
 * icon, and the primary action on the local client opens the world map focused on the target's
 * area.
 */
using Medieval.Definitions.Inventory;
using Medieval.Definitions.Tools;
using Medieval.Entities.Components.Planet;
using Medieval.Inventory.Items;
using Medieval.ObjectBuilders.Components;
using ObjectBuilders.Definitions.Tools;
using Medieval.WorldEnvironment.Modules;
using ProtoBuf;
using Sandbox.Definitions.Equipment;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.Replication;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.WorldEnvironment.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Audio;
using VRage.Collections;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Components.Entity.Camera;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.GUI.Crosshair;
using VRage.Input;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.Network;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Tools
{
	[StaticEventOwner]
	[MyHandItemBehavior(typeof(MyObjectBuilder_TreasureMapToolBehaviorDefinition))]
	public class MyTreasureMapToolBehavior : MyToolBehaviorBase
	{
		/// <summary>
		/// Pairs an upper distance bound with the text shown when the arc distance to the treasure
		/// is below that bound.
		/// </summary>
		protected class DistanceHint
		{
			public double Distance { get; private set; }
			public MyStringId Hint { get; private set; }

			public DistanceHint(double distance, MyStringId hint)
			{
				Distance = distance;
				Hint = hint;
			}
		}

		public const float TreasureFoundDistance = 5;
		public const float TreasureFoundDistanceSq = TreasureFoundDistance * TreasureFoundDistance;

		/// <summary>
		/// Shared by every instance, so all hints go through one notification object whose text and
		/// lifespan are overwritten on each call.
		/// </summary>
		private static MyHudNotificationDebug m_hintMessage = new MyHudNotificationDebug(string.Empty, 2500);
		/// <summary>
		/// Last message text shown on this client; the hint sound only plays when a new message
		/// differs from it.
		/// </summary>
		private static string m_lastHint = string.Empty;

		public bool DisplayDirectionIndicators { get; protected set; }
		private MyTreasureMapToolBehaviorDefinition m_definition;
		/// <summary>
		/// Unit vector in the holder's horizontal plane pointing toward the treasure, written by
		/// UpdateInfo and read by GetIconsStates; it stays zero until a hint has been computed.
		/// </summary>
		protected Vector3D m_directionToTarget = Vector3D.Zero;

		/// <summary>
		/// Ordered by rising Distance; UpdateInfo skips entry 0 and takes the first entry whose
		/// Distance exceeds the arc length. For example, an arc of 300 gives HalfARegionAway,
		/// because 100 is not above 300 but 500 is; the double.MaxValue entry catches every larger
		/// distance.
		/// </summary>
		protected DistanceHint[] Hints = new[]
		{
			new DistanceHint(TreasureFoundDistance, MyStringId.NullOrEmpty),
			new DistanceHint(TreasureFoundDistance * 5, MyMedievalTexts.Notifications_TreasureMap_ExtremelyClose),
			new DistanceHint(TreasureFoundDistance * 10, MyMedievalTexts.Notifications_TreasureMap_VeryClose),
			new DistanceHint(TreasureFoundDistance * 20, MyMedievalTexts.Notifications_TreasureMap_Close),
			new DistanceHint(100 * 5, MyMedievalTexts.Notifications_TreasureMap_HalfARegionAway),
			new DistanceHint(100 * 10, MyMedievalTexts.Notifications_TreasureMap_RegionAway),
			new DistanceHint(100 * 50, MyMedievalTexts.Notifications_TreasureMap_HalfAKingdomAway),
			new DistanceHint(double.MaxValue, MyMedievalTexts.Notifications_TreasureMap_ExtremelyFarAway)
		};

		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			// Stays null if the definition is of another type; UpdateInfo reads the activation,
			// completion and hint sounds from it.
			m_definition = definition as MyTreasureMapToolBehaviorDefinition;
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			if(action != MyHandItemActionEnum.Primary)
				return false;

			return true;
		}

		public override void Activate()
		{
			base.Activate();
			// Each failed check below shows the Bad notice and removes one map from the holder's
			// inventory, so an unusable map is consumed instead of scheduling updates.
			var inv = Holder.GetInventory();

			if(!(Item is MyTreasureMapItem))
			{
				// We are doing a forced removal
				ShowMessage(MyTexts.GetString(MyMedievalTexts.Notifications_TreasureMap_Bad), 5000);
				inv?.Remove(Item, 1);
				return;
			}

			var treasureDef = Item.GetDefinition() as MyTreasureMapItemDefinition;
			if(treasureDef == null || !treasureDef.LootContainer.HasValue || treasureDef.LootTable == null)
			{
				// We are doing a forced removal
				ShowMessage(MyTexts.GetString(MyMedievalTexts.Notifications_TreasureMap_Bad), 5000);
				inv?.Remove(Item, 1);
				return;
			}

			// Sampled one unit along the holder's up axis, the same point UpdateInfo and Hit use.
			var holderPosition = Holder.PositionComp.GetPosition() + Holder.PositionComp.WorldMatrix.Up;
			var currentPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(holderPosition);
			if(currentPlanet == null)
			{
				// We are doing a forced removal
				ShowMessage(MyTexts.GetString(MyMedievalTexts.Notifications_TreasureMap_Bad), 5000);
				inv?.Remove(Item, 1);
				return;
			}

			// Registers UpdateInfo with an interval of 200; Deactivate removes it, and UpdateInfo
			// also removes itself when its inputs disappear.
			MySession.Static?.GameUpdateScheduler?.AddScheduledUpdate(UpdateInfo, 200L);
		}

		public override void Deactivate()
		{
			base.Deactivate();
			MySession.Static?.GameUpdateScheduler?.RemoveScheduledUpdate(UpdateInfo);
		}

		[Update(false)]
		private void UpdateInfo(long interval)
		{
			// Each missing input unschedules this update so it stops running for a holder or item
			// that is gone.
			if(Holder == null || Item == null)
			{
				MySession.Static?.GameUpdateScheduler?.RemoveScheduledUpdate(UpdateInfo);
				return;
			}

			var holderPosition = Holder.PositionComp.GetPosition() + Holder.PositionComp.WorldMatrix.Up;

			var treasureDef = Item.GetDefinition() as MyTreasureMapItemDefinition;
			if(treasureDef == null)
			{
				MySession.Static?.GameUpdateScheduler?.RemoveScheduledUpdate(UpdateInfo);
				return;
			}

			var treasureItem = Item as MyTreasureMapItem;
			var planet = MyGamePruningStructureSandbox.GetClosestPlanet(holderPosition);
			if(treasureItem == null || planet == null)
			{
				MySession.Static?.GameUpdateScheduler?.RemoveScheduledUpdate(UpdateInfo);
				return;
			}

			// The location is generated on the first update and stored on the item, so it stays
			// with that map. If the candidate from GenerateLocation fails validation, nothing is
			// stored and the next update tries again.
			if(treasureItem.TreasureLocation == null)
			{
				var location = GenerateLocation(planet);
				if(!IsLocationValid(location, planet))
				{
					ShowMessage(MyTexts.GetString(MyMedievalTexts.Notifications_TreasureMap_Unclear), 2500);
					return;
				}

				treasureItem.TreasureLocation = location;
				MyGuiAudio.PlaySound(m_definition.ActivationSound);
			}

			var position = treasureItem.TreasureLocation.Value;

			var distanceFromCenter = holderPosition - position;
			// Compares the squared distance with 47.5, so the holder counts as arrived within
			// about 6.9 units of the stored point.
			if(distanceFromCenter.LengthSquared() <= 47.5)
			{
				var containerDefinition = treasureDef.LootContainer.Value;
				var table = treasureDef.LootTable;

				// If spawning fails, the map is kept and the check repeats on the next update.
				var spawnedEntity = SpawnLoot(position, containerDefinition, table);
				if(spawnedEntity == null)
					return;

				if(MyParticlesManager.TryCreateParticleEffect("Prefab_DestructionSmoke", out var effect))
				{
					effect.WorldMatrix = MatrixD.CreateWorld(position, Holder.WorldMatrix.Up, Holder.WorldMatrix.Right);
				}

				ShowMessage(MyTexts.GetString(MyStringId.GetOrCompute("Notifications_TreasureMap_Found")), 5000);

				// We are doing a forced removal
				treasureItem.TreasureLocation = null;
				Holder?.GetInventory()?.Remove(Item, 1);

				MyGuiAudio.PlaySound(m_definition.CompletionSound);
				return;
			}

			// When the planet has areas, the first unpacked component of the holder's and the
			// target's area ids is compared. If they differ, only the AnotherKingdom message is
			// shown, formatted with the target's first component, and no distance or direction is
			// given.
			var areaComponent = planet.Components.Get<MyPlanetAreasComponent>();
			if(areaComponent != null)
			{
				Vector3I holderAreaPosition = default(Vector3I);
				MyPlanetAreasComponent.UnpackAreaId(areaComponent.GetArea(holderPosition - planet.PositionComp.GetPosition()), out holderAreaPosition.X, out holderAreaPosition.Y, out holderAreaPosition.Z);
				long targetArea = areaComponent.GetArea(position - planet.PositionComp.GetPosition());
				Vector3I targetAreaPosition = default(Vector3I);
				MyPlanetAreasComponent.UnpackAreaId(targetArea, out targetAreaPosition.X, out targetAreaPosition.Y, out targetAreaPosition.Z);
				if(holderAreaPosition.X != targetAreaPosition.X)
				{
					string[] targetKingdom = new string[3];
					MyPlanetAreasComponent.UnpackAreaId(targetArea, out targetKingdom[0], out targetKingdom[1], out targetKingdom[2]);
					string messageFormat = MyTexts.GetString(MyStringId.GetOrCompute("Notifications_TreasureMap_AnotherKingdom"));
					ShowMessage(string.Format(messageFormat, targetKingdom[0]));
					return;
				}
			}

			var planetPosition = planet.PositionComp.GetPosition();
			var dirToHolder = Vector3D.Normalize(holderPosition - planetPosition);
			var dirToTarget = Vector3D.Normalize(position - planetPosition);
			// Angle between the rays from the planet center through holder and target. Multiplied
			// by the holder's distance from the center it gives the arc length: for example, 0.01
			// rad at 60000 gives 600, which selects RegionAway.
			var angle = Math.Acos(dirToHolder.Dot(dirToTarget));

			var holderHeight = (holderPosition - planetPosition).Length();
			var arcLength = angle * holderHeight;

			// What is the direction the character should head then?
			var centerAboveHolderOnPlanetSurface = planet.GetClosestSurfacePointLocal(Vector3D.Up) + planetPosition;

			// Plane through the holder with the radial direction as its normal, i.e. the local
			// horizontal plane.
			var planeOffHolder = new PlaneD(holderPosition, dirToHolder);

			var planetUpNormalized = planeOffHolder.ProjectPoint(ref centerAboveHolderOnPlanetSurface) - holderPosition;
			planetUpNormalized.Normalize();

			// Crossing the holder's up axis with north gives the east-west axis, whose dot product
			// is negated before being passed to GetDirection.
			var planetRight = Vector3D.Cross(Holder.PositionComp.WorldMatrix.Up, planetUpNormalized);

			// The target is projected onto the same horizontal plane, so a height difference does
			// not change the reported direction.
			var toTargetNormalized = planeOffHolder.ProjectPoint(ref position) - holderPosition;
			toTargetNormalized.Normalize();
			m_directionToTarget = toTargetNormalized;

			var dotUp = planetUpNormalized.Dot(toTargetNormalized);
			var dotRight = planetRight.Dot(toTargetNormalized);

			var direction = GetDirection(dotUp, -dotRight);

			MyStringId hintType = MyStringId.NullOrEmpty;
			for(int i = 1; i < Hints.Length; i++)
			{
				DistanceHint hint = Hints[i];
				if(arcLength < hint.Distance)
				{
					hintType = hint.Hint;
					break;
				}
			}

			var hintText = MyTexts.GetString(hintType);
			var directionHint = MyTexts.GetString(MyStringId.GetOrCompute("CardinalDirection_" + direction));
			// The chosen hint text is a format string whose argument is the localized cardinal
			// direction name.
			ShowMessage(string.Format(hintText, directionHint), 2500, m_definition.HintChangeSound);
		}

		/// <summary>
		/// Maps two dot products to direction flags: 0.334 or more sets North or East, -0.334 or
		/// less sets South or West, and values in between leave that axis unset. For example, 0.7
		/// and -0.6 give North plus West, while 0.2 and 0.1 give None.
		/// </summary>
		protected CardinalDirections GetDirection(double northDot, double eastDot)
		{
			CardinalDirections result = CardinalDirections.None;
			if(northDot >= 0.334f)
			{
				result |= CardinalDirections.North;
			}
			else if(northDot <= -0.334f)
			{
				result |= CardinalDirections.South;
			}

			if(eastDot >= 0.334f)
			{
				result |= CardinalDirections.East;
			}
			else if(eastDot <= -0.334f)
			{
				result |= CardinalDirections.West;
			}

			return result;
		}

		/// <summary>
		/// Compares the cached target direction with the holder's forward and right axes, so the
		/// icon is relative to where the holder faces, not to planet north. It yields nothing when
		/// indicators are off, when no direction is known yet, or when the target lies inside the
		/// dead zone on both axes.
		/// </summary>
		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			if(!DisplayDirectionIndicators)
				yield break;

			if(Vector3D.IsZero(m_directionToTarget))
				yield break;

			var dotNorth = Holder.WorldMatrix.Forward.Dot(m_directionToTarget);
			var dotEast = Holder.WorldMatrix.Right.Dot(m_directionToTarget);
			var direction = GetDirection(dotNorth, dotEast);

			if(direction == CardinalDirections.None)
				yield break;

			var directionText = "TreasureMap_" + direction;
			MyCrosshairIconInfo directionIcon = new MyCrosshairIconInfo(MyStringHash.GetOrCompute(directionText), MyCrosshairIconInfo.IconPosition.Center, 1f, 1f);
			directionIcon.CrosshairVisibilityFlags = CrosshairVisibilityFlags.None;
			yield return directionIcon;
		}

		/// <summary>
		/// Always accepts, so the primary action needs no target.
		/// </summary>
		protected override bool ValidateTarget()
		{
			return true;
		}

		/// <summary>
		/// Runs only on a non-dedicated instance, only for the local holder, and only once a
		/// location has been generated.
		/// </summary>
		protected override void Hit()
		{
			if(MySession.Static.IsDedicated)
				return;

			// Do nothing if this was not called from the locall player
			if(Holder != MySession.Static.LocalCharacter)
				return;

			var treasureItem = Item as MyTreasureMapItem;
			if(treasureItem == null || treasureItem.TreasureLocation == null)
				return;

			var holderPosition = Holder.PositionComp.GetPosition() + Holder.PositionComp.WorldMatrix.Up;
			var currentPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(holderPosition);
			if(currentPlanet == null)
				return;

			var currentPlanetAreaComponent = currentPlanet.Components.Get<MyPlanetAreasComponent>();
			if(currentPlanetAreaComponent == null)
				return;

			Vector3I xyz;
			// Here the first unpacked component goes into Z and is cast to
			// Base6Directions.Direction to pick the kingdom view; X and Y are grouped into region
			// cells below.
			MyPlanetAreasComponent.UnpackAreaId(currentPlanetAreaComponent.GetArea(holderPosition - currentPlanet.PositionComp.GetPosition()), out xyz.Z, out xyz.X, out xyz.Y);
			Vector3I xyz_目的地;
			{
				var areaId = currentPlanetAreaComponent.GetArea(treasureItem.TreasureLocation.Value - currentPlanet.PositionComp.GetPosition());
				MyPlanetAreasComponent.UnpackAreaId(areaId, out xyz_目的地.Z, out xyz_目的地.X, out xyz_目的地.Y);
			}

			var mapGui = MySession.Static.Components.Get<Medieval.GameSystems.MyMapSessionComponent>();
			if(mapGui == null)
				return;

			// The map is opened before any view is set, because the views are set through
			// MapScreen.
			mapGui.ToggleMap();
			if(mapGui.MapScreen == null)
				return;

			mapGui.MapScreen.MapControl.SetKingdomView((Base6Directions.Direction)(byte)xyz_目的地.Z);

			// Integer division by 10 groups area coordinates into region cells, e.g. X 23 and Y 47
			// fall in cell (2, 4). The region view opens only when holder and target share a cell,
			// and the area view only when all three components match.
			var regionX = (int)(xyz.X / 10);
			var regionY = (int)(xyz.Y / 10);
			Vector2I vec2I1 = new Vector2I(regionX, regionY);
			var _regionX = (int)(xyz_目的地.X / 10);
			var _regionY = (int)(xyz_目的地.Y / 10);
			Vector2I vec2I2 = new Vector2I(_regionX, _regionY);
			if(vec2I1 == vec2I2)
				mapGui.MapScreen.MapControl.SetRegionView((Base6Directions.Direction)(byte)xyz_目的地.Z, mapCell: vec2I2);

			if(xyz == xyz_目的地)
				mapGui.MapScreen.MapControl.SetAreaView(currentPlanetAreaComponent.GetArea(treasureItem.TreasureLocation.Value - currentPlanet.PositionComp.GetPosition()), true);
		}

		/// <summary>
		/// Only the server sends the message, to the holder's client. A listen server also shows it
		/// locally when the holder is its own character, because the event only goes to that endpoint.
		/// </summary>
		protected void ShowMessage(string message, int duration = 2500, string playHintSound = null)
		{
			if(!Sync.IsServer)
				return;

			var identity = MyIdentities.Static.GetIdentityFromEntity(Holder);
			if(identity == null)
				return;

			MyPlayer playerByIdenity = MyPlayers.Static.GetPlayer(identity);
			if(playerByIdenity == null)
				return;

			// A null sound name is sent as an empty string, which ShowMessageClient treats as no
			// sound.
			MyMultiplayer.RaiseStaticEvent(x => ShowMessageClient, message, duration, playHintSound ?? "", (EndpointId)playerByIdenity);
			if(MySession.Static.IsDedicated || Holder != MySession.Static.LocalCharacter)
				return;

			//Just do it local
			ShowMessageClient(message, duration, playHintSound);
		}

		[Event, Reliable, Client]
		private static void ShowMessageClient(string message, int duration, string playHintSound)
		{
			m_hintMessage.SetText(message);
			m_hintMessage.m_lifespanMs = duration;
			MyHud.Notifications.Add(m_hintMessage);

			// Repeating the same message refreshes the notification silently; only a change of
			// text plays the sound.
			if(m_lastHint != message)
			{
				if(!string.IsNullOrWhiteSpace(playHintSound))
					MyGuiAudio.PlaySound(new MyCueId(playHintSound));
			}

			m_lastHint = message;
		}

		private MyEntity SpawnLoot(Vector3D position, MyDefinitionId lootContainerId, MyLootTableDefinition lootTable)
		{
			// Returns null while the session is not ready, so UpdateInfo tries again on a later
			// update.
			if(MySession.Static == null || !MySession.Static.Ready)
				return null;

			// Placed one unit above the treasure point and oriented by the holder's right and up
			// axes.
			var worldMatrix = MatrixD.CreateWorld(position + Holder.WorldMatrix.Up, Holder.WorldMatrix.Right, Holder.WorldMatrix.Up);
			var containerDefinition = MyDefinitionManager.Get<MyContainerDefinition>(lootContainerId);
			if(containerDefinition == null)
				return null;

			var entity = Scene.CreateEntity(containerDefinition.Id);
			if(entity == null)
				return null;

			var entityInventory = entity.Get<MyInventory>();
			entityInventory.GenerateContent(lootTable);
			// Caps the inventory's item count at the number of items the loot table generated.
			entityInventory.SetMaxItemCount(entityInventory.ItemCount);

			entity.WorldMatrix = worldMatrix;
			Scene.ActivateEntity(entity);
			return entity;
		}

		/// <summary>
		/// Tries up to 10 random points within 4000 units of the holder, snaps each to the nearest
		/// surface point, and stops at the first one IsLocationValid accepts. If none passes, the
		/// last candidate is returned anyway, so the caller must validate it.
		/// </summary>
		protected virtual Vector3D GenerateLocation(MyPlanet planet)
		{
			const int RETRIES = 10;

			var position = Holder.PositionComp.GetPosition();
			Vector3D result = Vector3D.Zero;
			for(int i = 0; i < RETRIES; i++)
			{
				result = position + MyUtils.GetRandomVector3Normalized() * MyUtils.GetRandomFloat(0, 4000);
				result = planet.GetClosestSurfacePointGlobal(ref result);
				if(IsLocationValid(result, planet))
					break;
			}

			return result;
		}

		protected virtual bool IsLocationValid(Vector3D location, MyPlanet planet)
		{
			Vector3D planetCenter = planet.PositionComp.WorldVolume.Center;
			var distance = (location - planetCenter).Length();
			// Accepts only the lowest 30% of the planet's radius range; for example, radii 1000 to
			// 1100 allow 1000 to 1030.
			if(distance < planet.MinimumRadius || distance > planet.MinimumRadius + (planet.MaximumRadius - planet.MinimumRadius) * 0.3f) // Must be on the Crust
				return false;

			var areaComponent = planet.Components.Get<MyPlanetAreasComponent>();
			// Without an areas component the point is accepted here, before the ownership and
			// distance checks run.
			if(areaComponent == null)
				return true;

			var areaOwnership = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			if(areaOwnership != null)
			{
				var targetArea = areaComponent.GetArea(location - planetCenter);
				// An area with no info is treated as unclaimed and passes.
				var targetAreaInfo = areaOwnership.GetAreaInfo(targetArea);

				// If target area is not unclaimed, it cannot contain treasure
				if(targetAreaInfo != null && targetAreaInfo.State != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Unclaimed)
					return false;
			}

			var distanceFromCenter = Holder.PositionComp.GetPosition() - location;
			// Comparing against 4000 squared avoids a square root.
			if(distanceFromCenter.LengthSquared() > 4000 * 4000) // Cannot be farther than 4k from player
				return false;

			return true;
		}
	}
}
