/*
 * Identifies a block anywhere in a scene by pairing its grid's entity id with the block's id
 * inside that grid. It resolves that pair back through a MyScene to the grid entity, its
 * MyGridDataComponent and the MyBlock. Every lookup queries the scene afresh, and the helpers
 * yield null or false when the grid or the block is not present.
 */
using System;
using System.Collections.Generic;
using VRage.Collections;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Scene;

namespace Medieval.Entities.Components.Grid
{
	public struct MyAbsoluteBlockId
	{
		/// <summary>
		/// Equality needs both ids to match. The hash multiplies the grid hash by 397 and XORs in
		/// the block hash, so ids that differ in either part tend to spread.
		/// </summary>
		private sealed class AbsBlockIdEqualityComparer : IEqualityComparer<MyAbsoluteBlockId>
		{
			public bool Equals(MyAbsoluteBlockId x, MyAbsoluteBlockId y)
			{
				return x.GridId == y.GridId && x.BlockId == y.BlockId;
			}

			public int GetHashCode(MyAbsoluteBlockId obj)
			{
				return (obj.GridId.GetHashCode() * 397) ^ obj.BlockId.GetHashCode();
			}
		}

		public readonly EntityId GridId;

		public readonly BlockId BlockId;

		[DefaultComparer]
		public static IEqualityComparer<MyAbsoluteBlockId> DefaultComparer { get; } = new AbsBlockIdEqualityComparer();


		public MyAbsoluteBlockId(MyGridDataComponent gridDataComp, MyBlock block)
		{
			GridId = gridDataComp.Entity.EntityId;
			BlockId = block.Id;
		}

		public MyAbsoluteBlockId(EntityId gridId, BlockId blockId)
		{
			GridId = gridId;
			BlockId = blockId;
		}

		/// <summary>
		/// Checks only that neither id is Null; it does not check that the block still exists,
		/// which IsInScene does.
		/// </summary>
		public bool IsValid()
		{
			return GridId != EntityId.Null && BlockId != BlockId.Null;
		}

		public bool IsInScene(MyScene scene)
		{
			if (scene.TryGetComponent<MyGridDataComponent>(GridId, out var component))
			{
				return component.Contains(BlockId);
			}
			return false;
		}

		public MyEntity GetGrid(MyScene scene)
		{
			if (scene.TryGetEntity(GridId, out var entity))
			{
				return entity;
			}
			return null;
		}

		public MyGridDataComponent GetGridDataComponent(MyScene scene)
		{
			return GetGrid(scene)?.Get<MyGridDataComponent>();
		}

		public MyBlock GetBlock(MyScene scene)
		{
			return GetGridDataComponent(scene)?.GetBlock(BlockId);
		}

		public void GetGridBlock(MyScene scene, out MyGridDataComponent gridData, out MyBlock gridBlock)
		{
			gridData = GetGridDataComponent(scene);
			gridBlock = gridData?.GetBlock(BlockId);
		}

		/// <summary>
		/// On failure both outputs are reset to null, even when the grid was found but the block
		/// was not, so a caller never gets a grid without its block.
		/// </summary>
		public bool TryGetGridBlock(MyScene scene, out MyGridDataComponent gridData, out MyBlock gridBlock)
		{
			if (scene.TryGetComponent<MyGridDataComponent>(GridId, out gridData) && gridData.TryGetBlock(BlockId, out gridBlock))
			{
				return true;
			}
			gridData = null;
			gridBlock = null;
			return false;
		}

		public override string ToString()
		{
			return $"{GridId}:{BlockId}";
		}
	}
}
