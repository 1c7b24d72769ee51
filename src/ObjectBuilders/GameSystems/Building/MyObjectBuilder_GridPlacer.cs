/*
 * Session component builder for the grid placer, with no saved fields.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GameSystems.Building
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridPlacer : MyObjectBuilder_SessionComponent
  {
  }
}
