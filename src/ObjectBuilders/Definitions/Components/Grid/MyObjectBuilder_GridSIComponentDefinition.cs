/*
 * Component definition holding only a destruction particle effect name, which is null when
 * omitted.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridSIComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string DestructionParticleEffect;
  }
}
