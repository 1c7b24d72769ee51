// Stand-in for the engine's VRage.Game.Voxels: the voxel data component, which keeps a storage with its scale and centre offset and reads and writes ranges of it.
using VRage.Game.Components;
using VRage.ModAPI;
using VRage.Voxels;
using VRageMath;

namespace VRage.Game.Voxels
{
    public class MyVoxelDataComponent : MyEntityComponent
    {
        public IMyStorage Storage { get; set; }
        public float Scale { get; set; } = 1f;
        public Vector3 CenterOffset { get; set; }

        public void ReadRange(MyStorageData target, MyStorageDataTypeFlags dataToRead, int lod, ref BoundingBoxI range, MyVoxelRequestFlags requestFlags = MyVoxelRequestFlags.None)
        {
            var min = range.Min;
            var max = range.Max;
            Storage?.ReadRange(target, dataToRead, lod, ref min, ref max, ref requestFlags);
        }

        public void ReadOriginalRange(MyStorageData target, MyStorageDataTypeFlags dataToRead, int lod, ref BoundingBoxI range) => ReadRange(target, dataToRead, lod, ref range);

        public void WriteRange(MyStorageData source, MyStorageDataTypeFlags dataToWrite, ref BoundingBoxI range)
        {
            var min = range.Min;
            var max = range.Max;
            Storage?.WriteRange(source, dataToWrite, ref min, ref max);
        }
    }
}
