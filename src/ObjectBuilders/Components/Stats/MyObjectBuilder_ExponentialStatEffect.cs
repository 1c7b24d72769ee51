/*
 * Entity effect builder that adds no fields beyond those of MyObjectBuilder_EntityEffect.
 */
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Entity.Stats;

namespace Medieval.ObjectBuilders.Components.Stats
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ExponentialStatEffect : MyObjectBuilder_EntityEffect
  {
  }
}
