/*
 * Runs a hand tool that only acts on trees. A target qualifies when it is an environment-sector
 * item whose definition has a cuttable proxy module, or an entity the cuttable module reports as a
 * fractured tree. Target validation and the tool-use check apply the same combat rule, and a
 * fractured target switches on a log mode that changes the effect and the camera shake. On each
 * hit the server passes the target to the cutting component and wears the tool by one if the cut
 * succeeds. A flag refreshed whenever the target changes controls the crosshair icon and the hint
 * text.
 */
using Medieval.Entities.Components.Combat;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Definitions.Equipment;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage.Components.Entity.Camera;
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.GUI.Crosshair;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using Sandbox.Game.Inventory;
using VRageRender;
using Medieval.Definitions.Tools;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Game.Multiplayer;
using VRage;
using Sandbox.Game.WorldEnvironment.Definitions;
using Sandbox.Game.Gui;
using Sandbox.Game.WorldEnvironment.Modules;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof(MyObjectBuilder_TreeCutterToolBehaviorDefinition))]
	public class MyTreeCutterItemBehavior : MyToolBehaviorBase
	{
		private readonly MyStringHash CutIcon = MyStringHash.GetOrCompute("Cut");

		/// <summary>
		/// Set by ValidateTarget when the target is a fractured tree rather than a standing one;
		/// read by GetEffect and Hit.
		/// </summary>
		private bool m_logAnimation = false;
		/// <summary>
		/// Recomputed on each target change; gates the crosshair icon and the hint text.
		/// </summary>
		private bool m_targetValid = false;
		/// <summary>
		/// Null when the holder has no combat component, in which case the combat rule is skipped.
		/// </summary>
		private MyCombatComponent m_combatComponent = null;


		public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
		{
			base.Init(holder, item, definition);
			this.m_combatComponent = base.Holder.Get<MyCombatComponent>();
		}

		protected override bool ValidateTarget()
		{
			bool isTargetTree = IsTargetTree(Target);
			bool isEntityFracturedTree = MyCuttableEnvironmentModule.IsEntityFracturedTree(Target.Entity);

			// A swing in progress rejects the target. If the holder only wants combat mode and
			// aims at a tree or fractured tree, the pending swing is interrupted so cutting takes
			// over; any other target is rejected.
			if(m_combatComponent != null)
			{
				if(m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
				{
					bool shouldCancelCombatActionForCuttingWithBladeVisible = !m_combatComponent.IsSwinging && (isTargetTree || isEntityFracturedTree);

					if(shouldCancelCombatActionForCuttingWithBladeVisible)
						m_combatComponent.InterruptSwing();
					else
						return false;
				}
			}

			// Reset before each check so an earlier log target does not carry over. A standing
			// tree is tested first, so it wins over the fractured-tree case.
			m_logAnimation = false;

			// Target is part of a tree
			if(isTargetTree)
				return true;

			// Target is a fractured tree
			if(Target.Entity != null && MyCuttableEnvironmentModule.IsEntityFracturedTree(Target.Entity))
			{
				m_logAnimation = true;
				return true;
			}

			return false;
		}

		protected override bool CanUseTool()
		{
			bool isTargetTree = IsTargetTree(Target);
			bool isEntityFracturedTree = MyCuttableEnvironmentModule.IsEntityFracturedTree(Target.Entity);

			// Same combat rule as ValidateTarget, then defers to the base checks.
			if(m_combatComponent != null)
			{
				if(m_combatComponent.IsSwinging || m_combatComponent.WantsCombatMode)
				{
					bool shouldCancelCombatActionForCuttingWithBladeVisible = !m_combatComponent.IsSwinging && (isTargetTree || isEntityFracturedTree);

					if(shouldCancelCombatActionForCuttingWithBladeVisible)
						m_combatComponent.InterruptSwing();
					else
						return false;
				}
			}

			return base.CanUseTool();
		}

		private bool IsTargetTree(MyDetectedEntityProperties target)
		{
			// Only environment sector items are checked here; any other entity returns false, and
			// callers test fractured trees separately.
			var envSector = target.Entity as MyEnvironmentSector;
			if(envSector != null)
			{
				var targetTreeDef = GetEnvironmentItemDefinitionForShapeKey(envSector, target.ShapeKey);
				if(!targetTreeDef.HasValue)
					return false;

				// Check if the Env Item is a cuttable supporting proxy.
				if(targetTreeDef.Value.Type.ProxyModules != null && targetTreeDef.Value.Type.ProxyModules.Any(x => typeof(MyCuttableEnvironmentModule).IsAssignableFrom(x.Type)))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null when the sector is closed, the shape key resolves to no item, the data view
		/// is missing or the index falls outside it. Otherwise the sector owner resolves the item's
		/// definition index.
		/// </summary>
		private static MyEnvironmentItemDefinition? GetEnvironmentItemDefinitionForShapeKey(MyEnvironmentSector sector, uint shapeKey)
		{
			if(sector.IsClosed)
				return null;

			int itemIndex;
			if(!sector.GetItemFromShapeKey(shapeKey, out itemIndex))
				return null;

			if(sector.DataView == null)
				return null;

			if(itemIndex < 0 || itemIndex >= sector.DataView.Items.Count)
				return null;

			var item = sector.DataView.Items[itemIndex];
			return sector.Owner.GetItemDefinitionFromIndex(item.DefinitionIndex);
		}

		protected override MyToolBehaviorDefinition.ActionData GetEffect()
		{
			// Standing trees use the base effect; only log mode swaps in PrimaryLogEffect from the
			// tree cutter definition.
			if(!m_logAnimation)
				return base.GetEffect();

			var definition = Definition as MyTreeCutterToolBehaviorDefinition;

			if(definition == null)
			{
				MyLog.Default.Error("No Log animation specified! Class: MyTreeCutterTool");
				return base.GetEffect();
			}

			return definition.PrimaryLogEffect;
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			if(action != MyHandItemActionEnum.Primary)
				return false;

			return true;
		}

		protected override void Hit()
		{
			// The shake runs for the local holder on every instance, along up for logs and along
			// right for standing trees; the cut itself runs only on the server.
			if(Holder == MySession.Static.LocalCharacter && MyCameraComponent.ActiveCamera != null)
			{
				MyCameraComponent.ActiveCamera.Shake.Start(0.1, 0.025, m_logAnimation ? Holder.WorldMatrix.Up : Holder.WorldMatrix.Right);
			}

			if(!Sync.IsServer)
				return;

			// Removes the vertical part of the offset from the holder's center to the hit point,
			// so the cut lands at the holder's center height; e.g. a hit 0.8 above center is moved
			// down 0.8.
			var hitDir = Target.Position - Holder.PositionComp.WorldAABB.Center;
			var hitDirOnRotationAxis = hitDir.Dot(Holder.PositionComp.WorldMatrix.Up);

			var hitAdjustmentVector = Holder.PositionComp.WorldMatrix.Down * hitDirOnRotationAxis;

			// Durability drops by one only when the cutting component reports a cut.
			var hitPosition = Target.Position + hitAdjustmentVector;

			// push this through the cutting component
			if(MyCuttingComponent.Cut(Target.Entity, Target.ShapeKey, Definition.Efficiency, hitPosition, Target.Normal, Holder.PositionComp.WorldAABB.Center))
				UpdateDurability(-1);
		}

		protected override void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps)
		{
			base.OnTargetEntityChanged(myEntityProps);

			// Target is part of a tree
			if(IsTargetTree(myEntityProps))
			{
				m_targetValid = true;
				return;
			}


			// Target is a fractured tree
			if(myEntityProps.Entity != null && MyCuttableEnvironmentModule.IsEntityFracturedTree(myEntityProps.Entity))
			{
				m_targetValid = true;
				return;
			}

			m_targetValid = false;
		}

		public override IEnumerable<MyCrosshairIconInfo> GetIconsStates()
		{
			// Calls CanUseTool, so querying icons can interrupt a pending combat swing when the
			// holder aims at a tree.
			if(!CanUseTool())
				yield break;

			if(!m_targetValid)
				yield break;

			yield return new MyCrosshairIconInfo(CutIcon, MyCrosshairIconInfo.IconPosition.Right, 1f, 1f);
		}

		public override IEnumerable<string> GetHintTexts()
		{
			if(!CanUseTool())
				yield break;

			if(!m_targetValid)
				yield break;

			yield return MyTexts.GetString(MyMedievalTexts.Notification_TreeCutterToolBehavior);
		}
	}
}
