using System.Collections.Generic;
using Medieval.Definitions;
using Medieval.Entities.Components.Trees;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Models;
using VRage.Utils;
using VRageMath;

namespace Medieval.WorldEnvironment.Modules
{
  public class MyCuttableEnvironmentModule : MyEnvironmentModuleBase
  {
    public static readonly MyStringHash CutAction = MyStringHash.GetOrCompute("Cut");

    /// <summary>
    /// Tree entities made from this sector's items, by item.
    /// </summary>
    private readonly Dictionary<int, MyEntity> m_trees = new Dictionary<int, MyEntity>();

    public static bool IsEntityFracturedTree(MyEntity entity) => entity?.Components.Get<MyCuttableTreeComponent>() != null;

    protected override void InitInternal(MyEnvironmentSector sector, List<int> items)
    {
    }

    /// <summary>
    /// The tree entity that stands for a tree item once it is cut: made from the entity its cutting definition
    /// names (tree and cutting definitions share the item's subtype), with a fractured model, fixed where the item
    /// stands and knowing its origin; the item is no longer shown. Null when the item has no cutting definition.
    /// </summary>
    public MyEntity GetOrCreateTree(int item)
    {
      if (m_trees.TryGetValue(item, out var tree) && !tree.Closed)
        return tree;
      var definition = Sector.GetDefinitionOfItem(item);
      var cutting = definition.HasValue ? MyDefinitionManager.Get<MyCuttingDefinition>(definition.Value.Subtype) : null;
      if (cutting == null)
        return null;

      var scene = MySession.Static.Scene;
      tree = scene.CreateEntity(cutting.EntityId);
      var treeComponent = tree.Get<MyCuttableTreeComponent>();
      treeComponent.TreeDefinition = MyDefinitionManager.Get<MyTreeDefinition>(definition.Value.Subtype);
      treeComponent.CuttingDefinition = cutting;
      treeComponent.SetOrigin(Sector.Id, item);
      tree.ModelComp.SetModel(MyFracturedModelFactory.Static.Create(treeComponent, tree.Model, false));

      var info = Sector.DataView.Items[item];
      Sector.DataView.GetStorage(item, out _, out var storage);
      var matrix = MatrixD.CreateFromQuaternion(info.Rotation);
      matrix.Translation = (storage?.RelativePos ?? Sector.SectorCenter) + info.Position;
      tree.PositionComp.SetWorldMatrix(matrix);
      scene.ActivateEntity(tree);
      (tree.Physics as MyPhysicsBody)?.ConvertToStatic();

      info.ModelIndex = -1;
      Sector.DataView.Items[item] = info;
      m_trees[item] = tree;
      return tree;
    }
  }
}
