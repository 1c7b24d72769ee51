/*
 * Rope drum component definition: a drum subpart name, rope length limits, a winding axis vector
 * and a drum radius.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeDrumComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string DrumSubpart;
    /// <summary>
    /// These lengths default to NaN rather than 0 when absent. Any comparison with NaN is false, so
    /// a plain range check against an unset length never passes.
    /// </summary>
    public float MinRopeLength = float.NaN;
    public float MaxRopeLength = float.NaN;
    public float DefaultMaxRopeLength = float.NaN;
    public Vector3 WindingAxis;
    public float DrumRadius;
  }
}
