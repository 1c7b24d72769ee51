/*
 * A waypoint definition giving an icon path and a color.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WaypointDefinition : MyObjectBuilder_DefinitionBase
  {
    public string IconPath;
    public Color Color;
  }
}
