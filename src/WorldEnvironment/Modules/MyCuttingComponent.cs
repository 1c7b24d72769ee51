using Medieval.Entities.Components.Trees;
using Sandbox.Game.WorldEnvironment;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.WorldEnvironment.Modules
{
  public static class MyCuttingComponent
  {
    public static bool Cut(MyEntity entity, uint shapeKey, float efficiency, Vector3D cutWorldPos, Vector3 worldCutNormal, Vector3D cutterWorldPos)
    {
      // A tree item of an environment sector is cut as the tree entity made for it.
      if (entity is MyEnvironmentSector sector && sector.GetItemFromShapeKey(shapeKey, out var item))
        entity = sector.GetOrCreateModule<MyCuttableEnvironmentModule>().GetOrCreateTree(item);
      var tree = entity?.Components.Get<MyCuttableTreeComponent>();
      if (tree == null)
        return false;
      tree.Cut(cutWorldPos, worldCutNormal, cutterWorldPos);
      return true;
    }
  }
}
