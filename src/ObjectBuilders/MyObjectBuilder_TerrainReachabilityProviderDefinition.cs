/*
 * Definition with rise and height thresholds that default to 0.1 and 0.7, and six direction
 * override strings that stay null when absent.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TerrainReachabilityProviderDefinition : MyObjectBuilder_DefinitionBase
  {
    public float RiseThreshold = 0.1f;
    public float HeightThreshold = 0.7f;
    public string OverrideForward;
    public string OverrideBackward;
    public string OverrideLeft;
    public string OverrideRight;
    public string OverrideUp;
    public string OverrideDown;
  }
}
