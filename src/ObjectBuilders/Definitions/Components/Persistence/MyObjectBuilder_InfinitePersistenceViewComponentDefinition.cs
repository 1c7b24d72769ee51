/*
 * Component definition with no fields beyond those of MyObjectBuilder_EntityComponentDefinition.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Persistence
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_InfinitePersistenceViewComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
  }
}
