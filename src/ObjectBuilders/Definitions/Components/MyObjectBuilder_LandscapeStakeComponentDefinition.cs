/*
 * Component definition with a float range and a dummy name string.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LandscapeStakeComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float Range;
    public string Dummy;
  }
}
