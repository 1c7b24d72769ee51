/*
 * Reads a landscape stake definition: a non-negative range and a dummy name copied from the
 * builder.
 */
using Medieval.ObjectBuilders.Definitions.Components;
using System;
using System.Linq;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components
{
  [MyDefinitionType(typeof(MyObjectBuilder_LandscapeStakeComponentDefinition), null)]
  public class MyLandscapeStakeComponentDefinition : MyEntityComponentDefinition
  {
    public Single Range;
    public String Dummy;

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      MyObjectBuilder_LandscapeStakeComponentDefinition stake = (MyObjectBuilder_LandscapeStakeComponentDefinition)builder;

      // NaN or infinite ranges become 0, and negative ranges clamp to 0, so -3 gives 0 while 12.5
      // stays 12.5.
      if (Single.IsNaN(stake.Range) || Single.IsInfinity(stake.Range))
        Range = 0f;
      else
        Range = Math.Max(stake.Range, 0f);

      Dummy = stake.Dummy;
    }
  }
}
