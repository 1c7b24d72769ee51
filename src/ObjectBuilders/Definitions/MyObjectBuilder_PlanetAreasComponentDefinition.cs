/*
 * Planet area counts and size. AreaSize stays NaN when omitted, and because NaN compares unequal
 * to everything, only float.IsNaN detects that case.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlanetAreasComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public int NumAreas;
    public int NumRegions;
    public float AreaSize = float.NaN;
  }
}
