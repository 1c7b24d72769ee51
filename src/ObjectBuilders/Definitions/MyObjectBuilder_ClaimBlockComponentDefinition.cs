/*
 * Claim block component definition that references a context menu by definition id and names a
 * destruction particle effect.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ClaimBlockComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public SerializableDefinitionId ContextMenuId;
    public string DestructionParticleEffect;
  }
}
