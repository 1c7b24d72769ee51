/*
 * Lets a fractured tree model be cut apart one piece group at a time. On scene add the component
 * maps each model part index to the cutting group that owns its shape. Cut uses that map to find
 * the group nearest the cut and a neighbor group that links back to it. With such a neighbor,
 * SplitGroups moves g1's side into a separate entity and settles which bodies stay static; without
 * one, DestroyGroup removes the group, spawns its items and may report a cut root to the origin
 * sector. A voxel contact callback plays a fall sound once the tree lands while rotating.
 */
using System.Collections.Generic;
using Havok;
using Medieval.Definitions;
using Medieval.ObjectBuilders.Components.Trees;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Engine.Physics;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.World;
using Sandbox.Definitions;
using VRage;
using VRage.Components;
using VRage.Components.Entity.Destruction;
using VRage.Components.Physics;
using VRage.Entity.EntityComponents;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Scene;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game;
using VRage.Library.Collections;
using VRageMath;
using VRage.Physics;
using VRage.Models;
using VRage.ObjectBuilders.Inventory;
using VRage.Utils;

namespace Medieval.Entities.Components.Trees
{
	/// <summary>
	/// The two dependencies are the components held in the [Automatic] fields below, which cutting,
	/// splitting and piece removal use.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_CuttableTreeComponent))]
	[MyDependency(typeof(MyModelComponent))]
	[MyDependency(typeof(MyEntityFracturingComponent))]
	public class MyCuttableTreeComponent : MyEntityComponent
	{
		[Automatic]
		private readonly MyModelComponent m_modelComponent;
		[Automatic]
		private readonly MyEntityFracturingComponent m_fracturingComponent;
		/// <summary>
		/// Maps asset name to part index, read from a freshly built copy of the original model. If
		/// two parts share an asset name, the later index wins.
		/// </summary>
		private readonly Dictionary<string, int> m_breakablePieceIndices = new Dictionary<string, int>();
		/// <summary>
		/// Maps part index to its owning cutting group. A part whose asset name is in no group's
		/// SourceBreakableShapes has no entry and is never chosen by a cut. A shape listed by
		/// several groups belongs to the last of them in CuttingGroups.
		/// </summary>
		private readonly Dictionary<int, MyCuttingDefinition.MyCuttingGroup> m_breakablePieceGroups = new Dictionary<int, MyCuttingDefinition.MyCuttingGroup>();
		/// <summary>
		/// Set by SetOrigin or Deserialize and used by DestroyRoot; EntityId.Null means there is no
		/// origin sector to notify.
		/// </summary>
		private EntityId m_originSectorId;
		private int m_originEnvironmentItemId;
		public MyTreeDefinition TreeDefinition;
		public MyCuttingDefinition CuttingDefinition;
		public override bool IsSerialized => true;
		/// <summary>
		/// A missing definition is written as the default id, and Deserialize passes that id back
		/// to the definition manager on load.
		/// </summary>
		public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
		{
			MyObjectBuilder_CuttableTreeComponent myObjectBuilder_CuttableTreeComponent = (MyObjectBuilder_CuttableTreeComponent)base.Serialize(copy);
			myObjectBuilder_CuttableTreeComponent.TreeDefinitionId = (TreeDefinition == null) ? default(MyDefinitionId) : TreeDefinition.Id;
			myObjectBuilder_CuttableTreeComponent.CuttingDefinitionId = ((CuttingDefinition == null) ? default(MyDefinitionId) : CuttingDefinition.Id);
			myObjectBuilder_CuttableTreeComponent.OriginSectorId = m_originSectorId;
			myObjectBuilder_CuttableTreeComponent.OriginEnvironmentId = m_originEnvironmentItemId;
			return myObjectBuilder_CuttableTreeComponent;
		}
		public override void Deserialize(MyObjectBuilder_EntityComponent builder)
		{
			base.Deserialize(builder);
			MyObjectBuilder_CuttableTreeComponent myObjectBuilder_CuttableTreeComponent = (MyObjectBuilder_CuttableTreeComponent)builder;
			TreeDefinition = MyDefinitionManager.Get<MyTreeDefinition>(myObjectBuilder_CuttableTreeComponent.TreeDefinitionId);
			CuttingDefinition = MyDefinitionManager.Get<MyCuttingDefinition>(myObjectBuilder_CuttableTreeComponent.CuttingDefinitionId);
			// The origin fields are nullable in the builder, so a builder without them loads as
			// the default EntityId and item 0.
			m_originSectorId = (myObjectBuilder_CuttableTreeComponent.OriginSectorId ?? default(EntityId));
			m_originEnvironmentItemId = (myObjectBuilder_CuttableTreeComponent.OriginEnvironmentId ?? 0);
		}
		public override void OnAddedToScene()
		{
			base.OnAddedToScene();
			// The mapping must exist before any Cut; with an empty map no grouped piece is ever
			// found, and Cut changes nothing.
			InitializeFracturePieceMapping();
			RegisterFallingTreeCpCallback();
		}
		public override void OnRemovedFromScene()
		{
			if (base.Entity.Physics != null)
			{
				base.Entity.Physics.ContactPointCallback -= OnFallingTreeCpCallback;
			}
			base.OnRemovedFromScene();
		}
		public void Cut(Vector3D cutWorldPos, Vector3 worldCutNormal, Vector3D cutterWorldPos)
		{
			// Part bounding boxes are compared in the entity's local space, so the cut point is
			// moved there first.
			Vector3 localCutPos = (Vector3)Vector3D.Transform(cutWorldPos, base.Entity.PositionComp.WorldMatrixInvScaled);
			// Without a fractured model or cutting groups, the cut only signals a model change and
			// wakes the rigid body.
			if (!(m_modelComponent.Model is MyFracturedCompoundModel myFracturedCompoundModel) || CuttingDefinition == null || CuttingDefinition.CuttingGroups == null)
			{
				m_modelComponent.RaiseModelChanged(null);
				base.Entity.Physics?.RigidBody?.Activate();
				return;
			}
			// -1 means no live part belongs to a group; then nothing changes and no model change
			// is raised.
			int closestGroupedFracturePiece = GetClosestGroupedFracturePiece(myFracturedCompoundModel, localCutPos);
			if (closestGroupedFracturePiece != -1)
			{
				MyCuttingDefinition.MyCuttingGroup fp = m_breakablePieceGroups[closestGroupedFracturePiece];
				// A null result means no other live group links back to this one, so the group is
				// destroyed instead of split.
				MyCuttingDefinition.MyCuttingGroup closestNeighborGroup = GetClosestNeighborGroup(myFracturedCompoundModel, localCutPos, fp);
				if (closestNeighborGroup != null)
				{
					SplitGroups(myFracturedCompoundModel, fp, closestNeighborGroup, cutWorldPos, worldCutNormal, cutterWorldPos);
				}
				else
				{
					DestroyGroup(myFracturedCompoundModel, fp);
				}
				m_modelComponent.RaiseModelChanged(null);
				base.Entity.Physics?.RigidBody?.Activate();
			}
		}
		/// <summary>
		/// Names are read from a new fractured model of OriginalModel rather than from the live
		/// one, whose parts may already have a null Model after removals. The indices recorded here
		/// are then used directly against the live model's ModelPartsList.
		/// </summary>
		private void InitializeFracturePieceMapping()
		{
			if (!(m_modelComponent.Model is MyFracturedCompoundModel myFracturedCompoundModel) || CuttingDefinition == null)
			{
				return;
			}
			if (CuttingDefinition.CuttingGroups == null)
			{
				return;
			}
			if (!(MyFracturedModelFactory.Static.Create(this, myFracturedCompoundModel.OriginalModel, false) is MyFracturedCompoundModel freshFracturedModel))
			{
				return;
			}
			for (int partIndex = 0; partIndex < freshFracturedModel.ModelPartsList.Count; partIndex++)
			{
				MyModelPart myModelPart = freshFracturedModel.ModelPartsList[partIndex];
				if (myModelPart.Model != null)
				{
					m_breakablePieceIndices[myModelPart.Model.AssetName] = partIndex;
				}
			}
			foreach (MyCuttingDefinition.MyCuttingGroup cuttingGroup in CuttingDefinition.CuttingGroups)
			{
				string[] sourceBreakableShapes = cuttingGroup.SourceBreakableShapes;
				foreach (string key in sourceBreakableShapes)
				{
					if (m_breakablePieceIndices.TryGetValue(key, out var value))
					{
						m_breakablePieceGroups[value] = cuttingGroup;
					}
				}
			}
			// The temporary model is only needed for its asset names, and it is released with this
			// component as owner.
			freshFracturedModel.Dispose(this);
		}
		/// <summary>
		/// Score is the squared distance from the cut to the part's box, minus the group's
		/// BoostPriority squared; the lowest score wins. Example: a part 2 units away with boost 0
		/// scores 4, and one 3 units away with boost 2 scores 9 - 4 = 5, so the first part is
		/// chosen. A cut inside a box has distance 0, and ties keep the lower index.
		/// </summary>
		private int GetClosestGroupedFracturePiece(MyFracturedCompoundModel fracturedModel, Vector3 cutLocalPos)
		{
			int result = -1;
			float bestScore = float.MaxValue;
			for (int i = 0; i < fracturedModel.ModelPartsList.Count; i++)
			{
				if (m_breakablePieceGroups.TryGetValue(i, out var value))
				{
					MyModelPart myModelPart = fracturedModel.ModelPartsList[i];
					if (myModelPart.Model != null)
					{
						BoundingBox boundingBox = myModelPart.Model.BoundingBox.Transform(ref myModelPart.Matrix);
						float score = boundingBox.DistanceSquared(cutLocalPos) - value.BoostPriority * value.BoostPriority;
						if (score < bestScore)
						{
							result = i;
							bestScore = score;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Only parts of other groups qualify, and only when their own NeighborGroups hold a link
		/// to g; the score then uses that link's BoostPriority. A link that runs only from g to the
		/// other group does not count. The method returns the best part's group, or null.
		/// </summary>
		private MyCuttingDefinition.MyCuttingGroup GetClosestNeighborGroup(MyFracturedCompoundModel fracturedModel, Vector3 cutLocalPos, MyCuttingDefinition.MyCuttingGroup g)
		{
			MyCuttingDefinition.MyCuttingGroup result = null;
			float bestNeighborScore = float.MaxValue;
			for (int i = 0; i < fracturedModel.ModelPartsList.Count; i++)
			{
				MyModelPart myModelPart = fracturedModel.ModelPartsList[i];
				if (myModelPart.Model == null || (!m_breakablePieceGroups.TryGetValue(i, out MyCuttingDefinition.MyCuttingGroup value)) || value == g)
				{
					continue;
				}
				bool linksBackToG = false;
				float boostPriority = 0f;
				var neighborGroups = value.NeighborGroups;
				foreach (MyCuttingDefinition.MyCuttingGroupLink myCuttingGroupLink in neighborGroups)
				{
					if (myCuttingGroupLink.Link == g)
					{
						boostPriority = myCuttingGroupLink.BoostPriority;
						linksBackToG = true;
						break;
					}
				}
				if (linksBackToG)
				{
					BoundingBox boundingBox = myModelPart.Model.BoundingBox.Transform(ref myModelPart.Matrix);
					float neighborScore = boundingBox.DistanceSquared(cutLocalPos) - boostPriority * boostPriority;
					if (neighborScore < bestNeighborScore)
					{
						result = value;
						bestNeighborScore = neighborScore;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Items appear at the world position of the group box's center, keeping the entity's
		/// orientation. An inventory item id spawns one floating stack of Amount items; any other
		/// id creates and activates Amount separate entities.
		/// </summary>
		public static void SpawnGroupItems(MyEntity entity, MyCuttingDefinition.MyCuttingGroup g, BoundingBox groupLocalBoundingBox)
		{
			if (g.SpawnPrefabs.IsNullOrEmpty())
			{
				return;
			}
			MatrixD worldMatrix = entity.PositionComp.WorldMatrix;
			Vector3D pos = Vector3D.Transform(groupLocalBoundingBox.Center, worldMatrix);
			worldMatrix.Translation = pos;
			MyCuttingDefinition.MyCuttingGroupPrefab[] spawnPrefabs = g.SpawnPrefabs;
			foreach (MyCuttingDefinition.MyCuttingGroupPrefab myCuttingGroupPrefab in spawnPrefabs)
			{
				if (myCuttingGroupPrefab.ItemId.TypeId == typeof(MyObjectBuilder_InventoryItem))
				{
					MyFloatingObjects.Instance?.Spawn(MyInventoryItem.Create(myCuttingGroupPrefab.ItemId, myCuttingGroupPrefab.Amount), worldMatrix, null);
					continue;
				}
				for (int j = 0; j < myCuttingGroupPrefab.Amount; j++)
				{
					MyEntity myEntity = entity.Scene.CreateEntity(myCuttingGroupPrefab.ItemId);
					myEntity.PositionComp.SetWorldMatrix(worldMatrix);
					entity.Scene.ActivateEntity(myEntity);
				}
			}
		}
		/// <summary>
		/// All live parts of the group are removed in one call. Their local boxes are merged so
		/// that the spawned items sit at the center of what was removed.
		/// </summary>
		private void DestroyGroup(MyFracturedCompoundModel fracturedModel, MyCuttingDefinition.MyCuttingGroup closestFpGroup)
		{
			BoundingBox groupLocalBoundingBox = BoundingBox.CreateInvalid();
			List<uint> removedPieces = PoolManager.Get<List<uint>>();
			foreach (KeyValuePair<int, MyCuttingDefinition.MyCuttingGroup> breakablePieceGroup in m_breakablePieceGroups)
			{
				if (breakablePieceGroup.Value == closestFpGroup)
				{
					MyModelPart myModelPart = fracturedModel.ModelPartsList[breakablePieceGroup.Key];
					if (myModelPart.Model != null)
					{
						removedPieces.Add((uint)breakablePieceGroup.Key);
						BoundingBox boundingBox = myModelPart.Model.BoundingBox.Transform(ref myModelPart.Matrix);
						groupLocalBoundingBox.Include(ref boundingBox);
					}
				}
			}
			m_fracturingComponent.RemoveFracturedPiecesSync(removedPieces);
			PoolManager.Return(ref removedPieces);
			SpawnGroupItems(base.Entity, closestFpGroup, groupLocalBoundingBox);
			// Cutting a root group also reports to the originating environment sector, through
			// DestroyRoot.
			if (closestFpGroup.IsRoot)
			{
				DestroyRoot(closestFpGroup);
			}
			// Once no parts remain enabled, the entity itself is closed.
			if (fracturedModel.EnabledModelPartsCount == 0)
			{
				base.Entity.Close();
			}
		}
		private void DestroyRoot(MyCuttingDefinition.MyCuttingGroup closestFpGroup)
		{
			// A report happens only when an origin is recorded and its sector is still in the
			// scene. The stored item id is resolved to its storage and relative index before
			// CutAction is invoked.
			if (m_originSectorId != EntityId.Null && base.Scene.TryGetEntity<MyEnvironmentSector>(m_originSectorId, out var entity))
			{
				entity.DataView.GetStorage(m_originEnvironmentItemId, out var itemRelativeIndex, out var storage);
				storage.InvokeAction(0L, itemRelativeIndex, MyCuttableEnvironmentModule.CutAction);
			}
		}
		/// <summary>
		/// A depth-first walk from g1 over NeighborGroups collects g1's side and never steps into
		/// g2, so groups reachable only through g2 stay on the other side. Example: for a chain
		/// root-trunk-top with g1 = trunk and g2 = top, the split side is {trunk, root} and the
		/// other side is {top}.
		/// </summary>
		private void SplitGroups(MyFracturedCompoundModel fracturedModel, MyCuttingDefinition.MyCuttingGroup g1, MyCuttingDefinition.MyCuttingGroup g2, Vector3D cutWorldPosition, Vector3 cutNormal, Vector3D cutterPosition)
		{
			PoolManager.Get<Stack<MyCuttingDefinition.MyCuttingGroup>>(out var returnStack);
			PoolManager.Get<HashSet<MyCuttingDefinition.MyCuttingGroup>>(out var splitSide);
			PoolManager.Get<List<uint>>(out var returnList);
			PoolManager.Get<HashSet<MyCuttingDefinition.MyCuttingGroup>>(out var liveSplitSide);
			PoolManager.Get<HashSet<MyCuttingDefinition.MyCuttingGroup>>(out var other);
			// True only while no part has been removed, so the choice of static roots and the
			// impulse happen only on the first split of an intact tree.
			bool wasWhole = fracturedModel.EnabledModelPartsCount == fracturedModel.ModelPartCount;
			returnStack.Push(g1);
			while (returnStack.Count > 0)
			{
				MyCuttingDefinition.MyCuttingGroup myCuttingGroup = returnStack.Pop();
				if (!splitSide.Contains(myCuttingGroup))
				{
					splitSide.Add(myCuttingGroup);
					var neighborGroups = myCuttingGroup.NeighborGroups;
					foreach (MyCuttingDefinition.MyCuttingGroupLink myCuttingGroupLink in neighborGroups)
					{
						if (myCuttingGroupLink.Link != g2)
						{
							returnStack.Push(myCuttingGroupLink.Link);
						}
					}
				}
			}
			// Live parts are sorted by side: indices on g1's side become the shape keys to split
			// off, and their groups are counted in liveSplitSide.
			for (int j = 0; j < fracturedModel.ModelPartsList.Count; j++)
			{
				if (fracturedModel.ModelPartsList[j].Model == null || !m_breakablePieceGroups.TryGetValue(j, out var value))
				{
					continue;
				}
				if (!splitSide.Contains(value))
				{
					other.Add(value);
				}
				else
				{
					returnList.Add((uint)j);
					liveSplitSide.Add(value);
				}
			}
			// If no live part is on g1's side, there is nothing to split off.
			if (liveSplitSide.Count == 0)
			{
				return;
			}
			bool doSplit = true;
			// g1 came from the closest live part, so it is always in liveSplitSide, and a count of
			// 1 means g1 stands alone. With spawn condition Never, it is destroyed instead of
			// split. This check and the next one may both fire.
			if (liveSplitSide.Count == 1 && g1.SpawnCondition == MyObjectBuilder_CuttingDefinition.MyCuttingPrefabSpawnCondition.Never)
			{
				DestroyGroup(fracturedModel, g1);
				doSplit = false;
			}
			// g2 also comes from a live part and is never on g1's side, so a single group left on
			// the other side is g2.
			if (other.Count == 1 && g2.SpawnCondition == MyObjectBuilder_CuttingDefinition.MyCuttingPrefabSpawnCondition.Never)
			{
				DestroyGroup(fracturedModel, g2);
				doSplit = false;
			}
			if (doSplit)
			{
				MyEntity entity = null;
				// entity stays null unless the split call sets it, and the code below checks for
				// both cases.
				m_fracturingComponent.SplitByShapeKeysSync(returnList, ref entity);
				if (wasWhole && entity != null)
				{
					// A side that holds a live root group becomes static. If neither side does,
					// the one whose model box center is lower on Y is made static.
					if (!MakeRootsStatic(base.Entity) && !MakeRootsStatic(entity))
					{
						MakeLowerOneStatic(base.Entity, entity);
					}
					ApplyImpulseOnHigher(base.Entity, entity, cutWorldPosition, cutNormal, cutterPosition);
					if (entity.Physics != null)
					{
						entity.Physics.MaterialType = base.Entity.Physics.MaterialType;
					}
				}
				if (entity?.Physics != null)
				{
					if (entity.Physics.RigidBody != null)
					{
						entity.Physics.RigidBody.ContactSoundCallbackEnabled = true;
					}
					// A static body that does not touch terrain is turned dynamic, so roots stay
					// static only while they sit in a voxel.
					bool splitPieceInVoxel = CheckInVoxel(entity.ModelComp);
					if (entity.Physics.IsStatic && !splitPieceInVoxel)
					{
						entity.Physics.ConvertToDynamic();
					}
				}
			}
			else if (wasWhole)
			{
				// When groups were destroyed rather than split, an intact tree still gets its
				// roots made static before the voxel check below.
				MakeRootsStatic(base.Entity);
			}
			if (base.Entity?.Physics != null)
			{
				if (base.Entity.Physics.RigidBody != null)
				{
					base.Entity.Physics.RigidBody.ContactSoundCallbackEnabled = true;
				}
				bool treeInVoxel = CheckInVoxel(base.Entity.ModelComp);
				if (base.Entity.Physics.IsStatic && !treeInVoxel)
				{
					base.Entity.Physics.ConvertToDynamic();
				}
			}
			PoolManager.Return(ref liveSplitSide);
			PoolManager.Return(ref returnList);
			PoolManager.Return(ref splitSide);
			PoolManager.Return(ref returnStack);
		}
		/// <summary>
		/// Works in two stages. First comes a quick test of the oriented model box corners against
		/// each voxel map whose bounds overlap it. Only if that finds nothing is the collision
		/// shape tested for penetrations, where any voxel body hit counts.
		/// </summary>
		private bool CheckInVoxel(MyModelComponent model)
		{
			HkShape collisionShape = model.Model.CollisionShape;
			OrientedBoundingBoxD orientedBoundingBoxD = new OrientedBoundingBoxD(model.Model.BoundingBox, model.Entity.PositionComp.WorldMatrix);
			BoundingBoxD boundingBox = orientedBoundingBoxD.GetAABB();
			List<MyVoxelBase> result = new List<MyVoxelBase>();
			MyGamePruningStructureSandbox.GetAllVoxelMapsInBox(ref boundingBox, result);
			bool inVoxel = false;
			foreach (MyVoxelBase item in result)
			{
				MatrixD transform = orientedBoundingBoxD.GetTransform();
				inVoxel = item.IsAnyAabbCornerInside(ref transform, new BoundingBoxD(-orientedBoundingBoxD.HalfExtent, orientedBoundingBoxD.HalfExtent));
				if (inVoxel)
				{
					break;
				}
			}
			if (!inVoxel)
			{
				MatrixD matrix = model.Entity.PositionComp.LocalMatrix * model.Entity.PositionComp.WorldMatrix;
				Vector3D position = matrix.Translation;
				Quaternion orientation = Quaternion.CreateFromRotationMatrix(matrix.GetOrientation());
				List<HkBodyCollision> penetrations = PoolManager.Get<List<HkBodyCollision>>();
				MyPhysics.GetPenetrationsShape(collisionShape, ref position, ref orientation, penetrations, 14);
				foreach (HkBodyCollision bodyCollision in penetrations)
				{
					inVoxel = bodyCollision.GetCollisionEntity() is MyVoxelBase;
					if (inVoxel)
					{
						break;
					}
				}
				PoolManager.Return(ref penetrations);
			}
			return inVoxel;
		}
		/// <summary>
		/// Records the environment item this tree came from, for DestroyRoot and for Serialize.
		/// </summary>
		public void SetOrigin(EntityId originSectorId, int originEnvironmentItemId)
		{
			m_originSectorId = originSectorId;
			m_originEnvironmentItemId = originEnvironmentItemId;
		}
		/// <summary>
		/// Compares the Y of model-space box centers, not world positions; on a tie, e2 is made
		/// static.
		/// </summary>
		private static void MakeLowerOneStatic(MyEntity e1, MyEntity e2)
		{
			if (e1.Model.BoundingBox.Center.Y < e2.Model.BoundingBox.Center.Y)
			{
				(e1.Physics as MyPhysicsBody)?.ConvertToStatic();
			}
			else
			{
				(e2.Physics as MyPhysicsBody)?.ConvertToStatic();
			}
		}
		/// <summary>
		/// Returns true when e1 has this component, a fractured model and a live part in a root
		/// group, and in that case it tries to make e1 static. A body that is not a MyPhysicsBody
		/// is left as it is but still counts. Indices are checked against e1's part count before
		/// they are used.
		/// </summary>
		private static bool MakeRootsStatic(MyEntity e1)
		{
			MyCuttableTreeComponent myCuttableTreeComponent = e1.Get<MyCuttableTreeComponent>();
			if (myCuttableTreeComponent == null)
			{
				return false;
			}
			if (!(e1.Model is MyFracturedCompoundModel myFracturedCompoundModel))
			{
				return false;
			}
			foreach (KeyValuePair<int, MyCuttingDefinition.MyCuttingGroup> breakablePieceGroup in myCuttableTreeComponent.m_breakablePieceGroups)
			{
				if (breakablePieceGroup.Key >= 0 && breakablePieceGroup.Key < myFracturedCompoundModel.ModelPartCount && myFracturedCompoundModel.ModelPartsList[breakablePieceGroup.Key].Model != null && breakablePieceGroup.Value.IsRoot)
				{
					(e1.Physics as MyPhysicsBody)?.ConvertToStatic();
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// The body whose model box center is higher on Y is pushed, and e2 is pushed on a tie. The
		/// direction runs from the cutter to the cut point, or is the cut normal when the two
		/// coincide. The impulse is mass times 3, applied at the world box center; a mass of 200
		/// gives 600 along the normalized direction.
		/// </summary>
		private void ApplyImpulseOnHigher(MyEntity e1, MyEntity e2, Vector3D cutWorldPosition, Vector3 cutNormal, Vector3D cutterPosition)
		{
			if (e1.Model.BoundingBox.Center.Y > e2.Model.BoundingBox.Center.Y)
			{
				if (e1.Physics is MyPhysicsBody e1Body)
				{
					Vector3D e1PushDirection = cutWorldPosition - cutterPosition;
					if (!Vector3D.IsZero(e1PushDirection))
					{
						e1PushDirection.Normalize();
					}
					else
					{
						e1PushDirection = cutNormal;
					}
					Vector3 e1Impulse = (Vector3)(e1PushDirection * (double)e1Body.Mass * 3.0);
					e1Body.ApplyImpulse(e1Impulse, e1.PositionComp.WorldAABB.Center);
				}
			}
			else if (e2.Physics is MyPhysicsBody e2Body)
			{
				Vector3D e2PushDirection = cutWorldPosition - cutterPosition;
				if (!Vector3D.IsZero(e2PushDirection))
				{
					e2PushDirection.Normalize();
				}
				else
				{
					e2PushDirection = cutNormal;
				}
				Vector3 e2Impulse = (Vector3)(e2PushDirection * (double)e2Body.Mass * 3.0);
				e2Body.ApplyImpulse(e2Impulse, e2.PositionComp.WorldAABB.Center);
			}
		}
		private void RegisterFallingTreeCpCallback()
		{
			if ((object)base.Entity?.Physics?.RigidBody != null)
			{
				// Removing before adding keeps a repeated scene add from subscribing twice.
				base.Entity.Physics.ContactPointCallback -= OnFallingTreeCpCallback;
				base.Entity.Physics.RigidBody.ContactPointCallbackEnabled = true;
				base.Entity.Physics.ContactPointCallback += OnFallingTreeCpCallback;
			}
		}
		/// <summary>
		/// Reacts only to contact with voxels. When the squared angular speed is at least 1, it
		/// plays the fall sound if one is set and then unsubscribes, so the sound plays at most
		/// once per registration. Slower contacts leave the callback in place.
		/// </summary>
		private void OnFallingTreeCpCallback(ref MyPhysics.MyContactPointEvent e)
		{
			if (base.Entity.Physics == null)
			{
				return;
			}
			if (!(e.ContactPointEvent.GetOtherEntity(base.Entity) is MyVoxelBase))
			{
				return;
			}
			float minAngularSpeedSquared = 1f;
			if (!(base.Entity.Physics.AngularVelocity.LengthSquared() < minAngularSpeedSquared))
			{
				if (!TreeDefinition.FallSound.IsNull)
				{
					MyAudioComponent.Instance.TryPlayOneOffSound(TreeDefinition.FallSound, base.Entity.PositionComp.WorldAABB.Center);
				}
				base.Entity.Physics.ContactPointCallback -= OnFallingTreeCpCallback;
			}
		}
	}
}
