/*
 * Decay component definition for cube grids: optional decay time, explosion delay, explosion force
 * and radius, and grid size.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CubeGridDecayComponentDefinition : MyObjectBuilder_DecayComponentDefinitionBase
  {
    public TimeDefinition? DecayTime;
    public TimeDefinition? ExplosionDelay;
    public float? ExplosionForce;
    public float? ExplosionRadius;
    public float? GridSize;
  }
}
