/*
 * Plow settings: an optional offset, direction and distance, each null when omitted, plus a state
 * name and the names of start and stop effects.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlowComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public Vector3? PlowOffset;
    public Vector3? PlowDirection;
    public float? PlowDistance;
    public string PlowState;
    public string StartPlowEffect;
    public string StopPlowEffect;
  }
}
