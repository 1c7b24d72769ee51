// Stand-in for the engine's VRage.ModAPI: IMyStorage, the voxel storage interface.
using Sandbox.Engine.Voxels;
using VRage.Definitions;
using VRage.Voxels;
using VRageMath;

namespace VRage.ModAPI
{
    public interface IMyStorage
    {
        Vector3I Size { get; }
        void ReadRange(MyStorageData target, MyStorageDataTypeFlags dataToRead, int lodIndex, ref Vector3I lodVoxelRangeMin, ref Vector3I lodVoxelRangeMax);
        void ReadRange(MyStorageData target, MyStorageDataTypeFlags dataToRead, int lodIndex, ref Vector3I lodVoxelRangeMin, ref Vector3I lodVoxelRangeMax, ref MyVoxelRequestFlags requestFlags);
        void WriteRange(MyStorageData source, MyStorageDataTypeFlags dataToWrite, ref Vector3I voxelRangeMin, ref Vector3I voxelRangeMax);
        MyVoxelMaterialDefinition GetMaterialAt(ref Vector3D localCoords);
        bool IsRangeModified(ref BoundingBoxI box);
        ContainmentType Intersect(ref BoundingBoxI box, int lod);
        MyVoxelGeometry GetGeometry();
    }
}
