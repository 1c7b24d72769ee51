// Stand-in for the engine's Sandbox.Game.Entities: the physics part of a voxel map, which has nothing to prefetch.
using VRageMath;

namespace Sandbox.Game.Entities
{
    public class MyVoxelPhysics : MyVoxelBase
    {
        public void PrefetchShapeOnRay(ref LineD ray) { }
    }
}
