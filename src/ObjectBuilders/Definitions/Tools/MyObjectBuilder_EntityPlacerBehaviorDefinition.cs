/*
 * Serializable settings for an entity placer tool, adding one definition ID, EntityDefinitionId,
 * to the base tool behavior fields.
 */
using Sandbox.ObjectBuilders.Definitions.Equipment;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_EntityPlacerBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    public SerializableDefinitionId EntityDefinitionId;
  }
}
