/*
 * Entity effect builder that saves a cached float value and a nullable next vigor tick.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats;

namespace Medieval.ObjectBuilders.Components.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_VigorEffect : MyObjectBuilder_EntityEffect
  {
    public float CachedValue;
    public long? NextVigorTick;
  }
}
