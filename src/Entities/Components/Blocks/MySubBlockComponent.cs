using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Components.Block;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Block;
using VRage.Components;
using VRage.Components.Block;
using VRage.Definitions.Block;
using VRage.Definitions.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Entity.EntityComponents;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Scene;
using VRage.Models;
using VRageMath;
using VRageRender.Import;
using VRage.Entity.Block;
using VRage.Components.Entity.CubeGrid;
using System.Runtime.CompilerServices;

namespace Medieval.Entities.Components.Blocks
{
	/// <summary>
	/// Spawns, once, a separate single-block grid at each model dummy named in the definition, then
	/// removes itself from the entity.
	/// </summary>
	[MyComponent(typeof(MyObjectBuilder_SubBlockComponent))]
	[MyDependency(typeof(MyModelComponent), Critical = true)] // depending on model seems a good idea as it is most likely required anyway
	[MyDefinitionRequired(typeof(MySubBlockComponentDefinition))]
	public class MySubBlockComponent : MyEntityComponent
	{
		private MySubBlockComponentDefinition m_definition = null!;
		[Automatic]
		private readonly MyModelComponent m_model = null!;

		public override void Init(MyEntityComponentDefinition definition)
		{
			base.Init(definition);
			m_definition = (MySubBlockComponentDefinition)definition;
		}

		public delegate void CreationHandler(string dummy, Matrix dummyMatrix, MyEntity grid, MyBlock block);

		public event CreationHandler SubBlockCreated;

		public override void OnAddedToScene()
		{
			base.OnAddedToScene();

			var model = m_model.Model;
			// Without a model nothing is spawned, and the early return leaves the component
			// attached.
			if (model == null)
				return;

			var blockComponent = Entity.Get<MyBlockComponent>();

			// Sub-Blocks should never be moved separately from the main block
			// We need to create these sub entities to "emulate" the dependancy between the blocks
			// and to parent our sub-block entity with a grid data component
			// Set the block source of our sub-block entity to make sure that our main block overrides the element properties of our sub block
			// This way, the real gameplay functionality will exist inside of the main block, and the sub blocks will simply be for visual representation

			var gridBlockSources = Entity.Parent.Get<MyGridBlockSourcesComponent>();
			if (gridBlockSources != null && gridBlockSources.TryGetBlockSource(blockComponent.Block.Id, out var _))
			{
				// We are being re-deserialized, so our child entities have already been created, and serialized in our parent grid
				return;
			}

			var offset = Vector3.Zero;
			foreach (var subBlock in m_definition.SubBlocks)
			{
				// A missing dummy or grid family is logged, and only that entry is skipped.
				if (!MyModelExtensions.TryGetDummy(model, subBlock.Key, out var dummy))
				{
					this.GetLogger(m_definition).Error($"SubBlockComponent {DefinitionId} cannot find specified dummy {subBlock.Key}");
					continue;
				}

				if (!MyDefinitionManager.TryGet(subBlock.Value.GridDataDefinitionId, out MyGridFamilyDefinition? gridFamily))
				{
					this.GetLogger(m_definition).Error($"SubBlockComponent {DefinitionId} Grid Family does not exist. Cant create grid for type {subBlock.Value.GridDataDefinitionId}");
					continue;
				}

				var grid = Scene.CreateEntity(gridFamily.FinalGridDefinitionId);
				// The offset comes from the sub block's own definition, not from this block's.
				offset = ComputeOffset(MyDefinitionManager.Get<MyBlockDefinition>(subBlock.Value.Id));
				var dummyMatrix = GetDummyMatrix(dummy, offset);
				// The dummy is in model space. Multiplying by the entity's world matrix places the
				// new grid in world space.
				var worldMatrix = dummyMatrix * Entity.PositionComp.WorldMatrix;
				grid.PositionComp.WorldMatrix = worldMatrix;

				var data = grid.Get<MyGridDataComponent>();
				// If the grid has no data component, the entity is created but neither activated
				// nor reported.
				if (data != null)
				{
					var block = MyBlock.Create<MyBlock>(subBlock.Value.Id, Scene);
					data.AddBlock(block!, false);
					Scene.ActivateEntity(grid);
					RaiseSubBlockCreated(subBlock.Key, dummyMatrix, grid, block!);
				}
			}

			// One-show call
			Entity.Container.Remove(this);
		}

		/// <summary>
		/// Normalizing drops scale from the dummy so the offset applies at real size. The offset is
		/// then rotated into the dummy's frame and subtracted, which moves the pose from the
		/// block's center to its lower corner.
		/// </summary>
		private static Matrix GetDummyMatrix(MyModelDummy dummy, Vector3 offset)
		{
			// make sure to remove any scaling artifacts from dummy matrix
			var subBlockMatrix = Matrix.Normalize(dummy.Matrix);
			// offset to the lower corner of the blocks
			subBlockMatrix.Translation -= Vector3.TransformNormal(offset, subBlockMatrix);
			return subBlockMatrix;
		}

		private Vector3 ComputeOffset()
		{
			var block = Container.Get<MyBlockComponent>();

			if (block == null)
			{
				return Vector3.Zero;
			}

			return ComputeOffset(block.Block.Definition);
		}

		/// <summary>
		/// Half the block's extent, its size in cells times half the cell size. For size (1,2,1)
		/// and cell size 0.25 this gives (0.125,0.25,0.125). Returns zero when the grid data
		/// definition is missing.
		/// </summary>
		private static Vector3 ComputeOffset(MyBlockDefinition block)
		{
			if (!MyDefinitionManager.TryGet<MyGridDataComponentDefinition>(block.GridDataDefinitionId, out var parentBlockGridData))
			{
				return Vector3.Zero;
			}

			var offset = Vector3.Zero;
			var halfGridSize = parentBlockGridData.Size * 0.5f;
			var size = block.Size;
			offset.X = size.X * halfGridSize;
			offset.Y = size.Y * halfGridSize;
			offset.Z = size.Z * halfGridSize;
			return offset;
		}

		/// <summary>
		/// Gives the same placement used when spawning, for callers holding a block definition.
		/// </summary>
		public static Matrix GetDummyMatrix(MyModelDummy dummy, MyBlockDefinition parentBlockDefinition)
		{
			var offset = ComputeOffset(parentBlockDefinition);
			return GetDummyMatrix(dummy, offset);
		}

		/// <summary>
		/// Virtual so derived components can act on each spawned sub block.
		/// </summary>
		protected virtual void RaiseSubBlockCreated(string dummy, Matrix dummyMatrix, MyEntity entity, MyBlock block)
		{
			SubBlockCreated?.Invoke(dummy, dummyMatrix, entity, block);
		}
	}
}
