/*
 * Places objects onto the owner block, either the objects a player is manipulating or a
 * "ProjectileCatapult" item from the user's inventory. On a client, Use only sends a request
 * through SyncObject; on the server it calls UseInternal. For each object the player is holding,
 * UseInternal computes a target just above and to the right of the owner's origin and settles it
 * with a shape cast. The object is moved there only if a clearance cast and a penetration query
 * find nothing in the way; it is then stopped and the player's manipulation is force-dropped. When
 * no player controls the user, or the player holds nothing, TryPlaceFromInventory spawns one item
 * at the owner instead. GetActionInfo picks the matching hint by checking whether the local human
 * player is holding anything.
 */
using System;
using System.Collections.Generic;
using Havok;
using Medieval.Constants;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using VRage.Entities.Gravity;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Physics;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;
using Sandbox.Engine.Physics;
using Sandbox.Game.Components;

namespace Medieval.Entities.Cube
{
	[MyUseObject("placement")]
	class MyUseObjectPlacement : MyUseObjectBase, IMyMedievalUseObject
	{
		/// <summary>
		/// Dummy transform relative to the owner, used for ActivationMatrix.
		/// </summary>
		private readonly Matrix LocalMatrix;

		public MySyncUseObject SyncObject { get; private set; }

		public MyUseObjectPlacement(MyEntity owner, MyModelDummy dummyData, uint key)
			:base(owner, dummyData)
		{
			LocalMatrix = dummyData.Matrix;
			// Keyed by the owner's entity id and the dummy key so the request reaches this use
			// object; the flags allow every client to send it.
			SyncObject = new MySyncUseObject(base.Owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
		}

		public override MatrixD ActivationMatrix { get { return LocalMatrix * base.Owner.WorldMatrix; } }
		public override MatrixD WorldMatrix { get { return base.Owner.WorldMatrix; } }

		public override int InstanceID { get { return -1; } }
		public override bool ShowOverlay { get { return true; } }

		public override UseActionEnum GetPrimaryAction()
		{
			return UseActionEnum.Manipulate;
		}

		public override UseActionEnum SupportedActions { get { return UseActionEnum.Manipulate; } }

		public override void Use(UseActionEnum actionEnum, MyEntity entity)
		{
			// Clients never place anything themselves; the request sends direction 0, matching the
			// server's direct call below.
			if (!Sync.IsServer)
			{
				SyncObject.RequestUse(Owner.EntityId, entity.EntityId, actionEnum, 0.0f);

				return;
			}

			UseInternal(actionEnum, entity, 0);
		}

		private bool TryPlaceFromInventory(MyEntity entityWithInv)
		{
			// Only the character's main inventory is searched, for the first item with the
			// "ProjectileCatapult" subtype.
			MyInventoryBase inventory = entityWithInv.GetInventory(MyCharacterConstants.MainInventory);

			if (inventory == null)
				return false;

			MyInventoryItem itemProxy = inventory.FindItem(MyStringHash.GetOrCompute("ProjectileCatapult"));

			if (itemProxy == null)
				return false;

			// On a client, finding the item is enough to return true; spawning and removing the
			// item happen only on the server.
			if (Sync.IsServer)
			{
				MatrixD projectileSpawnMatrix = Owner.PositionComp.WorldMatrix;
				// First test spot, in the owner's axes: 0.15 up and 0.2 right of its origin.
				projectileSpawnMatrix.Translation = Owner.WorldMatrix.Translation + Owner.WorldMatrix.Up * 0.15 + Owner.WorldMatrix.Right * 0.2;

				// A sphere of radius 0.33 must fit there, or nothing is spawned and the item stays
				// in the inventory.
				if (!CanSpawnInPosition(new HkSphereShape(0.33f), ref projectileSpawnMatrix))
					return false;

				MyEntity spawnedEntity = itemProxy.Clone(1).SpawnEntity(projectileSpawnMatrix);

				if (spawnedEntity == null)
					return false;

				// The item is removed only after the spawn succeeded, so a failed spawn consumes
				// nothing.
				inventory.Remove(itemProxy, 1);

				// TransformNormal rotates the local bounds center without translating it, giving
				// the offset from the entity's origin to its center in world axes.
				Vector3D oldCenter = Vector3D.TransformNormal(spawnedEntity.PositionComp.LocalAABB.Center, spawnedEntity.PositionComp.WorldMatrix);
				float offset = spawnedEntity.PositionComp.LocalVolume.Radius / 2;

				// The final spot is raised by half the bounding-sphere radius, so a radius of 0.6
				// lifts it 0.3 along the owner's Up axis; subtracting the center offset then puts
				// the bounds center, not the origin, at that spot.
				projectileSpawnMatrix.Translation = Owner.WorldMatrix.Translation + Owner.WorldMatrix.Up * offset + Owner.WorldMatrix.Right * 0.2;
				projectileSpawnMatrix.Translation -= oldCenter;

				spawnedEntity.PositionComp.SetPosition(projectileSpawnMatrix.Translation);
			}

			return true;
		}

		private static bool CanSpawnInPosition(HkShape shape, ref MatrixD spawnMatrix)
		{
			Vector3D spawnPosition = spawnMatrix.Translation;
			// The cast starts 0.01 along the matrix's Up axis, and the spot counts as free only
			// when the cast reports no hit.
			spawnPosition += spawnMatrix.Up * 0.01;

			return MyPhysicsSandbox.CastShape(spawnPosition, shape, ref spawnMatrix).HasValue == false;
		}

		public bool UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
		{
			// Any action other than Manipulate succeeds without doing anything.
			if (actionEnum != UseActionEnum.Manipulate)
				return true;

			MyManipulationComponent manipulationComponent = MySession.Static.Components.Get<MyManipulationComponent>();
			if (manipulationComponent == null)
				return false;

			MyPlayer.PlayerId id = new MyPlayer.PlayerId();
			List<MyEntity> manipulatedEntities = new List<MyEntity>();

			// A user with no controlling player skips manipulation and falls back to the
			// inventory.
			MyPlayer controllingPlayer = MyPlayers.Static.GetControllingPlayer(entity);
			if (controllingPlayer == null)
			{
				return TryPlaceFromInventory(entity);
			}
			else
			{
				id = controllingPlayer.Id;
				manipulatedEntities = manipulationComponent.GetManipulatedObjects(controllingPlayer.Id);
			}

			if (manipulatedEntities.Count == 0)
			{
				return TryPlaceFromInventory(entity);
			}

			// Each held entity is handled on its own: one that is blocked stays held while others
			// may still be placed.
			foreach (var manipulatedEntity in manipulatedEntities)
			{
				float volume = manipulatedEntity.PositionComp.LocalVolume.Radius;

				// The negated normalized gravity at the entity's position, so this vector points
				// away from gravity.
				Vector3 gravity = -Vector3.Normalize(MyGravityProviderSystem.CalculateTotalGravityInPoint(manipulatedEntity.WorldMatrix.Translation));

				MatrixD projectileSpawnMatrix = manipulatedEntity.PositionComp.WorldMatrix;

				Vector3D oldCenter = Vector3D.TransformNormal(manipulatedEntity.PositionComp.LocalAABB.Center, manipulatedEntity.PositionComp.WorldMatrix);
				float offset = volume / 2;

				// Same target as the inventory path: half the entity's radius up and 0.2 right of
				// the owner's origin, corrected for the offset to the entity's center.
				projectileSpawnMatrix.Translation = Owner.WorldMatrix.Translation + Owner.WorldMatrix.Up * offset + Owner.WorldMatrix.Right * 0.2;
				projectileSpawnMatrix.Translation -= oldCenter;

				// The cast starts one radius from the target, in the direction of gravity, and
				// sweeps the entity's own rigid-body shape with filter layer 15.
				Vector3D source = projectileSpawnMatrix.Translation - gravity * volume;

				HkShape shape = manipulatedEntity.Physics.RigidBody.GetShape();

				float? targetHit = MyPhysicsSandbox.CastShape(source, shape, ref projectileSpawnMatrix, 15, 0);

				// A missing or zero hit leaves the target unchanged; any other hit moves it
				// against gravity by the returned value.
				if (targetHit.HasValue && targetHit.Value != 0)
				{
					projectileSpawnMatrix.Translation += gravity * targetHit.Value;
				}

				if (CanSpawnInPosition(shape, ref projectileSpawnMatrix))
				{
					Vector3D position = projectileSpawnMatrix.Translation;
					Quaternion rotation = Quaternion.CreateFromRotationMatrix(projectileSpawnMatrix);
					List<HkBodyCollision> collidingWithSpawnedObject = new List<HkBodyCollision>();

					// A second check after the clearance cast, collecting every body the shape
					// would overlap at the final pose.
					MyPhysics.GetPenetrationsShape(shape, ref position, ref rotation, collidingWithSpawnedObject, 15);

					// Contacts with the entity itself, the owner and the owner's parent are
					// dropped, so resting against the block does not block placement.
					collidingWithSpawnedObject.RemoveAll(body =>
					{
						var collisionEntity = body.GetCollisionEntity();
						return collisionEntity == manipulatedEntity || collisionEntity == base.Owner || collisionEntity == base.Owner.Parent;
					});

					if (collidingWithSpawnedObject.Count == 0)
					{
						// Position and velocities are set before the forced drop, so the entity is
						// released at rest on the block.
						manipulatedEntity.PositionComp.SetWorldMatrix(projectileSpawnMatrix);
						manipulatedEntity.Physics.LinearVelocity = Vector3.Zero;
						manipulatedEntity.Physics.AngularVelocity = Vector3.Zero;

						if (Sync.IsServer)
						{
							if (manipulationComponent != null)
							{
								manipulationComponent.StopManipulationSynced(id, MyManipulationComponent.ForceMode.ForceDrop);
							}
						}
					}
					else
					{
						// With any other overlap the entity is left where the player holds it.
						collidingWithSpawnedObject.Clear();
					}
				}
			}

			// Returns true even when no held entity could be placed.
			return true;
		}

		public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
		{
			// Without a manipulation component, or with nothing held, the inventory hint is shown.
			MyManipulationComponent manipulationComponent = MySession.Static.Components.Get<MyManipulationComponent>();

			var manipulatedEntities = manipulationComponent?.GetManipulatedObjects(MySession.Static.LocalHumanPlayer.Id);

			if (manipulatedEntities != null && manipulatedEntities.Count > 0)
			{
				return new MyActionDescription
				{
					Text = MyMedievalTexts.NotificationHintPressToPlaceManipulated,
					FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false) }
				};
			}

			return new MyActionDescription
			{
				Text = MyMedievalTexts.NotificationHintPressToPlaceFromInventory,
				FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false) }
			};
		}

		public override bool ContinuousUsage { get { return false; } }
		public override bool HandleInput()
		{
			return false;
		}

		public override void OnSelectionLost()
		{
		}
		public override bool PlayIndicatorSound { get { return true; } }
	}
}
