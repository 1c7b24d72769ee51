using Medieval.Entities.Components.Trees;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.WorldEnvironment.Modules
{
  public static class MyCuttingComponent
  {
    public static bool Cut(MyEntity entity, uint shapeKey, float efficiency, Vector3D cutWorldPos, Vector3 worldCutNormal, Vector3D cutterWorldPos)
    {
      var tree = entity?.Components.Get<MyCuttableTreeComponent>();
      if (tree == null)
        return false;
      tree.Cut(cutWorldPos, worldCutNormal, cutterWorldPos);
      return true;
    }
  }
}
