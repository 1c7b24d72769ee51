/*
 * Places a new entity where the holder aims on a static physics body, using up one unit of the
 * held item. Each target change stores and checks the target, and the cached result drives the
 * crosshair icon and the hint text. Hit runs only on the server: it stands the entity upright
 * against local gravity, facing the holder's level forward direction, and gives it a one-unit copy
 * of the item. It then activates the entity, removes one unit from the inventory and plays an
 * impact effect.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Tools;
using Sandbox.Definitions.Inventory;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.SessionComponents;
using VRage;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Entities;
using VRage.Game.Entity;
using VRage.GUI.Crosshair;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof(ObjectBuilders.Definitions.Tools.MyObjectBuilder_EntityPlacerBehaviorDefinition), true)]
	public class MyEntityPlacerBehavior : MyToolBehaviorBase
	{
		/// <summary>
		/// Set on each target change and read only by the icon and hint methods.
		/// </summary>
		private bool m_validTarget;

		private MyEntityPlacerBehaviorDefinition Definition => (MyEntityPlacerBehaviorDefinition)base.Definition;

		protected override bool ValidateTarget()
		{
			MyEntity entity = Target.Entity;
			if (entity != null)
			{
				// Climbs to the nearest ancestor with physics, so a physics-less child counts by
				// its parent; only a static body is accepted.
				while (entity != null && entity.Physics == null)
				{
					entity = entity.Parent;
				}
				if (entity != null && entity.Physics != null && entity.Physics.IsStatic)
				{
					return true;
				}
			}
			return false;
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			return true;
		}

		protected override void Hit()
		{
			if (!Sync.IsServer)
			{
				return;
			}
			// In zero gravity the normalized zero vector is invalid, so world up is used instead.
			Vector3D vector3D = Vector3D.Normalize(-VRage.Entities.Gravity.MyGravityProviderSystem.CalculateNaturalGravityInPoint(Target.Position, true));
			if (!vector3D.IsValid())
			{
				vector3D = Vector3D.Up;
			}
			// Drops the up component from the holder's forward; looking straight down leaves near
			// zero length, so a random perpendicular is used.
			Vector3D value = Vector3D.Reject(base.Holder.WorldMatrix.Forward, vector3D);
			if (Math.Abs(value.LengthSquared()) < 1E-07)
			{
				value = MyUtils.GetRandomPerpendicularVector(ref vector3D);
			}
			else
			{
				value.Normalize();
			}
			MyEntity myEntity = base.Scene.CreateEntity(Definition.EntityDefinitionId);
			myEntity.Components.Add(new MyInventoryItemComponent(base.Item.Clone(1)));
			myEntity.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(Target.Position, value, vector3D));
			base.Scene.ActivateEntity(myEntity);
			Equipment.Inventory.Remove(base.Item, 1);
			// Falls back to the item's physical material when the definition gives no tool head
			// material.
			MyDestructionEffectsComponent.PlayEffect(Definition.ToolheadMaterial ?? base.Item.GetDefinition().PhysicalMaterial, Target.HitMaterial, Target.Position, Target.Normal, 1f);
		}

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			if (m_validTarget)
			{
				yield return new MyCrosshairIconInfo(MyStringHash.GetOrCompute("EntityPlacer"), MyCrosshairIconInfo.IconPosition.Center, 1f, 1f);
			}
		}

		public override IEnumerable<string> GetHintTexts()
		{
			if (m_validTarget)
			{
				MyHandItemDefinition myHandItemDefinition = null;
				if (base.Item != null)
				{
					myHandItemDefinition = base.Item.GetDefinition();
				}
				if (myHandItemDefinition != null)
				{
					yield return string.Format(VRage.MyTexts.GetString(MyMedievalTexts.Notification_EntityPlacerBehavior), myHandItemDefinition.DisplayNameText);
				}
				else
				{
					yield return string.Format(VRage.MyTexts.GetString(MyMedievalTexts.Notification_EntityPlacerBehavior), "an item");
				}
			}
		}

		protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
		{
			base.OnTargetEntityChanged(myEntityProps);
			Target = myEntityProps;
			m_validTarget = ValidateTarget();
		}
	}
}
