// Stand-in for the engine's VRage.Voxels: voxel data buffers (content and material per voxel), their pool, and the voxel coordinate conversions.
using System;
using VRageMath;

namespace VRage.Voxels
{
    [Flags]
    public enum MyStorageDataTypeFlags : byte
    {
        None = 0,
        Content = 1,
        Material = 2,
        ContentAndMaterial = Content | Material,
        All = ContentAndMaterial,
    }

    public enum MyStorageDataTypeEnum
    {
        Content = 0,
        Material = 1,
    }

    [Flags]
    public enum MyVoxelRequestFlags
    {
        None = 0,
        AdviseCache = 1,
        ConsiderContent = 2,
        EmptyData = 4,
        FullContent = 8,
    }

    public class MyStorageData
    {
        public const byte CONTENT_EMPTY = 0;
        public const byte CONTENT_FULL = 255;
        public const int IsoLevel = 127;

        private readonly byte[][] m_data = new byte[2][];
        private Vector3I m_size3d;

        public MyStorageData(MyStorageDataTypeFlags types = MyStorageDataTypeFlags.ContentAndMaterial)
        {
        }

        public Vector3I Size3D => m_size3d;
        public int SizeLinear => m_size3d.X * m_size3d.Y * m_size3d.Z;
        public int StepY => m_size3d.X;
        public int StepZ => m_size3d.X * m_size3d.Y;

        public byte[] this[MyStorageDataTypeEnum type]
        {
            get => m_data[(int)type];
            set => m_data[(int)type] = value;
        }

        public void Resize(Vector3I start, Vector3I end) => Resize(end - start + 1);

        public void Resize(Vector3I size3D)
        {
            m_size3d = size3D;
            int length = Math.Max(0, SizeLinear);
            for (int i = 0; i < m_data.Length; i++)
                if (m_data[i] == null || m_data[i].Length < length)
                    m_data[i] = new byte[length];
        }

        public int ComputeLinear(ref Vector3I p) => p.X + p.Y * StepY + p.Z * StepZ;
        public int ComputeLinear(Vector3I p) => ComputeLinear(ref p);

        public byte Content(int linearIdx) => m_data[0][linearIdx];
        public byte Content(ref Vector3I p) => m_data[0][ComputeLinear(ref p)];
        public void Content(int linearIdx, byte value) => m_data[0][linearIdx] = value;
        public void Content(ref Vector3I p, byte value) => m_data[0][ComputeLinear(ref p)] = value;

        public byte Material(int linearIdx) => m_data[1][linearIdx];
        public byte Material(ref Vector3I p) => m_data[1][ComputeLinear(ref p)];
        public void Material(int linearIdx, byte value) => m_data[1][linearIdx] = value;
        public void Material(ref Vector3I p, byte value) => m_data[1][ComputeLinear(ref p)] = value;

        public bool ContainsVoxelsAboveIsoLevel()
        {
            var content = m_data[0];
            if (content == null)
                return false;
            for (int i = 0, n = SizeLinear; i < n; i++)
                if (content[i] > IsoLevel)
                    return true;
            return false;
        }
    }

    public static class MyStorageDataPool
    {
        public struct PoolHandle : IDisposable
        {
            public void Dispose() { }
        }

        public static PoolHandle Borrow(Vector3I size, MyStorageDataTypeFlags types, out MyStorageData data)
        {
            data = new MyStorageData(types);
            data.Resize(size);
            return new PoolHandle();
        }
    }

    public static class MyVoxelCoordSystems
    {
        private const float Size = 1f;
        private const float CellSize = Size * 8;

        public static void WorldPositionToLocalPosition(Vector3D referenceVoxelMapPosition, ref Vector3D worldPosition, out Vector3 localPosition)
        {
            localPosition = (Vector3)(worldPosition - referenceVoxelMapPosition);
        }

        public static void LocalPositionToWorldPosition(Vector3D referenceVoxelMapPosition, ref Vector3 localPosition, out Vector3D worldPosition)
        {
            worldPosition = (Vector3D)localPosition + referenceVoxelMapPosition;
        }

        public static void LocalPositionToVoxelCoord(ref Vector3D localPosition, out Vector3I voxelCoord)
        {
            var v = localPosition / Size;
            voxelCoord = new Vector3I((int)Math.Floor(v.X), (int)Math.Floor(v.Y), (int)Math.Floor(v.Z));
        }

        public static void LocalPositionToVoxelCoord(ref Vector3 localPosition, out Vector3D voxelCoord)
        {
            Vector3D v = localPosition;
            LocalPositionToVoxelCoord(ref v, out Vector3I coord);
            voxelCoord = new Vector3D(coord.X, coord.Y, coord.Z);
        }

        public static void WorldPositionToVoxelCoord(Vector3D referenceVoxelMapPosition, ref Vector3D worldPosition, out Vector3I voxelCoord)
        {
            var local = worldPosition - referenceVoxelMapPosition;
            LocalPositionToVoxelCoord(ref local, out voxelCoord);
        }

        public static void VoxelCoordToWorldAABB(Vector3D referenceVoxelMapPosition, ref Vector3I voxelCoord, out BoundingBoxD worldAABB)
        {
            var min = new Vector3D(voxelCoord.X, voxelCoord.Y, voxelCoord.Z) * Size + referenceVoxelMapPosition;
            worldAABB = new BoundingBoxD(min, min + new Vector3D(Size, Size, Size));
        }

        public static void WorldPositionToGeometryCellCoord(Vector3D referenceVoxelMapPosition, ref Vector3D worldPosition, out Vector3I cellCoord)
        {
            var v = (worldPosition - referenceVoxelMapPosition) / CellSize;
            cellCoord = new Vector3I((int)Math.Floor(v.X), (int)Math.Floor(v.Y), (int)Math.Floor(v.Z));
        }

        public static Vector3I FindBestOctreeSize(float radius)
        {
            int size = 1;
            while (size < radius)
                size *= 2;
            return new Vector3I(size, size, size);
        }
    }
}
