using System.Collections.Generic;
using Medieval.Entities.Components.Trees;
using Sandbox.Game.WorldEnvironment;
using VRage.Game.Entity;
using VRage.Utils;

namespace Medieval.WorldEnvironment.Modules
{
  public class MyCuttableEnvironmentModule : MyEnvironmentModuleBase
  {
    public static readonly MyStringHash CutAction = MyStringHash.GetOrCompute("Cut");

    public static bool IsEntityFracturedTree(MyEntity entity) => entity?.Components.Get<MyCuttableTreeComponent>() != null;

    protected override void InitInternal(MyEnvironmentSector sector, List<int> items)
    {
    }
  }
}
