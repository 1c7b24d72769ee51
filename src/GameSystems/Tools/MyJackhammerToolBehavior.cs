/*
 * Lets a hand tool break pieces off the block the player aims at, with all changes made on the
 * server. Start records which hand action began, and Hit later reads it to choose what to do. Hit
 * turns the block into a fractured block and casts the aim ray in the block's local space to find
 * the hit piece. It then chips or removes that piece, and clears grid connections that are no
 * longer valid if the block is still fractured and in the grid.
 */
using Havok;
using Medieval.Definitions.Tools;
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Definitions.Tools;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Multiplayer;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game.Entity;
using VRage.Input;
using VRage.Models;
using VRage.Serialization;
using VRageMath;
using VRageRender;

namespace Medieval.GameSystems.Tools
{
	[MyHandItemBehavior(typeof(MyObjectBuilder_JackhammerToolBehaviorDefinition))]
	public class MyJackhammerToolBehavior : MyToolBehaviorBase
	{
		/// <summary>
		/// Written by Start and read by Hit, so Hit acts on whichever action started most recently.
		/// </summary>
		private MyHandItemActionEnum m_currentAction;

		private new MyJackhammerToolBehaviorDefinition Definition => (MyJackhammerToolBehaviorDefinition)base.Definition;

		protected override bool ValidateTarget()
		{
			MyEntity entity = Target.Entity;
			if (entity != null)
			{
				// Walks up the parents to the nearest entity with physics, so a part without
				// physics still counts as a target if something above it has physics.
				while (entity != null && entity.Physics == null)
				{
					entity = entity.Parent;
				}
				if (entity != null && entity.Physics != null)
				{
					return true;
				}
			}
			return false;
		}

		protected override bool Start(MyHandItemActionEnum action)
		{
			m_currentAction = action;
			return true;
		}

		protected override void Hit()
		{
			// Clients return here, so block state changes only on the server.
			if (!Sync.IsServer)
			{
				return;
			}
			MyBlock block = Target.Block;
			if (block == null)
			{
				return;
			}
			MyEntity topMostParent = Target.Entity.GetTopMostParent();
			MyGridBlockFracturingComponent fracturingComponent = topMostParent.Get<MyGridBlockFracturingComponent>();
			if (fracturingComponent == null)
			{
				return;
			}
			fracturingComponent.ConvertToFracturedBlock(Target.Block);
			MyGridDataComponent gridData = topMostParent.Get<MyGridDataComponent>();
			MatrixD blockWorldMatrix = gridData.GetBlockWorldMatrix(block, ignoreAtmosphereScaling: false);
			// The collision shape is in the block's local space, so the world ray ends must be
			// moved into that space first.
			MatrixD worldToBlock = MatrixD.Invert(blockWorldMatrix);
			MyTransformD aimTransform = TargetingComponent.AimTransform;
			Vector3D position = aimTransform.Position;
			// The ray runs 8 units forward from the aim position.
			Vector3D to = position + aimTransform.Rotation.Forward * 8f;
			Vector3 rayFrom = (Vector3)Vector3D.Transform(position, ref worldToBlock);
			Vector3 rayTo = (Vector3)Vector3D.Transform(to, ref worldToBlock);
			HkShape.ShapeHitInfo hitInfo = default(HkShape.ShapeHitInfo);
			if (Target.Block.GetCollisionShapeSafe().CastRay(rayFrom, rayTo, 0u, ref hitInfo))
			{
				// The shape key of the first hit identifies which fractured piece was struck.
				uint shapeKey = hitInfo.GetShapeKey(0);
				MyRenderProxy.DebugDrawText2D(Vector2.One, shapeKey.ToString(), Color.AliceBlue, 1f);
				if (m_currentAction == MyHandItemActionEnum.Primary)
				{
					// Holding Ctrl with the primary action passes no shape key, so no single hit
					// piece is chosen.
					if (MyInput.Static.IsAnyCtrlKeyDown())
					{
						fracturingComponent.ChipOffFracturedPieces(Target.Block, null, storeAsJetpackTool: false, out var _, null);
					}
					else
					{
						fracturingComponent.ChipOffFracturedPiece(Target.Block, shapeKey, storeAsJetpackTool: false, out var _);
					}
				}
				else
				{
					fracturingComponent.RemoveFracturedPiece(Target.Block, shapeKey);
				}
				// Connections are pruned only if the grid still holds this exact block and its
				// model is still a fractured compound.
				if (gridData.GetBlock(Target.Block.Id) == Target.Block && Target.Block.Model is MyFracturedCompoundModel)
				{
					fracturingComponent.RemoveInvalidGridConnections(Target.Block);
				}
			}
		}
	}
}
